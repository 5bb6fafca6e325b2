using MelbeTiaGames.Tools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Prefab tile that allows for storage of a GameObject reference on a Tile
/// </summary>
[System.Serializable]
public class PrefabTile : TileBase
{
    [SerializeField, BackingFieldTooltip]
    private List<GameObject> tileGameObjects;

    [SerializeField, Tooltip("Optionally override the preview sprite")]
    private Sprite previewSpriteOverride;

    public List<GameObject> TileWorldObjects
    {
        get
        {
            return new List<GameObject>(this.tileGameObjects);
        }
    }

    protected Sprite PreviewSprite
    {
        get
        {
            if (this.previewSpriteOverride != null || this.tileGameObjects.IsNullOrEmpty())
            {
                // First, explicit override takes precedent over everything else.
                // This works also when tileGameObj is not assigned, which is useful if we need custom behavior (like in RoadTier.GetTile)
                return this.previewSpriteOverride;
            }

            if (!this.tileGameObjects.IsNullOrEmpty())
            {
                // If GO is an WorldObject, see if we can find a child with a FootpadSprite referenced directly on it
                // If not found, fall back to FirstValidSpriteRenderer()
                WorldObject worldObject = this.tileGameObjects[0].GetComponent<WorldObject>();
                if (worldObject != null)
                {
                    try
                    {
                        return worldObject.FindBodySprite();
                    }
                    catch (System.InvalidOperationException e)
                    {
                        Debug.LogWarning("Assigned Prefab has unconventional hiearchy structure. Verify setup is correct." + e);
                        return null;
                    }
                }

                // For now just use the GameObject assigned to this tile to get a sprite
                SpriteRenderer renderer = this.tileGameObjects[0].GetExpectedComponentInChildren<SpriteRenderer>(false);
                Sprite spriteRendererSprite = renderer.sprite;
                if (spriteRendererSprite != null)
                {
                    return spriteRendererSprite;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Gets the tile data.
    /// </summary>
    /// <param name="position">Position.</param>
    /// <param name="tilemap">Tilemap.</param>
    /// <param name="tileData">Tile data.</param>
    public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
    {
        tileData.sprite = this.PreviewSprite;
    }

    public void AssignPrefabToTile(GameObject prefab)
    {
        if (this.tileGameObjects == null)
        {
            this.tileGameObjects = new List<GameObject>();
        }

        this.tileGameObjects.Add(prefab);
    }
}
