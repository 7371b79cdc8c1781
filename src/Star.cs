/*
 * Draws a star as a separate child mesh placed near the main camera's far clip plane, in the
 * direction opposite this object's forward axis, and colours it from its temperature. The mesh is
 * created once, by whichever of Start or OnEnable runs first. After that, LateUpdate recomputes
 * colour and placement every frame so the star follows the camera. The colour comes from a
 * temperature gradient built on first use and is scaled by luminosity with a slight random
 * flicker.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class Star : MonoBehaviour
{
    
    [Header("Phisical properties")]
    public float temperature = 5778;
    public float luminosity = 1;
    public float size = 1;

    [Header("Draw properties")] 
    public float distanceFactor = 1;

    public Mesh mesh;
    public Material material;
    
    private Transform star;
    private bool createdStar;

    private Camera camera;

    void Start()
    {
        if (!createdStar)
            CreateStar();
    }
    
    void OnEnable()
    {
        if (!createdStar)
            CreateStar();
    }
    
    void CreateStar()
    {
        createdStar = true;
        
        camera = Camera.main;
        
        GameObject sun = new GameObject("Star_mesh");
        star = sun.transform;
        star.parent = transform;

        MeshFilter filter = sun.AddComponent<MeshFilter>();
        filter.mesh = mesh;
        MeshRenderer meshRenderer = sun.AddComponent<MeshRenderer>();
        meshRenderer.material = material;
        // Reading renderer.material returns the renderer's own material instance, so later
        // SetColor calls change only this star and not the shared asset.
        material = meshRenderer.material;
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        SetColor();
        SetPositionAndSize();
    }

    void SetColor()
    {
        // The random factor is between 1 and about 1.1025 after squaring, and it is picked anew
        // every frame, which makes the emission flicker.
        material.SetColor("_EmissiveColor", temperatureToColor(temperature) * luminosity * 8 * Mathf.Pow(Random.Range(1f, 1.05f), 2));
    }

    Gradient gradient;

    Color temperatureToColor(float temperature)
    {
        // Temperatures are normalised by 10000. The default 5778 maps to 0.5778, which lies
        // between the keys at 0.52 and 0.675.
        const float max = 10000;
        if (gradient == null)
        {
            gradient = new Gradient();
            GradientColorKey[] gck = new GradientColorKey[8];
            GradientAlphaKey[] gak = new GradientAlphaKey[2];
            gck[0].color = new Color(0.0f, 0.0f, 0.0f);
            gck[0].time = 0 / max;
            gck[1].color = new Color(255f, 50f, 30f);
            gck[1].time = 1800f / max;
            gck[2].color = new Color(255f, 204f, 111f);
            gck[2].time = 3050f / max;
            gck[3].color = new Color(255f, 220f, 161f);
            gck[3].time = 4450f / max;
            gck[4].color = new Color(255f, 255f, 255f);
            gck[4].time = 5200f / max;
            gck[5].color = new Color(234f, 244f, 255f);
            gck[5].time = 6750f / max;
            gck[6].color = new Color(100f, 220f, 255f);
            gck[6].time = 8750f / max;
            gck[7].color = new Color(51f, 150f, 255f);
            gck[7].time = max;
            gak[0].alpha = 0;
            gak[0].time = 0f / max;
            gak[1].alpha = 0;
            gak[1].time = 10000;
            gradient.SetKeys(gck, gak);
        }

        return gradient.Evaluate(temperature / max);
    }

    void SetPositionAndSize()
    {
        // The star sits at 0.99 of the far clip distance, times distanceFactor, from the camera.
        // The star's facing is then set to point away from the camera.
        star.position =
                camera.transform.position + transform.rotation *
                new Vector3(0, 0, -0.99f * camera.farClipPlane * distanceFactor);
            star.rotation = Quaternion.LookRotation(star.position - camera.transform.position);
            // Scale grows with farClipPlane in the same way as distance, so the apparent size
            // depends on size and not on the clip setting.
            star.localScale = Vector3.one * camera.farClipPlane * 0.03f * size;
    }
    
    void LateUpdate()
    {
        SetColor();
        SetPositionAndSize();
    }
}
