using UnityEngine;
 
public class UVScroller : MonoBehaviour
{
    public Vector2 _offsetVelocity;
	
    private Material _mat;
    private Vector2 _offset;
	
    // Use this for initialization
    void Start ()
    {
        _mat = renderer.material;
    }
	
    // Update is called once per frame
    void Update ()
    {
        _offset += _offsetVelocity * Time.deltaTime;
        _offset.x = _offset.x % 1;
        _offset.y = _offset.y % 1;
		
        _mat.mainTextureOffset = _offset;
    }
}
