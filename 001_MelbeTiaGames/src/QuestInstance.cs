using UnityEngine;

/// <summary>
/// An instantiated version of the Quest, for recording a player's completion progress.
/// </summary>
[System.Serializable]
public class QuestInstance : ISerializationCallbackReceiver
{
    [SerializeField]
    SaveableGUID sourceQuestGUID;
    Quest sourceQuest;

    [SerializeField]
    QuestStatus status;

    public QuestInstance(Quest sourceQuest)
    {
        this.sourceQuest = sourceQuest;
        this.status = QuestStatus.Inactive;
    }

    public enum QuestStatus
    {
        Inactive, // Hasn't been unlocked, quest isn't valid, etc.
        ActiveNotStarted, // Quest is valid, but not started.
        InProgress, // The quest has started, or partially been completed.
        Completed, // The quest has been completed; rewards are available to redeem.
        Redeemed // The player has redeemed the rewards of the quest.
    }

    public Quest SourceQuest { get { return this.sourceQuest; } }
    public QuestStatus Status { get { return this.status; } set { this.status = value; } }

    public void OnBeforeSerialize()
    {
        // Only the GUID is serialized; a null quest saves the default GUID, which loads back as no
        // quest.
        this.sourceQuestGUID = sourceQuest != null ? sourceQuest.SaveableGUID : default(SaveableGUID);
    }

    public void OnAfterDeserialize()
    {
        // Runs during deserialization; if the library singleton is not yet available the quest
        // reference stays null even though the GUID was saved.
        if (QuestLibrary.Instance != null)
        {
            // Resolves the saved GUID back to the quest asset; an unknown or unset GUID gives
            // null.
            this.sourceQuest = QuestLibrary.Instance.LoadQuestFromGUID(this.sourceQuestGUID);
        }
        else
        {
            this.sourceQuest = null;
        }
    }
}
