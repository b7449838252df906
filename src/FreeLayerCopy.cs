/*
 * Plain data for one layer: its name, depth, sprite set and a list of sprite placements with local
 * position, rotation and scale.
 */
using System.Collections.Generic;
using UnityEngine;

public class FreeLayerCopy
{
	public class SpriteInstance
	{
		public string guid;
		public Vector2 localPosition;
		public float localRotation;
		public Vector2 localScale;
	}
	
	public string name;
	public List<SpriteInstance> sprites = new List<SpriteInstance>();
	public float depth;
	public SpriteSet spriteSet;
}
