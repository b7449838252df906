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
		
		// audio
		
		// screens
		
		// services
		
	}
	
	// ---- sprites and text
	
	// ---- race
	
	// ---- audio
	
	// ---- screens
	
	// ---- services
	
}
