/*
 * Finds the scene's PlatformLevelContainer, or creates one when none exists, hides it from the
 * hierarchy and parents the given transform under it.
 */
using UnityEngine;

public class PlatformLevelContainer : MonoBehaviour
{
    public static void Contain( Transform __transform )
    {
        PlatformLevelContainer ctr = FindObjectOfType( typeof( PlatformLevelContainer ) ) as PlatformLevelContainer;

        if( ctr == null )
        {
            GameObject obj = new GameObject( "PlatformLevelContainer" );
            ctr = obj.AddComponent<PlatformLevelContainer>();
        }

        ctr.gameObject.hideFlags = HideFlags.HideInHierarchy;
        __transform.parent = ctr.transform;
    }
}
