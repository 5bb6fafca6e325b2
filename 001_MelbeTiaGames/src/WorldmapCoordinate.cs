/*
 * Packs a map layer index and a 2D cell position into one serializable Vector3Int, with z holding
 * the layer, so Unity can store it and equality and hashing compare all three parts at once.
 * Properties split and rejoin that vector, and the static NotOnMap and Town values both sit at
 * cell (0,0), differing only by layer.
 */
using System;
using UnityEngine;

[Serializable]
public struct WorldmapCoordinate : IEquatable<WorldmapCoordinate> {
    public const int NotOnMapLayer = -1;
    public const int WorldLayer = 0;
    public const int CaveLayer = 1;
    public const int TownLayer = 2;
    
    public static readonly WorldmapCoordinate NotOnMap = new WorldmapCoordinate(NotOnMapLayer, Vector2Int.zero);
    public static readonly WorldmapCoordinate Town = new WorldmapCoordinate(TownLayer, Vector2Int.zero);

    [SerializeField]
    private Vector3Int internalCoordinate;
    public int LayerIndex { get => internalCoordinate.z; set => internalCoordinate.z = value; }
    public Vector2Int Coordinate { get => new Vector2Int(internalCoordinate.x, internalCoordinate.y);
        set {
            internalCoordinate.x = value.x;
            internalCoordinate.y = value.y;
        }
    }

    /// <summary>
    /// The layer argument comes first here but goes last in the vector, so layer 2 at (3,4) is
    /// stored as (3,4,2).
    /// </summary>
    public WorldmapCoordinate(int layerIndex, Vector2Int coordinate) => internalCoordinate = new Vector3Int(coordinate.x, coordinate.y, layerIndex);

    public override int GetHashCode() => internalCoordinate.GetHashCode();
    public static bool operator ==(WorldmapCoordinate lhs, WorldmapCoordinate rhs) => lhs.Equals(rhs);
    public static bool operator !=(WorldmapCoordinate lhs, WorldmapCoordinate rhs) => !lhs.Equals(rhs);
    public override bool Equals(object obj) => obj is WorldmapCoordinate && Equals((WorldmapCoordinate) obj);
    public bool Equals(WorldmapCoordinate other) => internalCoordinate == other.internalCoordinate;
}
