using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;

/// <summary>
/// Base class for a quest.
/// </summary>
[System.Serializable]
public abstract class Quest : SaveableScriptableObject
{
    [SerializeField, Tooltip("The quest's reward")]
    Reward reward;

    [SerializeField, Tooltip("(Optional) The Achievement to award upon completion.")]
    UserAchievement completionAchievement;

    [SerializeField, Tooltip("Flag the quest to reset after being completed, so that it can be replayed.")]
    bool isRepeatable;

    public Reward Reward { get { return this.reward; } }

    /// <summary>
    /// This function determines if the map supports the quest, and, if so, actually
    /// distributes the quest itself.
    /// </summary>
    /// <param name="roomGrid">Room grid.</param>
    /// <param name="rng">C# Random number generator.</param>
    public abstract bool DistributeQuestRequirements(RoomGridBlueprint roomGrid, System.Random rng);

    /// <summary>
    /// Resets a Quest back to Inactive. Only use this if you truly want to reset the quest.
    /// </summary>
    public void ResetQuest()
    {
        // Sets the saved status before running the subclass hook, so OnQuestReset sees the quest
        // already Inactive.
        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.SetQuestProgress(this, QuestInstance.QuestStatus.Inactive);
        this.OnQuestReset();
    }

    /// <summary>
    /// Finishes the quest by awarding the Reward and setting the quest into a completed state so it
    /// won't award the reward again.
    /// </summary>
    public void CompleteQuest()
    {
        // With no primary player, the reward and achievement are skipped, yet the quest is still
        // marked Completed below.
        var hero = Player.Primary;
        if (hero != null)
        {
            if (this.Reward != null)
            {
                hero.PlayerObject.GetComponent<InventoryUser>().Inventory.AddReward(this.Reward);
            }

            if (this.completionAchievement != null)
            {
                hero.User.Achievements.Award(this.completionAchievement);
            }
        }

        // Completion is saved before the repeat check; a repeatable quest is overwritten back to
        // Inactive right after, so it never stays Completed.
        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.SetQuestProgress(this, QuestInstance.QuestStatus.Completed);

        if (isRepeatable)
        {
            this.ResetQuest();
        }

        // Runs after any reset, so OnQuestComplete still fires for repeatable quests even though
        // their saved status is already Inactive.
        this.OnQuestComplete();
    }

    protected virtual void OnQuestReset()
    {
    }

    protected virtual void OnQuestComplete()
    {
    }

    /// <summary>
    /// Adds the tag to the room's existing flags rather than replacing them, then writes the room
    /// back into the grid.
    /// </summary>
    protected void AssignTagToRoom(RoomGridBlueprint roomGrid, Vector2Int roomCoordinate, PointOfInterestTags tag, System.Random rng)
    {
        RoomBlueprint room = roomGrid.GetBlueprintByLocalCoordinate(roomCoordinate);

        var currentTags = room.PointOfInterestTagsToSpawn;
        RBFlagsHelper.Set(ref currentTags, tag);
        room.PointOfInterestTagsToSpawn = currentTags;

        // Gives each tagged room a fresh seed from the shared generator, so placement stays
        // reproducible for a given map seed.
        room.PointsOfInterestSeed = rng.Next(0, 10000);

        roomGrid.SetRoomBlueprintAtCoordinate(room, roomCoordinate);
    }
}
