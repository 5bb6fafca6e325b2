/*
 * Shows a heightmap as a sprite, in edit mode as well as play mode; Render keeps the generated
 * texture so the inspector Refresh button can rebuild the sprite from it.
 */
using BitStrap;
using MelbeTiaGames.Tools;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(SpriteRenderer))]
public class HeightmapRenderer : RBMonoBehaviour
{
    private Texture2D lastRenderedHeightTexture;

    [Button]
    public void Refresh()
    {
        if (this.lastRenderedHeightTexture != null)
        {
            this.ApplyTexture(this.lastRenderedHeightTexture);
        }
    }

    public void Render(HeightMap heightmap)
    {
        this.lastRenderedHeightTexture = heightmap.GenerateTexture();

        this.ApplyTexture(this.lastRenderedHeightTexture);
    }

    /// <summary>
    /// The sprite is visible only while this component is enabled.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        this.GetExpectedComponent<SpriteRenderer>().enabled = true;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.GetExpectedComponent<SpriteRenderer>().enabled = false;
    }

    /// <summary>
    /// A pivot of Vector2.zero puts the texture's bottom-left corner at the transform, and one
    /// pixel per unit makes each heightmap pixel one world unit.
    /// </summary>
    private void ApplyTexture(Texture2D texture)
    {
        float pixelsPerUnit = 1f;
        var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero, pixelsPerUnit);
        sprite.name = "Heightmap";
        GetComponent<SpriteRenderer>().sprite = sprite;
    }
}
