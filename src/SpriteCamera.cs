/*
 * Gives an orthographic camera a projection of one world unit per virtual pixel and repositions
 * the anchor components beneath it. At Start and on a game-view preset change, it converts the
 * screen size through PlayerInfo.screenToVirtual, rebuilds the projection and updates
 * ScreenAnchor, then FlexibleAnchor, children before raising onAnchorsUpdated. It can also rebuild
 * the projection every frame and report children not on whole-unit positions.
 */
using UnityEngine;
using System.Collections.Generic;

[ExcludeFromHandlerList]
[ExecuteInEditMode]
public class SpriteCamera : MonoBehaviour {
	/// <summary>
	/// In this class, used only by the editor gizmo.
	/// </summary>
	public int		width = 480;
	public int		height = 320;
	public bool		updateEachFrame = false;
	/// <summary>
	/// Bit mask indexed by player type; see isLowRes.
	/// </summary>
	public int		lowResPlayers = 0;

	private Matrix4x4	_proj;

	public	event System.Action<SpriteCamera>	onAnchorsUpdated;

	public void Start() {
		if (!camera.isOrthoGraphic) {
			Debug.LogWarning("SpriteCamera needs to be orthographic!");
			camera.isOrthoGraphic = true;
		}

		int	screenWidth = Screen.width;
		int	screenHeight = Screen.height;

		PlayerInfo.screenToVirtual(ref screenWidth, ref screenHeight);

		UpdateProjection(screenWidth, screenHeight);
		UpdateAnchors(screenWidth, screenHeight);
	}

	/// <summary>
	/// Inactive children are included. ScreenAnchors get the virtual size first, then
	/// FlexibleAnchors run in ascending priority order.
	/// </summary>
	private	void	UpdateAnchors(int __width, int __height) {
		ScreenAnchor[]	screens = gameObject.GetComponentsInChildren<ScreenAnchor>(true);
		for (int i=0; i<screens.Length; ++i) {
			screens[i].UpdatePosition(__width, __height);
		}

		List<FlexibleAnchor> flexs = new List<FlexibleAnchor>(gameObject.GetComponentsInChildren<FlexibleAnchor>(true));
		flexs.Sort((FlexibleAnchor a, FlexibleAnchor b) => {
			return a.priority.CompareTo(b.priority);
		});
		for (int i=0; i<flexs.Count; ++i) {
			flexs[i].UpdatePosition();
		}

		if (onAnchorsUpdated != null) {
			onAnchorsUpdated(this);
		}
	}

	private	void	OnGameViewPresetChanged(int __width, int __height) {
		PlayerInfo.screenToVirtual(ref __width, ref __height);

		UpdateProjection(__width, __height);
		UpdateAnchors(__width, __height);
	}

	private void	OnGameViewPresetCallbackComplete() {
		ValidateChildren(transform, transform, null);
	}

	public	void	UpdateAnchors() {
		int	screenWidth = Screen.width;
		int	screenHeight = Screen.height;

		PlayerInfo.screenToVirtual(ref screenWidth, ref screenHeight);

		UpdateAnchors(screenWidth, screenHeight);
	}

	/// <summary>
	/// The origin sits at the bottom-left. On Windows platforms the view shifts by half a pixel:
	/// 480x320 gives left 0.5, right 480.5, bottom -0.5 and top 319.5.
	/// </summary>
	public void		UpdateProjection(int __screenWidth, int __screenHeight) {
		float offsetX = 0;
		float offsetY = 0;
		if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.XBOX360) {
			offsetX = 0.5f;
			offsetY = -0.5f;
		}

		_proj = Matrix4x4.Ortho(offsetX, __screenWidth + offsetX, offsetY, __screenHeight + offsetY, camera.near, camera.far);
		camera.projectionMatrix = _proj;
	}

	public	bool	isLowRes {
		get {
			// The shift binds tighter than the AND. Player type 2 with mask 5 gives 4 & 5 = 4, so
			// the result is true.
			return (1<<(int)PlayerInfo.playerType & lowResPlayers) != 0;
		}
	}

	/// <summary>
	/// Recursive. A tagged child is skipped together with its whole subtree. Positions are taken
	/// relative to __root, and more than 0.1 off the SnapRound result in x or y counts as
	/// unaligned. With a null list, each case is logged instead of collected.
	/// </summary>
	public void		ValidateChildren(Transform __root, Transform __parent, List<Transform> __unaligned) {
		foreach (Transform child in __parent) {
			if (child.CompareTag("NotPixelAligned")) continue;
	
			Vector3	roundPos = __root.InverseTransformPoint(child.position);
			Vector3	snappedPos = Support.SnapRound(roundPos, 1.0f, 1.0f, 0.0f);

			Vector3 diff = roundPos - snappedPos;
			if (Mathf.Abs(diff.x) > 0.1f || Mathf.Abs(diff.y) > 0.1f) {
				if (__unaligned == null) {
					Debug.LogError("Object not pixel aligned: " + Support.BuildFullName(child, "/") + " Tag with 'NotPixelAligned' if this is intentional.", child.gameObject);
				} else {
					__unaligned.Add(child);
				}
			}
	
			ValidateChildren(__root, child, __unaligned);
		}// foreach
	}

	/// <summary>
	/// Only the projection is refreshed here; anchors are not.
	/// </summary>
	protected	void	Update() {
		if (updateEachFrame) {
			int	screenWidth = Screen.width;
			int	screenHeight = Screen.height;

			PlayerInfo.screenToVirtual(ref screenWidth, ref screenHeight);

			UpdateProjection(screenWidth, screenHeight);
		}
	}

	protected void	OnDrawGizmos() {
		float	range = camera.farClipPlane - camera.nearClipPlane;
		// The box is centred between the clip planes and spans the full clip range in depth.
		float	z = (camera.farClipPlane - range / 2);
		Gizmos.color = Color.red;
		Vector3	scale = new Vector3(width, height, range);
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(new Vector3(scale.x*0.5f ,scale.y*0.5f, z), scale);
	}
}
