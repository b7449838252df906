/*
 * Switches between fixed replay cameras that watch a character. Every camera registers in a static
 * set in Awake. A character rigidbody entering a camera's trigger, or ActivateClosest, calls
 * Activate, which shuts off every other camera before enabling this one and its culling volumes.
 * LateUpdate then either aims and zooms at the character's pelvis or shakes the camera by the
 * character's speed, and moves the audio listener to it. Start must run before ShutOff or
 * Activate, because it finds the child Camera they use.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplayCamera : MonoBehaviour
{
    /// <summary>
    /// Shake fades to zero at SHAKE_MAX_DISTANCE or farther and reaches full strength at
    /// SHAKE_MAX_SPEED or faster.
    /// </summary>
    private const float SHAKE_MAX_SPEED = 30.0f;
    private const float SHAKE_MAX_DISTANCE = 10.0f;
    private const float SHAKE_MAX_ANGLE = 5.0f;
    private const float SHAKE_MAX_OFFSET = 0.2f;

    public Transform skydome;
    public bool followPlayer;
    public float followPlayerZoomHeightFromCenter = 8.0f;
    public bool followPlayerZoom;

    public bool shake;

    private Camera _cam;
    private Transform _target;
    private Character _targetCharacter;

    private Vector3 _camLocalPos;
    private Quaternion _camLocalRot;

    /// <summary>
    /// Filled in Awake, so it also holds cameras that are later deactivated; ActivateClosest skips
    /// those.
    /// </summary>
    private static HashSet<ReplayCamera> cameraList = new HashSet<ReplayCamera>();
    private static ReplayCamera _currentCamera = null;

    /// <summary>
    /// Volumes containing the camera's position, found once in Start; this stays null when there is
    /// no CullingVolumeManager.
    /// </summary>
    private List<CullingVolume> _cullingVolumes;

    void Awake()
    {
        cameraList.Add(this);
    }

    void OnDestroy()
    {
        cameraList.Remove(this);
        if (_currentCamera == this)
            _currentCamera = null;
    }

    void OnEnable()
    {
        // Keeps the child camera off on every enable, so only Activate turns it on.
        if (_cam != null)
            _cam.enabled = false;
    }

    void OnDisable()
    {
        if (_cam != null)
            _cam.enabled = false;
    }

    void Start()
    {
        if (Camera.main != null)
        {
            GameCamera gameCam = Camera.main.GetComponent<GameCamera>();
            if (gameCam != null)
            {
                skydome = gameCam.skydome;
            }
        }

        _cam = gameObject.GetComponentInChildren<Camera>();
        _cam.enabled = false;

        // Cached local pose that the shake offsets from, so random jitter never builds up across
        // frames.
        _camLocalPos = _cam.transform.localPosition;
        _camLocalRot = _cam.transform.localRotation;

        if (Camera.main != null)
            _cam.backgroundColor = Camera.main.backgroundColor; 

        CullingVolumeManager volumeManager = Support.FindObjectOfType<CullingVolumeManager>();
        if (volumeManager != null)
        {
            _cullingVolumes = volumeManager.FindVolumesForPosition(_cam.transform.position);
        }
    }

    public void ShutOff()
    {
        // Renderers are touched only if this camera was on. Since Activate shuts the others off
        // before enabling its own volumes, volumes shared between cameras end up enabled.
        if (_cam.enabled && _cullingVolumes != null)
        {
            for (int i = 0; i < _cullingVolumes.Count; i++)
                _cullingVolumes[i].DisableRenderers();
        }
        _cam.enabled = false;
        _target = null;
        _targetCharacter = null;
    }

    void OnTriggerEnter(Collider __other)
    {
        // Only colliders with a rigidbody count, and the CharacterCollider is looked up on the
        // rigidbody's object.
        if (__other.attachedRigidbody == null)
            return;

        CharacterCollider c = __other.attachedRigidbody.GetComponent<CharacterCollider>();
        if (c != null)
        {
            Activate(c.character);
        }
    }

    public void Activate(Character __character)
    {
        foreach(ReplayCamera cam in cameraList)
        {
            if (cam != this)
                cam.ShutOff();
        }

        // Paired with ShutOff, so the volumes are enabled only on the off-to-on change.
        if (!_cam.enabled && _cullingVolumes != null)
        {
            for (int i = 0; i < _cullingVolumes.Count; i++)
                _cullingVolumes[i].EnableRenderers();
        }

        _cam.enabled = true;
        // The pelvis is what both the look-at and the distance checks follow.
        _target = __character.pelvis;
        _targetCharacter = __character;
        _currentCamera = this;

        // Hacky Skydome setup
        skydome.position = _cam.transform.position;
    }

    void LateUpdate()
    {
        if (_target != null)
        {
            // Look at player
            if (followPlayer)
            {
                _cam.transform.LookAt(_target.position, Vector3.up);
                if (followPlayerZoom)
                {
                    float distance = Vector3.Distance(_target.position, _cam.transform.position);

                    // Ws want to zoom so we fit this person and center around him
                    // horizontally (the game is usually a 16/9 game so horizontal fitting more important then vertical fitting)

                    if (distance > 0.100f)
                    {
                        // The half-height to fit is clamped to at least 0.1. Example: height 8 at
                        // distance 8 gives atan2(8,8) = 45°, so the FOV is 90°. Distances of 0.1
                        // or less keep the previous FOV.
                        float tanRef = Mathf.Max(0.1f, followPlayerZoomHeightFromCenter);
                        float refAngle = Mathf.Atan2(tanRef, distance);
                        float refFOV = 2.0f * Mathf.Rad2Deg * refAngle;
                        _cam.camera.fieldOfView = refFOV;
                    }
                }
            }
            else
            {
                // Jiggle:
                if (shake)
                {
                    // Controlled by player speed
                    float distance = Vector3.Distance(_target.position, _cam.transform.position);
                    // InverseLerp clamps to 0..1. Example: distance 5 gives 0.5 and speed 15 gives
                    // 0.5, so damping is 0.25, angles reach ±1.25° and the offset reaches 0.05.
                    float depthDamping = Mathf.InverseLerp(SHAKE_MAX_DISTANCE, 0.0f, distance);
                    float speedDamping = Mathf.InverseLerp(0.0f, SHAKE_MAX_SPEED,_targetCharacter.velocity.magnitude);
                    float damping = depthDamping*speedDamping;
                    float anglePitch  = Random.Range(-SHAKE_MAX_ANGLE, SHAKE_MAX_ANGLE)*damping;
                    float angleHeading = Random.Range(-SHAKE_MAX_ANGLE, SHAKE_MAX_ANGLE) * damping;
                    _cam.transform.localPosition = _camLocalPos + Random.insideUnitSphere * damping * SHAKE_MAX_OFFSET;
                    _cam.transform.localRotation = _camLocalRot * Quaternion.Euler(anglePitch, 0.0f, 0.0f) * Quaternion.Euler(0.0f, angleHeading, 0.0f);
                }
            }

            // Runs only while a target is set, so the listener follows whichever camera is active.
            AudioController.SetPositionAndRotation(_cam.transform);
        }
    }

    public static void SetActiveRecursivelyAll(bool __active)
    {
        foreach (ReplayCamera cam in cameraList)
        {
            // When deactivating, only the current camera's volumes are disabled and the current
            // camera is cleared.
            if (__active == false && _currentCamera == cam)
            {
                _currentCamera = null;
                if (cam._cullingVolumes != null)
                {
                    for (int i = 0; i < cam._cullingVolumes.Count; i++)
                        cam._cullingVolumes[i].DisableRenderers();
                }
            }
    
            // This fires each camera's OnEnable or OnDisable, which keeps its Camera component
            // off.
            cam.gameObject.SetActiveRecursively(__active);
        }
    }

    public static void ActivateClosest(Character __character)
    {
        // Squared distances are enough for finding the minimum, so no square root is taken.
        float closestSquareDistance = float.MaxValue;
        ReplayCamera bestOption = null;

	    Vector3 characterPos = __character.transform.position;

        foreach (ReplayCamera cam in cameraList)
        {
            if(!cam.gameObject.active)
                continue;

            Vector3 diff = characterPos - cam.transform.position;
            if (diff.sqrMagnitude < closestSquareDistance)
            {
                bestOption = cam;
                closestSquareDistance = diff.sqrMagnitude;
            }
        }
    
        if (bestOption != null)
        {
            bestOption.Activate(__character);
        }
    }
}
