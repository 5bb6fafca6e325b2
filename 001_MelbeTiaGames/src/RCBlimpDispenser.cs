/*
 * Gadget that launches a remote-controlled blimp and steers it with the owning Hero's input for as
 * long as the Execute state lasts. Upgrades passed to SetUpgrades are filtered down to
 * RCBlimpUpgrade and folded into the spawned blimp's movement and nitro settings. Each Update in
 * Execute turns input into one message to the blimp, and the use ends when that blimp reports that
 * it died.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;

public class RCBlimpDispenser : Gadget
{
    /// <summary>
    /// Null until SetUpgrades runs; both readers treat null as no upgrades.
    /// </summary>
    private List<RCBlimpUpgrade> blimpUpgrades;

    public override void SetUpgrades(ItemUpgrade[] itemUpgrades)
    {
        // Non-blimp upgrades are dropped, and each call replaces the whole list.
        this.blimpUpgrades = itemUpgrades.Where(i => i is RCBlimpUpgrade).Cast<RCBlimpUpgrade>().ToList();
    }

    public override ItemUpgrade[] GetUpgrades()
    {
        if (this.blimpUpgrades == null)
        {
            // Until we finalize this system, the upgrade list may be null.
            return new ItemUpgrade[0];
        }

        return this.blimpUpgrades.Cast<ItemUpgrade>().ToArray();
    }

    protected override Doodad SpawnGadgetDoodad()
    {
        TopDown2DVector blimpBottomPosition = this.Owner.Root.TopDownPosition;
        // The blimp starts above the owner by the height of layer 0.5 and faces the owner's
        // current facing direction.
        blimpBottomPosition.GameHeight = this.Owner.Root.TopDownPosition.GameHeight + WorldPhysics.GetHeightForLayer(0.5f);
        RCBlimp blimp = (RCBlimp)Mine.Spawn(
            (RCBlimp)this.DoodadPrefab,
            blimpBottomPosition,
            new DamageOwner(this.Owner),
            Vector2Utilities.GetHeadingFromDirection(this.Owner.CurrentFacingBlend.BlendValue));

        // We must listen to the Doodad's notifications so we know when to finish up.
        blimp.NotificationListeners.AddListener(this);

        // Upgrades are applied after spawning because they rewrite the live blimp's movement
        // config and fields.
        this.ApplyUpgrades(blimp);

        return blimp;
    }

    /// <summary>
    /// Each adjustment receives the blimp's unmodified base value plus the running value, so
    /// stacking follows list order. The nitro count is truncated to int after each step, and high
    /// impact is on if the blimp or any upgrade has it. All values are written back once, after the
    /// loop.
    /// </summary>
    private void ApplyUpgrades(RCBlimp blimp)
    {
        if (this.blimpUpgrades == null)
        {
            // Until we finalize this system, the upgrade list may be null.
            return;
        }

        BipedController2D blimpMovementController = blimp.GetComponent<BipedController2D>();
        float speed = blimpMovementController.ConfigBiped2d.MoveSpeed;
        float acceleration = blimpMovementController.ConfigBiped2d.MoveAcceleration;
        float turnDamping = blimpMovementController.ConfigBiped2d.FaceRotationDamping;
        int numNitros = blimp.NumNitrosAvailable;
        float nitroBoost = blimp.NitroBoostAmount;
        bool highImpact = blimp.HasHighImpact;

        foreach (RCBlimpUpgrade blimpUpgrade in this.blimpUpgrades)
        {
            speed = blimpUpgrade.SpeedAdjustment.ApplyStatToValue(blimpMovementController.ConfigBiped2d.MoveSpeed, speed);
            acceleration = blimpUpgrade.AccelerationAdjustment.ApplyStatToValue(blimpMovementController.ConfigBiped2d.MoveAcceleration, acceleration);
            turnDamping = blimpUpgrade.TurnDampingAdjustment.ApplyStatToValue(blimpMovementController.ConfigBiped2d.FaceRotationDamping, turnDamping);
            numNitros = (int)blimpUpgrade.NumNitrosAdjustment.ApplyStatToValue(blimp.NumNitrosAvailable, numNitros);
            nitroBoost = blimpUpgrade.NitroBoostAdjustment.ApplyStatToValue(blimp.NitroBoostAmount, nitroBoost);
            highImpact |= blimpUpgrade.HasHighImpact;
        }

        blimpMovementController.ConfigBiped2d.MoveSpeed = speed;
        blimpMovementController.ConfigBiped2d.MoveAcceleration = acceleration;
        blimpMovementController.ConfigBiped2d.FaceRotationDamping = turnDamping;
        blimp.NumNitrosAvailable = numNitros;
        blimp.NitroBoostAmount = nitroBoost;
        blimp.HasHighImpact = highImpact;
    }

    protected class RCBlimpDispenserStateMachine : GadgetStateMachine
    {
        protected class Equipped : GadgetStateMachine.Equipped
        {
            protected class Execute : GadgetStateMachine.Equipped.Execute
            {
                /// <summary>
                /// Forwards to the next handler first, then sends exactly one message to the blimp
                /// per update, chosen by priority: trigger the mine, then nitro on Attack,
                /// otherwise steering. The cast to Hero assumes that only a Hero owns this gadget.
                /// </summary>
                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    StateMachine.StateNextHandler(instance, ref msg);

                    var gadget = (RCBlimpDispenser)instance.User;
                    Hero hero = (Hero)gadget.Owner;
                    bool triggerToWantsUseToMine = false;

                    // Prototypes trigger with the widget input; other gadgets need a start-use
                    // request on a slot that holds an RCBlimpDispenser.
                    if (gadget.IsPrototype)
                    {
                        triggerToWantsUseToMine = hero.WantsToHero.UseWidget;
                    }
                    else
                    {
                        triggerToWantsUseToMine = hero.WantsToHero.StartEquippedItemUse && hero.EquippedItems[hero.WantsToHero.EquippedItemSlot] is RCBlimpDispenser;
                    }

                    // Allow the Hero to place landmines by pulling the trigger again after the Gadget is activated
                    if (triggerToWantsUseToMine)
                    {
                        gadget.SpawnedDoodad.SendMsg(default(Mine.Messages.Trigger));
                    }
                    else if (hero.WantsTo.Attack)
                    {
                        gadget.SpawnedDoodad.SendMsg(default(RCBlimp.Messages.PerformNitro));
                    }
                    else
                    {
                        // Get the steer direction from Hero's Move inputs
                        float moveThrottle = hero.WantsTo.MoveThrottle;
                        // Steering scales the horizontal input by the throttle: direction (0.5,
                        // 0.8) at throttle 0.6 gives 0.3. With zero throttle, both the steer value
                        // and the direction are sent as zero.
                        float normalizedSteerValue = moveThrottle > 0f ? hero.WantsTo.MoveDirection.x * moveThrottle : 0f;
                        Vector2 hackMoveDirection = moveThrottle > 0 ? hero.WantsTo.MoveDirection : Vector2.zero;
                        var steerMessage = new RCBlimp.Messages.UpdateSteering
                        {
                            NormalizedSteerValue = normalizedSteerValue,
                            HACKMoveDirection = hackMoveDirection
                        };

                        gadget.SpawnedDoodad.SendMsg(steerMessage);
                    }
                }

                private static void Handle(StateMachine.Instance instance, Doodad.Notify.Died msg)
                {
                    var gadget = (RCBlimpDispenser)instance.User;
                    // Compared with SpawnedDoodad so that only this gadget's own blimp ends the
                    // execution.
                    if (msg.Doodad == gadget.SpawnedDoodad)
                    {
                        gadget.SendMsg(default(Item.Messages.EndExecution));
                    }
                }
            }
        }
    }
}
