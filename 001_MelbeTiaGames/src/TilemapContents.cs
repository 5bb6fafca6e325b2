using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class TilemapContents : Dictionary<Vector3Int, TileBase>
{
	/// <summary>
	/// Add throws if a key in other is already here, so the ranges must not overlap.
	/// </summary>
	public void AddRange(TilemapContents other)
	{
		foreach (var item in other)
		{
			this.Add(item.Key, item.Value);
		}
	}

	/// <summary>
	/// All positions are shifted at once, after the dictionary is cleared. Shifting in place could
	/// overwrite a key that has not moved yet. Example: (0,0,0) and (1,0,0) moved by (1,0,0) become
	/// (1,0,0) and (2,0,0).
	/// </summary>
	public void ApplyTranslation(Vector3Int translation)
	{
		var positions = this.GetAllPositions();
		for (var i = 0; i < positions.Length; ++i)
		{
			positions[i] += translation;
		}

		// Keys and Values list entries in the same order, so tiles[i] still belongs to
		// positions[i].
		var tiles = this.GetAllTiles();
		this.Clear();
		for (int i = 0; i < positions.Length; ++i)
		{
			this[positions[i]] = tiles[i];
		}
	}

	public Vector3Int[] GetAllPositions()
	{
		// There's perf here, since we allocate the copied array every time, but requires fewer
		// changes and lets us pool the list. This should not be called a lot per frame.
		var positions = ListPool.Allocate<Vector3Int>();
		foreach (Vector3Int position in this.Keys)
		{
			positions.Add(position);
		}

		var result = positions.ToArray();
		ListPool.Free(positions);

		return result;
	}

	public TileBase[] GetAllTiles()
	{
		// There's perf here, since we allocate the copied array every time, but requires fewer
		// changes and lets us pool the list. This should not be called a lot per frame.
		var tiles = ListPool.Allocate<TileBase>();
		foreach (TileBase tile in this.Values)
		{
			tiles.Add(tile);
		}

		var result = tiles.ToArray();
		ListPool.Free(tiles);

		return result;
	}

	public bool HasTileAtPosition(Vector3Int position)
	{
		return this.ContainsKey(position);
	}
}
