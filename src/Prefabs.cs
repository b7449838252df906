using UnityEngine;

/// <summary>
/// The views and assets the game loads by path with Resources.Load (prefabs in the engine's editor): each builder
/// makes just the objects, components and children that their code looks up, with the values it reads.
/// </summary>
public static class Prefabs
{
	/// <summary>Registers every builder under its Resources path.</summary>
	public static void Register()
	{
		// sprites and text
		
		// race
		Host.RegisterAsset("Game/particle_pickup_effect", () => Host.BuildPrefab(BuildPickupEffect));
		
		// audio
		
		// screens
		
		// services
		
	}
	
	// ---- sprites and text
	
	// ---- race
	
	/// <summary>The pickup burst: a PickupEffect with its large-particle (main) and small-particle (support) emitters.</summary>
	static GameObject BuildPickupEffect()
	{
		GameObject go = new GameObject("particle_pickup_effect");
		PickupEffect effect = go.AddComponent<PickupEffect>();
		effect.main = BuildEmitter("main", go.transform);
		effect.support = BuildEmitter("support", go.transform);
		return go;
	}
	
	static ParticleEmitter BuildEmitter(string __name, Transform __parent)
	{
		GameObject go = new GameObject(__name);
		go.transform.parent = __parent;
		return go.AddComponent<ParticleEmitter>();
	}
	
	// ---- audio
	
	// ---- screens
	
	// ---- services
	
}
