/*
 * Adds companion controls to the fighter brain. Each reset gives the companion fresh companion
 * wants, and an added normal check writes five of those wants from buttons.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class BrainHumanCompanion : BrainHumanFighter
{
    protected override void ResetDesiredVars()
    {
        // The base resets the fighter wants; the companion wants are replaced separately
        // afterward.
        base.ResetDesiredVars();
        ((Companion)this.ControlledObject).WantsToCompanion = new Companion.Desired();
    }

    protected override void AddInputChecks()
    {
        base.AddInputChecks();
        this.DebugActions.Add(this.CheckCompanionDebug);
        // Appended after the movement and attack checks the base registered.
        this.NormalActions.Add(this.CheckCompanionActions);
    }

    private void CheckCompanionDebug(Player player, WorldObject controlledObject)
    {
        UnityEngine.Input.GetKeyDown(KeyCode.M);
    }

    private void CheckCompanionActions(Player player, WorldObject controlledObject)
    {
        Companion companion = this.ControlledObject as Companion;
        Rewired.Player inputPlayer = player.Input;
        // GetButtonDown is true only on the frame a button goes down, while GetButton stays true
        // as long as it is held. So BeepHorn drives both a one-frame beep and a held mega horn
        // charge.
        companion.WantsToCompanion.UseClawFisher = inputPlayer.GetButtonDown(RewiredConsts.Action.UseClawFisher);
        companion.WantsToCompanion.UseMuckVac = inputPlayer.GetButton(RewiredConsts.Action.UseMuckVac);
        companion.WantsToCompanion.UseSparkLight = inputPlayer.GetButtonDown(RewiredConsts.Action.Menu_LightTorchClockwise);
        companion.WantsToCompanion.BeepHorn = inputPlayer.GetButtonDown(RewiredConsts.Action.BeepHorn);
        companion.WantsToCompanion.ChargeMegaHorn = inputPlayer.GetButton(RewiredConsts.Action.BeepHorn);
    }
}
