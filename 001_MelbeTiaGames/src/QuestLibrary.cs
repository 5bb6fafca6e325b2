using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// A database of the quests that are valid in the game.
/// </summary>
public class QuestLibrary : Singleton<QuestLibrary>
{
    [SerializeField]
    private List<Quest> allQuests;

    public Quest LoadQuestFromGUID(SaveableGUID guid)
    {
        // An unset GUID never matches, so it is rejected before the search.
        if (!guid.IsSet)
        {
            return null;
        }

        // Linear search; the first quest with a matching GUID wins if duplicates exist.
        return this.allQuests.FirstOrDefault(q => q.SaveableGUID == guid);
    }
}
