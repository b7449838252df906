/*
 * A chase camera follows a target character. FixedUpdate eases a goal point behind and above the
 * target's rigidbody into _pos, scaling distance and field of view with track speed, and keeps the
 * previous sample in _prevPos. LateUpdate interpolates between those two samples, aims at the
 * target with a roll taken from the target's up vector, and adds shake after hard landings. While
 * no target is set, LateUpdate records the camera's own motion. When a target is set again, the
 * first second blends from that recorded cutscene motion into the follow view.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
	const float LERP_SPEED_AIRBORNE = 10.0f;
	const float LERP_SPEED = 10.0f;
	const float LOOKAT_OFFSET = 1.0f;
	const float MAX_HEIGHT_AIRBORNE = 5.0f;
	const float MAX_HEIGHT = 5.0f;
	const float MAX_FOV = 90.0f;
	const float MIN_FOV = 70.0f;
	const float CUTSCENE_FOV = 34.5f;
	const float MAX_TILT_ANGLE = 25.0f;
	const float CAM_MIN_DISTANCE = -1.0f;
	const float CAM_MAX_DISTANCE = 1.0f;
	const float CAM_HEIGHT = 1.0f;
	const float CAM_HEIGHT_UPSIDE_DOWN = -3.0f;
	const float CAM_START_DELAY = 2.0f;
	const float CAM_SHAKE_FALLOFF_SPEED = 2.0f;
	const float CAM_MIN_SPEED_KMH = 50.0f;
	const float CAM_MAX_SPEED_KMH = 150.0f;

	public Transform skydome;
	public Character target;

	Vector3 _pos;
	Vector3 _prevPos;
	float _targetFOV;
	Rigidbody _targetRigidbody;
	Vector3 _startPos;
	Quaternion _startRot;
	float _startFOV;
	float _delay;
	float _shakeWeight;

	Vector3 _cutscenePrevPos;
	Vector3 _cutsceneVelocity;
	Quaternion _cutsceneRotation;
	float _cutsceneReferenceTime;

	void OnEnable()
	{
		EventDispatcher.AddHandler("CharacterHardLand", OnCharacterHardLand);
		EventDispatcher.AddHandler("CharacterRespawned", OnCharacterRespawned);
	}

	void OnDisable()
	{
		EventDispatcher.RemoveHandler("CharacterHardLand", OnCharacterHardLand);
		EventDispatcher.RemoveHandler("CharacterRespawned", OnCharacterRespawned);
	}

	/// <summary>
	/// Restores the pose and field of view captured in Awake, and holds FixedUpdate still for
	/// CAM_START_DELAY seconds.
	/// </summary>
	void DoReset()
	{
		_pos = _startPos;
		_prevPos = _pos;

		transform.position = _startPos;
		transform.rotation = _startRot;

		camera.fieldOfView = _startFOV;
		_targetFOV = _startFOV;
		_delay = CAM_START_DELAY;
	}

	public void ResetFOV()
	{
		camera.fieldOfView = _startFOV;
	}

	void OnCharacterHardLand(string __event, object __param)
	{
		_shakeWeight = 1.0f;
	}

	void OnCharacterRespawned(string __event, object __param)
	{
		Character character = __param as Character;
		if (target != null && character == target)
		{
			SnapToTarget();
		}
	}

	public void SetTarget(Character __target)
	{
		SetTarget(__target, true);
	}

	public void SetTarget(Character __target, bool __doReset)
	{
		target = __target;
		if (target != null)
		{
			// FixedUpdate places the camera from this rigidbody's transform, while LateUpdate aims
			// at target.transform.
			_targetRigidbody = target.collisionProxy.rigidbody;
		}

		if (__doReset)
		{
			DoReset();
		}
	}

	public void ReleaseTarget()
	{
		target = null;
		_targetRigidbody = null;
	}

	/// <summary>
	/// Unlike FixedUpdate, the offset here is CAM_HEIGHT both horizontally and vertically. Setting
	/// _cutsceneReferenceTime to 1 skips the cutscene blend in LateUpdate.
	/// </summary>
	public void SnapToTarget()
	{
		if (target != null)
		{
			Vector3 p1 = target.transform.TransformPoint(Vector3.up);
			Vector3 d1 = -target.transform.forward;
			d1.y = 0.0f;
			if (d1.sqrMagnitude > 0.0001f)
			{
				d1.Normalize();
				d1 *= CAM_HEIGHT;
				d1.y = CAM_HEIGHT;
			}

			_pos = p1 + d1;
			_prevPos = _pos;
			transform.position = _pos;

			_cutsceneReferenceTime = 1.0f;
		}
	}

	void Awake()
	{
		_startPos = transform.position;
		_startRot = transform.rotation;
		_startFOV = camera.fieldOfView;
	}

	/// <summary>
	/// Syncs both samples to the transform, so LateUpdate interpolation does not pull the camera
	/// back to stale positions.
	/// </summary>
	public void SetCurrentPosition()
	{
		_pos = transform.position;
		_prevPos = _pos;
	}

	void FixedUpdate()
	{
		if (target == null) return;

		if (_delay > 0.0f)
		{
			_delay -= Time.deltaTime;
			return;
		}

		_prevPos = _pos;
		
		if (target.alive == true && target.paused == false)
		{
			// Multiplying by 3.6 converts m/s to km/h. For example, 100 km/h gives factor 0.5, a
			// field of view of 80 and a distance of 0. Above 100 km/h the distance turns negative,
			// which puts the offset ahead of the rigidbody.
			float factor = Mathf.InverseLerp(CAM_MIN_SPEED_KMH, CAM_MAX_SPEED_KMH, target.trackSpeed*3.6f);
			float targetFOV = Mathf.Lerp(MIN_FOV, MAX_FOV, factor);
			float distance = Mathf.Lerp(CAM_MAX_DISTANCE, CAM_MIN_DISTANCE, factor);

			Vector3 p1 = _targetRigidbody.transform.TransformPoint(Vector3.up);
			Vector3 d1 = -_targetRigidbody.transform.forward;
			d1.y = 0.0f;
			// When the rigidbody points nearly straight up or down, normalizing is skipped and the
			// goal is just one unit above it.
			if (d1.sqrMagnitude > 0.0001f)
			{
				d1.Normalize();
				d1 *= distance;
				d1.y = CAM_HEIGHT;
			}

			Vector3 tp = p1 + d1;
			float maxHeight = target.airborne ? MAX_HEIGHT_AIRBORNE : MAX_HEIGHT;
            // The assignments set world height directly rather than relative to the target.
            if (Vector3.Angle(target.up, Vector3.up) > 110.0f)
				tp.y = CAM_HEIGHT_UPSIDE_DOWN;
			else
            	tp.y = Mathf.Min(tp.y, maxHeight);

			float speed = target.airborne ? LERP_SPEED_AIRBORNE : LERP_SPEED;
			// At a 0.02 s fixed step and speed 10, this closes 20% of the remaining gap each step.
			_pos = Vector3.Lerp(_pos, tp, Time.deltaTime*speed);

			_targetFOV = target.airborne ? MAX_FOV : targetFOV;

			camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, _targetFOV, Time.deltaTime*3.0f);
		}
	}

	void LateUpdate()
	{
		if (target != null)
		{
			if (target.paused == false)
			{
				_cutsceneReferenceTime += Time.deltaTime;

				// This is the fraction of a fixed step elapsed since the last physics update. For
				// example, 0.01 s into a 0.02 s step gives 0.5, which smooths motion between
				// FixedUpdate samples.
				float factor = (Time.time-Time.fixedTime) / Time.fixedDeltaTime;
				Vector3 fp = Vector3.Lerp(_prevPos, _pos, factor);
				transform.position = fp;

				Vector3 offset = Vector3.up*LOOKAT_OFFSET;
				offset += Random.insideUnitSphere*0.1f*_shakeWeight;
				Vector3 p2 = target.transform.position + offset;

				Vector3 up = target.transform.up;
				Vector3 lookAtDirection = p2 - transform.position;

				float angle = Vector3.Angle(Vector3.up, up);
				Vector3 axis = Vector3.Cross(Vector3.up, up);

				float direction = Vector3.Dot(axis.normalized, lookAtDirection.normalized);
				// Roll grows linearly up to a target tilt of 90 degrees. At 45 degrees with
				// direction 1, the roll is 12.5 degrees.
				float tiltFactor = Mathf.InverseLerp(0.0f, MAX_FOV, angle);
				float angleOffset = tiltFactor*direction*MAX_TILT_ANGLE;

				Vector3 adjustedUp = Quaternion.AngleAxis(angleOffset, lookAtDirection)*Vector3.up;
				
				transform.LookAt(p2, adjustedUp);

				// The weight w falls from 1 to 0 over one second. Meanwhile p3 extrapolates the
				// recorded cutscene velocity.
				if (_cutsceneReferenceTime < 1.0f)
				{
					Vector3 p3 = _cutscenePrevPos + _cutsceneVelocity*_cutsceneReferenceTime;
					float w = 1.0f - _cutsceneReferenceTime;
					transform.position = Vector3.Lerp(transform.position, p3, w);
					transform.rotation = Quaternion.Lerp(transform.rotation, _cutsceneRotation, w);
					camera.fieldOfView = Mathf.Lerp(_targetFOV, CUTSCENE_FOV, w);
				}
			}
		}
		else
		{
			// With no target, the camera is driven elsewhere, so its motion is sampled here for
			// the blend later.
			_cutsceneVelocity = (transform.position-_cutscenePrevPos)/Time.deltaTime;
			_cutscenePrevPos = transform.position;
			_cutsceneRotation = transform.rotation;
			_cutsceneReferenceTime = 0.0f;
			_prevPos = _pos = _cutscenePrevPos;
			camera.fieldOfView = CUTSCENE_FOV;
		}

		if (camera.enabled == true)
		{
			skydome.position = transform.position;
			AudioController.SetPositionAndRotation(transform);
		}

		// Shake decays from 1 to 0 in half a second.
		_shakeWeight = Mathf.Max(_shakeWeight-Time.deltaTime*CAM_SHAKE_FALLOFF_SPEED, 0.0f);
	}

	public void TurnOff()
	{
		camera.enabled = false;
		enabled = false;
	}

	public void TurnOn()
	{
		camera.gameObject.active = true;
		camera.enabled = true;
		enabled = true;
	}
}
