/*
 * Draws one sprite as a four-corner quad mesh and animates it by swapping in precomputed per-frame
 * corners and UVs taken from a shared sprite set. Setup creates the mesh and fills every frame's
 * vertices and UVs, applying alignment offsets, snapping and optional low-res halving. UpdateMesh
 * copies the current frame into the shared _vertices and _uvs arrays and writes them to a mesh.
 * While playing, it alternates between _mesh and _mesh2, and per-mesh flags make colour changes
 * reach both. Update advances frame time by speed, handles pause and loop mode, and rewrites the
 * mesh only when the frame index changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExcludeFromHandlerList]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SpriteImage : SpriteSetMaterial {
	public enum VerticalAlignment {
		Bottom,
		Center,
		Top
	}
	public enum HorizontalAlignment {
		Left,
		Center,
		Right
	}

	[Serializable]
	public class Frame {
		public string guid;
		public float time;
		/// <summary>
		/// Setup fills these corners in the order (x0,y0), (x0,y1), (x1,y1), (x1,y0), which matches
		/// the triangle indices 0-1-2 and 2-3-0.
		/// </summary>
		public Vector3[] vertices;
		public Vector2[] uvs;
	}
	public enum LoopMode {
		Repeat,
		Clamp,
		Once
	}
	[Serializable]
	public class Animation {
		public string name = "My Animation";
		public List<Frame> frames = new List<Frame>();
		/// <summary>
		/// Frames per second: Update adds deltaTime times speed to time and floors the result, so
		/// at speed 10, after 0.25 s time is 2.5 and the frame is 2.
		/// </summary>
		public float speed = 10;
		public float time;
		/// <summary>
		/// In Repeat mode this keeps growing past the frame count, and UpdateMesh reduces it modulo
		/// the count.
		/// </summary>
		public int currentFrame;
		public LoopMode loopMode = LoopMode.Repeat;

		public void Reset() {
			time = 0;
			currentFrame = 0;
		}
	}
	[SerializeField]	private bool _downScaleLowRes = false;
	[SerializeField]	private VerticalAlignment _verticalAlignment = VerticalAlignment.Bottom;
	[SerializeField]	private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Left;
	[SerializeField]	private Color _color = Color.white;
	/// <summary>
	/// Each flag marks that the colour changed while the other mesh was displayed, so UpdateMesh
	/// pushes _colors when it next switches to that mesh.
	/// </summary>
	private bool _meshUpdateColor = true;
	private bool _mesh2UpdateColor = true;
	public Color color {
		get { return _color; }
		set {
			// A change is applied only if some channel differs by more than 0.01; smaller changes
			// are ignored.
			if( Mathf.Abs( _color.r - value.r ) > 0.01f 
			   || Mathf.Abs( _color.g - value.g ) > 0.01f 
			   || Mathf.Abs( _color.b - value.b ) > 0.01f
			   || Mathf.Abs( _color.a - value.a ) > 0.01f ) {
				_color = value;
				if( _mesh != null ) {
					if( _colors == null || _colors.Length != 4 ) {
						_colors = new Color[4];
					}
					_colors[0] = _color;
					_colors[1] = _color;
					_colors[2] = _color;
					_colors[3] = _color;
					// In play mode only the mesh on screen gets the colours now, and the other
					// mesh is flagged; in edit mode only _mesh is used.
					if( Application.isPlaying && _currentMesh != null ) {
						_currentMesh.colors = _colors;
						if( _currentMesh == _mesh ) {
							_mesh2UpdateColor = true;
						} else {
							_meshUpdateColor = true;
						}
					} else {
						_mesh.colors = _colors;
					}
				}
			}
		}
	}

	public bool downScaleLowRes {
		get {
			return _downScaleLowRes;
		}
		set {
			if( _downScaleLowRes != value ) {
				_downScaleLowRes = value;
				// Alignment and scale feed into frame geometry, so Setup(false) rebuilds every
				// frame while keeping the existing mesh.
				Setup();
			}
		}
    }

	public VerticalAlignment verticalAlignment {
		get {
			return _verticalAlignment;
		}
		set {
			if( value != _verticalAlignment ) {
				_verticalAlignment = value;
				Setup();
			}
		}
	}

	public HorizontalAlignment horizontalAlignment {
		get {
			return _horizontalAlignment;
		}
		set {
			if( value != _horizontalAlignment ) {
				_horizontalAlignment = value;
				Setup();
			}
		}
	}

	[SerializeField]	private Vector3[] _vertices;
	[SerializeField]	private Vector2[] _uvs;
	[SerializeField]	private Color[] _colors;

	[SerializeField]	private Mesh _mesh;
	private Mesh _mesh2;
	private MeshFilter _mf;

	private Mesh _currentMesh;

	[SerializeField]
	private Rect _spriteRect;
	public Rect spriteRect {
		get {
			return _spriteRect;
		}
	}

	public List<Animation> animations = new List<Animation>();
	/// <summary>
	/// Seconds of pause left; Update counts it down and skips animation while it is positive.
	/// </summary>
	public float paused = 0f;

	[SerializeField]
	private int _currentAnimation = 0;

	public int currentAnimation {
		get {
			return _currentAnimation;
		}
		set {
			int i = value;
			// Out-of-range indices and the already-current index are ignored; a real switch
			// restarts the new animation at frame 0.
			if( i != _currentAnimation && i >= 0 && i < animations.Count ) {
				_currentAnimation = i;
				animations[_currentAnimation].Reset();
				UpdateMesh();
			}
		}
	}

	public string currentAnimationByName {
		get {
			if( _currentAnimation < 0 || _currentAnimation >= animations.Count ) {
				return null;
			}
			return animations[_currentAnimation].name;
		}
		set {
			// Picking the current name again does not reset it; an unknown name leaves everything
			// unchanged.
			if( _currentAnimation >= 0 && _currentAnimation < animations.Count && animations[_currentAnimation].name == value ) {
				return;
			}
			for( int i = 0; i < animations.Count; i++ ) {
				if( animations[i].name == value ) {
					currentAnimation = i;
					UpdateMesh();
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// When no animation has more than one frame, the component is disabled so Update never runs;
	/// Play turns it back on.
	/// </summary>
	public override void Awake() {
		base.Awake();
		bool hasAnims = false;
		for( int i = 0; i < animations.Count; i++ ) {
			if( animations[i].frames.Count > 1 ) {
				hasAnims = true;
			}
		}
		if( !hasAnims ) {
			enabled = false;
		}
		Setup();
	}

	/// <summary>
	/// Both meshes are created at runtime by this component, so they are destroyed with it.
	/// </summary>
	void OnDestroy() {
		if( _mesh != null ) {
			GameObject.Destroy( _mesh );
			_mesh = null;
		}
		if( _mesh2 != null ) {
			GameObject.Destroy( _mesh2 );
			_mesh2 = null;
		}
	}

	[SpriteSetUpdateCallback]
	public void Setup() {
		Setup( false );
	}

	/// <summary>
	/// Looks for another SpriteImage whose MeshFilter shares this _mesh; if one exists, it drops
	/// the reference so the next Setup builds a separate mesh, and returns false.
	/// </summary>
	public bool Validate() {
		SpriteImage[] ims = Resources.FindObjectsOfTypeAll( typeof( SpriteImage ) ) as SpriteImage[];
		for( int i = 0; i < ims.Length; i++ ) {
			if( ims[i] == this ) {
				continue;
			}
			MeshFilter mf = ims[i].GetComponent<MeshFilter>();
			if( mf != null ) {
				if( mf.sharedMesh == _mesh ) {
					_mesh = null;
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// With __clearMesh, the existing mesh is cleared and rebuilt instead of reused; frame data is
	/// recomputed in either case.
	/// </summary>
	public void Setup( bool __clearMesh ) {
		if( _mesh == null || __clearMesh ) {

			if( _mesh != null ) {
				_mesh.Clear();
			} else {
				_mesh = new Mesh();
			}

			_vertices = new Vector3[4];
			_uvs = new Vector2[4];
			_colors = new Color[4];
		
			_vertices[0] = new Vector3( 0, 0, 0 );
			_vertices[1] = new Vector3( 0, 0, 0 );
			_vertices[2] = new Vector3( 0, 0, 0 );
			_vertices[3] = new Vector3( 0, 0, 0 );
	
			_uvs[0] = new Vector2( 0, 0 );
			_uvs[1] = new Vector2( 0, 1 );
			_uvs[2] = new Vector2( 1, 1 );
			_uvs[3] = new Vector2( 1, 0 );
	
			_colors[0] = _color;
			_colors[1] = _color;
			_colors[2] = _color;
			_colors[3] = _color;

			// Two triangles, 0-1-2 and 2-3-0, cover the quad.
			int[] triangles = new int[6];
			triangles[0] = 0;
			triangles[1] = 1;
			triangles[2] = 2;
			triangles[3] = 2;
			triangles[4] = 3;
			triangles[5] = 0;

			_mesh.vertices = _vertices;
			_mesh.uv = _uvs;
			_mesh.colors = _colors;
			_mesh.triangles = triangles;

		}

		if( animations != null ) {
			// A sprite set with sprites but no animations gets a default single-frame animation
			// that uses the first sprite.
			if( spriteSet != null && spriteSet.sprites != null && spriteSet.sprites.Count > 0 && animations.Count == 0 ) {
				Animation anim = new Animation();
				Frame frame = new Frame();
				frame.guid = spriteSet.sprites[0].guid;
				anim.frames.Add( frame );
				animations.Add( anim );
			}
			for( int i = 0; i < animations.Count; i++ ) {
				Animation anim = animations[i];
				for( int j = 0; j < anim.frames.Count; j++ ) {
					Frame frame = anim.frames[j];
					if( spriteSet == null ) {
						Debug.LogError( Support.BuildFullName( transform, "/" ) + " does not have a SpriteSet assigned!" );
						// This break leaves only the frame loop, so the error is logged once for
						// each animation that has frames.
						break;
					}
					SpriteSet.Sprite s = spriteSet.FindByGUID( frame.guid );
					frame.vertices = new Vector3[4];
					frame.uvs = new Vector2[4];
					// An unknown GUID leaves all four corners at zero, so that frame draws nothing
					// visible.
					if( s == null ) {
						Debug.Log( "Please assign valid GUID for frame " + j + " in animation " + i + ": " + frame.guid, gameObject );
					} else {
						float yoffset = 0;
						float xoffset = 0;
						// Offsets shift the quad so the anchor sits at the chosen edge: Center
						// moves it by half the source size and Top or Right by the full size. For
						// example, a height of 30 with Center gives -15.
						switch( _verticalAlignment ) {
						case VerticalAlignment.Center:
							yoffset = -s.sourcePixelSize.y * 0.5f;
							break;
						case VerticalAlignment.Top:
							yoffset = -s.sourcePixelSize.y;
							break;
						}
						switch( _horizontalAlignment ) {
						case HorizontalAlignment.Center:
							xoffset = -s.sourcePixelSize.x * 0.5f;
							break;
						case HorizontalAlignment.Right:
							xoffset = -s.sourcePixelSize.x;
							break;
						}

						// lowResPlayers is a bitmask indexed by the player type; for a flagged
						// player, sprites larger than 2 pixels pass a step of 2 to Support.Snap
						// instead of 1.
						if( ( spriteSet.lowResPlayers & 1 << (int)PlayerInfo.playerType ) != 0 ) {
							yoffset = Support.Snap( yoffset, s.pixelSize.y > 2 ? 2 : 1 );
							xoffset = Support.Snap( xoffset, s.pixelSize.x > 2 ? 2 : 1 );
						} else {
							yoffset = Support.Snap( yoffset, 1 );
							xoffset = Support.Snap( xoffset, 1 );
						}

						// Padding places the drawn pixel area inside the sprite's full source
						// size.
						float x0 = s.padding.x;
						float x1 = x0 + s.pixelSize.x;
						float y0 = s.padding.y;
						float y1 = y0 + s.pixelSize.y;

						// spriteRect comes only from the first frame of the first animation, and
						// it is taken before low-res halving.
						if( i == 0 && j == 0 ) {
							_spriteRect.xMin = x0 + xoffset;
							_spriteRect.yMin = y0 + yoffset;
							_spriteRect.xMax = x1 + xoffset;
							_spriteRect.yMax = y1 + yoffset;
						}

						// Both edges, padding included, and the offsets are halved.
						if( downScaleLowRes && spriteSet.isLowResMode ) {
							x0 *= 0.5f;
							y0 *= 0.5f;
							x1 *= 0.5f;
							y1 *= 0.5f;
							yoffset *= 0.5f;
							xoffset *= 0.5f;
						} 

						frame.vertices[0] = new Vector3( x0 + xoffset, y0 + yoffset, 0 );
						frame.vertices[1] = new Vector3( x0 + xoffset, y1 + yoffset, 0 );
						frame.vertices[2] = new Vector3( x1 + xoffset, y1 + yoffset, 0 );
						frame.vertices[3] = new Vector3( x1 + xoffset, y0 + yoffset, 0 );

						Rect r = s.source;
						frame.uvs[0] = new Vector2( r.x, r.y );
						frame.uvs[1] = new Vector2( r.x, r.y + r.height );
						frame.uvs[2] = new Vector2( r.x + r.width, r.y + r.height );
						frame.uvs[3] = new Vector2( r.x + r.width, r.y );
					}
				}
			}
			// If the stored index is out of range after the rebuild, it falls back to 0.
			if( _currentAnimation < 0 || _currentAnimation >= animations.Count ) {
				_currentAnimation = 0;
			}
		}
		_mf = GetComponent<MeshFilter>();
		// Setup always puts _mesh back on the MeshFilter, so play-mode alternation starts again
		// from _mesh.
		_currentMesh = _mesh;
		_mf.sharedMesh = _currentMesh;
		UpdateMesh();
	}

	private void UpdateMesh() {
		if( animations == null || _currentAnimation < 0 || _currentAnimation >= animations.Count ) {
			return;
		}
		Animation anim = animations[_currentAnimation];
		if( anim.frames.Count > 0 ) {
			// The modulo keeps Repeat cycling: with 5 frames, currentFrame 12 shows frame 2.
			Frame frame = anim.frames[anim.currentFrame % anim.frames.Count];
			for( int i = 0; i < 4; i++ ) {
				_vertices[i] = frame.vertices[i];	
				_uvs[i] = frame.uvs[i];
			}

			if( !Application.isPlaying ) {
				_currentMesh.vertices = _vertices;
				_currentMesh.uv = _uvs;
				_currentMesh.RecalculateBounds();
			} else {
				// Each play-mode call swaps meshes: after _mesh2, or with no current mesh, it uses
				// _mesh; otherwise it uses _mesh2, which is created on first use from the current
				// arrays and _mesh's triangles.
				if( _currentMesh == null || _currentMesh == _mesh2 ) {
					_currentMesh = _mesh;
					if( _meshUpdateColor ) {
						_currentMesh.colors = _colors;
						_meshUpdateColor = false;
					}
				} else {
					if( _mesh2 == null ) {
						_mesh2 = new Mesh();

						_mesh2.vertices = _vertices;
						_mesh2.uv = _uvs;
						_mesh2.colors = _colors;
						_mesh2.triangles = _mesh.triangles;
					}
					_currentMesh = _mesh2;
					if( _mesh2UpdateColor ) {
						_currentMesh.colors = _colors;
						_mesh2UpdateColor = false;
					}
				}
				_currentMesh.vertices = _vertices;
				_currentMesh.uv = _uvs;
				_currentMesh.RecalculateBounds();
				if( _mf != null ) {
					_mf.sharedMesh = _currentMesh;
				} else {
					Debug.LogWarning( "No MeshFilter stored on spriteimage", this.gameObject );
				}
			}
		}
	}
	
	protected void Update() {
		float extra = Time.deltaTime;
		// Any overshoot past zero is carried into the animation as extra time. For example, with
		// 0.01 s of pause left and a delta of 0.016, only 0.006 s advances the frames.
		if( paused > 0 ) {
			paused -= Time.deltaTime;
			if( paused <= 0 ) {
				extra = -paused;
			} else {
				return;
			}
		}
		if( _currentAnimation >= 0 && _currentAnimation < animations.Count ) {
			Animation anim = animations[_currentAnimation];
			anim.time += extra * anim.speed;
			int lastFrame = anim.currentFrame;
			// The frame is the floor of the accumulated time; Repeat leaves it unbounded and
			// relies on the modulo in UpdateMesh.
			anim.currentFrame = Mathf.FloorToInt( anim.time );
			switch( anim.loopMode ) {
			case LoopMode.Repeat:
				break;
			case LoopMode.Clamp:
				// Clamp holds the last frame while time keeps accumulating.
				anim.currentFrame = Mathf.Min( anim.currentFrame, anim.frames.Count - 1 );
				break;
			case LoopMode.Once:
				// Once stops on the last frame and disables the component, so updates stop until
				// Play enables it again.
				if( anim.currentFrame >= anim.frames.Count - 1 ) {
					anim.currentFrame = anim.frames.Count - 1;
					enabled = false;
				}
				break;
			}
			// The mesh is rewritten only when the frame index actually changes.
			if( lastFrame != anim.currentFrame ) {
				UpdateMesh();
			}
		}
	}

	public void SetFrame( int __frame ) {
		SetFrame( __frame, true );
	}

	public void SetFrame( int __frame, bool __wrap ) {
		if( _currentAnimation >= 0 && _currentAnimation < animations.Count ) {
			Animation anim = animations[_currentAnimation];
			// With wrapping, the index is the remainder after dividing by the frame count (7 of 5
			// gives 2); without it, the index is clamped to the last frame.
			int newFrame = __wrap ? __frame % anim.frames.Count : Mathf.Min( __frame, anim.frames.Count - 1 );
			if( anim.currentFrame != newFrame ) {
				anim.currentFrame = newFrame;
				UpdateMesh();
			}
		}
	}

	public void SetFrame( string __animation, int __frame, bool __wrap ) {
		// If the name is not found, the frame is set on whichever animation is already current.
		currentAnimationByName = __animation;
		SetFrame( __frame, __wrap );
	}

	public void SetFrame( string __animation, int __frame ) {
		currentAnimationByName = __animation;
		SetFrame( __frame );
	}

	public void SetFrame( int __animationIndex, int __frame, bool __wrap ) {
		currentAnimation = __animationIndex;
		SetFrame( __frame, __wrap );
	}

	public void SetFrame( int __animationIndex, int __frame ) {
		currentAnimation = __animationIndex;
		SetFrame( __frame );
	}

	public void Play( string __animation ) {
		for( int i = 0; i < animations.Count; i++ ) {
			Animation animation = animations[i];
			if( animation.name == __animation ) {
				currentAnimation = i;
				// This explicit Reset restarts the animation even when it is already current,
				// because the setter resets only on a change of index.
				animation.Reset();
				UpdateMesh();
				if( animation.frames.Count > 0 ) {
					enabled = true;
				}
				break;
			}
		}
	}

	public override void OnGameViewPresetChanged( int __width, int __height ) {
		base.OnGameViewPresetChanged( __width, __height );
		// The component, mesh and filter are marked HideAndDontSave only while Setup runs, and
		// their flags go back to None afterwards.
		hideFlags = HideFlags.HideAndDontSave;
		if( _mesh != null ) {
			_mesh.hideFlags = HideFlags.HideAndDontSave;
		}
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		meshFilter.hideFlags = HideFlags.HideAndDontSave;
		Setup();
		meshFilter.hideFlags = HideFlags.None;
		if( _mesh != null ) {
			_mesh.hideFlags = HideFlags.None;
		}
		hideFlags = HideFlags.None;
	}

	public override void OnSpriteSetChanged() {
		// Frame geometry is rebuilt from the new sprite set, but the existing mesh is kept.
		Setup( false );
	}
}
