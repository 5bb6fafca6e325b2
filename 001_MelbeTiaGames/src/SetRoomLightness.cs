/*
 * Passes newLightness to the assigned Room's SetLightness on either a trigger hit or a void event;
 * both go through Execute.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Changes the lightness of a given Room.
/// </summary>

[AddComponentMenu("TriggerActions/SetRoomLightness")]
public class SetRoomLightness : RBMonoBehaviour, ITriggerAction
{
    [SerializeField]
    private Room room;

    [SerializeField]
    private float newLightness;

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
        SetLightnessForRoom(this.room, this.newLightness);
    }

    /// <summary>
    /// Static helper that reads nothing from the component; the room and the value come in as
    /// arguments from Execute.
    /// </summary>
    private static void SetLightnessForRoom(Room desiredRoom, float lightness)
    {
        desiredRoom.SetLightness(lightness);
    }
}
