/*
 * Base component that points a MeshRenderer at its sprite set's translucent material. Awake, a
 * sprite-set change and a game-view preset change each reapply it, and subclasses react through
 * OnSpriteSetChanged.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[ExcludeFromHandlerList]
public class SpriteSetMaterial : MonoBehaviour
{
	[SerializeField]
	private SpriteSet _spriteSet;

	public SpriteSet spriteSet
	{
		get
		{
			return this._spriteSet;
		}
		set
		{
			// Null is ignored, so the set cannot be cleared through this property; the subclass
			// hook runs before the renderer is updated.
			if (value != null && value != this._spriteSet)
			{
				this._spriteSet = value;
				this.OnSpriteSetChanged();
				this.UpdateRenderer();
			}
		}
	}

	public void UpdateRenderer()
	{
		if (this.spriteSet != null)
		{
			this.renderer.hideFlags = HideFlags.DontSave;
			this.renderer.sharedMaterial = this.spriteSet.translucentMaterial;
			this.renderer.hideFlags = HideFlags.None;
		}
	}

	public virtual void OnGameViewPresetChanged(int __width, int __height)
	{
		// Texture choices on the set's materials are refreshed before the material is reassigned,
		// so a low-res switch takes effect.
		if (this.spriteSet != null)
		{
			this.spriteSet.UpdateMaterials();
		}
		this.UpdateRenderer();
	}

	public virtual void Awake()
	{
		this.UpdateRenderer();
	}

	public virtual void OnSpriteSetChanged()
	{
	}
}
