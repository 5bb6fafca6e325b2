using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// At LateInitialize, this fires the event once when the save bool equals invokeWhenBoolIs.
/// </summary>
public class BoolBasedEvent : RBMonoBehaviour
{
    [SerializeField]
    private SaveGameKey saveGameBoolToCheck;

    [SerializeField]
    private bool invokeWhenBoolIs;

    [SerializeField]
    private UnityEvent eventToInvoke;

    protected override void LateInitialize()
    {
        base.LateInitialize();

        bool shouldInvoke = Singleton<ApplicationManager>.Instance.CurrentSaveGameData.GenericProgression.GetBool(this.saveGameBoolToCheck) == this.invokeWhenBoolIs;
        if (shouldInvoke)
        {
            this.eventToInvoke.Invoke();
        }
    }
}
