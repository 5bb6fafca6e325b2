/*
 * Chooses the Sparkmaster's opening line each time a conversation starts. The invention line is
 * used when the user's inventory holds any equippable invention, and the other line otherwise; the
 * base method then speaks it.
 */
using MelbeTiaGames.StateMachine;
using UnityEngine;

/// <summary>
/// Talk interactble for the Sparkmaster, the Town crafting master.
/// </summary>
public class SparkmasterTalkInteractable : TalkInteractable
{
    [Header("Sparkmaster Talk Interactable")]
    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode rootDialogueNodeNoInvention;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode rootDialogueNodeHasInvention;

    protected override void OnEnterUseInteractable()
    {
        if (this.HasInventionInInventory())
        {
            this.RootDialogueNode = this.rootDialogueNodeHasInvention;
        }
        else
        {
            this.RootDialogueNode = this.rootDialogueNodeNoInvention;
        }

        base.OnEnterUseInteractable();
    }

    private bool HasInventionInInventory()
    {
        // The current user must carry an InventoryUser here, or reading Inventory throws.
        var inventory = this.CurrentUser.GetComponent<InventoryUser>().Inventory;
        return inventory.HasAnyEquippableInvention();
    }
}
