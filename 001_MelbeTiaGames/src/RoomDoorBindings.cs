/*
 * Maps positions of a room, named by RelativeKey, to DoorBinding objects in a dictionary that
 * starts empty. The named properties and the indexer all read and write that one dictionary.
 * Reading a position that was never assigned throws KeyNotFoundException rather than returning
 * null, so callers check HasMappingForRelativeKey first.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomDoorBindings {
    public enum RelativeKey {
        InteriorDoor,
        CaveHole,
        North,
        East,
        South,
        West,
        Ceiling,
        EmbeddedDoorA,
        EmbeddedDoorB,
        EmbeddedDoorC
    }

    private Dictionary<RelativeKey, DoorBinding> doorMappings;

    public RoomDoorBindings() {
        doorMappings = new Dictionary<RelativeKey, DoorBinding>();
    }

    /// <summary>
    /// Gives the new instance its own dictionary and a new DoorBinding built from each source
    /// value, so later replacing an entry in either instance leaves the other alone. A null
    /// argument throws when its dictionary is read.
    /// </summary>
    public RoomDoorBindings(RoomDoorBindings other) {
        doorMappings = new Dictionary<RelativeKey, DoorBinding>();
        foreach (KeyValuePair<RelativeKey, DoorBinding> kvp in other.doorMappings) {
            doorMappings.Add(kvp.Key, new DoorBinding(kvp.Value));
        }
    }

    public DoorBinding North {
        get {
            return this[RelativeKey.North];
        }
        set {
            this[RelativeKey.North] = value;
        }
    }

    public DoorBinding East {
        get {
            return this[RelativeKey.East];
        }
        set {
            this[RelativeKey.East] = value;
        }
    }

    public DoorBinding South {
        get {
            return this[RelativeKey.South];
        }
        set {
            this[RelativeKey.South] = value;
        }
    }

    public DoorBinding West {
        get {
            return this[RelativeKey.West];
        }
        set {
            this[RelativeKey.West] = value;
        }
    }

    public DoorBinding InteriorDoor {
        get {
            return this[RelativeKey.InteriorDoor];
        }
        set {
            this[RelativeKey.InteriorDoor] = value;
        }
    }

    public DoorBinding CaveHoleEntrance {
        get {
            return this[RelativeKey.CaveHole];
        }
        set {
            this[RelativeKey.CaveHole] = value;
        }
    }

    public DoorBinding CeilingEntrance {
        get {
            return this[RelativeKey.Ceiling];
        }
        set {
            this[RelativeKey.Ceiling] = value;
        }
    }

    /// <summary>
    /// Reading throws for an unmapped key, while writing adds or overwrites without any check.
    /// EmbeddedDoorA, B and C have no named property and are reached only through this indexer.
    /// </summary>
    public DoorBinding this[RelativeKey key] {
        get {
            if (!HasMappingForRelativeKey(key)) {
                throw new KeyNotFoundException(string.Format("Trying to get DoorBinding for {0} Relative Key but no door mappping exists for that key.", key));
            }

            return doorMappings[key];
        }

        set {
            doorMappings[key] = value;
        }
    }

    /// <summary>
    /// Returns a fresh list, so adding to it or removing from it leaves the mappings unchanged. Its
    /// order follows dictionary enumeration, not RelativeKey order.
    /// </summary>
    public List<DoorBinding> GetAllBindings() {
        List<DoorBinding> result = new List<DoorBinding>();
        foreach (KeyValuePair<RelativeKey, DoorBinding> kvp in doorMappings) {
            result.Add(kvp.Value);
        }

        return result;
    }

    public bool HasMappingForRelativeKey(RelativeKey key) {
        return doorMappings.ContainsKey(key);
    }
}
