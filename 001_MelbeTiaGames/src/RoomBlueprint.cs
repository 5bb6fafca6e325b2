/*
 * A value type holding the generation settings for one room: biome, category and variant, exits,
 * primary path, depth, room info, door bindings, loot, point-of-interest tags, several random
 * seeds and landing-zone distance data. Equality checks a fixed subset of these properties one at
 * a time, and both operators and the hash code build on that check.
 */
using System;
using UnityEngine;

public struct RoomBlueprint : IEquatable<RoomBlueprint>
{
	/// <summary>
	/// Every property at its default, so any blueprint whose compared properties are all defaults
	/// equals this value.
	/// </summary>
	public static readonly RoomBlueprint Null;

	/// <summary>
	/// Copies all fifteen stored properties, including the three that Equals ignores.
	/// </summary>
	public RoomBlueprint(RoomBlueprint other)
	{
		this.BiomeID = other.BiomeID;
		this.Category = other.Category;
		this.CategoryVariantID = other.CategoryVariantID;
		this.PrimaryPath = other.PrimaryPath;
		this.RoomInfo = other.RoomInfo;
		this.DoorBindings = other.DoorBindings;
		this.DoodadSetupSeed = other.DoodadSetupSeed;
		this.DecorationSeed = other.DecorationSeed;
		this.Loot = other.Loot;
		this.ExitsForReal = other.ExitsForReal;
		this.PointOfInterestTagsToSpawn = other.PointOfInterestTagsToSpawn;
		this.PointsOfInterestSeed = other.PointsOfInterestSeed;
		this.DistanceToLandingZone = other.DistanceToLandingZone;
		this.ClosestExitToLandingZone = other.ClosestExitToLandingZone;
		this.RoomZ = other.RoomZ;
	}

	public BiomeID BiomeID { get; set; }

    public RoomInfo.Category Category { get; set; }

    /// <summary>
    /// Recomputed from ExitsForReal on every read, not stored.
    /// </summary>
    public RoomExits Exits => RoomExits.ConvertFromWalls(ExitsForReal);

	public RoomWalls ExitsForReal { get; set; }

    public RoomWalls PrimaryPath { get; set; }

    public int RoomZ { get; set; }

    public RoomInfo RoomInfo { get; set; }

    public RoomDoorBindings DoorBindings { get; set; }

    public int DoodadSetupSeed { get; set; }
    public int DecorationSeed { get; set; }

    public RoomLoot Loot { get; set; }

    public PointOfInterestTags PointOfInterestTagsToSpawn { get; set; }
    public int PointsOfInterestSeed { get; set; }

    public int DistanceToLandingZone { get; set; }
    public RoomWalls ClosestExitToLandingZone { get; set; }

    public int CategoryVariantID { get; set; }

    public static bool operator ==(RoomBlueprint lhs, RoomBlueprint rhs)
    {
        return lhs.Equals(rhs);
    }

    public static bool operator !=(RoomBlueprint lhs, RoomBlueprint rhs)
    {
        return !(lhs == rhs);
    }

    public override bool Equals(object obj)
    {
        // A null or boxed value of another type gives false before the typed overload is reached.
        return obj is RoomBlueprint && Equals((RoomBlueprint) obj);
    }

    /// <summary>
    /// Returns false at the first differing property. CategoryVariantID, DistanceToLandingZone and
    /// ClosestExitToLandingZone are never compared, so two blueprints that differ only in those
    /// count as equal.
    /// </summary>
    public bool Equals(RoomBlueprint other)
    {
        if (BiomeID != other.BiomeID)
        {
            return false;
        }

        if (Category != other.Category)
        {
            return false;
        }

        if (!Exits.Equals(other.Exits))
        {
            return false;
        }

        if (ExitsForReal != other.ExitsForReal)
        {
            return false;
        }

        if (PrimaryPath != other.PrimaryPath)
        {
            return false;
        }

        if (RoomInfo != other.RoomInfo)
        {
            return false;
        }

        if (DoorBindings != other.DoorBindings)
        {
            return false;
        }

        if (DoodadSetupSeed != other.DoodadSetupSeed)
        {
            return false;
        }

        if (DecorationSeed != other.DecorationSeed)
        {
            return false;
        }

        if (Loot != other.Loot)
        {
            return false;
        }

        if (PointOfInterestTagsToSpawn != other.PointOfInterestTagsToSpawn)
        {
            return false;
        }

        if (PointsOfInterestSeed != other.PointsOfInterestSeed)
        {
            return false;
        }

		if (RoomZ != other.RoomZ)
		{
			return false;
		}

        return true;
    }

    /// <summary>
    /// XORs only properties that Equals also compares, leaving out Loot and
    /// PointOfInterestTagsToSpawn, so two blueprints that compare equal share a hash whenever each
    /// property's own hash agrees with its equality.
    /// </summary>
    public override int GetHashCode()
    {
        return BiomeID.GetHashCode() ^
               Category.GetHashCode() ^
               ExitsForReal.GetHashCode() ^
               PrimaryPath.GetHashCode() ^
               RoomInfo.GetHashCode() ^
               DoorBindings.GetHashCode() ^
               DecorationSeed.GetHashCode() ^
               DoodadSetupSeed.GetHashCode() ^
               PointsOfInterestSeed.GetHashCode() ^
			   RoomZ.GetHashCode();
    }
}
