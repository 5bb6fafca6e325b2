using UnityEngine;

/// <summary>
/// Table of GameStringInfo objects. This is a
/// child of the ScriptableObject TableAsset, which
/// is all handled by the Assets/Tools/SOTable plugin.
/// </summary>
public class GameStringTable : MelbeTiaGames.Tools.SOTables.ScriptableObjectTable<GameStringInfo>
{
    /// <summary>
    /// Override ShouldSkipEntry to skip any GameStrings who have ShouldBeTranslated set to false.
    /// </summary>
    /// <returns><c>true</c>, if the entry should be skipped, <c>false</c> otherwise.</returns>
    /// <param name="entry">Entry.</param>
    public override bool ShouldSkipEntry(GameStringInfo entry)
    {
        // Use this to ignore any items we want hidden from spreadsheet or NOT to be localized
        return !entry.ShouldBeTranslated;
    }
}
