/*
 * Places the object in its parent's local space at a screen edge, the centre, or a preset for a
 * given resolution, using the screen size passed to UpdatePosition, and also sets its scale. Each
 * axis is chosen on its own. For example, Right with Center on a 960x640 screen gives (960, 320).
 */
using UnityEngine;

[ExcludeFromHandlerList]
public class ScreenAnchor : MonoBehaviour {
	
	public enum HorizontalAnchor {
		Left,
		Center,
		Right,
		Custom
	}
	
	public enum VerticalAnchor {
		Bottom,
		Center,
		Top,
		Custom
	}
	
	[System.Serializable]
	public class AnchorScreenResolutionData {
		public int width;
		public int height;
		public float x;
		public float y;
		public AnchorScreenResolutionData(int __w, int __h, float __x, float __y){
			width = __w;
			height = __h;
			x = __x;
			y = __y;	
		}
	}

	public	HorizontalAnchor	horizontalAnchor;
	public	VerticalAnchor		verticalAnchor;
	public  bool				neverDownScale;
	
	/// <summary>
	/// Custom positions are matched on exact width and height. A screen size not in the list leaves
	/// that axis's current value unchanged.
	/// </summary>
	public 	AnchorScreenResolutionData[] AnchorScreenResolution = new AnchorScreenResolutionData[]{
		new AnchorScreenResolutionData(1024,768,512f,384f),
		new AnchorScreenResolutionData(960,  640,480f,320f),
		new AnchorScreenResolutionData(480,  320,240f,160f),
		new AnchorScreenResolutionData(544,  408,272f,204f),
	};
	
	public void UpdatePosition (int __screenWidth, int __screenHeight) {
		// DontSave is set while the transform is rewritten and cleared at the end.
		this.transform.hideFlags = HideFlags.DontSave;
		
		Vector3 currPos = transform.localPosition;
		
		switch ( horizontalAnchor ) {
		case HorizontalAnchor.Left:
			currPos.x = 0;
			break;
		case HorizontalAnchor.Center:
			// Floor keeps the centre on a whole unit; for example, width 1023 gives 511.
			currPos.x = Mathf.Floor(__screenWidth/2.0f);
			break;
		case HorizontalAnchor.Right:
			currPos.x = __screenWidth;
			break;
		case HorizontalAnchor.Custom:
			
			AnchorScreenResolutionData custom = GetCustom(__screenWidth, __screenHeight);
			
			if (custom != null)
			{
				Debug.Log(custom.width);
				currPos.x = custom.x;	
			}
			break;
		}
		
		switch ( verticalAnchor ) {
		case VerticalAnchor.Bottom:
			currPos.y = 0;
			break;
		case VerticalAnchor.Center:
			currPos.y = Mathf.Floor(__screenHeight/2.0f);
			break;
		case VerticalAnchor.Top:
			currPos.y = __screenHeight;
			break;
		case VerticalAnchor.Custom:
			
			AnchorScreenResolutionData custom = GetCustom(__screenWidth, __screenHeight);
			
			if (custom != null)
			{
				currPos.y = custom.y;	
			}

			break;
		}
		
		// The scale is halved only under a low-res SpriteCamera when GetComponentInParents finds
		// no ScreenAnchor and neverDownScale is off. Every other case sets the scale to 1.
		SpriteCamera spritecam = Support.GetComponentInParents<SpriteCamera>(gameObject);
		ScreenAnchor ignore_parent = Support.GetComponentInParents<ScreenAnchor>(gameObject);
		if ( ignore_parent == null && spritecam != null && spritecam.isLowRes && !neverDownScale ) {
			transform.localScale = new Vector3(0.5f,0.5f,0.5f);
		} else {
			transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		}
		
		transform.localPosition = currPos;
		
		this.transform.hideFlags = HideFlags.None; // show settings so we can update position of children
	}
	
	private AnchorScreenResolutionData GetCustom(int __width, int __height)
	{
		// Returns the first entry that matches both dimensions, or null.
		for (int v = 0; v < AnchorScreenResolution.Length ; ++v) {
			
			if (__width == AnchorScreenResolution[v].width && __height == AnchorScreenResolution[v].height) {
				return AnchorScreenResolution[v];	
			}

		}
		return null;
	}
	
	/// <summary>
	/// Draws a cross and a 20-unit box at the anchor.
	/// </summary>
	protected void OnDrawGizmos () {
		Gizmos.color = Color.magenta;
		Gizmos.DrawLine(transform.position-Vector3.up*10,transform.position+Vector3.up*10);
		Gizmos.DrawLine(transform.position-Vector3.right*10,transform.position+Vector3.right*10);
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(transform.position, Vector3.one*20);
	}
}
