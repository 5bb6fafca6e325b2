/*
 * Holds one biome's asset settings (border rules, wall stamps, buff, music, materials,
 * decorations) and sets of tiles arranged by ground height, and turns surface and tile identifiers
 * into concrete tiles. A surface lookup enters through GetTileForSurface, which maps the SurfaceID
 * through one of two static dictionaries (plain or diagonal) to a BiomeTileID. GetTileForHeight
 * then folds the height into the configured height count and picks from the matching tile array.
 * An unknown surface throws ArgumentException, while an IndexOutOfRangeException during the tile
 * lookup yields null. The nested BorderRules type computes integer bounds for a room's interior
 * and for the wall opening on one side.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Tilemaps;

/// <summary>
///     Configuration info for the details of an individual biome.
///     Note: It's expected that each room in a biome has the same grid partitioning, so e.g TDRooms
///     in a Cave biome has 4 grid spaces in each half of each axis, while DigRooms still have 1.
/// </summary>
public class BiomeInfo : ScriptableObject
{
    /// <summary>
    /// Maps each surface to its plain tile kind; both tables share the same eight keys, and every
    /// value has a case in GetTileForHeight, so a mapped surface never reaches that method's throw.
    /// </summary>
    private static readonly Dictionary<SurfaceID, BiomeTileID> SurfaceIDToBiomeTileID =
        new Dictionary<SurfaceID, BiomeTileID>
        {
            {SurfaceID.Dirt, BiomeTileID.Path},
            {SurfaceID.Ice, BiomeTileID.Ice},
            {SurfaceID.Pit, BiomeTileID.Pit},
            {SurfaceID.WaterShallow, BiomeTileID.ShallowWater},
            {SurfaceID.WaterDeep, BiomeTileID.DeepWater},
            {SurfaceID.MuckShallow, BiomeTileID.Muck},
            {SurfaceID.MuckDeep, BiomeTileID.ToughMuck},
            {SurfaceID.Acid, BiomeTileID.Acid},
        };

    /// <summary>
    /// Diagonal counterpart of the table above, chosen when GetTileForSurface is called with
    /// isDiagonal set; the keys must stay in step with it and with GetSurfacesInBiome.
    /// </summary>
    private static readonly Dictionary<SurfaceID, BiomeTileID> SurfaceIDToBiomeTileIDDiagonal =
        new Dictionary<SurfaceID, BiomeTileID>
        {
            {SurfaceID.Dirt, BiomeTileID.PathDiagonal},
            {SurfaceID.Ice, BiomeTileID.IceDiagonal},
            {SurfaceID.Pit, BiomeTileID.PitDiagonal},
            {SurfaceID.WaterShallow, BiomeTileID.DiagonalShallowWater},
            {SurfaceID.WaterDeep, BiomeTileID.DiagonalDeepWater},
            {SurfaceID.MuckShallow, BiomeTileID.DiagonalMuck},
            {SurfaceID.MuckDeep, BiomeTileID.DiagonalToughMuck},
            {SurfaceID.Acid, BiomeTileID.AcidDiagonal},
        };

    /// <summary>
    /// Exposed through Borders; its GetInnerBounds and CutoutOpeningForWallFromSize methods turn a
    /// room size into interior and opening rectangles.
    /// </summary>
    [SerializeField]
    [Tooltip("The border rules to use when generating walls for rooms of this biome.")]
    private BorderRules borderRules;

    [SerializeField]
    [Tooltip("The ObjectStamp to use for doodad walls, if any. This is for forests, currently")]
    private ObjectStampGroup doodadWallStampGroup;

    [SerializeField]
    [Tooltip("The buff to apply to players in this biome.")]
    private BuffTemplate buffTemplate;

    [SerializeField]
    [Tooltip("The music to play in the Exterior zone of this biome.")]
    private MusicTrack musicTrack;

    [SerializeField]
    [Tooltip("The material to use on the ground / all tiles later")]
    private Material groundMaterial;

    [SerializeField]
    [Tooltip("Materials to use for each surface layer")]
    private List<MaterialForSurface> surfaceMaterials;

    [SerializeField]
    [Tooltip("The decoration weightings to use")]
    private BiomeDecorations biomeDecorations;

    /// <summary>
    /// Used as the modulus in GetTileForHeight, so it caps how many entries of each height-indexed
    /// array are ever reached. A value of 0 would make that modulo throw DivideByZeroException; the
    /// Range attribute keeps inspector edits between 1 and 3.
    /// </summary>
    [Header("Config")]
    [SerializeField]
    [Range(1, 3)]
    private int numHeightTiles = 3;

    /// <summary>
    /// Only stored and exposed through DecorationDensity; the Range attribute limits inspector
    /// edits to 0 to 1.
    /// </summary>
    [SerializeField]
    [Range(0, 1)]
    private float decorationDensity = 0.5f;

    /// <summary>
    /// FormerlySerializedAs lets assets saved under the old field name still load their value into
    /// this field; the default is Room.StandardSize.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("roomSizeInTiles")]
    [Tooltip("The size of each room in this biome, in Tiles")]
    private Vector2Int standardRoomSizeInTiles = Room.StandardSize;

    /// <summary>
    /// Each array below is indexed by the folded height from GetTileForHeight, so it needs at least
    /// numHeightTiles entries for every height to get its own tile.
    /// </summary>
    [Header("Tiles")]
    [SerializeField]
    [Tooltip("The tiles used for various ground heights.")]
    private TileBase[] groundTiles;

    [SerializeField]
    [FormerlySerializedAs("diagonalGroundTiles")]
    [Tooltip("The tiles used for diagonal ground.")]
    private TileBase[] groundDiagonalTiles;

    [SerializeField]
    [Tooltip("The tiles used for walls at the various heights.")]
    private TileBase[] wallTiles;

    [SerializeField]
    [FormerlySerializedAs("diagonalWallTiles")]
    [Tooltip("The diagonal wall tiles used at the various heights>")]
    private TileBase[] wallDiagonalTiles;

    [SerializeField]
    [FormerlySerializedAs("diagonalWallTileBottoms")]
    [Tooltip("The diagonal wall tile bottoms used at the various heights>")]
    private TileBase[] wallDiagonalBottomTiles;

    [SerializeField]
    private TileBase[] topTrimTiles;

    [SerializeField]
    private TileBase[] bottomTrimTile;

    [SerializeField]
    [FormerlySerializedAs("rampTilesN")]
    [Tooltip("The north ramp tiles at each ground height")]
    private TileBase[] rampNTiles;

    [SerializeField]
    [FormerlySerializedAs("rampTilesE")]
    [Tooltip("The east ramp tiles at each ground height")]
    private TileBase[] rampETiles;

    [SerializeField]
    [FormerlySerializedAs("rampTilesS")]
    [Tooltip("The south ramp tiles at each ground height")]
    private TileBase[] rampSTiles;

    [SerializeField]
    [FormerlySerializedAs("rampTilesW")]
    [Tooltip("The west ramp tiles at each ground height")]
    private TileBase[] rampWTiles;

    [SerializeField]
    [Tooltip("Tiles for shallow water on all heights")]
    private TileBase[] shallowWaterTiles;

    [SerializeField]
    [Tooltip("Tiles for diagonal shallow water on all heights")]
    private TileBase[] shallowWaterDiagonalTiles;

    [SerializeField]
    [Tooltip("Tiles for path on all heights")]
    private TileBase[] pathTiles;

    [SerializeField]
    [Tooltip("Tiles for path diagonals on all heights")]
    private TileBase[] pathDiagonalTiles;

    /// <summary>
    /// Deep water, pits and their diagonals are single tiles, and GetTileForHeight returns them for
    /// any height.
    /// </summary>
    [SerializeField]
    [Tooltip("Tiles for deep water")]
    private TileBase deepWaterTile;

    [SerializeField]
    [Tooltip("Tiles for diagonal deep water")]
    private TileBase deepWaterDiagonalTile;

    [SerializeField]
    [Tooltip("Tile for pits")]
    private TileBase pitTile;

    [SerializeField]
    [Tooltip("Tile for diagonal pits")]
    private TileBase pitDiagonalTile;

    [SerializeField]
    [Tooltip("Tiles for muck on all heights")]
    private TileBase[] muckTiles;

    [SerializeField]
    [Tooltip("Tiles for diagonal muck on all heights")]
    private TileBase[] muckDiagonalTiles;

    [SerializeField]
    [Tooltip("Tiles for tough muck on all heights")]
    private TileBase[] toughMuckTiles;

    [SerializeField]
    [Tooltip("Tiles for diagonal tough muck on all heights")]
    private TileBase[] toughMuckDiagonalTiles;

    [SerializeField]
    [Tooltip("Tiles for acid, if used in biome")]
    private TileBase[] acidTiles;

    [SerializeField]
    [Tooltip("Tiles for diagonal acid, if used in biome")]
    private TileBase[] acidDiagonalTiles;

    [SerializeField]
    [Tooltip("Tiles for ice, if used in biome")]
    private TileBase[] iceTiles;

    [SerializeField]
    [Tooltip("Tiles for diagonal ice, if used in biome")]
    private TileBase[] iceDiagonalTiles;

    /// <summary>
    /// Read-only from outside through HackDiagonalsTR; GetTileForHeight never reads it or the array
    /// below.
    /// </summary>
    [SerializeField]
    private TileBase[] hackDiagonalsTR;

    [SerializeField]
    private TileBase[] hackDiagonalsTL;

    /// <summary>
    ///     Gets a guessed display name based on reasonable assumptions.
    /// </summary>
    /// <value>The name of the display.</value>
    public string DisplayName
    {
        // Scans the asset's own name for the first keyword it contains and returns that keyword,
        // or an empty string when none matches.
        get
        {
            // Order matters: the first keyword found wins, so a name containing both "Forest" and
            // "Caves" yields "Forest".
            var keywords = new string[]
            {
                "Foothills",
                "Forest",
                "Swamp",
                "Desert",
                "Mountains",
                "Caves",
                "Shrine",
            };

            var match = string.Empty;
            for (int i = 0; i < keywords.Length; ++i)
            {
                var keyword = keywords[i];
                // string.Contains is ordinal and case-sensitive, so a name using "forest" in lower
                // case gives no match.
                if (this.name.Contains(keyword))
                {
                    match = keyword;
                    break;
                }
            }

            return match;
        }
    }

    /// <summary>
    /// Returns the serialized instance itself, so changes made through its setters alter this
    /// biome's rules.
    /// </summary>
    public BorderRules Borders
    {
        get { return this.borderRules; }
    }

    public Vector2Int StandardRoomSizeInTiles
    {
        get { return this.standardRoomSizeInTiles; }
    }

    public ObjectStampGroup DoodadWallStampGroup
    {
        get { return this.doodadWallStampGroup; }
    }

    public BuffTemplate BuffTemplate
    {
        get { return this.buffTemplate; }
        set { this.buffTemplate = value; }
    }

    public MusicTrack MusicTrack
    {
        get { return this.musicTrack; }
    }

    public Material GroundMaterial
    {
        get { return this.groundMaterial; }
        set { this.groundMaterial = value; }
    }

    public BiomeDecorations BiomeDecorations
    {
        get { return this.biomeDecorations; }
    }

    /// <summary>
    /// The array getters return the stored array reference, so writing into a returned array
    /// changes this biome's tiles; the setters replace the whole array.
    /// </summary>
    public TileBase[] GroundTiles
    {
        get { return this.groundTiles; }
        set { this.groundTiles = value; }
    }

    public TileBase[] GroundDiagonalTiles
    {
        get { return this.groundDiagonalTiles; }
        set { this.groundDiagonalTiles = value; }
    }

    public TileBase[] WallTiles
    {
        get { return this.wallTiles; }
        set { this.wallTiles = value; }
    }

    public TileBase[] WallDiagonalTiles
    {
        get { return this.wallDiagonalTiles; }
        set { this.wallDiagonalTiles = value; }
    }

    public TileBase[] WallDiagonalBottomTiles
    {
        get { return this.wallDiagonalBottomTiles; }
        set { this.wallDiagonalBottomTiles = value; }
    }

    public TileBase[] TopTrimTiles
    {
        get { return this.topTrimTiles; }
        set { this.topTrimTiles = value; }
    }

    /// <summary>
    /// Backs onto the field bottomTrimTile, which keeps its serialized name while the property uses
    /// the plural.
    /// </summary>
    public TileBase[] BottomTrimTiles
    {
        get { return this.bottomTrimTile; }
        set { this.bottomTrimTile = value; }
    }

    public TileBase[] RampNTiles
    {
        get { return this.rampNTiles; }
        set { this.rampNTiles = value; }
    }

    public TileBase[] RampETiles
    {
        get { return this.rampETiles; }
        set { this.rampETiles = value; }
    }

    public TileBase[] RampSTiles
    {
        get { return this.rampSTiles; }
        set { this.rampSTiles = value; }
    }

    public TileBase[] RampWTiles
    {
        get { return this.rampWTiles; }
        set { this.rampWTiles = value; }
    }

    public TileBase[] ShallowWaterTiles
    {
        get { return this.shallowWaterTiles; }
        set { this.shallowWaterTiles = value; }
    }

    public TileBase[] ShallowWaterDiagonalTiles
    {
        get { return this.shallowWaterDiagonalTiles; }
        set { this.shallowWaterDiagonalTiles = value; }
    }

    public TileBase DeepWaterTile
    {
        get { return this.deepWaterTile; }
        set { this.deepWaterTile = value; }
    }

    public TileBase DeepWaterDiagonalTile
    {
        get { return this.deepWaterDiagonalTile; }
        set { this.deepWaterDiagonalTile = value; }
    }

    public TileBase[] PathTiles
    {
        get { return this.pathTiles; }
        set { this.pathTiles = value; }
    }

    public TileBase[] PathDiagonalTiles
    {
        get { return this.pathDiagonalTiles; }
        set { this.pathDiagonalTiles = value; }
    }

    public TileBase PitTile
    {
        get { return this.pitTile; }
        set { this.pitTile = value; }
    }

    public TileBase PitDiagonalTile
    {
        get { return this.pitDiagonalTile; }
        set { this.pitDiagonalTile = value; }
    }

    public TileBase[] MuckTiles
    {
        get { return this.muckTiles; }
        set { this.muckTiles = value; }
    }

    public TileBase[] MuckDiagonalTiles
    {
        get { return this.muckDiagonalTiles; }
        set { this.muckDiagonalTiles = value; }
    }

    public TileBase[] ToughMuckTiles
    {
        get { return this.toughMuckTiles; }
        set { this.toughMuckTiles = value; }
    }

    public TileBase[] ToughMuckDiagonalTiles
    {
        get { return this.toughMuckDiagonalTiles; }
        set { this.toughMuckDiagonalTiles = value; }
    }

    public TileBase[] AcidTiles
    {
        get { return this.acidTiles; }
        set { this.acidTiles = value; }
    }

    public TileBase[] AcidDiagonalTiles
    {
        get { return this.acidDiagonalTiles; }
        set { this.acidDiagonalTiles = value; }
    }

    public TileBase[] IceTiles
    {
        get { return this.iceTiles; }
        set { this.iceTiles = value; }
    }

    public TileBase[] IceDiagonalTiles
    {
        get { return this.iceDiagonalTiles; }
        set { this.iceDiagonalTiles = value; }
    }

    /// <summary>
    /// Exposes the stored array directly and has no setter, unlike most tile arrays here.
    /// </summary>
    public TileBase[] HackDiagonalsTR
    {
        get { return this.hackDiagonalsTR; }
    }

    public TileBase[] HackDiagonalsTL
    {
        get { return this.hackDiagonalsTL; }
    }

    public float DecorationDensity
    {
        get { return this.decorationDensity; }
        set { this.decorationDensity = value; }
    }
    
    /// <summary>
    ///     Gets the tile for the provided height. The height will be clamped to a safe range.
    /// </summary>
    /// <returns>The tile for height.</returns>
    /// <param name="tileID">Tile identifier.</param>
    /// <param name="height">Height.</param>
    public TileBase GetTileForHeight(BiomeTileID tileID, int height)
    {
        // Folds any height into 0..numHeightTiles-1 by absolute value and remainder; with
        // numHeightTiles 3, a height of -4 becomes 4 % 3 = 1 and a height of 5 becomes 2.
        height = Mathf.Abs(height) % this.numHeightTiles;

        // Each case picks the array for one tile kind and indexes it with the folded height
        // through the GetElementAtWrappedIndex extension from MelbeTiaGames.Tools.
        switch (tileID)
        {
            case BiomeTileID.Ground:
                return this.groundTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.DiagonalGround:
                return this.groundDiagonalTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.Wall:
                return this.wallTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.DiagonalWall:
                return this.wallDiagonalTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.DiagonalWallBottom:
                return this.wallDiagonalBottomTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.RampNorth:
                return this.rampNTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.RampEast:
                return this.rampETiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.RampSouth:
                return this.rampSTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.RampWest:
                return this.rampWTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.ShallowWater:
                return this.shallowWaterTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.DiagonalShallowWater:
                return this.shallowWaterDiagonalTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.Path:
                return this.pathTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.PathDiagonal:
                return this.pathDiagonalTiles.GetElementAtWrappedIndex(height);
            // These four kinds ignore height and return the single stored tile, which may be null
            // if none was assigned.
            case BiomeTileID.DeepWater:
                return this.deepWaterTile;
            case BiomeTileID.DiagonalDeepWater:
                return this.deepWaterDiagonalTile;
            case BiomeTileID.Pit:
                return this.pitTile;
            case BiomeTileID.PitDiagonal:
                return this.pitDiagonalTile;
            case BiomeTileID.Muck:
                return this.muckTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.DiagonalMuck:
                return this.muckDiagonalTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.ToughMuck:
                return this.toughMuckTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.DiagonalToughMuck:
                return this.toughMuckDiagonalTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.Acid:
                return this.acidTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.Ice:
                return this.iceTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.IceDiagonal:
                return this.iceDiagonalTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.AcidDiagonal:
                return this.acidDiagonalTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.TrimTop:
                return this.topTrimTiles.GetElementAtWrappedIndex(height);
            case BiomeTileID.TrimBottom:
                return this.bottomTrimTile.GetElementAtWrappedIndex(height);
        }

        // Reached only for a BiomeTileID without a case above; a new tile kind needs both a case
        // here and, for surfaces, an entry in the lookup tables.
        throw new System.ArgumentOutOfRangeException(
            string.Format("Trying to GetTile in BiomeInfo [{0}] for Unrecognized BiomeTileID [{1}]. Add a case to support the new BiomeTileID or use a valid BiomeTileID", this.name, tileID));
    }

    /// <summary>
    /// Returns a new list on each call holding the same eight surfaces that are keys in both lookup
    /// tables, so each one can be passed to GetTileForSurface without an ArgumentException.
    /// </summary>
    public List<SurfaceID> GetSurfacesInBiome()
    {
        return new List<SurfaceID>()
        {
            SurfaceID.Dirt,
            SurfaceID.Pit,
            SurfaceID.WaterShallow,
            SurfaceID.WaterDeep,
            SurfaceID.MuckShallow,
            SurfaceID.MuckDeep,
            SurfaceID.Acid,
            SurfaceID.Ice
        };
    }

    public TileBase GetTileForSurface(SurfaceID id, bool isDiagonal, int height)
    {
        // Done before the try block, so an ArgumentException for an unmapped surface reaches the
        // caller rather than turning into a null result.
        var tileID = this.ConvertSurfaceIDToBiomeTileID(id, isDiagonal);
        try
        {
            // Only an IndexOutOfRangeException is caught here; any other exception from the lookup
            // still propagates.
            return this.GetTileForHeight(tileID, height);
        }
        catch (IndexOutOfRangeException e)
        {
            string.Format("No tile for surfaceID [{0}] found in biome [{1}]. It may not have been generated, or it wasn't provided to the generator. Exception: [{2}]", id, this.name, e);
            // A null result means no tile could be read for this surface at this height.
            return null;
        }
    }

    /// <summary>
    /// Linear scan that returns the material of the first entry whose surface matches, so with
    /// duplicate entries for one surface the earlier one wins; returns null when no entry matches.
    /// </summary>
    public Material GetMaterialForSurface(SurfaceID surfaceID)
    {
        foreach (var material in this.surfaceMaterials)
        {
            if (material.Surface == surfaceID)
            {
                return material.Material;
            }
        }

        return null;
    }

    private BiomeTileID ConvertSurfaceIDToBiomeTileID(SurfaceID surfaceID, bool isDiagonal)
    {
        // isDiagonal only selects the table; both tables hold the same keys, so whether a surface
        // is known does not depend on it.
        var tileIDLookup = isDiagonal ? SurfaceIDToBiomeTileIDDiagonal : SurfaceIDToBiomeTileID;
        // Checked before indexing so an unknown surface fails with a message naming it, rather
        // than the dictionary's KeyNotFoundException.
        if (!tileIDLookup.ContainsKey(surfaceID))
        {
            throw new ArgumentException(
                string.Format("Trying to convert unknown SurfaceID [{0}]to a BiomeTileID", surfaceID));
        }

        return tileIDLookup[surfaceID];
    }

    /// <summary>
    /// Serializable so the list in surfaceMaterials can be edited per biome in the inspector as
    /// surface and material pairs.
    /// </summary>
    [Serializable]
    private class MaterialForSurface
    {
        [SerializeField] private SurfaceID surface;
        [SerializeField] private Material material;

        public SurfaceID Surface
        {
            get { return this.surface; }
        }

        public Material Material
        {
            get { return this.material; }
        }
    }

    /// <summary>
    /// Serializable so the rules are stored inside the BiomeInfo asset; the four integers are read
    /// by the bounds methods below, except borderHeight, which none of them use.
    /// </summary>
    [Serializable]
    public class BorderRules
    {
        [SerializeField]
        private int borderWidth;

        [SerializeField]
        private int borderHeight;

        [SerializeField]
        private int northSouthGap;

        [SerializeField]
        private int eastWestGap;

        public int BorderWidth
        {
            get { return this.borderWidth; }
            set { this.borderWidth = value; }
        }

        public int BorderHeight
        {
            get { return this.borderHeight; }
            set { this.borderHeight = value; }
        }

        public int NorthSouthGap
        {
            get { return this.northSouthGap; }
            set { this.northSouthGap = value; }
        }

        public int EastWestGap
        {
            get { return this.eastWestGap; }
            set { this.eastWestGap = value; }
        }

        public BoundsInt GetInnerBounds(Vector2Int size, int z)
        {
            // Insets both axes by BorderWidth on each side, one layer deep at z. For size (20, 12)
            // and BorderWidth 2 the result starts at (2, 2, z) with size (16, 8, 1); a border
            // wider than half the room gives a negative size.
            return new BoundsInt(
                this.BorderWidth,
                this.BorderWidth,
                z,
                size.x - (this.BorderWidth * 2),
                size.y - (this.BorderWidth * 2),
                1);
        }

        public BoundsInt CutoutOpeningForWallFromSize(Vector2Int size, int height, RoomWalls exits)
        {
            // Compares with ==, so only a value exactly equal to one of the four sides gets an
            // opening; any other value, including a combination of sides, falls through to the
            // default.
            if (exits == RoomWalls.North)
            {
                return this.CutoutNorthOpeningFromSize(size, height);
            }
            else if (exits == RoomWalls.East)
            {
                return this.CoutoutEastOpeningFromSize(size, height);
            }
            else if (exits == RoomWalls.South)
            {
                return this.CoutoutSouthOpeningFromSize(size, height);
            }
            else if (exits == RoomWalls.West)
            {
                return this.CoutoutWestOpeningFromSize(size, height);
            }

            // default(BoundsInt) is all zeros, the same empty result the side methods return when
            // their gap is 0.
            return default(BoundsInt);
        }

        private BoundsInt CutoutNorthOpeningFromSize(Vector2Int size, int z)
        {
            // A gap of 0 means this side has no opening, so a zero-sized bounds is returned.
            if (this.NorthSouthGap == 0)
            {
                return new BoundsInt(0, 0, 0, 0, 0, 0);
            }

            // Centres a NorthSouthGap-wide opening on the top BorderWidth rows. For size (20, 12),
            // gap 4 and BorderWidth 2 it starts at (8, 10) with size (4, 2); an odd gap of 5 still
            // starts at x 8 because 5 / 2 is 2, so the extra column falls to the east.
            return new BoundsInt(
                (size.x / 2) - (this.NorthSouthGap / 2),
                (size.y) - this.BorderWidth,
                z,
                this.NorthSouthGap,
                this.BorderWidth,
                1);
        }

        private BoundsInt CoutoutEastOpeningFromSize(Vector2Int size, int z)
        {
            if (this.EastWestGap == 0)
            {
                return new BoundsInt(0, 0, 0, 0, 0, 0);
            }

            // Mirrors the north case on the right edge: x starts BorderWidth columns from the far
            // side and the gap is centred on y. For size (20, 12), gap 4 and BorderWidth 2 it
            // starts at (18, 4) with size (2, 4).
            return new BoundsInt(
                (size.x) - this.BorderWidth,
                (size.y / 2) - (this.EastWestGap / 2),
                z,
                this.BorderWidth,
                this.EastWestGap,
                1);
        }

        /// <summary>
        /// Like the north opening but on the bottom BorderWidth rows, so y is 0 and the x centring
        /// is the same.
        /// </summary>
        private BoundsInt CoutoutSouthOpeningFromSize(Vector2Int size, int z)
        {
            if (this.NorthSouthGap == 0)
            {
                return new BoundsInt(0, 0, 0, 0, 0, 0);
            }

            return new BoundsInt(
                (size.x / 2) - (this.NorthSouthGap / 2),
                0,
                z,
                this.NorthSouthGap,
                this.BorderWidth,
                1);
        }

        /// <summary>
        /// Like the east opening but on the left BorderWidth columns, so x is 0 and the y centring
        /// is the same.
        /// </summary>
        private BoundsInt CoutoutWestOpeningFromSize(Vector2Int size, int z)
        {
            if (this.EastWestGap == 0)
            {
                return new BoundsInt(0, 0, 0, 0, 0, 0);
            }

            return new BoundsInt(
                0,
                (size.y / 2) - (this.EastWestGap / 2),
                z,
                this.BorderWidth,
                this.EastWestGap,
                1);
        }
    }
}
