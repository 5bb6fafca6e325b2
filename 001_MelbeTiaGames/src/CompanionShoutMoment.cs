/*
 * Makes the first Companion found in this object's scene speak nodeToSpeak, whether called
 * directly or from a trigger hit. When saveGameKey is assigned and its generic progression bool is
 * already true, nothing happens; this component only reads that bool and never sets it.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

[AddComponentMenu("TriggerActions/CompanionShoutMoment")]
public class CompanionShoutMoment : RBMonoBehaviour, ITriggerAction, INiladicAction
{
    [SerializeField]
    [Tooltip("SaveGameKey for the radio moment, used to flag it seen.")]
    private SaveGameKey saveGameKey;

    [SerializeField]
    private float timeToShout;

    [SerializeField]
    [Tooltip("The dialogue node to speak when the action is executed")]
    private DialogueNode nodeToSpeak;

    public void ExecuteAction()
    {
        SaveGameData currentData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;

        // An unassigned key skips the check, so the shout plays on every call.
        if (this.saveGameKey != null
            && currentData.GenericProgression.GetBool(this.saveGameKey))
        {
            return;
        }

        Companion[] companions = this.gameObject.scene.FindComponentsOfType<Companion>();
        if (companions != null && companions.Length > 0)
        {
            // Take the first one (There shouldn't be multiple companions in a level!)
            companions[0].Talk(this.nodeToSpeak, this.timeToShout, null);
        }
    }

    public void HandleTriggerEvent(Collider2D collider)
    {
        this.ExecuteAction();
    }
}
