/*
 * Describes where a door leads: its own portal ID plus the destination portal, zone, biome, room
 * category and category variant, with a copy constructor and a shared unbound Empty value.
 */
using System;

public class DoorBinding
{
    public DoorBinding()
    {
        // The default binding uses -1 for both portal IDs, an empty zone and BiomeID.None, while
        // DestinationRoomCategory keeps its enum default.
        this.PortalID = -1;
        this.DestinationPortalID = -1;
        this.DestinationZoneID = String.Empty;
        this.DestinationBiomeID = BiomeID.None;
        this.DestinationCategoryVariant = 0;
    }

    public DoorBinding(DoorBinding other)
    {
        this.PortalID = other.PortalID;
        this.DestinationPortalID = other.DestinationPortalID;
        this.DestinationZoneID = other.DestinationZoneID;
        this.DestinationBiomeID = other.DestinationBiomeID;
        this.DestinationRoomCategory = other.DestinationRoomCategory;
        this.DestinationCategoryVariant = other.DestinationCategoryVariant;
    }

    public int PortalID
    {
        get;
        set;
    }

    public int DestinationPortalID
    {
        get;
        set;
    }

    public string DestinationZoneID
    {
        get;
        set;
    }

    public BiomeID DestinationBiomeID
    {
        get;
        set;
    }

    public RoomInfo.Category DestinationRoomCategory
    {
        get;
        set;
    }

    public int DestinationCategoryVariant
    {
        get;
        set;
    }

    /// <summary>
    /// This is one shared instance with public setters, so any write through Empty is seen by every
    /// holder of it.
    /// </summary>
    public static readonly DoorBinding Empty = new DoorBinding();
}
