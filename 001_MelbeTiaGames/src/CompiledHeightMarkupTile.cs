/*
 * Stores one cell of compiled height markup in byte-sized fields: high and low heights, a
 * rotation, a ramp index and size, and a tile ID. It converts its tile ID to and from BiomeTileID.
 * It maps a transform quaternion to one of four quarter-turn rotations and back through one shared
 * table. ConvertCellInHeightMarkupToData fills it from a Tilemap, and the flatten and populate
 * methods read IsEmpty, IsDiagonal, IsRamp and Height.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// A size-compact type of tile that represents markup only for Height Markups.
/// </summary>
[Serializable]
public struct CompiledHeightMarkupTile
{
    /// <summary>
    /// A default struct has tileID equal to Empty, the zero value, so IsEmpty is true for any
    /// default(CompiledHeightMarkupTile).
    /// </summary>
    private static readonly CompiledHeightMarkupTile EmptyTile = new CompiledHeightMarkupTile();
    /// <summary>
    /// Each key maps to a Z rotation in steps of -90 degrees. Both SetRotationFromTransformRotation
    /// and GetQuaternionForRotation read this table, so changing an angle here changes both
    /// directions.
    /// </summary>
    private static readonly Dictionary<CompiledHeightMarkupTile.Rotation, Quaternion> Rotations =
        new Dictionary<CompiledHeightMarkupTile.Rotation, Quaternion>()
    {
        { CompiledHeightMarkupTile.Rotation.BottomRight, Quaternion.identity },
        { CompiledHeightMarkupTile.Rotation.BottomLeft, Quaternion.Euler(0f, 0f, -90f) },
        { CompiledHeightMarkupTile.Rotation.TopLeft, Quaternion.Euler(0f, 0f, -180f) },
        { CompiledHeightMarkupTile.Rotation.TopRight, Quaternion.Euler(0f, 0f, -270f) },
    };

    /// <summary>
    /// The sbyte range is -128 to 127. FlattenHeightMarkupMaps adds offset.z and casts back, so in
    /// an unchecked context 120 + 10 wraps to -126.
    /// </summary>
    [SerializeField]
    private sbyte height;

    /// <summary>
    /// Filled from GetLowHeight and shifted by the same offset.z as height when layers are
    /// flattened.
    /// </summary>
    [SerializeField]
    private sbyte lowHeight;

    /// <summary>
    /// Rotation of this tile. Only used for ramps and diagonal ground.
    /// </summary>
    [SerializeField]
    private Rotation tileRotation;

    /// <summary>
    /// Index of this tile within the bounds of the ramp. Only used for ramps.
    /// </summary>
    [SerializeField]
    private byte rampIndex;

    /// <summary>
    /// Size of the ramp, for bounds checking. Only used for ramps.
    /// </summary>
    [SerializeField]
    private byte rampSize;

    /// <summary>
    /// IsEmpty, IsDiagonal, IsRamp and BiomeTileID are all derived from this field alone.
    /// </summary>
    [SerializeField]
    private HeightMarkupTileID tileID;

    /// <summary>
    /// Rotation enum for tile rotations
    /// </summary>
    public enum Rotation : byte
    {
        /// <summary>
        /// BottomRight is value 0, so a default tile and any quaternion that matches no table entry
        /// both read as BottomRight.
        /// </summary>
        BottomRight,
        BottomLeft,
        TopLeft,
        TopRight
    }

    /// <summary>
    /// Unique ID of the tiles for the biome. This is copied from BiomeTileID for serializability.
    /// </summary>
    public enum HeightMarkupTileID : byte
    {
        /// <summary>
        /// No BiomeTileID converts to Empty, so this value only comes from a default-constructed
        /// tile.
        /// </summary>
        Empty,
        Ground,
        GroundDiagonal,
        RampN,
        RampE,
        RampS,
        RampW,
    }

    #region Simple Accessors
    public bool IsEmpty
    {
        get
        {
            return this.tileID == EmptyTile.tileID;
        }
    }

    public sbyte Height
    {
        get
        {
            return this.height;
        }

        set
        {
            this.height = value;
        }
    }

    public sbyte LowHeight
    {
        get
        {
            return this.lowHeight;
        }

        set
        {
            this.lowHeight = value;
        }
    }

    public CompiledHeightMarkupTile.Rotation TileRotation
    {
        get
        {
            return tileRotation;
        }

        set
        {
            tileRotation = value;
        }
    }

    public byte RampIndex
    {
        get
        {
            return rampIndex;
        }

        set
        {
            rampIndex = value;
        }
    }

    public byte RampSize
    {
        get
        {
            return rampSize;
        }

        set
        {
            rampSize = value;
        }
    }

    public HeightMarkupTileID TileID
    {
        get
        {
            return tileID;
        }

        set
        {
            tileID = value;
        }
    }

    public bool IsDiagonal
    {
        get
        {
            return this.TileID == HeightMarkupTileID.GroundDiagonal;
        }
    }

    public bool IsRamp
    {
        get
        {
            // ConvertCellInHeightMarkupToData uses this to decide whether the source tile can be
            // cast to HeightMarkupRampTile and its ramp index and size read.
            return this.TileID == HeightMarkupTileID.RampN ||
                this.TileID == HeightMarkupTileID.RampE ||
                this.TileID == HeightMarkupTileID.RampS ||
                this.TileID == HeightMarkupTileID.RampW;
        }
    }

    public BiomeTileID BiomeTileID
    {
        get
        {
            return MarkupTileIDToBiomeTileID(this.TileID);
        }
    }
    #endregion

    public static BiomeTileID MarkupTileIDToBiomeTileID(HeightMarkupTileID markupTileID)
    {
        switch (markupTileID)
        {
            case HeightMarkupTileID.Ground:
                return global::BiomeTileID.Ground;

            case HeightMarkupTileID.GroundDiagonal:
                return global::BiomeTileID.DiagonalGround;

            case HeightMarkupTileID.RampN:
                return global::BiomeTileID.RampNorth;

            case HeightMarkupTileID.RampE:
                return global::BiomeTileID.RampEast;

            case HeightMarkupTileID.RampS:
                return global::BiomeTileID.RampSouth;

            case HeightMarkupTileID.RampW:
                return global::BiomeTileID.RampWest;

            // The default case also covers Empty, so an empty tile reports BiomeTileID.Ground.
            default:
                return global::BiomeTileID.Ground;
        }
    }

    public static HeightMarkupTileID BiomeTileIDToHeightMarkupTileID(BiomeTileID biomeTileID)
    {
        switch (biomeTileID)
        {
            case global::BiomeTileID.Ground:
                return HeightMarkupTileID.Ground;

            case global::BiomeTileID.DiagonalGround:
                return HeightMarkupTileID.GroundDiagonal;

            case global::BiomeTileID.RampNorth:
                return HeightMarkupTileID.RampN;

            case global::BiomeTileID.RampEast:
                return HeightMarkupTileID.RampE;

            case global::BiomeTileID.RampSouth:
                return HeightMarkupTileID.RampS;

            case global::BiomeTileID.RampWest:
                return HeightMarkupTileID.RampW;

            // Any unlisted biome ID becomes Ground, never Empty, so a converted cell always counts
            // as non-empty.
            default:
                return HeightMarkupTileID.Ground;
        }
    }

    public void SetRotationFromTransformRotation(Quaternion quaternion)
    {
        // Default to bottom right
        Rotation tileRot = Rotation.BottomRight;
        foreach (var item in Rotations)
        {
            // The tolerance is 0.01 degrees. Quaternion.Angle compares whole rotations, so
            // Euler(0, 0, 90) matches the -270 entry and gives TopRight.
            if (Quaternion.Angle(item.Value, quaternion) <= 0.01f)
            {
                // There is no break, so a later match would overwrite an earlier one. If nothing
                // matches, the BottomRight default stays.
                tileRot = item.Key;
            }
        }

        this.TileRotation = tileRot;
    }

    /// <summary>
    /// Gets the rotation of the tile, as a Quaternion.
    /// </summary>
    /// <returns>Transform rotation representing this tile's rotation.</returns>
    public Quaternion GetQuaternionForRotation()
    {
        // This check covers byte values outside the four named rotations, which fall back to
        // identity.
        if (Rotations.ContainsKey(this.TileRotation))
        {
            return Rotations[this.TileRotation];
        }

        return Quaternion.identity;
    }
}
