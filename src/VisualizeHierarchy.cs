/*
 * Draws editor gizmo lines from the root transform to each child, recursing through the whole
 * hierarchy; nothing is drawn without a root.
 */
using UnityEngine;
 
public class VisualizeHierarchy : MonoBehaviour
{
    public Transform root;
	
    private void DrawChildrenLinks(Transform __parent)
    {
        foreach(Transform __t in __parent)
        {
            Gizmos.DrawLine(__parent.position, __t.position);
            DrawChildrenLinks(__t);
        }
    }
	
    void OnDrawGizmos()
    {
        if(root == null)
            return;
		
        DrawChildrenLinks(root);
    }
    
}
