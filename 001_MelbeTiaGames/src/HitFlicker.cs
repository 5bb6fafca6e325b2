using UnityEngine;

/// <summary>
/// Component that causes the sprite to flicker
/// when a hit is registered.
/// </summary>
public class HitFlicker : SpriteFlasher
{
    /// <summary>
    /// The color to flicker to.
    /// </summary>
    [SerializeField]
    [Tooltip("The color to flicker to.")]
    private Color hitFlickerColor = Color.white;

    private Color originalColor;

    public static HitFlicker AddToObject(GameObject owner, Color flickerColor)
    {
        HitFlicker hitFlicker = owner.AddComponent<HitFlicker>();
        hitFlicker.hitFlickerColor = flickerColor;
        return hitFlicker;
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        // The color is captured in LateInitialize, so a tint applied during Initialize counts as
        // the original color.
        this.originalColor = this.SpriteRenderer.color;
    }

    protected override void ShowFlashColor()
    {
        // This changes the renderer's tint only; the material is left alone, so this can sit
        // alongside other material-swapping components.
        this.SpriteRenderer.color = this.hitFlickerColor;
    }

    protected override void ShowOriginalColor()
    {
        this.SpriteRenderer.color = originalColor;
    }
}
