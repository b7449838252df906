/*
 * Every frame, overwrites only the alpha of a SpriteImage on the same GameObject with the alpha
 * field.
 */
using UnityEngine;

public class SetSpriteImageAlpha : MonoBehaviour 
{
	SpriteImage _spi;
	public float alpha;
	
	void Awake()
	{ _spi = gameObject.GetComponent<SpriteImage>(); }
	
	void Update()
	{
		if(_spi != null)
		{
			var lColor = _spi.color;
			lColor.a = alpha;
			_spi.color = lColor;
		}
	}
}
