/*
 * Gadget that shrinks a Hero owner by setting its WantsToHero flags. Use and sustained energy
 * drain are both refused while the Hero is in a tiny cave. Each use sets or clears the shrink
 * request depending on the toggle state, and cancel messages undo a non-prototype shrink before
 * passing the message on.
 */
using UnityEngine;
using MelbeTiaGames.StateMachine;

public class Miniaturizer : Gadget
{
    public override bool CanBeUsed()
    {
        if (!base.CanBeUsed())
        {
            return false;
        }

        if (this.Owner is Hero && ((Hero)this.Owner).IsInTinyCave)
        {
            return false;
        }

        return true;
    }

    protected override void Use()
    {
        base.Use();

        if (this.Owner is Hero)
        {
            Hero hero = (Hero)this.Owner;

            if (this.IsToggledUseOn)
            {
                hero.WantsToHero.Shrink = true;
                hero.WantsToHero.ShrinkDuration = this.IsPrototype ? 8f : -1f;
            }
            else
            {
                // Toggling off clears both the request and its duration.
                hero.WantsToHero.Shrink = false;
                hero.WantsToHero.ShrinkDuration = 0f;
            }
        }
    }

    protected override bool CanConsumeSustainedEnergyThisUpdate()
    {
        if (!base.CanConsumeSustainedEnergyThisUpdate())
        {
            return false;
        }

        if (this.Owner is Hero && ((Hero)this.Owner).IsInTinyCave)
        {
            return false;
        }

        return true;
    }

    private void CancelUse()
    {
        // Only a toggled-on, non-prototype use on a Hero is undone; it then also spawns the FX
        // from the current use config's execute stage.
        if (this.IsToggledUseOn && !this.IsPrototype && this.Owner is Hero)
        {
            Hero hero = (Hero)this.Owner;
            hero.WantsToHero.Shrink = false;

            var config = this.CurrentUseConfig;
            this.SpawnFXFromStageConfig(config.ExecuteStageConfig.ItemConfig);
        }
    }

    protected class MiniaturizerStateMachine : GadgetStateMachine
    {
        private static void Handle(StateMachine.Instance instance, Item.Messages.CancelUseFromUser msg)
        {
            ((Miniaturizer)instance.User).CancelUse();
            // Forwarding after CancelUse keeps the parent handlers' cancel behaviour running.
            StateMachine.StateNextHandler(instance, ref msg);
        }

        private static void Handle(StateMachine.Instance instance, Item.Messages.CancelUseFromItem msg)
        {
            ((Miniaturizer)instance.User).CancelUse();
            StateMachine.StateNextHandler(instance, ref msg);
        }
    }
}
