/*
 * Moves the renderer's second material onto a depth-only cutout shader and tints it to follow the
 * BG eclipse event. Start checks that a renderer with at least two materials exists, and disables
 * the component if not. It then registers OnEclipse and calls it once with false, so the tint
 * starts white before any event arrives.
 */
using UnityEngine;

public class AddCutoutDepth : MonoBehaviour {

    private Renderer rend;

    public Color eclipseColor;

    // Use this for initialization
    void Start()
    {
        rend = GetComponent<Renderer>();
        
        if (rend == null)
        {
            Debug.LogError("No renderer attached for Add Cutout Depth");
            enabled = false;
            return;
        }
        
        
        if (rend.materials.Length < 2)
        {
            Debug.LogError("Object should have two materials to enable depth rendering with transparent blending");
            enabled = false;
            return;
        }

        rend.materials[1].shader = Shader.Find("Custom/CutoutDepthOnly");
        BG.instance.eclipseEvents.AddListener(OnEclipse);
        OnEclipse(false);
    }

    // turn on and off parameter
    public void OnEclipse(bool pEclipseActive)
    {
        if (!pEclipseActive)
        {
            // White is the resting tint; eclipseColor replaces it only while the eclipse is
            // active.
            rend.materials[1].SetColor("_Color", Color.white);
        } else
        {
            rend.materials[1].SetColor("_Color", eclipseColor);
        }
    }

    
}
