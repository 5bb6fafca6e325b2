using System.Collections.Generic;
using UnityEngine;
using System;
using System.Runtime.CompilerServices;

/// <summary>
/// A static API for managing the world Heightmap system. Add/remove heightmaps to ~override~ the ground in specific areas
/// </summary>
public static class WorldPhysics
{
	/// <summary>
	/// World height of one terrain layer, scaled from the tile height.
	/// </summary>
	public static readonly float HeightPerLayer = Consts.TileSize.y * 1.0887909f;
	
	/// Represents the "error" value when there's no height for the requested position
	/// In most cases, the error value will be the ground, which is at 0. But in the case where the 
	/// heightmap is "turned off" the ground will be assumed to be below the world, or the "invalid" value.
	public const float InvalidHeight = -160;

	private static readonly HeightMap FallbackHeightmap = new GroundLevelHeightMap();
	
	static List<HeightMap> heightMaps = new List<HeightMap>();

	public static List<HeightMap> HeightMaps { get { return WorldPhysics.heightMaps; } }
	
	/// Add a heightmap to the world
	public static void AddHeightMap(HeightMap heightMap)
	{
		heightMaps.Add(heightMap);
	}

	/// Removes all heightmaps from the world, effectively stopping the system from functioning
	public static void ClearHeightMaps()
	{
		// Replaces the list instead of clearing it, so a list obtained earlier from HeightMaps
		// keeps the old maps.
		heightMaps = new List<HeightMap>();
	}

	/// Given a world position and a length (in layers), return the hitdown along the z axis at that coordinate. First axis contact
	/// is returned as HeightMapCastHit
	public static HeightMapCastHit ZCastAtGamePoint(TopDown2DVector gamePosition, float length)
	{
		var heightMap = GetHeightMapAtPosition(gamePosition);
		if (heightMap == null)
		{
			return HeightMapCastHit.Empty;
		}

		var layerCoordinate = gamePosition;
		// Even though the position may be 'less than ground' we need to cast from above the ground.
		layerCoordinate.GameHeight = GetLayerForHeight(layerCoordinate.GameHeight);

		float layerLength = GetLayerForHeight(length);

		var layerHit = heightMap.ZCastAtCoordinate(layerCoordinate, layerLength);

		// Convert from  layer to world
		var scaledHitPoint = layerHit.Position2D;
		scaledHitPoint.GameHeight = GetHeightForLayer(scaledHitPoint.GameHeight);
		layerHit.Position2D = scaledHitPoint;

		return layerHit;
	}

	/// Searches all heightmaps for heightmap containing the gamePosition. Uses height of
	/// ground if no matching heightmap is found.
	public static float GetHeightAtPosition(TopDown2DVector gamePosition)
	{
		var heightMap = GetHeightMapAtPosition(gamePosition);
		if (heightMap == null)
		{
			return 0;
		}

		float height = heightMap.GetHeightLayerAtWorldPoint(gamePosition);

		// A layer of -5 marks no terrain, and InvalidHeight is returned for it. GetHeightForLayer
		// maps -5 the same way, using an exact comparison.
		if (Mathf.Approximately(height, -5f))
		{
			return InvalidHeight;
		}

		// here is where we respond to the quantized heights, by scaling them to the max height of a tile
		return GetHeightForLayer(height);
	}

	/// Returns the height for a layer index
	public static float GetHeightForLayer(float layer)
	{
		if (layer == -5f)
		{
			return InvalidHeight;
		}

		return layer * HeightPerLayer;
	}

	/// Returns the layer for a height (layers are quantized heights)
	public static float GetLayerForHeight(float height)
	{
		return height / HeightPerLayer;
	}

	static HeightMap GetHeightMapAtPosition(TopDown2DVector position)
	{
		// Hack to use ground height map when called from editor
		if (!Application.isPlaying)
		{
			// Outside play mode a fresh ground map is always used and registered heightmaps are
			// ignored.
			return new GroundLevelHeightMap();
		}

		// The first registered heightmap containing the point wins, so the order of addition
		// decides overlaps. With no match, the ground fallback is used, so null is never returned
		// in play mode.
		foreach (HeightMap heightMap in WorldPhysics.heightMaps)
		{
			if (heightMap.IsCoordinateInBounds(position.GameSpaceXY))
			{
				return heightMap;
			}
		}

		return WorldPhysics.FallbackHeightmap;
	}
}
