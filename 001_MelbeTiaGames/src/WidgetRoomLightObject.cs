/*
 * FX that brightens the room it starts in and fades that light back out over its lifetime, never
 * dimming the room below the lightness it had at the start.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// An object that can modify the room's lightness when it's within the room.
/// </summary>
public class WidgetRoomLightObject : FX
{
    private Room containingRoom;
    private float initialRoomLightness;     // The room's lightness when this was initialized.

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Restarts the Started timer so the fade is measured from this point.
        this.TimeSinces[TimeSince.Started] = 0f;
        this.containingRoom = GetContainingRoom();
        if (this.containingRoom != null)
        {
            this.initialRoomLightness = this.containingRoom.Lightness;
        }
    }
    
    protected override void BaseUpdate(float deltaTime)
    {
        base.BaseUpdate(deltaTime);

        float lightness = 1f;
        // Fades from 1 to 0 over LifetimeOverride. With 4 s the value is 0.75 at 1 s, and with a
        // starting room lightness of 0.3 the room stays at 0.3 from 2.8 s on. Without a positive
        // override the value stays at 1.
        if (this.LifetimeOverride > 0f)
        {
            lightness = 1f - Mathf.Clamp01(this.TimeSinces[TimeSince.Started] / this.LifetimeOverride);
        }

        if (this.containingRoom != null)
        {
            this.containingRoom.SetLightness(Mathf.Max(this.initialRoomLightness, lightness));
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Restores the lightness saved at initialization.
        if (this.containingRoom != null)
        {
            this.containingRoom.SetLightness(this.initialRoomLightness);
        }
    }

    protected static class TimeSince
    {
        public const string Started = "Started";
    }
}
