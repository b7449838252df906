/*
 * Makes a separate object holding the target's starting pose, then copies that pose back onto the
 * target after each frame's updates.
 */
using UnityEngine;
 
public class TransformOverride : MonoBehaviour
{
    public Transform target;
	
    private Transform _targetMover;
    private bool _didRunThisFrame;
	
    // Use this for initialization
    void Start ()
    {
        GameObject __clone = new GameObject("_TransformOverride_"+target.name);
        _targetMover = __clone.transform;
        _targetMover.position = target.position;
        _targetMover.rotation = target.rotation;
    }
	
    void Update()
    {
        // LateUpdate is public and can also be called directly, so this flag limits the copy to
        // once per frame.
        _didRunThisFrame = false;
    }
	
    public void LateUpdate ()
    {
        if(_didRunThisFrame)
            return;
		
        _didRunThisFrame = true;
		
        target.position = _targetMover.position;
        target.rotation = _targetMover.rotation;
    }
}
