using System;

/// <summary>
/// Points of interest that quests ask a room to spawn; a room's tags are a set of these bits.
/// </summary>
[Flags]
public enum PointOfInterestTags
{
    None = 0,
    JetpackRacer = 1 << 0,
    JetpackRacerFinishLine = 1 << 1,
    BioLabEvacuee = 1 << 2,
    TwinExplorerBoy = 1 << 3,
    TwinExplorerGirl = 1 << 4,
}
