/*
 * Sets the render queue of this object's renderer, or of every active Renderer in it and its
 * children, to a fixed value once at Start.
 */
using UnityEngine;

public class RenderQueue : MonoBehaviour
{

    public int renderQueue;
    public bool alsoRunOnChildren;

    void Start()
    {
        if (alsoRunOnChildren)
        {
            Component[] renderers = transform.GetComponentsInChildren(typeof(Renderer));

            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer curRenderer = (renderers[i] as Renderer);
                // Reading material gives each renderer its own instance, so the shared material
                // asset keeps its queue.
                curRenderer.material.renderQueue = renderQueue;
            }
        }
        else
        {
            renderer.material.renderQueue = renderQueue;
        }
    }
}
