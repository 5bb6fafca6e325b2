using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Renders the camera with a LightMap, blending the LightMap into the rendered scene.
/// </summary>
public class LightMapImageEffect : RBMonoBehaviour
{
    [Tooltip("The Camera that watches the LightMap")]
    [NotNull]
    [SerializeField]
    private Camera lightMapCamera;

    [Tooltip("The Shader used by the LightMap. This needs to be referenced or it won't be included in the build.")]
    [NotNull]
    [SerializeField]
    private Shader lightMapShader;

    private RenderTexture lightMapTexture;
    private Material lightMapMaterial;

    private float lightness;

    public float Lightness
    {
        get
        {
            return this.lightness;
        }

        set
        {
            // Clamped to 0..1, so a value of 1.5 is stored as 1 and turns the light map camera
            // off.
            this.lightness = Mathf.Clamp01(value);
            this.lightMapCamera.backgroundColor = new Color(this.lightness, this.lightness, this.lightness);

            // If the background color is fully bright, there's no need for a light map
            // so disable the camera. When it's dim, we need a LightMap, so enable the camera.
            this.lightMapCamera.enabled = this.lightness < 1f;
        }
    }

    protected override void Reset()
    {
        base.Reset();
        this.lightMapShader = Shader.Find("Hidden/LightMapShader");
        this.lightMapCamera = this.GetComponentInChildren<Camera>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Enabling the component always re-enables the camera, even when Lightness is 1.
        this.lightMapCamera.enabled = true;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.lightMapCamera.enabled = false;
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // With no camera, or a disabled one, the scene passes through unchanged.
        if (this.lightMapCamera == null || !this.lightMapCamera.enabled)
        {
            Graphics.Blit(source, destination);
            return;
        }

        // The texture and material are built lazily on the first frame that needs them, sized to
        // the camera at that moment; later resolution changes do not resize them.
        if (this.lightMapTexture == null)
        {
            this.CreateRenderTexture();
            this.CreateMaterialForLightMap(this.lightMapTexture);
        }

        if (this.lightMapMaterial != null)
        {
            // Use the Blit function to add the lightmap texture to the rendered scene
            // using the lightMapMaterial shader. The result is then rendered to the screen.
            Graphics.Blit(source, destination, this.lightMapMaterial);
        }
        else
        {
            Graphics.Blit(source, destination);
        }
    }

    private void CreateRenderTexture()
    {
        int height = this.lightMapCamera.pixelHeight;
        int width = this.lightMapCamera.pixelWidth;
        this.lightMapTexture = new RenderTexture(
            width,
            height,
            16);

        // Point filtering and no mips keep the light map pixels hard edged when sampled.
        this.lightMapTexture.filterMode = FilterMode.Point;
        this.lightMapTexture.autoGenerateMips = false;
        this.lightMapTexture.useMipMap = false;

        this.lightMapTexture.name = "LightMapTexture";

        // Have the light map camera render to this texture
        this.lightMapCamera.targetTexture = this.lightMapTexture;
    }

    private void CreateMaterialForLightMap(RenderTexture lightMapTexture)
    {
        this.lightMapMaterial = new Material(this.lightMapShader);
        // The shader reads the light map through the _LightMapTex property.
        this.lightMapMaterial.SetTexture("_LightMapTex", lightMapTexture);
    }
}
