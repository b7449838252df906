/*
 * Defines a box that runs forward from the object's origin and matches it with a trigger collider.
 * On Awake it registers with the manager and stores manager indices for each enabled renderer
 * under a root named "Track" whose pivot lies inside the box. A MainCamera-tagged collider
 * entering or leaving the trigger adds or removes one visibility count on those renderers.
 */
using System.Collections.Generic;

using UnityEngine;

public class CullingVolume : MonoBehaviour
{
	CullingVolumeManager _manager;
	
	List<int> _renderers = new List<int>();
	
	public float width  = 30f;
	public float length = 200f;
	public float height = 30f;
	
	void Awake()
	{
		_manager = Support.FindObjectOfType<CullingVolumeManager>();
		_manager.RegisterCullingVolume(this);
		
		// add collision
		var col = gameObject.AddComponent<BoxCollider>();
		// The box spans z from 0 to length, so its center sits half a length forward; with length
		// 200 it covers z 0 to 200 and is centered at z 100.
		col.center = Vector3.forward * length * 0.5f;
		col.size   = new Vector3(width, height, length);
		col.isTrigger = true;
		
		gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		
		// find renderers
		var renderers = Support.FindObjectsOfType<Renderer>();
		foreach (var renderer in renderers)
		{
			// only look at enabled renderers
			if (!renderer.enabled) continue;
			// ignore renderers that belong to cameras and UI
			if (renderer.transform.root.name != "Track") continue;
			
			// Only the renderer's pivot position is tested, not its bounds, so a large mesh whose
			// pivot lies outside the box is not included.
			if (ContainsPosition(renderer.transform.position))
			{
				int rendererIdx = _manager.RegisterCullableRenderer(renderer);
				_renderers.Add(rendererIdx);
			}
		}
		
		Debug.Log("Renderers in " + gameObject.name + ": " + _renderers.Count);
	}
	
	public bool ContainsPosition(Vector3 __pos)
	{
		var pos = transform.InverseTransformPoint(__pos);
		
		// check bounds
		if (pos.z > 0f && pos.z < length &&
			pos.x > -width * 0.5f && pos.x < width * 0.5f &&
			pos.y > -height * 0.5f && pos.y < height * 0.5f)
		{
			return true;
		}
		
		return false;
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawCube(Vector3.forward * length * 0.5f, new Vector3(width, height, length));
	}
	
	void OnTriggerEnter(Collider __other)
	{
		if (__other.CompareTag("MainCamera"))
		{
			_manager.EnableRenderers(_renderers);
		}
	}
	
	void OnTriggerExit(Collider __other)
	{
		if (__other.CompareTag("MainCamera"))
		{
			_manager.DisableRenderers(_renderers);
		}
	}
	
	public void EnableRenderers()
	{
		_manager.EnableRenderers(_renderers);
	}
	
	public void DisableRenderers()
	{
		_manager.DisableRenderers(_renderers);
	}
}
