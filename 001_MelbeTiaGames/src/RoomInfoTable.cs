using MelbeTiaGames.Tools.SOTables;
using UnityEngine;

///
/// NOTE: This class is not in use yet, but may be used for rarity and spawn weights, etc.
///
public class RoomInfoTable : ScriptableObjectTable<RoomInfo>
{
    public override bool ShouldSkipEntry(RoomInfo entry)
    {
        // Every entry is kept; no RoomInfo is filtered out.
        return false;
    }
}
