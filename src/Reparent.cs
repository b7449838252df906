/*
 * On Awake, moves each listed child under its paired parent, in array order.
 */
using UnityEngine;

public class Reparent : MonoBehaviour 
{
	[System.Serializable]
	public class ParentMapping
	{
		public Transform child;
		public Transform parent;
	}
	
	public ParentMapping[] parentMapping;
	
	void Awake()
	{
		for(int i = 0; i < parentMapping.Length; i++)
			parentMapping[i].child.parent = parentMapping[i].parent;
	}
}
