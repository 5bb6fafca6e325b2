/*
 * Sends an Open message to the assigned Door; a trigger hit and a parameterless void event both
 * take the same path through Execute.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Opens the given Door
/// </summary>

[AddComponentMenu("TriggerActions/OpenDoor")]
public class OpenDoor : RBMonoBehaviour, ITriggerAction
{
    [SerializeField]
    private Door door;

    /// <summary>
    /// Any collider opens the door; the argument is not inspected.
    /// </summary>
    public void HandleTriggerEvent(Collider2D touchingCollider)
    {
        this.Execute();
    }

    public void HandleVoidEvent()
    {
        this.Execute();
    }

    private void Execute()
    {
        SendMessageToDoor(this.door);
    }

    private static void SendMessageToDoor(Door targetDoor)
    {
        targetDoor.SendMsg(default(Door.Messages.Open));
    }
}
