/*
 * Holds the path tile assets for a world map: one PathTile per combination of room exits, plus
 * separate tiles for unexplored rooms and for a fallback. Lookups go through a dictionary keyed by
 * each PathTile's exits. It is built lazily on first access from the public fields, so the
 * dictionary and the fields share the same PathTile objects. GetTileForExits returns the matching
 * tile or the Default tile, and the setters write tiles into those shared objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class WorldmapPathTileGroup : ScriptableObject
{
    /// <summary>
    /// Stays null until first read through CachedTiles and is not rebuilt after that, so it keeps
    /// the PathTile objects the fields held at that moment.
    /// </summary>
    private Dictionary<RoomExits, PathTile> cachedTiles;

    private Dictionary<RoomExits, PathTile> CachedTiles
    {
        get
        {
            if (cachedTiles == null)
            {
                CacheTiles();
            }

            return cachedTiles;
        }
    }

    /// <summary>
    /// Unexplored, Default and NoExits all carry the Closed layout, but only NoExits goes into the
    /// cache. The other two are reached only through their own accessors.
    /// </summary>
    public PathTile Unexplored = new PathTile(RoomExits.Layouts.Closed);
    public PathTile Default = new PathTile(RoomExits.Layouts.Closed);

    public PathTile NoExits = new PathTile(RoomExits.Layouts.Closed);
    public PathTile North = new PathTile(RoomExits.Layouts.North);
    public PathTile East = new PathTile(RoomExits.Layouts.East);
    public PathTile South = new PathTile(RoomExits.Layouts.South);
    public PathTile West = new PathTile(RoomExits.Layouts.West);

    public PathTile NorthEast = new PathTile(RoomExits.Layouts.NorthEast);
    public PathTile NorthSouth = new PathTile(RoomExits.Layouts.NorthSouth);
    public PathTile NorthWest = new PathTile(RoomExits.Layouts.NorthWest);
    public PathTile EastSouth = new PathTile(RoomExits.Layouts.EastSouth);
    public PathTile EastWest = new PathTile(RoomExits.Layouts.EastWest);
    public PathTile SouthWest = new PathTile(RoomExits.Layouts.SouthWest);

    public PathTile NorthEastSouth = new PathTile(RoomExits.Layouts.NorthEastSouth);
    public PathTile NorthEastWest = new PathTile(RoomExits.Layouts.NorthEastWest);
    public PathTile NorthSouthWest = new PathTile(RoomExits.Layouts.NorthSouthWest);
    public PathTile EastSouthWest = new PathTile(RoomExits.Layouts.EastSouthWest);

    public PathTile NorthEastSouthWest = new PathTile(RoomExits.Layouts.Open);

    /// <summary>
    /// When the layout is cached, the tile is written into the same PathTile object that the
    /// matching public field holds, so the field and later lookups both see it.
    /// </summary>
    public void SetTileForExits(RoomExits exits, TileBase tile)
    {
        PathTile t = null;

        if (!CachedTiles.ContainsKey(exits))
        {
            t = new PathTile(exits);
        }
        else
        {
            t = CachedTiles[exits];
        }

        t.Tile = tile;
    }

    public void SetDefaultTile(TileBase tile)
    {
        Default.Tile = tile;
    }

    /// <summary>
    /// Exits with no cached entry, e.g. any layout not among the sixteen cached fields, get
    /// Default.Tile. That tile is null if no default was assigned.
    /// </summary>
    public TileBase GetTileForExits(RoomExits exits)
    {
        if (CachedTiles.ContainsKey(exits))
        {
            return CachedTiles[exits].Tile;
        }

        return Default.Tile;
    }

    public TileBase GetTileForUnexploredRoom()
    {
        return Unexplored.Tile;
    }

    /// <summary>
    /// Adds the sixteen exit layouts, from NoExits through NorthEastSouthWest. Dictionary.Add
    /// throws if two of them have equal Exits, so each field must keep a distinct layout.
    /// </summary>
    private void CacheTiles()
    {
        cachedTiles = new Dictionary<RoomExits, PathTile>();

        cachedTiles.Add(NoExits.Exits, NoExits);
        cachedTiles.Add(North.Exits, North);
        cachedTiles.Add(East.Exits, East);
        cachedTiles.Add(South.Exits, South);
        cachedTiles.Add(West.Exits, West);

        cachedTiles.Add(NorthEast.Exits, NorthEast);
        cachedTiles.Add(NorthSouth.Exits, NorthSouth);
        cachedTiles.Add(NorthWest.Exits, NorthWest);
        cachedTiles.Add(EastSouth.Exits, EastSouth);
        cachedTiles.Add(SouthWest.Exits, SouthWest);
        cachedTiles.Add(EastWest.Exits, EastWest);

        cachedTiles.Add(NorthEastWest.Exits, NorthEastWest);
        cachedTiles.Add(NorthEastSouth.Exits, NorthEastSouth);
        cachedTiles.Add(NorthSouthWest.Exits, NorthSouthWest);
        cachedTiles.Add(EastSouthWest.Exits, EastSouthWest);

        cachedTiles.Add(NorthEastSouthWest.Exits, NorthEastSouthWest);
    }

    /// <summary>
    /// Pairs a tile asset with the exit layout it stands for. Only the tile field is marked for
    /// serialization; exits comes from the constructor.
    /// </summary>
    [Serializable]
    public class PathTile
    {
        [SerializeField]
        private TileBase tile;
        private RoomExits exits;

        public RoomExits Exits
        {
            get
            {
                return exits;
            }
        }

        public TileBase Tile
        {
            get
            {
                return tile;
            }
            set
            {
                tile = value;
            }
        }

        public PathTile(RoomExits exits)
        {
            this.exits = exits;
        }
    }
}
