/*
 * Writes setTrue into the current save's generic progression under saveGameKey when triggered or
 * executed. setTrue defaults to true, so a component left as it is marks the key true; clear it to
 * write false instead.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Sets a generic bool in save game
/// </summary>
[AddComponentMenu("TriggerActions/SetBool")]
public class SetBool : RBMonoBehaviour, ITriggerAction, INiladicAction
{
    [SerializeField]
    private SaveGameKey saveGameKey;

    [SerializeField]
    private bool setTrue = true;

    public void ExecuteAction()
    {
        SaveGameData currentData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        currentData.GenericProgression.SetBool(this.saveGameKey, this.setTrue);
    }

    public void HandleTriggerEvent(Collider2D collider)
    {
        this.ExecuteAction();
    }
}
