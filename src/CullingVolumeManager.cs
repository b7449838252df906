/*
 * Keeps one entry per distinct renderer with a count of active volumes that show it, and the
 * renderer is enabled while that count is above zero. Volumes register during their Awake and
 * receive indices into the list, and Start then hides every registered renderer. The static
 * helpers act on the instance set in the most recent Awake. DisableAndResetAllRenderers zeroes the
 * counts and blocks enable and disable calls. EnableAndShowRenderersForPosition lifts that block
 * and counts again from the volumes that contain the given position.
 */
using System.Collections.Generic;

using UnityEngine;

public class CullingVolumeManager : MonoBehaviour
{
	[System.Serializable]
	class CullableRenderer
	{
		public Renderer renderer;
		int _visibleCount;
		
		public void Reset()
		{
			_visibleCount = 0;
			renderer.enabled = false;
		}
		
		public void IncreaseCount()
		{
			// Only the change from 0 to 1 enables the renderer, so overlapping volumes do not
			// toggle it twice.
			if (_visibleCount == 0) renderer.enabled = true;
			_visibleCount++;
		}
		
		public void DecreaseCount()
		{
			// A count that drops below zero is logged and set back to zero.
			_visibleCount--;
			if (_visibleCount == 0) renderer.enabled = false;
			if (_visibleCount < 0)
			{
				Debug.LogError("Renderer has negative visible count: " + renderer.transform.name);
				_visibleCount = 0;
			}
		}
	}
	
	static CullingVolumeManager _instance;
	
	List<CullableRenderer> _cullableRenderers;
	
	List<CullingVolume> _cullingVolumes;
	
	bool _ignoreRendererEnable;
	
	public void RegisterCullingVolume(CullingVolume __volume)
	{
		if (_cullingVolumes == null) _cullingVolumes = new List<CullingVolume>();
		_cullingVolumes.Add(__volume);
	}
	
	public int RegisterCullableRenderer(Renderer __renderer)
	{
		if (_cullableRenderers == null) _cullableRenderers = new List<CullableRenderer>();
		
		// A renderer found by several overlapping volumes shares one entry, so its count tracks
		// how many of those volumes are currently active.
		int rendererIdx = _cullableRenderers.FindIndex(a => a.renderer == __renderer);

		if (rendererIdx < 0)
		{
			rendererIdx = _cullableRenderers.Count;
			
			CullableRenderer cullableRenderer = new CullableRenderer();
			cullableRenderer.renderer = __renderer;
			_cullableRenderers.Add(cullableRenderer);
		}
		
		return rendererIdx;
	}
	
	void Awake()
	{
		_instance = this;
		_ignoreRendererEnable = false;
	}
	
	void Start()
	{
		if (_cullableRenderers != null)
		{
			// hide all cullable renderers initially
			for (int i = 0; i < _cullableRenderers.Count; i++)
			{
				_cullableRenderers[i].renderer.enabled = false;
			}
			Debug.Log("Cullable renderers: " + _cullableRenderers.Count);
		}
		else
		{
			Debug.LogWarning("No cullable renderers set up!");
		}
	}
	
	void OnDestroy()
	{
		_instance = null;
	}

	public void EnableRenderers(List<int> __renderers)
	{
		// While this flag is set, trigger enter and exit events change no counts, so the counts
		// zeroed by DisableAndResetAllRenderers stay at zero.
		if (_ignoreRendererEnable) return;
		
		for (int i = 0; i < __renderers.Count; i++)
		{
			_cullableRenderers[__renderers[i]].IncreaseCount();
		}
	}
	
	public void DisableRenderers(List<int> __renderers)
	{
		if (_ignoreRendererEnable) return;
		
		for (int i = 0; i < __renderers.Count; i++)
		{
			_cullableRenderers[__renderers[i]].DecreaseCount();
		}
	}
	
	public List<CullingVolume> FindVolumesForPosition(Vector3 __pos)
	{
		var result = new List<CullingVolume>();
		
		if (_cullingVolumes == null)
		{
			Debug.LogWarning("No culling volumes defined!");
			return result;
		}
		
		for (int i = 0; i < _cullingVolumes.Count; i++)
		{
			if (_cullingVolumes[i].ContainsPosition(__pos))
			{
				result.Add(_cullingVolumes[i]);
			}
		}

		return result;
	}
	
	public static void ResetAllRenderers()
	{
		if (_instance == null) return;
		
		for (int i = 0; i < _instance._cullableRenderers.Count; i++)
		{
			_instance._cullableRenderers[i].Reset();
		}
	}
	
	public static void DisableAndResetAllRenderers()
	{
		if (_instance == null) return;
		
		_instance._ignoreRendererEnable = true;
		
		for (int i = 0; i < _instance._cullableRenderers.Count; i++)
		{
			_instance._cullableRenderers[i].Reset();
		}
	}
	
	public static void EnableAndShowRenderersForPosition(Vector3 __pos)
	{
		if (_instance == null) return;
		
		_instance._ignoreRendererEnable = false;
		
		// Each volume containing the position adds one count, so a position inside two overlapping
		// volumes gives a renderer they share a count of 2.
		var volumes = _instance.FindVolumesForPosition(__pos);
		
		for (int i = 0; i < volumes.Count; i++)
		{
			volumes[i].EnableRenderers();
		}
	}
}
