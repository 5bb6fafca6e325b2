using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Component that causes the entity's sprite
/// to flash a single color, used to represent a hit.
/// </summary>
public class HitFlash : SpriteFlasher
{
    private const string ShaderPath = "MelbeTiaGames/Sprites/HitFlash";
    private const string ShaderParamShowHitFlash = "ShowHitFlash";
    private const string ShaderParamHitFlashColor = "_FlashColor";

    /// <summary>
    /// The color of the hit flashing entity.
    /// </summary>
    [SerializeField, Tooltip("The color of the hit flashing entity.")]
    private Color hitFlashColor = Color.white;

    /// <summary>
    /// Reference to the shader used to draw sprites hit flashing
    /// </summary>
    [NotNull, SerializeField, Tooltip("Reference to the shader used to draw sprites hit flashing")]
    private Shader hitFlashSpriteShader;

    private Material originalMaterial;
    private Material hitFlashMaterial;

    /// <summary>
    /// Gets or sets the color for the hit flash
    /// </summary>
    public Color HitFlashColor
    {
        get
        {
            return hitFlashColor;
        }

        set
        {
            hitFlashColor = value;
        }
    }

    protected override void Reset()
    {
        base.Reset();
        this.hitFlashSpriteShader = Shader.Find(ShaderPath);
    }

    protected override void Initialize()
    {
        base.Initialize();

        Material hitFlashMat = new Material(this.hitFlashSpriteShader);
        hitFlashMat.name = "HitFlash";
        // The original material is captured before any swap, so ShowOriginalColor can restore it.
        // Reading .material here gives this renderer its own instance.
        this.originalMaterial = this.SpriteRenderer.material;
        this.hitFlashMaterial = hitFlashMat;
    }

    protected override void ShowFlashColor()
    {
        // The renderer must point at the flash material first, because the color and toggle below
        // are set on whatever material it currently holds.
        this.SpriteRenderer.material = this.hitFlashMaterial;

        this.SpriteRenderer.material.SetColor(ShaderParamHitFlashColor, this.hitFlashColor);
        this.SpriteRenderer.material.SetInt(ShaderParamShowHitFlash, 1);
    }

    protected override void ShowOriginalColor()
    {
        // The toggle is cleared while the flash material is still assigned, so the next flash
        // starts from a known state.
        this.SpriteRenderer.material.SetInt(ShaderParamShowHitFlash, 0);

        this.SpriteRenderer.material = this.originalMaterial;
    }
}
