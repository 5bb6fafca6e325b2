using UnityEngine;

/// <summary>
/// Shows a texture through a SpriteRenderer on its object, one texture pixel per world unit.
/// </summary>
public class SpriteRendererForTexture : MonoBehaviour
{
    /// <summary>
    /// Shows the texture, with its bottom-left corner at the object's position.
    /// </summary>
    public void RenderTexture(Texture2D texture)
    {
        SpriteRenderer spriteRenderer = this.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = this.gameObject.AddComponent<SpriteRenderer>();
        }

        spriteRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero, 1f);
    }
}
