/*
 * Emits a burst of pickup particles from one shared instance loaded from Resources. Init must run
 * first; before that, or after the instance is destroyed, Spawn does nothing.
 */
using UnityEngine;

public class PickupEffect : MonoBehaviour 
{
	private static PickupEffect _instance;

	public ParticleEmitter main;
	public ParticleEmitter support;

	public static void Init()
	{
		if(_instance==null)
		{
			PickupEffect prefab = Resources.Load("Game/particle_pickup_effect",typeof(PickupEffect)) as PickupEffect;
			_instance = Instantiate(prefab,Vector3.zero,Quaternion.identity) as PickupEffect;
		}
	}

	void OnDestroy()
	{
		_instance = null;
	}

	public static void Spawn(Vector3 __pos,Vector3 __right, Vector3 __up, Vector3 __velocity)
	{
		if(null==_instance)
			return;

		// Three large main particles, then six smaller support particles with a wider random
		// spread.
		for(int i=0; i<3; i++)
		{
			float up = Random.Range(2.5f,4.0f);
			float right = Random.Range(-6.0f,6.0f);
			float size = Random.Range(0.5f,0.8f);
			float energy = Random.Range(0.5f,0.8f);		

			// Example: with __up (0,1,0), __right (1,0,0), zero base velocity, up 3 and right -2,
			// the velocity is (-2,3,0).
			Vector3 velocity = __velocity + up*__up + right*__right;
			_instance.main.Emit(__pos,velocity,size,energy,Color.white);
		}

		for(int i=0; i<6; i++)
		{
			float up = Random.Range(2.5f,8.0f);
			float right = Random.Range(-8.0f,8.0f);
			float size = Random.Range(0.1f,0.2f);
			float energy = Random.Range(0.5f,0.8f);		

			Vector3 velocity = __velocity + up*__up + right*__right;
			_instance.support.Emit(__pos,velocity,size,energy,Color.white);
		}
	}
}
