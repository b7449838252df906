/*
 * Bends a two-bone leg each frame so the leg aims at a foot pinned to a target transform. Awake
 * records where the foot sits in lower-leg space and then reparents the foot under the target.
 * LateUpdate first runs the optional TransformOverride, then poses the target from the mover or
 * the locator. It then repeats a pass that rotates the lower leg and then the upper leg toward the
 * foot.
 */
using UnityEngine;

public class LegAdjuster : MonoBehaviour
{
    public TransformOverride dependency;
    public Transform targetLocator;
    public Transform target;
    public Transform foot;
    public Transform lowerLeg;
    public Transform upperLeg;
    /// <summary>
    /// Number of lower-then-upper passes per frame; zero leaves the bones untouched by the solver.
    /// </summary>
    public int iterations = 10;
    public bool allowTargetMovement;

    private Transform _targetMover;
    private Vector3 _targetLowerLegPos;

    void Awake()
    {
        // Trick to fix ragdoll jitter
        GameObject newMover = new GameObject("_TargetMover_" + target.name);
        _targetMover = newMover.transform;
        _targetMover.position = target.position;
        _targetMover.rotation = target.rotation;

        // Cache since thigh always start at the same position
        _targetLowerLegPos = lowerLeg.InverseTransformPoint(foot.position);

        // Fix Foot
        foot.parent = target;
    }

    void OnDestroy()
    {
        if(_targetMover!=null)
            Destroy(_targetMover.gameObject);
    }

    public void LateUpdate()
    {
        // Update Override
        if (dependency != null)
            dependency.LateUpdate();

        // Move target
        if (allowTargetMovement)
        {
            // Runs before the locator block, so an assigned locator overrides the mover's pose.
            target.position = _targetMover.position;
            target.rotation = _targetMover.rotation;
        }

        // Locator
        if (targetLocator != null)
        {
            target.position = targetLocator.position;
            target.rotation = targetLocator.rotation;
        }
      
        // Solver
        for (int i = 0; i < iterations; i++)
        {
            // Lower leg
            Vector3 footTarget = lowerLeg.TransformPoint(_targetLowerLegPos);
            Vector3 vecToTarget = footTarget - lowerLeg.position;
            Vector3 vecToFoot   = foot.position - lowerLeg.position;
            // Rotating by the angle between these vectors about their cross product turns the
            // cached foot point onto the actual foot's direction; parallel vectors give a zero
            // angle and no change.
            Vector3 axis = Vector3.Cross(vecToTarget, vecToFoot).normalized;
            float angle = Vector3.Angle(vecToTarget, vecToFoot);
            lowerLeg.rotation = Quaternion.AngleAxis(angle, axis) * lowerLeg.rotation;

            // Upper leg
            Vector3 pos = lowerLeg.TransformPoint(_targetLowerLegPos);
            // Recomputed after the lower leg has turned, so the upper leg aims the updated point
            // at the foot.
            vecToTarget = pos - upperLeg.position;
            vecToFoot = foot.position - upperLeg.position;
            axis = Vector3.Cross(vecToTarget, vecToFoot).normalized;
            angle = Vector3.Angle(vecToTarget, vecToFoot);
            upperLeg.rotation = Quaternion.AngleAxis(angle, axis) * upperLeg.rotation;
        }
    }
}
