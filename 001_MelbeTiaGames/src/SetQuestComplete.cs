/*
 * Calls CompleteQuest on the assigned Quest when triggered or executed; the touching collider is
 * ignored.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Sets a quest to complete in save game
/// </summary>
[AddComponentMenu("TriggerActions/SetQuestComplete")]
public class SetQuestComplete : RBMonoBehaviour, ITriggerAction, INiladicAction
{
    [SerializeField]
    private Quest questToComplete;

    public void ExecuteAction()
    {
        // An unassigned quest makes the action do nothing instead of throwing.
        if (this.questToComplete != null)
        {
            this.questToComplete.CompleteQuest();
        }
    }

    public void HandleTriggerEvent(Collider2D collider)
    {
        this.ExecuteAction();
    }
}
