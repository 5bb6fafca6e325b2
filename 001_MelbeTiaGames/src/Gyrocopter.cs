/*
 * Switches a single emergency flag on or off. It pushes the new state to child Haywire components,
 * which start or stop toggling their switches, and to child LoopingFXSpawner components, which
 * start or stop their looping effects.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class Gyrocopter : RBMonoBehaviour
{
    private bool isInEmergencyMode = false;

    [BitStrap.Button]
    public void ToggleEmergency()
    {
        SetEmergency(!this.isInEmergencyMode);
    }

    public void SetEmergency(bool doEmergency) {
        // The flag is stored first so both helpers get the same new value, and ToggleEmergency
        // reads it to flip the state.
        this.isInEmergencyMode = doEmergency;
        TurnOnHaywireObjects(this.isInEmergencyMode);
        TurnOnSteam(this.isInEmergencyMode);
    }

    private void TurnOnHaywireObjects(bool doTurnOn)
    {
        var haywireObjects = this.GetComponentsInChildrenPooled<Haywire>(false);
        foreach (var haywireObject in haywireObjects)
        {
            haywireObject.SetHaywire(doTurnOn);
        }
        ListPool.Free<Haywire>(haywireObjects);

    }

    private void TurnOnSteam(bool doTurnOn)
    {
        var steamSpawners = this.GetComponentsInChildrenPooled<LoopingFXSpawner>(false);
        if (steamSpawners.Count == 0)
        {
            return;
        }

        foreach (var steamSpawner in steamSpawners)
        {
            if (doTurnOn)
            {
                steamSpawner.StartLoopingFX();
            }
            else
            {
                steamSpawner.StopLoopingFX();
            }
        }

        ListPool.Free<LoopingFXSpawner>(steamSpawners);
    }
}
