/*
 * Estimates velocity as the change in transform position between UpdateVelocity calls.
 */
using UnityEngine;

public class VelocityTracker : MonoBehaviour
{
    Vector3 _prevPos = new Vector3();
    Vector3 _curPos = new Vector3();
    Vector3 _velocity = new Vector3();

    public void UpdateVelocity()
    {
        _curPos = transform.position;
        // Divides by Time.deltaTime, so it should be called once per frame. The first call
        // measures from the origin.
        var _vel = (_curPos - _prevPos) / Time.deltaTime;
        _prevPos = _curPos;
        _velocity = _vel;
    }

    public Vector3 pos
    {
        get { return _curPos; }
    }
    public Vector3 velocity
    {
        get { return _velocity; }
    }
   

}
