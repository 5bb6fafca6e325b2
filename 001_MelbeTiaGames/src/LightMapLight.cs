/*
 * Draws a flickering light sprite on the light map. Initialization assigns a material shared by
 * every instance, then a self-rescheduling Invoke cycles through the sprite list, while Update
 * hides the sprite whenever the camera manager reports full lightness. The color is built from the
 * hue, saturation and luminosity fields and is reapplied from SetLuminosity and OnValidate.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// A light on the LightMap. This will render a Material that adds color to the LightMap render
/// in a particular radius.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class LightMapLight : RBMonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Shader additiveLightShader;

    [Header("Light")]
    [Range(0.0f, 1.0f)]
    [SerializeField] private float hue;

    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float luminosity = 1f;

    [Range(0.0f, 1.0f)]
    [SerializeField] private float saturation;

    [SerializeField]
    private List<Sprite> sprites;
    private int spriteIndex;

    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// Static, so the first light to initialize builds it from its own shader and every later light
    /// reuses that material.
    /// </summary>
    private static Material AdditiveLightMaterial
    {
        get;
        set;
    }

    private SpriteRenderer SpriteRenderer
    {
        get
        {
            // Lazily fetched on first access and cached for later calls.
            if (this.spriteRenderer == null)
            {
                this.spriteRenderer = this.GetExpectedComponent<SpriteRenderer>();
            }

            return this.spriteRenderer;
        }
    }

    public void SetLuminosity(float luminosity)
    {
        this.luminosity = luminosity;
        this.ApplyColor();
    }

    protected override void Initialize()
    {
        base.Initialize();
        if (AdditiveLightMaterial == null)
        {
            AdditiveLightMaterial = new Material(this.additiveLightShader);
        }

        this.SpriteRenderer.enabled = true;
        this.SpriteRenderer.material = AdditiveLightMaterial;
        this.gameObject.layer = 11;

        // Swap the sprite to kick off a series of invokes.
        this.SwapSprite();
    }

    protected override void Reset()
    {
        base.Reset();
        if (this.additiveLightShader == null)
        {
            this.additiveLightShader = Shader.Find("Lighting/Max");
        }
    }

    protected void OnValidate()
    {
        if (this.SpriteRenderer.enabled)
        {
            this.SpriteRenderer.enabled = false;
        }

        this.ApplyColor();
    }

    private void Update()
    {
        if (CameraManager.Instance != null)
        {
            // Turn off the light if fully lit
            this.SpriteRenderer.enabled = CameraManager.Instance.Lightness < 1f;
        }
    }

    private void SwapSprite()
    {
        // With no sprites the method returns without rescheduling, so the flicker cycle never
        // starts.
        if (this.sprites.Count == 0)
        {
            return;
        }

        // Pre-increment then wrap: with three sprites the index goes 1, 2, 0, 1, so the first call
        // shows sprite 1.
        this.spriteIndex = ++this.spriteIndex % this.sprites.Count;
        this.SpriteRenderer.sprite = this.sprites[this.spriteIndex];
        // Reschedules itself after a random 0.08 to 0.3 seconds, keeping the flicker going.
        this.Invoke("SwapSprite", Random.Range(0.08f, 0.3f));
    }

    private void ApplyColor()
    {
        Color color = Color.HSVToRGB(this.hue, this.saturation, this.luminosity);
        if (this.SpriteRenderer.color != color)
        {
            this.SpriteRenderer.color = color;
        }
    }
}
