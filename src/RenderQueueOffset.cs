/*
 * Shifts the render queue of this object's renderer, or of every active Renderer in it and its
 * children, by a fixed offset once at Start.
 */
using UnityEngine;

public class RenderQueueOffset : MonoBehaviour
{

    public int renderQueueOffset;
    public bool alsoRunOnChildren;

    void Start()
    {
        if (alsoRunOnChildren)
        {
            Component[] renderers = transform.GetComponentsInChildren(typeof(Renderer));

            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer curRenderer = (renderers[i] as Renderer);
                // The offset is added to each renderer's own material instance, taken through
                // material, and leaves the shared asset unchanged.
                curRenderer.material.renderQueue += renderQueueOffset;
            }
        }
        else
        {
            renderer.material.renderQueue += renderQueueOffset;
        }
    }
}
