/*
 * Each frame copies the public alpha onto the colour of the SpriteImage and the SplitImage on this
 * object, where present, keeping their RGB.
 */
using UnityEngine;

public class SpriteUpdateColor : MonoBehaviour
{	
	private SpriteImage		_spriteImage;
	private SplitImage		_splitImage;
	public	float	alpha = 1f;

    void Start()
    {
        // The components are looked up only once, so ones added after Start are ignored.
        _spriteImage = gameObject.GetComponent<SpriteImage>();
        _splitImage = gameObject.GetComponent<SplitImage>();
	}	
	
	void Update()
	{	
		//animation
		if (_spriteImage != null)
		{
			Color	c = _spriteImage.color;
			c.a = alpha;
			_spriteImage.color = c;
		}
		
		if (_splitImage != null)
		{
			Color	c = _splitImage.color;
			c.a = alpha;
			_splitImage.color = c;
		}
	}	
}
