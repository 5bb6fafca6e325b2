using UnityEngine;

/// <summary>
/// A heightmap as the camera sees it: ground at a height layer is drawn one tile higher on screen
/// per layer above the lowest, so raised ground and its front face cover what lies behind. Each
/// texel holds the height of the frontmost ground drawn there, from black at the lowest layer to
/// white at the highest; texels no ground covers stay clear.
/// </summary>
public class ScreenHeightmap
{
    private readonly HeightMap heightMap;

    public ScreenHeightmap(HeightMap heightMap)
    {
        this.heightMap = heightMap;
    }

    /// <summary>
    /// A texture as wide as the heightmap and taller by the screen height of its highest layer.
    /// </summary>
    public Texture2D GenerateTexture()
    {
        int minLayer = this.heightMap.MinHeightLayer;
        int layerSpan = this.heightMap.MaxHeightLayer - minLayer;
        int pixelsPerLayer = Mathf.CeilToInt(Consts.TileSize.y);
        int width = this.heightMap.Width;
        int height = this.heightMap.Height + (layerSpan * pixelsPerLayer);
        Color[] pixels = new Color[width * height];
        Vector2 origin = this.heightMap.WorldOrigin;

        // Rows are drawn from the back (high y) to the front, so nearer ground paints over what
        // it hides.
        for (int y = this.heightMap.Height - 1; y >= 0; --y)
        {
            for (int x = 0; x < width; ++x)
            {
                var groundPoint = new TopDown2DVector(origin + new Vector2(x + 0.5f, y + 0.5f), 0f);
                float layer = this.heightMap.GetHeightLayerAtWorldPoint(groundPoint);
                if (Mathf.Approximately(layer, HeightMap.InvalidHeightLayer))
                {
                    continue;
                }

                float normalized = layerSpan > 0 ? Mathf.Clamp01((layer - minLayer) / layerSpan) : 0f;
                Color color = new Color(normalized, normalized, normalized, 1f);
                int top = y + Mathf.RoundToInt((layer - minLayer) * pixelsPerLayer);

                // The ground's top and the face below it down to its footprint.
                for (int screenY = y; screenY <= top && screenY < height; ++screenY)
                {
                    pixels[(screenY * width) + x] = color;
                }
            }
        }

        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.SetPixels(pixels);
        texture.filterMode = FilterMode.Point;
        texture.Apply();
        return texture;
    }
}
