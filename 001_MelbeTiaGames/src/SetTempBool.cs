using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Sets a Temporary bool in save game that gets reset upon map change
/// </summary>
[AddComponentMenu("TriggerActions/SetTempBool")]
public class SetTempBool : RBMonoBehaviour, ITriggerAction, INiladicAction
{
    [SerializeField]
    [FormerlySerializedAs("saveGameKeyNEW")]
    private SaveGameKey saveGameKey;

    [SerializeField]
    private bool setTrue = true;

    public void ExecuteAction()
    {
        SaveGameData currentData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        currentData.TempNPCTalkProgression.SetBool(this.saveGameKey, this.setTrue);
    }

    public void HandleTriggerEvent(Collider2D collider)
    {
        this.ExecuteAction();
    }
}
