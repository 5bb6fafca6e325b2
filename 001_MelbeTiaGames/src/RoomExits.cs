/*
 * Stores one RoomExitOpening per compass wall and converts between those values and RoomWalls flag
 * masks. The indexer, GetValue and SetValue route a single wall to its field. MatchesOpenings
 * tests a mask against the openings through MatchesWall, and GetOpenings and ConvertFromWalls
 * translate to and from masks. Because this is a struct, every assignment copies it, so setters
 * change only the copy they are called on, and a modified value must be written back to wherever
 * it was read from. Layouts holds ready-made instances.
 */
using System;
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// A struct containing one enum per direction, representing if the exit in that direction is open, closed, or either.
/// </summary>
[System.Serializable]
public struct RoomExits {
    [SerializeField]
    [BackingFieldTooltip]
    private RoomExitOpening northOpening;

    [SerializeField]
    [BackingFieldTooltip]
    private RoomExitOpening eastOpening;

    [SerializeField]
    [BackingFieldTooltip]
    private RoomExitOpening southOpening;

    [SerializeField]
    [BackingFieldTooltip]
    private RoomExitOpening westOpening;

    public RoomExits(RoomExitOpening north, RoomExitOpening east, RoomExitOpening south, RoomExitOpening west) {
        this.northOpening = north;
        this.eastOpening = east;
        this.southOpening = south;
        this.westOpening = west;
    }

    /// <summary>
    /// Chains to the four-value constructor; plain assignment already copies a struct, so the
    /// result is the same as assigning it.
    /// </summary>
    public RoomExits(RoomExits exitsToCopy)
        : this(exitsToCopy.northOpening, exitsToCopy.eastOpening, exitsToCopy.southOpening, exitsToCopy.westOpening) {
    }

    /// <summary>
    /// Accepts only a single direction. None, or a combined mask such as North | East, matches no
    /// case in GetValue or SetValue and throws ArgumentException.
    /// </summary>
    public RoomExitOpening this[RoomWalls wall] {
        get {
            return this.GetValue(wall);
        }
        set {
            this.SetValue(wall, value);
        }
    }

    public RoomExitOpening North {
        get {
            return this.northOpening;
        }
        set {
            this.northOpening = value;
        }
    }

    public RoomExitOpening East {
        get {
            return this.eastOpening;
        }
        set {
            this.eastOpening = value;
        }
    }

    public RoomExitOpening South {
        get {
            return this.southOpening;
        }
        set {
            this.southOpening = value;
        }
    }

    public RoomExitOpening West {
        get {
            return this.westOpening;
        }
        set {
            this.westOpening = value;
        }
    }

    /// <summary>
    /// Compares wall for exact equality with each single direction, so a newly added direction
    /// needs a case here and in SetValue, or it throws.
    /// </summary>
    public RoomExitOpening GetValue(RoomWalls wall) {
        switch (wall) {
            case RoomWalls.North:
                return this.North;
            case RoomWalls.East:
                return this.East;
            case RoomWalls.South:
                return this.South;
            case RoomWalls.West:
                return this.West;
            default:
                throw new System.ArgumentException(string.Format(
                    "Trying to GetValue for unrecognized wall [{0}]. If we've added an exit direction, add it to this function.",
                    wall));
        }
    }

    /// <summary>
    /// Writes through the properties, so the change lands on this instance only; calling it on a
    /// copy returned by a property or a list loses the write.
    /// </summary>
    public void SetValue(RoomWalls wall, RoomExitOpening opening) {
        switch (wall) {
            case RoomWalls.North:
                this.North = opening;
                break;
            case RoomWalls.East:
                this.East = opening;
                break;
            case RoomWalls.South:
                this.South = opening;
                break;
            case RoomWalls.West:
                this.West = opening;
                break;
            default:
                throw new System.ArgumentException(string.Format(
                    "Trying to SetValue for unrecognized wall [{0}]. If we've added an exit direction, add it to this function.",
                    wall));
        }
    }

    /// <summary>
    /// Walks RoomWallsUtilities.AllDirections and returns false at the first direction whose
    /// opening disagrees with that direction's bit in openings. For example, NorthSouth tested
    /// against a North-only mask fails at South, which is Open while its bit is clear, so the
    /// result is false whatever the other walls hold. Layouts.Any matches every mask because Either
    /// fits both states.
    /// </summary>
    public bool MatchesOpenings(RoomWalls openings) {
        foreach (RoomWalls direction in RoomWallsUtilities.AllDirections) {
            bool isRoomClosed = this[direction].MatchesWall(RBFlagsHelper.IsSet(openings, direction));
            if (!isRoomClosed) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Counts only Open. A layout that is all Either returns false here, a case that
    /// HasAtLeastOneEitherExit detects.
    /// </summary>
    public bool HasAtLeastOneExit() {
        return this.North == RoomExitOpening.Open ||
            this.East == RoomExitOpening.Open ||
            this.South == RoomExitOpening.Open ||
            this.West == RoomExitOpening.Open;
    }

    public override string ToString() {
        return string.Format("[RoomExits: North={0}, East={1}, South={2}, West={3}]",
            this.North,
            this.East,
            this.South,
            this.West);
    }

    /// <summary>
    /// True when any wall is Either; Open and Closed walls do not count.
    /// </summary>
    public bool HasAtLeastOneEitherExit() {
        return this.North == RoomExitOpening.Either ||
            this.East == RoomExitOpening.Either ||
            this.South == RoomExitOpening.Either ||
            this.West == RoomExitOpening.Either;
    }

    /// <summary>
    /// Flags only walls that are exactly Open and leaves Either walls out. For example, North Open,
    /// East Either, South Closed and West Open give North | West.
    /// </summary>
    public RoomWalls GetOpenings() {
        return this.ConvertToWalls(RoomExitOpening.Open);
    }

    /// <summary>
    /// Starts from RoomWalls.None and adds the flag of each wall equal to openingToFlag, so the
    /// result is None when no wall matches.
    /// </summary>
    private RoomWalls ConvertToWalls(RoomExitOpening openingToFlag) {
        RoomWalls result = RoomWalls.None;
        if (this.North == openingToFlag) {
            RBFlagsHelper.Set(ref result, RoomWalls.North);
        }

        if (this.East == openingToFlag) {
            RBFlagsHelper.Set(ref result, RoomWalls.East);
        }

        if (this.South == openingToFlag) {
            RBFlagsHelper.Set(ref result, RoomWalls.South);
        }

        if (this.West == openingToFlag) {
            RBFlagsHelper.Set(ref result, RoomWalls.West);
        }

        return result;
    }

    /// <summary>
    /// Maps each set direction bit to Open and each clear bit to Closed, never to Either, so
    /// ConvertFromWalls(exits.GetOpenings()) turns every Either wall into Closed. Bits other than
    /// the four directions have no effect.
    /// </summary>
    public static RoomExits ConvertFromWalls(RoomWalls walls) {
        var result = new RoomExits();
        result.North = walls.IsSet(RoomWalls.North) ? RoomExitOpening.Open : RoomExitOpening.Closed;
        result.East = walls.IsSet(RoomWalls.East) ? RoomExitOpening.Open : RoomExitOpening.Closed;
        result.South = walls.IsSet(RoomWalls.South) ? RoomExitOpening.Open : RoomExitOpening.Closed;
        result.West = walls.IsSet(RoomWalls.West) ? RoomExitOpening.Open : RoomExitOpening.Closed;
        return result;
    }

    // Some defaulted layout structs
    public static class Layouts {
        /// <summary>
        /// Every wall is Either, so MatchesOpenings returns true for any mask while
        /// HasAtLeastOneExit returns false.
        /// </summary>
        public static readonly RoomExits Any = new RoomExits(
            RoomExitOpening.Either,
            RoomExitOpening.Either,
            RoomExitOpening.Either,
            RoomExitOpening.Either);

        /// <summary>
        /// Each named layout opens the walls in its name and closes the rest; the arguments run
        /// north, east, south, west.
        /// </summary>
        public static readonly RoomExits North = new RoomExits(
            RoomExitOpening.Open,
            RoomExitOpening.Closed,
            RoomExitOpening.Closed,
            RoomExitOpening.Closed);

        public static readonly RoomExits East = new RoomExits(
            RoomExitOpening.Closed,
            RoomExitOpening.Open,
            RoomExitOpening.Closed,
            RoomExitOpening.Closed);

        public static readonly RoomExits South = new RoomExits(
            RoomExitOpening.Closed,
            RoomExitOpening.Closed,
            RoomExitOpening.Open,
            RoomExitOpening.Closed);

        public static readonly RoomExits West = new RoomExits(
            RoomExitOpening.Closed,
            RoomExitOpening.Closed,
            RoomExitOpening.Closed,
            RoomExitOpening.Open);

        public static readonly RoomExits NorthEast = new RoomExits(
            RoomExitOpening.Open,
            RoomExitOpening.Open,
            RoomExitOpening.Closed,
            RoomExitOpening.Closed);

        public static readonly RoomExits EastSouth = new RoomExits(
            RoomExitOpening.Closed,
            RoomExitOpening.Open,
            RoomExitOpening.Open,
            RoomExitOpening.Closed);

        public static readonly RoomExits SouthWest = new RoomExits(
            RoomExitOpening.Closed,
            RoomExitOpening.Closed,
            RoomExitOpening.Open,
            RoomExitOpening.Open);

        public static readonly RoomExits NorthWest = new RoomExits(
            RoomExitOpening.Open,
            RoomExitOpening.Closed,
            RoomExitOpening.Closed,
            RoomExitOpening.Open);

        public static readonly RoomExits NorthSouth = new RoomExits(
            RoomExitOpening.Open,
            RoomExitOpening.Closed,
            RoomExitOpening.Open,
            RoomExitOpening.Closed);

        public static readonly RoomExits EastWest = new RoomExits(
            RoomExitOpening.Closed,
            RoomExitOpening.Open,
            RoomExitOpening.Closed,
            RoomExitOpening.Open);

        public static readonly RoomExits NorthEastSouth = new RoomExits(
            RoomExitOpening.Open,
            RoomExitOpening.Open,
            RoomExitOpening.Open,
            RoomExitOpening.Closed);

        public static readonly RoomExits NorthEastWest = new RoomExits(
            RoomExitOpening.Open,
            RoomExitOpening.Open,
            RoomExitOpening.Closed,
            RoomExitOpening.Open);

        public static readonly RoomExits NorthSouthWest = new RoomExits(
            RoomExitOpening.Open,
            RoomExitOpening.Closed,
            RoomExitOpening.Open,
            RoomExitOpening.Open);

        public static readonly RoomExits EastSouthWest = new RoomExits(
            RoomExitOpening.Closed,
            RoomExitOpening.Open,
            RoomExitOpening.Open,
            RoomExitOpening.Open);

        /// <summary>
        /// Every wall is Open, so GetOpenings returns all four direction flags.
        /// </summary>
        public static readonly RoomExits Open = new RoomExits(
            RoomExitOpening.Open,
            RoomExitOpening.Open,
            RoomExitOpening.Open,
            RoomExitOpening.Open);

        /// <summary>
        /// Uses the struct default, so each wall holds the zero value of RoomExitOpening rather
        /// than an explicitly passed Closed.
        /// </summary>
        public static readonly RoomExits Closed = new RoomExits();
    }
}
