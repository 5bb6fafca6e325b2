/*
 * Runs the player's hero through a nested state machine. Each Character.Messages.CheckChangeStates
 * message reaches the current state, which polls the Desired input flags through the static Check
 * helpers in its own priority order and switches state on the first one that fires. Inventory,
 * health, damage and buff notifications are handled at the top of HeroStateMachine, mostly after
 * StateNextHandler lets the nested states act, so gear bonuses, invulnerability and revive widgets
 * see amounts the states have already adjusted. States share the hero's private fields as scratch
 * data: queuedItemToUse is handed to itemInUse, edgeFallAirLocation is written by the edge cast
 * and read by the fall states, and TimeSinces entries are zeroed on entry and compared later.
 * Equipped items and the widget are mirrored into the save data for the player only, and the
 * Desired emote queue feeds the Emoting state.
 */
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using MelbeTiaGames.Sparklite.UI;

/// <summary>
/// The MonoBehaviour <see cref="UserCharacter"/> representing the playable main character in the game.
/// Handle hero input here.
/// </summary>
public partial class Hero : Fighter
{
    #region ENUMERATIONS

    /// <summary>
    /// The base amount of time it takes to charge up the attack charge-up before firing/executing.
    /// </summary>
    private const float BaseHammerChargeUpDuration = 0.923f;
    /// <summary>
    /// The duration that the edge-fall push must be held before changing to fall state.
    /// </summary>
    private const float EdgeFallPushDuration = 0f;

    /// <summary>
    /// String keys passed to Timers.StartTimer. Every TimerCompleted handler in the state machine
    /// compares msg.TimerId against one of these and forwards any other id with StateNextHandler,
    /// so a new timer needs a key here and a matching branch in the state that starts it, or its
    /// completion goes unnoticed.
    /// </summary>
    protected static class TimerIDs
    {
        /// <summary>
        /// Started by ChargeUp.Enter with 0.923 s, or 0.4615 s when HammerQuickCharge gear halves
        /// it; completion marks the hammer fully charged.
        /// </summary>
        public const string HammerChargeUpComplete = "HammerChargeUpComplete";
        /// <summary>
        /// Ends plain emotes and reward emotes shown without a HUD, one second after EmotingLoop
        /// begins.
        /// </summary>
        public const string EmoteTimeUp = "EmoteTimeUp";
        /// <summary>
        /// Gives IllegalSwimming 0.2 s before the hero is snapped back to ResetLocation.
        /// </summary>
        public const string IllegalSwimTimeUp = "IllegalSwimTimeUp";
        /// <summary>
        /// Sets the one-second length of the DiveLoop substate before DiveUp.
        /// </summary>
        public const string DiveLoopDurationComplete = "DiveLoopDurationComplete";
        /// <summary>
        /// Gives QuicksandPit 0.5 s before the fake knockback to ResetLocation.
        /// </summary>
        public const string QuicksandPitTimeUp = "QuicksandPitTimeUp";
        /// <summary>
        /// Only started when ShrinkDuration is above 0; on completion the shrink ends normally.
        /// </summary>
        public const string AutoUnshrinkTimeUp = "AutoUnshrinkTimeUp";
        /// <summary>
        /// These three keys sequence TeleportIn: the sound at 0.5 s, the laser at 1.0 s, and the
        /// hero becoming visible 0.125 s after the laser.
        /// </summary>
        public const string SpawnTeleportInDelay = "SpawnTeleportInDelay";
        public const string PlayTeleportInSFX = "PlayTeleportInSFX";
        public const string SpawnTeleportInAppearDelay = "SpawnTeleportInAppearDelay";
        /// <summary>
        /// Started with ModifiedWidgetChargeTime when the widget warm-up begins; completion
        /// executes the widget.
        /// </summary>
        public const string WidgetWarmUpComplete = "WidgetWarmUpComplete";
    }

    /// <summary>
    /// Global animation identifiers for custom Hero use.
    /// </summary>
    public enum AnimID
    {
        /// <summary>
        /// Values are passed to PlayAnim and HasAnim; here Dodging plays Roll, RocketDash plays
        /// Dash, EdgeFall plays EdgeJump, JumpInDoor plays JumpInSinkhole, and the swim, shrink and
        /// emote states play their loops.
        /// </summary>
        Dodge,
        Aim,
        UseGadget,
        EmoteCheerStart,
        EmoteCheerLoop,
        EmoteRadioStart,
        EmoteRadioLoop,
        EdgeJump,
        Dash,
        ShrunkIdleLoop,
        ShrunkMoveLoop,
        EnterDeepLiquid,
        SwimIdleLoop,
        SwimMoveLoop,
        SwimDiveDown,
        SwimDiveLoop,
        SwimDiveUp,
        Roll,
        JumpInSinkhole,
        ClimbRopeStart,
        ClimbRopeLoop,
    }

    protected enum AttackAnimID
    {
        SwingA,
        SwingB,
        SwingC,
        HammerCharge,
        HammerChargeMove,
        HammerLoop,
        HammerMoveLoop,
        HammerSlam
    }

    /// <summary>
    /// The three blimp animations are reused by both UsingWidget and CompanionUse for warm-up,
    /// execution and cool-down.
    /// </summary>
    protected enum ItemAnimID
    {
        BlimpWarmUp,
        BlimpExecute,
        BlimpCoolDown,
    }

    /// <summary>
    /// WarmUpItem plays LtgChargeStrong when the LightningGun's perfect window starts, then after
    /// each warm-up animation ends loops LtgChargeLoop or LtgChargeStrongLoop depending on
    /// itemWarmUpAnimLevel.
    /// </summary>
    public enum LightningGunUserAnimID
    {
        LtgCharge,
        LtgChargeLoop,
        LtgChargeStrong,
        LtgChargeStrongLoop,
        LtgShoot,
        LtgShootStrong,
        LtgAimLoop,
    }

    protected enum PeaShooterUserAnimID
    {
        PeaAimLoop,
        PeaShoot,
        PeaCooldown,
    }

    /// <summary>
    /// Played by the Spawning substates; IncapacitatedGetup is optional, and its absence makes the
    /// get-up skip straight to AutoChangeState.
    /// </summary>
    protected enum ExtraSpawnAnimID
    {
        IncapacitatedLoop,
        IncapacitatedGetup,
        TeleportIn
    }

    /// <summary>
    /// GetSpawnMode picks one of these; Normal leaves the hero in Spawning itself with no substate.
    /// </summary>
    public enum SpawnMode
    {
        Normal,
        Incapacitated,
        TeleportIn
    }

    /// <summary>
    /// Keys into the TimeSinces table. States write 0 to an entry to restart it and later compare
    /// the entry against a duration, e.g. WidgetUseStarted against 0.25 s or DodgeStarted against
    /// 0.05 s.
    /// </summary>
    protected static class TimeSince
    {
        public const string DodgeStarted = "DodgeStarted";
        public const string WidgetUseStarted = "WidgetUseStarted";
        public const string ShrunkenStarted = "ShrunkenStarted";
        public const string ItemLastExecuted = "ItemLastExecuted";
        public const string EdgeFallPushStarted = "EdgeFallPushStarted";
        public const string EdgeFallStarted = "EdgeFallStarted";
        public const string JumpIntoDoorStarted = "JumpIntoDoorStarted";
        public const string BaronPlatformTeleportRequested = "BaronPlatformTeleportRequested";
        /// <summary>
        /// Throttles the not-enough-energy sound in CheckItem to one play per 0.2 s.
        /// </summary>
        public const string NotEnoughEnergyErrorSound = "NotEnoughEnergyErrorSound";
    }

    /// <summary>
    /// An identifer for reticle FX
    /// </summary>
    private enum ReticleID
    {
        /// <summary>
        /// Mapped to the serialized ReticleFX fields by GetReticleFXByID; only the three gun item
        /// types show a reticle.
        /// </summary>
        PeaShooter,
        PlasmaGun,
        LightningGun
    }

    #endregion // ENUMERATIONS

    /// <summary>
    /// Hero-specific states and handlers layered on FighterStateMachine. Each static Check helper
    /// tests one Desired flag, changes state and returns true when it acts, so callers chain them
    /// with early returns and the order of the chain decides which input wins when several are set
    /// in the same frame.
    /// </summary>
    protected class HeroStateMachine : FighterStateMachine
    {
        #region STATE_MACHINE_FUNCTIONS

        /// <summary>
        /// True only while the Aim flag is set; Aiming.CheckChangeStates calls this again, so
        /// releasing aim is what lets the hero leave Aiming.
        /// </summary>
        protected static bool CheckAim(StateMachine.Instance instance)
        {
            if (((Hero)instance.User).wantsToHero.Aim)
            {
                StateMachine.ChangeState<Aiming>(instance);
                return true;
            }

            return false;
        }

        protected static bool CheckDodge(StateMachine.Instance instance)
        {
            if (((Hero)instance.User).wantsToHero.Dodge)
            {
                StateMachine.ChangeState<Dodging>(instance);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs the gear returned by FetchRocketBootsGear. The dash is allowed when that gear has
        /// no energy cost or when any energy is left at all, so CurrentEnergy 1 passes even if
        /// BaseCost is larger; RocketDash.Enter then requests the full BaseCost.
        /// </summary>
        protected static bool CheckDash(StateMachine.Instance instance)
        {
            var hero = (Hero)instance.User;
            if (hero.wantsToHero.RocketDash)
            {
                var bootsGear = hero.FetchRocketBootsGear();
                var energyUser = hero.GetComponent<EnergyUser>();
                if (!bootsGear.EnergyCost.HasAnyCost || energyUser.Energy.CurrentEnergy > 0)
                {
                    StateMachine.ChangeState<RocketDash>(instance);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if the character wants to use the currently equipped item and transition states if so.
        /// </summary>
        /// <returns>True if the character wishes to use their item, or false if not.</returns>
        protected static bool CheckItem(StateMachine.Instance instance)
        {
            var hero = (Hero)instance.User;
            if (hero.wantsToHero.StartEquippedItemUse)
            {
                // The slot index comes from the input, so the item used is whatever currently sits
                // in EquippedItemSlot; an empty slot ends the check with false and lets later
                // checks in the caller run.
                Item equippedItem = hero.EquippedItems[hero.WantsToHero.EquippedItemSlot];
                if (equippedItem == null)
                {
                    return false;
                }

                if (!equippedItem.CanBeUsed())
                {
                    // The error sound plays only when more than 0.2 s have passed since the last
                    // one and a sound is assigned; writing 0 back restarts that window. The check
                    // returns false either way, so refused use never changes state.
                    if (hero.TimeSinces[TimeSince.NotEnoughEnergyErrorSound] > 0.2f
                        && hero.notEnoughEnergySFX != null)
                    {
                        hero.TimeSinces[TimeSince.NotEnoughEnergyErrorSound] = 0f;
                        SoundManager.Instance.PlaySoundOn(hero.notEnoughEnergySFX, hero);
                    }

                    return false;
                }

                // While shrunken only a Miniaturizer whose use is toggled on may be used, which is
                // the way to switch it off again; any other item, and an idle Miniaturizer, is
                // refused.
                if (hero.IsShrunken)
                {
                    var miniaturizer = equippedItem as Miniaturizer;
                    if (miniaturizer != null)
                    {
                        if (!miniaturizer.IsToggledUseOn)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // The item is handed over through queuedItemToUse; StartUsingItem moves it into
                // itemInUse and clears the queue, so only one pending item exists at a time.
                hero.queuedItemToUse = equippedItem;
                StateMachine.ChangeState<UsingItem>(instance);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if the character wants to use the equipped widget and transition states if so.
        /// </summary>
        /// <returns>True if the character wishes to use their widget, or false if not.</returns>
        protected static bool CheckWidget(StateMachine.Instance instance)
        {
            var hero = (Hero)instance.User;
            if (hero.wantsToHero.UseWidget)
            {
                if (hero.EquippedWidget == null)
                {
                    return false;
                }

                // Use the widget instantly if the debug flag is set.
                if (hero.GameplayOptions.UseWidgetsInstantly)
                {
                    // This debug path executes and consumes the widget immediately with no state
                    // change and returns false, so the caller's chain keeps checking the remaining
                    // inputs in the same pass.
                    hero.EquippedWidget.Execute(hero);
                    hero.Inventory.ConsumeWidget(hero.EquippedWidget);
                    return false;
                }

                // UsingWidget.Enter sets IsUsingWidget and moves to its WarmUp substate, which
                // runs the charge timer.
                StateMachine.ChangeState<UsingWidget>(instance);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if the character wants to use an interactable and transition states if so.
        /// </summary>
        /// <returns>True if the character wishes to use an interactable, or false if not.</returns>
        protected static bool CheckInteract(StateMachine.Instance instance)
        {
            var hero = (Hero)instance.User;
            if (hero.wantsToHero.UseBestInteractable)
            {
                var interactableUser = hero.GetComponent<InteractableUser>();
                Interactable plannedInteractable = interactableUser.GetBestInteractable();
                if (plannedInteractable != null)
                {
                    // Interactables used on touch are not started from the button, so the check
                    // reports false and lower-priority checks still get their turn.
                    if(plannedInteractable.UseOnTouch)
                    {
                        return false;
                    }

                    // Check will auto clear WantsToHero and transition to another state, so begin the interactable
                    // first.
                    hero.WantsToHero = new Hero.Desired();
                    // Returns true without any ChangeState call; the InteractableUser decides when
                    // the interaction actually begins. Replacing WantsToHero also drops every
                    // other pending input and queued emote.
                    interactableUser.StartUsingInteractableWhenAble(plannedInteractable);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// PlayEmote is true while the Desired emote queue holds at least one emote; Emoting.Enter
        /// dequeues exactly one per entry, so several queued cheers play one after another.
        /// </summary>
        protected static bool CheckEmote(StateMachine.Instance instance)
        {
            if (((Hero)instance.User).WantsToHero.PlayEmote)
            {
                StateMachine.ChangeState<Emoting>(instance);
                return true;
            }

            return false;
        }

        /// <summary>
        /// TopDown2DVector.Zero marks no target; JumpInDoor.Exit writes Zero back so the same point
        /// does not trigger a second jump.
        /// </summary>
        protected static bool CheckJumpToPoint(StateMachine.Instance instance)
        {
            if (((Hero)instance.User).WantsToHero.JumpToPoint != TopDown2DVector.Zero)
            {
                StateMachine.ChangeState<JumpInDoor>(instance);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shrunken substates keep running while the flag stays set and end the shrink at the first
        /// CheckChangeStates that finds it cleared.
        /// </summary>
        protected static bool CheckShrink(StateMachine.Instance instance)
        {
            if (((Hero)instance.User).WantsToHero.Shrink)
            {
                StateMachine.ChangeState<Shrunken>(instance);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs both the input flag and an assigned Companion; CompanionUse.Exit clears the flag
        /// so use does not restart by itself.
        /// </summary>
        protected static bool CheckCompanion(StateMachine.Instance instance)
        {
            var hero = (Hero)instance.User;
            if (hero.wantsToHero.UseCompanion && hero.Companion != null)
            {
                StateMachine.ChangeState<CompanionUse>(instance);
                return true;
            }

            return false;
        }


        #endregion // STATE_MACHINE_FUNCTIONS

        /// <summary>
        /// With swimming gear and SkipJumpForLegalSwimming the hero goes straight to Swimming.
        /// Otherwise EnterDeepLiquid first lerps it for 0.25 s to the attraction point, and
        /// Swimming.Enter then sends a hero without swimming gear on to IllegalSwimming.
        /// </summary>
        protected static void TrySwim(StateMachine.Instance instance)
        {
            var hero = (Hero)instance.User;
            if (hero.CanSwim && hero.GameplayOptions.SkipJumpForLegalSwimming)
            {
                StateMachine.ChangeState<Swimming>(instance);
            }
            else
            {
                // Mock up a fall and skip right to liquid
                hero.edgeFallAirLocation = hero.GetBestPositionForTileAttraction();
                StateMachine.ChangeState<EnterDeepLiquid>(instance);
            }
        }

        /// <summary>
        /// Handle the equipping and upgrading of items.
        /// </summary>
        /// <param name="instance"> The StateMachine's Instance. </param>
        /// <param name="msg"> The relevant msg: a notification that an ItemData has been added to the inventory
        /// (or that an existing Item has been upgraded). </param>
        private static void Handle(StateMachine.Instance instance, Inventory.Notify.RewardAdded msg)
        {
            var hero = (Hero)instance.User;

            if (msg.Reward is ItemData)
            {
                // Item rewards go into the first empty equip slot; with both slots full the item
                // is only held in the inventory.
                hero.TryAutoEquipItem((ItemData)msg.Reward);
            }
            else if (msg.Reward is WidgetData)
            {
                // Single throws unless exactly one inventory widget carries this data, so the
                // inventory must already contain the new widget, and only one widget per data,
                // when this notification arrives.
                Widget widget = hero.Inventory.Widgets.Single(w => w.Data == (WidgetData)msg.Reward);
                hero.TryAutoEquipWidget(widget);
            }

            // A cheer emote is queued for rewards not yet marked seen, or for any reward flagged
            // AlwaysShowAcquireText. Emoting.Enter marks the reward seen, so later additions of an
            // unflagged reward skip the cheer.
            if (!ApplicationManager.Instance.CurrentSaveGameData.HasSeenReward(msg.Reward) 
                || msg.Reward.AlwaysShowAcquireText)
            {
                hero.WantsToHero.EnqueueCheerEmote(msg.Reward);
            }
        }

        /// <summary>
        /// Handles when a widget is recycled by spawning the relevant FX.
        /// </summary>
        /// <param name="instance"> The StateMachine's Instance. </param>
        /// <param name="msg"> The relevant msg: a notification that a Widget has been recycled. </param>
        private static void Handle(StateMachine.Instance instance, Inventory.Notify.WidgetRecycled msg)
        {
            var hero = (Hero)instance.User;
            WorldObject.Spawn2D(hero.widgetRecycledFX, hero.CenterOfMassNode.TopDownPosition);
        }

        /// <summary>
        /// Handle the unequipping of items.
        /// </summary>
        /// <param name="instance"> The StateMachine's Instance. </param>
        private static void Handle(StateMachine.Instance instance, Inventory.Notify.RewardRemoved msg)
        {
            if (msg.Reward is ItemData)
            {
                var hero = (Hero)instance.User;
                // Every slot holding this item's data is emptied, so an item equipped in both
                // slots is removed from both.
                for (int i = 0; i < hero.EquippedItems.Length; i++)
                {
                    Item item = hero.EquippedItems[i];
                    if (item != null && item.Data == msg.Reward)
                    {
                        hero.EquipItem(null, i);
                        // EquipItem(null, i) leaves slot i null, so stepping i back re-checks that
                        // slot, finds it empty and moves on to the next one.
                        i--;
                    }
                }
            }

            if (msg.Reward is WidgetData)
            {
                var hero = (Hero)instance.User;
                // The widget is unequipped only when the equipped one has left the inventory;
                // removing some other widget leaves the toybelt alone.
                if (!hero.Inventory.Widgets.Contains(hero.EquippedWidget))
                {
                    hero.EquipWidget(null);
                }
            }
        }

        /// <summary>
        /// Handle being hit by an incoming source of damage.
        /// </summary>
        /// <param name="instance"> The StateMachine's Instance. </param>
        /// <param name="msg"> The relevant msg: a notification of an incoming source of damage. </param>
        private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
        {
            var hero = (Hero)instance.User;
            var interactableUser = hero.GetComponent<InteractableUser>();
            // The amount is adjusted in a fixed order: interaction zeroes it, nested states adjust
            // it, gear scales it, the invulnerability buff zeroes it, and the revive check last
            // looks at the result. Moving a step changes which of them sees the final amount.
            if (interactableUser != null && interactableUser.IsInteracting)
            {
                // Take no damage if the hero is interacting
                msg.IncomingDamage.Info.Amount = 0f;
            }

            // Let derived states handle any special events.
            StateMachine.StateNextHandler(instance, ref msg);

            // Gear handling
            if(hero.Inventory.HasGearThatAffectsStat(StatType.DamageIn))
            {
                // The descriptor tells gear attributes the element, method and source of the hit,
                // so an attribute can scale only certain kinds of incoming damage.
                var descriptor = new StatDescriptor
                {
                    StatType = StatType.DamageIn,
                    DamageElement = msg.IncomingDamage.Info.Element,
                    DamageMethod = msg.IncomingDamage.Info.Method,
                    DamageSource = msg.IncomingDamage.Info.Source
                };

                // Give attributes a chance to modify the damage incoming TO Hero
                msg.IncomingDamage.Info.Amount = hero.Inventory.ApplyGearToStatValue(descriptor, msg.IncomingDamage.Info.Amount);
            }

            // Set the incoming damage to 0 if the hero is invulnerable.
            if (hero.BuffUser.HasBuffOfTemplate(ApplicationManager.Instance.BuffTemplates.HitInvulnerability)
                && !msg.IncomingDamage.Info.IgnoreInvulnerability)
            {
                // Hits flagged IgnoreInvulnerability keep their amount even while the
                // HitInvulnerability buff is active.
                msg.IncomingDamage.Info.Amount = 0f;
            }

            // If the incoming damage is enough to kill the character, but the Character has a revival Widget,
            // consume it and revive the hero.
            if (msg.IncomingDamage.Info.Amount >= hero.HealthUser.Health.CurrentHealth)
            {
                // Runs on the final amount: with CurrentHealth 3, a hit of 3 or more counts as
                // lethal, so the first widget with the Revive benefit is executed and consumed and
                // the hit becomes 0. A hit already reduced to 0 never reaches this branch while
                // health is above 0.
                Widget reviveWidget = hero.Inventory.Widgets.FirstOrDefault(
                    w => w.Data.Benefit == WidgetData.WidgetBenefit.Revive);

                if (reviveWidget != null)
                {
                    // Negate the damage...
                    msg.IncomingDamage.Info.Amount = 0f;

                    // And execute and consume the revival Widget.
                    reviveWidget.Execute(hero);
                    hero.Inventory.ConsumeWidget(reviveWidget);
                }
            }
        }

        /// <summary>
        /// Handles a Hero being officially damaged.
        /// </summary>
        /// <param name="instance"> The StateMachine's Instance. </param>
        /// <param name="msg"> The relevant msg: a notification of any accepted damage. </param>
        private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
        {
            // Let derived states handle any special events.
            StateMachine.StateNextHandler(instance, ref msg);

            // HitFlicker the character if damaged.
            var hero = (Hero)instance.User;
            // Invulnerability and flicker are granted only for accepted hits above 0 on a living
            // hero, so hits zeroed earlier do not refresh the buff.
            if (msg.ReceivedDamage.Info.Amount > 0f)
            {
                if (!hero.IsDead)
                {
                    hero.ApplyInvulnerabilityAndFlickerBuffs();
                }
            }
        }

        private static void Handle(StateMachine.Instance instance, Health.Notify.DamageSent msg)
        {
            // The amount is kept before nested states and gear run, so the tile bonus below is a
            // tenth of the base hit: base 10, gear raising it to 15, then the bonus adds 1 for a
            // total of 16.
            float origAmount = msg.SentDamage.Info.Amount;

            // Let derived states handle any special events.
            StateMachine.StateNextHandler(instance, ref msg);

            var hero = (Hero)instance.User;

            // Gear handling
            if (hero.Inventory.HasGearThatAffectsStat(StatType.DamageOut))
            {
                var descriptor = new StatDescriptor
                {
                    StatType = StatType.DamageOut,
                    DamageElement = msg.SentDamage.Info.Element,
                    DamageMethod = msg.SentDamage.Info.Method,
                    DamageSource = msg.SentDamage.Info.Source
                };

                // Give attributes a chance to modify the damage coming from the Hero
                msg.SentDamage.Info.Amount = hero.Inventory.ApplyGearToStatValue(descriptor, msg.SentDamage.Info.Amount);
            }

            // offensive tile bonus
            if (!string.IsNullOrEmpty(hero.OffseniveBonusEnemyHealthUserID) &&
                msg.Victim.GetComponent<HealthUser>().Health.OwnerHealthUserID == hero.OffseniveBonusEnemyHealthUserID)
            {
                // Applies only when the victim's health owner ID equals
                // OffseniveBonusEnemyHealthUserID; a null or empty ID turns the bonus off.
                msg.SentDamage.Info.Amount += origAmount * 0.1f;
            }
        }

        /// <summary>
        /// Handles the accepted damage the Hero did to another Character.
        /// We use this notification to determine if the Hero attacked another team character,
        /// and if they did, we add energy to the Hero's energy.
        /// </summary>
        /// <param name="instance">The StateMachine's Instance.</param>
        /// <param name="msg">The notification that Damage has ben accepted.</param>
        private static void Handle(StateMachine.Instance instance, Health.Notify.DamageAccepted msg)
        {
            StateMachine.StateNextHandler(instance, ref msg);

            // Gain energy from attacks on enemies
            var hero = (Hero)instance.User;
            // Only melee hits with a victim can earn energy; ranged or gadget hits never do.
            if (msg.AcceptedDamage.Info.Method == DamageInfo.DamageMethod.Melee && msg.Victim != null)
            {
                var victimTeamUser = msg.Victim.GetComponent<TeamUser>();
                var canGainEnergyFromDoodad = hero.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.EnergyFromDoodads);
                if (victimTeamUser != null)
                {
                    // Badguys always qualify, Neutral victims only with EnergyFromDoodads gear,
                    // and any other team never.
                    if (victimTeamUser.Team == Team.Badguys || (victimTeamUser.Team == Team.Neutral && canGainEnergyFromDoodad))
                    {
                        var energyUser = hero.GetComponent<EnergyUser>();
                        if (energyUser != null)
                        {
                            // Badguys with MoreEnergyFromHits gear give 2; every other qualifying
                            // hit gives 1, so a Neutral hit gives 1 even with that gear.
                            int amount = 1;
                            if (hero.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.MoreEnergyFromHits)
                                && victimTeamUser.Team == Team.Badguys)
                            {
                                amount = 2;
                            }
                            else
                            {
                                amount = 1;
                            }

                            energyUser.Energy.GainEnergy(amount);
                        }
                    }
                }
            }

            // Runs for every accepted hit, melee or not; the helper applies its own lethal, team,
            // element and source filters.
            hero.TryAwardThreeRCBlimpKillAchievement(msg);
        }

        private static void Handle(StateMachine.Instance instance, Fighter.Messages.EnteredDeepLiquid msg)
        {
            // Deep liquid routes through the same swim choice as AutoChangeState uses for deep
            // water.
            TrySwim(instance);
        }

        private static void Handle(StateMachine.Instance instance, DesertQuicksandPit.Notify.FellIntoQuicksand msg)
        {
            ((Hero)instance.User).currentQuicksandPit = msg.QuicksandPit;
            // The pit is stored before the change so QuicksandPit.Exit can send it Die and clear
            // the reference.
            StateMachine.ChangeState<QuicksandPit>(instance);
        }

        private static void Handle(StateMachine.Instance instance, Hero.Messages.UseProtoWidget msg)
        {
            var hero = (Hero)instance.User;
            // The prototype item is spawned fresh at the hand node rather than taken from an equip
            // slot. IsPrototype makes the warm-up and execute checks read MaintainWidgetUse and
            // makes UsingItem destroy the item when it exits.
            hero.queuedItemToUse = hero.SpawnItem(msg.protoItemData.Prefab, hero.HandNode);
            hero.queuedItemToUse.IsPrototype = true;
            StateMachine.ChangeState<UsingItem>(instance);
        }

        private static void Handle(StateMachine.Instance instance, BuffUser.Notify.BuffApplied msg)
        {
            StateMachine.StateNextHandler(instance, ref msg);

            // All buffs are summed onto a base of 0 for FreezeLevel; any positive total freezes
            // the hero, whichever buff was just applied.
            var descriptor = new StatDescriptor { StatType = StatType.FreezeLevel };
            if(msg.BuffUser.ApplyBuffsToStat(descriptor, 0f) > 0f)
            {
                StateMachine.ChangeState<Frozen>(instance);
                return;
            }
        }

        private static void Handle(StateMachine.Instance instance, Hero.Messages.TeleportInForBaronPlatform msg)
        {
            StateMachine.StateNextHandler(instance, ref msg);
            var hero = (Hero)instance.User;
            // Zeroing this entry lets GetSpawnMode's final-boss branch, which requires a value of
            // 0 or less, pick TeleportIn for the Spawning that follows.
            hero.TimeSinces[TimeSince.BaronPlatformTeleportRequested] = 0f;
            StateMachine.ChangeState<Hero.HeroStateMachine.Spawning>(instance);
        }

        protected class Initialize : Character.CharacterStateMachine.Initialize
        {
            private static void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg)
            {
                // Let derived state handle first because it probably sets up visuals and colliders and such.
                StateMachine.StateNextHandler(instance, ref msg);

                var hero = (Hero)instance.User;
                // Only the player restores equipment from save data; each slot with saved data is
                // equipped, and a slot with none is left untouched.
                if (hero.IsPlayer)
                {
                    for (int i = 0; i < hero.EquippedItems.Length; i++)
                    {
                        ItemData equippedItemData = ApplicationManager.Instance.CurrentSaveGameData.GetEquippedItem(i);
                        if (equippedItemData != null)
                        {
                            hero.EquipItem(equippedItemData, i);
                        }
                    }

                    Widget equippedWidget = ApplicationManager.Instance.CurrentSaveGameData.EquippedWidget;
                    if (equippedWidget != null)
                    {
                        hero.EquipWidget(equippedWidget);
                    }
                }
            }
        }

        protected class AutoChangeState : FighterStateMachine.AutoChangeState
        {
            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;

                // Deep water wins over every input: the hero is sent to swim and
                // IsAutoChangingToInvoluntaryState is set, which makes later entries here return
                // before any input check while the flag stays set.
                if (hero.BipedController.CurrentSurfaceID == SurfaceID.WaterDeep)
                {
                    TrySwim(instance);
                    hero.IsAutoChangingToInvoluntaryState = true;
                    return;
                }

                if (hero.IsAutoChangingToInvoluntaryState)
                {
                    return;
                }

                // Input checks run in this order, so a pending shrink beats a dodge pressed in the
                // same frame, and an emote plays only when no action, interaction or companion
                // request is pending.
                if (CheckShrink(instance))
                {
                    return;
                }

                if (CheckDodge(instance))
                {
                    return;
                }

                if (CheckDash(instance))
                {
                    return;
                }

                if (CheckAim(instance))
                {
                    return;
                }

                if (CheckAttack(instance))
                {
                    return;
                }

                if (CheckItem(instance))
                {
                    return;
                }

                if (CheckWidget(instance))
                {
                    return;
                }

                if (CheckInteract(instance))
                {
                    return;
                }

                if (CheckCompanion(instance))
                {
                    return;
                }

                if (CheckEmote(instance))
                {
                    return;
                }

                CheckJumpToPoint(instance);
            }
        }

        protected class Spawning : Character.CharacterStateMachine.Spawning
        {
            /// <summary>
            /// Entered from Spawning.Enter when GetSpawnMode returns Incapacitated; holds the
            /// lying-down animation until movement input arrives.
            /// </summary>
            protected class IncapactitatedLoop : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(ExtraSpawnAnimID.IncapacitatedLoop);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    var hero = (Hero)instance.User;
                    // Facing is forced east on every update and directions are not taken from
                    // input, so the hero cannot turn while incapacitated.
                    hero.Root.FaceHeading = Vector2Utilities.GetHeadingFromDirection(Vector2Utilities.East);
                    hero.UpdateMoveAndFaceDirections(MoveStyle.DontUpdate);

                    // Any positive throttle starts the get-up; the update still forwards to the
                    // next handler afterwards.
                    if (hero.WantsTo.MoveThrottle > 0f)
                    {
                        StateMachine.ChangeState<IncapactitatedGetup>(instance);
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }

            protected class IncapactitatedGetup : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    // Without a get-up animation no AnimationCompleted would arrive, so the
                    // substate skips straight to AutoChangeState.
                    if (hero.HasAnim(ExtraSpawnAnimID.IncapacitatedGetup))
                    {
                        hero.PlayAnim(ExtraSpawnAnimID.IncapacitatedGetup);
                    }
                    else
                    {
                        StateMachine.ChangeState<Hero.HeroStateMachine.AutoChangeState>(instance);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                    
                    StateMachine.ChangeState<Hero.HeroStateMachine.AutoChangeState>(instance);
                }
            }

            protected class TeleportIn : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    // Timeline from entry: sound at 0.5 s, laser at 1.0 s, and the hero appears
                    // 0.125 s after the laser via SpawnTeleportInAppearDelay.
                    hero.Timers.StartTimer(TimerIDs.SpawnTeleportInDelay, 1.0f);
                    hero.Timers.StartTimer(TimerIDs.PlayTeleportInSFX, 0.5f);

                    // Make the Hero invisible (sprites-wise), disable the shadow sprite (also keep collider enabled)
                    SpriteRenderer sprites = hero.GetSpritesContainer().GetExpectedComponentInChildren<SpriteRenderer>(true);
                    sprites.enabled = false;
                    hero.SetShadowEnabled(false);
                }

                private static void Exit(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;

                    // Reset visuals to normal
                    SpriteRenderer sprites = hero.GetSpritesContainer().GetExpectedComponentInChildren<SpriteRenderer>(true);
                    // Exit undoes the hiding and puts the sorting layer back to 0, whether or not
                    // the appear step ran.
                    sprites.enabled = true;
                    sprites.sortingLayerID = 0;
                    hero.SetShadowEnabled(true);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    var hero = (Hero)instance.User;
                    // The sound timer matches none of the branches below, so after playing the
                    // sound it also falls into the final else and is forwarded.
                    if (msg.TimerId == TimerIDs.PlayTeleportInSFX)
                    {
                        SoundManager.Instance.PlaySoundOn(hero.teleportInSFX, hero);
                    }

                    if (msg.TimerId == TimerIDs.SpawnTeleportInDelay)
                    {
                        // The laser should spawn at the Hero's "head", a bit above center-of-mass,
                        // extended just a tad above the Hero model.
                        float laserLength = hero.teleportInLaserPrefab.DesiredLength;
                        // The laser is placed DesiredLength above Root along TopDown2DVector.Up.
                        TopDown2DVector laserSpawnLoc = hero.Root.TopDownPosition + TopDown2DVector.Up * laserLength;

                        var teleLaser = WorldObject.Spawn2D(hero.teleportInLaserPrefab, laserSpawnLoc);
                        teleLaser.StartAnimation(VaultSealLaserFX.AnimSequence.HeroTeleportIn);

                        // 0.5 / 4 gives the 0.125 s gap between the laser and the hero appearing.
                        hero.Timers.StartTimer(TimerIDs.SpawnTeleportInAppearDelay, 0.5f / 4f);
                    }
                    else if(msg.TimerId == TimerIDs.SpawnTeleportInAppearDelay)
                    {
                        // Start anim and send mask inside Hero
                        hero.PlayAnim(ExtraSpawnAnimID.TeleportIn);

                        SpriteRenderer sprites = hero.GetSpritesContainer().GetExpectedComponentInChildren<SpriteRenderer>(true);
                        sprites.enabled = true;
                        // The sorting layer is switched to this id while the teleport animation
                        // plays; Exit sets it back to 0.
                        sprites.sortingLayerID = 93733961;
                        hero.SetShadowEnabled(true);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.StateNextHandler(instance, ref msg);

                    // The end of the teleport-in animation finishes spawning.
                    StateMachine.ChangeState<Hero.HeroStateMachine.AutoChangeState>(instance);
                }
            }

            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                // Normal hits the default branch and leaves the hero in Spawning without a
                // substate; the AnimationCompleted handler below does nothing, so the base
                // idle-out does not happen.
                switch(hero.GetSpawnMode())
                {
                    default:
                        break;
                    case SpawnMode.Incapacitated:
                        StateMachine.ChangeState<IncapactitatedLoop>(instance);
                        break;
                    case SpawnMode.TeleportIn:
                        StateMachine.ChangeState<TeleportIn>(instance);
                        break;
                }
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
                // Override base state transition so Player doesn't Idle out of spawning
            }
        }

        protected class Idle : FighterStateMachine.Idle
        {
            private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
            {
                // Idle checks interaction first and shrink last, whereas AutoChangeState puts
                // shrink first; only when no check fires does the base Idle handler run.
                if (CheckInteract(instance))
                {
                    return;
                }

                if (CheckAim(instance))
                {
                    return;
                }

                if (CheckDodge(instance))
                {
                    return;
                }

                if (CheckDash(instance))
                {
                    return;
                }

                if (CheckItem(instance))
                {
                    return;
                }

                if (CheckWidget(instance))
                {
                    return;
                }

                if (CheckCompanion(instance))
                {
                    return;
                }

                if (CheckEmote(instance))
                {
                    return;
                }

                if (CheckJumpToPoint(instance))
                {
                    return;
                }

                if (CheckShrink(instance))
                {
                    return;
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }
        }

        protected class Moving : FighterStateMachine.Moving
        {
            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                // Clearing the last push direction makes the first wall contact after starting to
                // move restart the edge-fall timer.
                hero.prevEdgeFallPushDirection = Vector2.zero;
            }

            private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
            {
                if (CheckInteract(instance))
                {
                    return;
                }

                if (CheckDodge(instance))
                {
                    return;
                }

                if (CheckDash(instance))
                {
                    return;
                }

                if (CheckAim(instance))
                {
                    return;
                }

                if (CheckItem(instance))
                {
                    return;
                }

                if (CheckWidget(instance))
                {
                    return;
                }

                if (CheckCompanion(instance))
                {
                    return;
                }

                if (CheckEmote(instance))
                {
                    return;
                }

                if (CheckJumpToPoint(instance))
                {
                    return;
                }

                if (CheckShrink(instance))
                {
                    return;
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                // Base movement runs first, then edge-fall detection over this frame's contacts.
                StateMachine.StateNextHandler(instance, ref msg);

                Hero hero = (Hero)instance.User;
                // The contact list comes from a pool and goes back through ListPool.Free at the
                // end of the handler.
                List<ContactPoint2D> contacts = hero.GetContactPoints();

                Vector2 moveDir = hero.WantsTo.MoveDirection;
                
                // Edge-fall logic
                foreach (ContactPoint2D contact in contacts)
                {
                    // Check for environment
                    if (contact.collider.gameObject.layer == 8)
                    {
                        DebugUtility.DrawCircle(contact.point, 5f, Color.magenta);

                        // Check for near-parallel contact normal and forward vectors
                        Vector2 pushDir = (contact.point - (Vector2)contact.otherCollider.transform.position).normalized;
                        // The direction from the hero's collider to the contact point is snapped
                        // with RoundToOctants before being compared with
                        // prevEdgeFallPushDirection, which needs exact equality.
                        pushDir = pushDir.RoundToOctants();

                        // A dot product above 0.8 means the input points into the contact; for
                        // unit vectors that is within about 37 degrees.
                        if (Vector2.Dot(moveDir, pushDir) > 0.8f)
                        {
                            // Begin or reset the edge-down timer
                            if (hero.prevEdgeFallPushDirection != pushDir || hero.WantsTo.MoveThrottle < 1f)
                            {
                                hero.prevEdgeFallPushDirection = pushDir;
                                hero.TimeSinces[TimeSince.EdgeFallPushStarted] = 0f;
                            }
                            else
                            {
                                // The cast writes straight into edgeFallAirLocation, which
                                // EdgeFall.Enter reads; a failed cast leaves it at Infinity and
                                // restarts the timer.
                                if (Hero.CastForEdgeFallLocation(hero.Root.TopDownPosition, pushDir, out hero.edgeFallAirLocation))
                                {
                                    // Check if Hero has pressed against wall for specified duration
                                    if (hero.TimeSinces[TimeSince.EdgeFallPushStarted] > EdgeFallPushDuration)
                                    {
                                        StateMachine.ChangeState<EdgeFall>(instance);
                                    }
                                }
                                else
                                {
                                    hero.TimeSinces[TimeSince.EdgeFallPushStarted] = 0f;
                                }
                            }
                        }
                    }
                }

                ListPool.Free(contacts);
            }
        }

        /// <summary>
        /// Defines the SuperState for the use of an Item, chosen from the Hero's equipped slots.
        /// The SubStates are the Idle phase, where the Hero is warming the Item up to use, the Execution
        /// where the Hero is using the item, and the Recovery phase.
        /// </summary>
        protected class UsingItem : State
        {
            protected class StartUsingItem : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;

                    // Consume equip flag in favor of calling CheckItem() from execute states.
                    hero.WantsToHero.StartEquippedItemUse = false;
                    hero.WantsToHero.UseWidget = false;

                    // Clean up any remaining item
                    if(hero.itemInUse != null && hero.itemInUse != hero.queuedItemToUse)
                    {
                        // A different item left in use, for example one replaced by a prototype,
                        // is unequipped and destroyed if it is a prototype before the new one
                        // takes over; a retrigger queues the same item, so this branch is skipped.
                        hero.itemInUse.SendMsg(new Item.Messages.Unequip());

                        if(hero.itemInUse.IsPrototype)
                        {
                            Destroy(hero.itemInUse.gameObject);
                        }

                        hero.itemInUse = null;
                    }

                    // Handoff: the queued item becomes the item in use and the queue is emptied,
                    // so later checks can queue another item.
                    hero.itemInUse = hero.queuedItemToUse;
                    hero.queuedItemToUse = null;
                    StateMachine.ChangeState<WaitForItemToBeReady>(instance);
                }
            }

            protected class WaitForItemToBeReady : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    // Checking once on entry lets an item that has already started proceed without
                    // waiting for an update.
                    ProceedIfAble(instance);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                    ProceedIfAble(instance);
                }

                private static void ProceedIfAble(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    // Polled on every update until the item reports HasStarted; only then is it
                    // equipped and the stage sequence begins.
                    if (hero.itemInUse.HasStarted)
                    {
                        StartExecutionSequence(instance);
                    }
                }

                /// <summary>
                /// Starts the Item Use Execution State Sequence by detemrining whether
                /// to begin the WarmUp state or the Execution state.
                /// </summary>
                /// <param name="instance">The StateMachine's instance.</param>
                private static void StartExecutionSequence(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    var itemInUse = hero.itemInUse;

                    // The first action when using an active item (until further notice) is to equip it
                    itemInUse.SendMsg(new Item.Messages.Equip());

                    Item.UseConfig useConfig = itemInUse.CurrentUseConfig;
                    // Items with a warm-up stage start there, the rest go straight to execution;
                    // the stage's MoveScale is stored so UsingItem's update handler scales
                    // movement with it.
                    if (useConfig.HasWarmUpStage)
                    {
                        hero.currentItemMoveScale = useConfig.WarmUpStageConfig.UserConfig.MoveScale;
                        StateMachine.ChangeState<WarmUpItem>(instance);
                    }
                    else
                    {
                        hero.currentItemMoveScale = useConfig.ExecuteStageConfig.UserConfig.MoveScale;
                        StateMachine.ChangeState<ExecuteItem>(instance);
                    }

                    // Once we are committed to active item use,
                    // make the Hero face directly towards the facedirection from the start, and never turn
                    hero.UpdateMoveAndFaceDirections(MoveStyle.DirectControl);
                    hero.BipedController.SnapFaceDirection(hero.BipedController.DesiredBiped2d.FaceDirection);
                    hero.BipedController.SnapMoveDirection(hero.BipedController.DesiredBiped2d.MoveDirection);
                }
            }

            protected class WarmUpItem : State
            {
                private static void Enter (StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    // Level 0 selects the normal charge loops; PerfectWindowStarted or
                    // ChargeLeveledUp raise it to 1.
                    hero.itemWarmUpAnimLevel = 0;
                    Item.UseConfig useConfig = hero.itemInUse.CurrentUseConfig;
                    // Movement permission and move style come from the warm-up stage config and
                    // are read on each UsingItem update.
                    hero.isItemMovementAllowed = useConfig.WarmUpStageConfig.UserConfig.CanUserMove;
                    hero.currentItemMoveStyle = useConfig.WarmUpStageConfig.UserConfig.UserMoveStyle;
                    hero.PlayAnim(useConfig.WarmUpStageConfig.UserConfig.UserAnim);
                    hero.itemInUse.SendMsg(new Item.Messages.WarmUp());

                    // Only the three gun types have reticles; any other item shows none, and Exit
                    // hides the matching one.
                    switch (hero.itemInUse)
                    {
                        case PeaShooters peaShooters:
                            hero.SetReticleShown(ReticleID.PeaShooter, true);
                            break;
                        case PlasmaGun plasmaGun:
                            hero.SetReticleShown(ReticleID.PlasmaGun, true);
                            break;
                        case LightningGun lightGun:
                            hero.SetReticleShown(ReticleID.LightningGun, true);
                            break;
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    // Update any ReticleFX charging bars
                    var hero = (Hero)instance.User;
                    Item curItem = hero.itemInUse;
                    switch (curItem)
                    {
                        case PeaShooters peaShooters:
                            // Each update feeds the gun's current charge percentage into its
                            // reticle.
                            hero.UpdateReticleFX(ReticleID.PeaShooter, peaShooters.CurrentChargePercentage);
                            break;
                        case PlasmaGun plasmaGun:
                            hero.UpdateReticleFX(ReticleID.PlasmaGun, plasmaGun.CurrentChargePercentage);
                            break;
                        case LightningGun lightGun:
                            hero.UpdateReticleFX(ReticleID.LightningGun, lightGun.CurrentChargePercentage);
                            break;
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }

                private static void Exit (StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    Item curItem = hero.itemInUse;
                    switch (curItem)
                    {
                        case PeaShooters peaShooters:
                            hero.SetReticleShown(ReticleID.PeaShooter, false);
                            break;
                        case PlasmaGun plasmaGun:
                            hero.SetReticleShown(ReticleID.PlasmaGun, false);
                            break;
                        case LightningGun lightGun:
                            hero.SetReticleShown(ReticleID.LightningGun, false);
                            break;
                    }
                }

                private static void Handle (StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
                {
                    if (CheckDodge(instance))
                    {
                        return;
                    }

                    if (CheckDash(instance))
                    {
                        return;
                    }

                    var hero = (Hero)(instance.User);
                    Item itemInUse = hero.itemInUse;

                    Item.PairedStageConfig warmUpPhaseConfig = itemInUse.CurrentUseConfig.WarmUpStageConfig;
                    // Manual user control keeps the warm-up going while the input is held and
                    // moves to execution on release. Prototype items read MaintainWidgetUse
                    // because they come from the widget input; equipped items read
                    // MaintainEquippedItemUse.
                    if (warmUpPhaseConfig.IsUserControlled && warmUpPhaseConfig.IsControlManual)
                    {
                        bool heroWantsUse = itemInUse.IsPrototype ?
                            hero.WantsToHero.MaintainWidgetUse :
                            hero.WantsToHero.MaintainEquippedItemUse;

                        if (!heroWantsUse)
                        {
                            StateMachine.ChangeState<ExecuteItem>(instance);
                        }
                    }
                }

                /// <summary>
                /// For WarmUp Phases marked Item-Controlled, this message indicates the need to move to the next Execution phase.
                /// </summary>
                /// <param name="instance"></param>
                private static void Handle(StateMachine.Instance instance, Item.Notify.WarmUpComplete msg)
                {
                    var hero = (Hero)instance.User;
                    Item.PairedStageConfig warmUpPhaseConfig = hero.itemInUse.CurrentUseConfig.WarmUpStageConfig;
                    // Ignored when the warm-up is not item-controlled, so user-controlled stages
                    // cannot be ended by the item.
                    if (warmUpPhaseConfig.IsItemControlled)
                    {
                        StateMachine.ChangeState<ExecuteItem>(instance);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    var hero = (Hero)instance.User;
                    Item itemInUse = hero.itemInUse;
                    Item.UseConfig useConfig = itemInUse.CurrentUseConfig;

                    // Note that these behaviors override the above notifications
                    // if the WarmUpPhase uses an animation for determining its
                    // end time.
                    if (useConfig.WarmUpStageConfig.IsUserControlled)
                    {
                        if (useConfig.WarmUpStageConfig.IsControlAutomatic)
                        {
                            StateMachine.ChangeState<ExecuteItem>(instance);
                        }
                    }

                    // A loop animation is chosen after every warm-up animation ends: LightningGun
                    // uses the strong loop once itemWarmUpAnimLevel is 1; PlasmaGun uses
                    // PlasmaHoldLoopCharged when CurrentChargeLevel is 2 and PlasmaMoveLoopCharged
                    // otherwise.
                    switch (itemInUse)
                    {
                        case LightningGun ltGun:
                            LightningGunUserAnimID weaponAnim = (hero.itemWarmUpAnimLevel == 0) ?
                                LightningGunUserAnimID.LtgChargeLoop :
                                LightningGunUserAnimID.LtgChargeStrongLoop;
                            hero.PlayAnim(weaponAnim);
                            break;
                        case PlasmaGun plasma:
                            PlasmaGun.UserAnimID plasmaAnim = (plasma.CurrentChargeLevel == 2) ?
                                PlasmaGun.UserAnimID.PlasmaHoldLoopCharged :
                                PlasmaGun.UserAnimID.PlasmaMoveLoopCharged;
                            hero.PlayAnim(plasmaAnim);
                            break;
                    }
                }

                private static void Handle(StateMachine.Instance instance, LightningGun.Notify.PerfectWindowStarted msg)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(LightningGunUserAnimID.LtgChargeStrong);
                    // Level 1 makes the next warm-up AnimationCompleted pick LtgChargeStrongLoop.
                    hero.itemWarmUpAnimLevel = 1;
                }

                private static void Handle(StateMachine.Instance instance, PlasmaGun.Notify.ChargeLeveledUp msg)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(PlasmaGun.UserAnimID.PlasmaLevelUp);
                    // Raised to 1 here as well, though the plasma loop choice reads
                    // CurrentChargeLevel instead.
                    hero.itemWarmUpAnimLevel = 1;
                }
            }

            protected class ExecuteItem : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    Item itemInUse = hero.itemInUse;

                    // The item receives PreBeginExecution, then the stage's movement settings and
                    // animation are applied, then BeginExecution follows.
                    itemInUse.SendMsg(new Item.Messages.PreBeginExecution());

                    Item.UseConfig useConfig = itemInUse.CurrentUseConfig;
                    hero.isItemMovementAllowed = useConfig.ExecuteStageConfig.UserConfig.CanUserMove;
                    hero.currentItemMoveStyle = useConfig.ExecuteStageConfig.UserConfig.UserMoveStyle;
                    hero.PlayAnim(useConfig.ExecuteStageConfig.UserConfig.UserAnim);

                    itemInUse.SendMsg(new Item.Messages.BeginExecution());
                }

                private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
                {
                    if (CheckDodge(instance))
                    {
                        return;
                    }

                    if (CheckDash(instance))
                    {
                        return;
                    }

                    var hero = (Hero)instance.User;
                    Item itemInUse = hero.itemInUse;

                    Item.PairedStageConfig executePhaseConfig = itemInUse.CurrentUseConfig.ExecuteStageConfig;

                    // Item-controlled execute stages end only through ExecutionComplete;
                    // user-controlled ones end on release when manual or on animation end when
                    // automatic, and automatic ones may also be retriggered.
                    if (executePhaseConfig.IsUserControlled)
                    {
                        // Check Control Type and end State if appropriate
                        if (executePhaseConfig.IsControlManual)
                        {
                            bool heroWantsUse = itemInUse.IsPrototype ?
                                hero.WantsToHero.MaintainWidgetUse :
                                hero.WantsToHero.MaintainEquippedItemUse;

                            if (!heroWantsUse)
                            {
                                itemInUse.SendMsg(new Item.Messages.EndExecution());
                                StateMachine.ChangeState<PostExecuteItem>(instance);
                            }
                        }
                        else
                        {
                            // "Continuous" use or potential for chaining or combos, such as PEA Shooter Charge-Up or single-taps
                            if (itemInUse.CanRetriggerExecute && hero.WantsToHero.StartEquippedItemUse)
                            {
                                Item potentialRetrigger =
                                    hero.EquippedItems[hero.WantsToHero.EquippedItemSlot];
                                // A retrigger needs a new start press on a slot holding this same
                                // item and CanBeUsed to pass; pressing another slot's item does
                                // nothing here.
                                if (potentialRetrigger != null && potentialRetrigger == itemInUse && itemInUse.CanBeUsed())
                                {
                                    itemInUse.SendMsg(new Item.Messages.Retrigger());

                                    // Prepare to start another Execution phase by leaving and re-entering appropriate state
                                    hero.queuedItemToUse = itemInUse;
                                    // Returning to StartUsingItem with the same item queued skips
                                    // its cleanup branch and runs the wait, warm-up and execute
                                    // sequence again.
                                    StateMachine.ChangeState<StartUsingItem>(instance);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// For Execute phases marked IsItemControlled, this message indicates the transition to the PostExecute recovery phase.
                /// </summary>
                /// <param name="instance"></param>
                private static void Handle(StateMachine.Instance instance, Item.Notify.ExecutionComplete msg)
                {
                    var hero = (Hero)instance.User;
                    Item.PairedStageConfig executePhaseConfig = hero.itemInUse.CurrentUseConfig.ExecuteStageConfig;
                    if (executePhaseConfig.IsItemControlled)
                    {
                        StateMachine.ChangeState<PostExecuteItem>(instance);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    var hero = (Hero)instance.User;
                    Item.UseConfig useConfig = hero.itemInUse.CurrentUseConfig;
                    Item itemInUse = hero.itemInUse;

                    // Note that these behaviors override the above notifications
                    // if the ExecutePhase uses an animation for determining its
                    // end time.
                    if (useConfig.ExecuteStageConfig.IsUserControlled)
                    {
                        if (useConfig.ExecuteStageConfig.IsControlAutomatic)
                        {
                            itemInUse.SendMsg(new Item.Messages.EndExecution());
                            StateMachine.ChangeState<PostExecuteItem>(instance);
                        }
                    }
                }
            }

            protected class PostExecuteItem : State
            {
                /// <summary>
                /// Recovery lasts 0.25 s from ItemLastExecuted while the move scale eases from the
                /// recovery value back to 1.
                /// </summary>
                const float PostExecuteDuration = 0.25f; // How long to freeze the hero after use

                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    Item.UseConfig useConfig = hero.itemInUse.CurrentUseConfig;
                    // Items that do not force recovery hand control back at once, and the
                    // ItemLastExecuted entry below is then left unchanged.
                    if (!useConfig.ForceUserRecovery)
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                        return;
                    }

                    hero.isItemMovementAllowed = useConfig.RecoveryUserConfig.CanUserMove;
                    hero.currentItemMoveStyle = useConfig.RecoveryUserConfig.UserMoveStyle;
                    hero.PlayAnim(useConfig.RecoveryUserConfig.UserAnim);

                    hero.TimeSinces[TimeSince.ItemLastExecuted] = 0f;
                }

                private static void Exit(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    Item.UseConfig useConfig = hero.itemInUse.CurrentUseConfig;
                    hero.currentItemMoveScale = useConfig.RecoveryUserConfig.MoveScale;
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    var hero = (Hero)instance.User;
                    float elapsed = hero.TimeSinces[TimeSince.ItemLastExecuted];
                    if (elapsed >= PostExecuteDuration)
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }
                    else
                    {
                        // InQuint keeps the scale near the recovery value until late: at 0.125 s
                        // of 0.25 s the ease is 0.5^5 = 0.03125, so a recovery scale of 0.2 gives
                        // 0.2 + 0.8 × 0.03125 = 0.225.
                        var ease = DG.Tweening.Core.Easing.EaseManager.Evaluate(Ease.InQuint, null,
                            elapsed, PostExecuteDuration, DOTween.defaultEaseOvershootOrAmplitude, DOTween.defaultEasePeriod);
                        Item.UseConfig useConfig = hero.itemInUse.CurrentUseConfig;

                        hero.currentItemMoveScale = Mathf.Lerp(useConfig.RecoveryUserConfig.MoveScale, 1f, ease);
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }

                private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
                {
                    // if end time not reached, prepare new item use when possible, either from inventory or a widget from the toybelt
                    if (CheckAttack(instance))
                    {
                        return;
                    }

                    // CheckItem has already queued the item and requested UsingItem; the explicit
                    // change to StartUsingItem then restarts the sequence at the handoff substate.
                    if (CheckItem(instance))
                    {
                        StateMachine.ChangeState<StartUsingItem>(instance);
                        return;
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }

            private static void Enter(StateMachine.Instance instance)
            {
                // Every entry starts at the handoff substate, which takes over queuedItemToUse.
                StateMachine.ChangeState<StartUsingItem>(instance);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                // The update handler below sets FaceRotationDamping to 0 on every frame, so
                // leaving the state resets the damping.
                hero.ResetRotationDamping();

                // Toggled-on items such as an active Miniaturizer stay equipped after the state
                // ends; all others are unequipped.
                if (!hero.itemInUse.IsToggledUseOn)
                {
                    hero.itemInUse.SendMsg(new Item.Messages.Unequip());
                }

                // If the item being used is a prototype, destroy it after use.
                if (hero.itemInUse.IsPrototype)
                {
                    hero.DestroyItem(hero.itemInUse);
                }
                hero.itemInUse = null;
            }

            private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
            {
                if (CheckDodge(instance))
                {
                    return;
                }

                if (CheckDash(instance))
                {
                    return;
                }

                if(CheckWidget(instance))
                {
                    return;
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                StateMachine.StateNextHandler(instance, ref msg);

                var hero = (Hero)instance.User;
                // Example: throttle 0.8 with an item scale of 0.5 gives 0.4; a stage that forbids
                // movement gives 0.
                hero.BipedController.DesiredBiped2d.MoveScale =
                    hero.isItemMovementAllowed ? hero.WantsTo.MoveThrottle * hero.currentItemMoveScale : 0f;

                hero.BipedController.ConfigBiped2d.FaceRotationDamping = 0f;

                // DontUpdate from the stage config is replaced by DirectControl, so the hero
                // always steers during item use.
                if (hero.currentItemMoveStyle != MoveStyle.DontUpdate)
                {
                    hero.UpdateMoveAndFaceDirections(hero.currentItemMoveStyle);
                }
                else
                {
                    hero.UpdateMoveAndFaceDirections(MoveStyle.DirectControl); // Default
                }
            }

            /// <summary>
            /// A notification that the Item being used has been told to stop use,
            /// which will allow it to progress to the recovery phase.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Item.Notify.UseCancelledFromItem notify)
            {
                // Any substate jumps to recovery when the item cancels itself.
                StateMachine.ChangeState<PostExecuteItem>(instance);
            }

            private static void Handle(StateMachine.Instance instance, Hero.Messages.UseProtoWidget msg)
            {
                // Handle to update any changes to the WantsToHero.EquippedItemSlot
                StateMachine.StateNextHandler(instance, ref msg);

                // Restarting at StartUsingItem lets the newly queued prototype replace the current
                // item through its cleanup branch.
                StateMachine.ChangeState<StartUsingItem>(instance);
            }
        }

        /// <summary>
        /// Defines the SuperState for the use of a Widget
        /// </summary>
        protected class UsingWidget : State
        {
            protected class WarmUp : State
            {

                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    // WidgetUseStarted drives both the 0.25 s release rule below and
                    // WidgetChargePercent.
                    hero.TimeSinces[TimeSince.WidgetUseStarted] = 0f;
                    // ModifiedWidgetChargeTime is 1 s, or 0.75 s with WidgetQuickCharge gear.
                    hero.Timers.StartTimer(TimerIDs.WidgetWarmUpComplete, hero.ModifiedWidgetChargeTime);
                    hero.PlayAnim(ItemAnimID.BlimpWarmUp);

                    if(hero.widgetUseStartSFX != null)
                    {
                        // The sound instance is stored so Exit can stop it when the warm-up ends
                        // early.
                        hero.activeWidgetUseStartSFX = SoundManager.Instance.PlaySoundOn(hero.widgetUseStartSFX, hero);
                    }
                }

                private static void Exit (StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    if(hero.activeWidgetUseStartSFX != null)
                    {
                        hero.activeWidgetUseStartSFX.Stop();
                        hero.activeWidgetUseStartSFX = null;
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    var hero = (Hero)instance.User;
                    // After the warm-up animation ends, the execute animation plays while the
                    // charge timer keeps running.
                    hero.PlayAnim(ItemAnimID.BlimpExecute);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    if (msg.TimerId == TimerIDs.WidgetWarmUpComplete)
                    {
                        StateMachine.ChangeState<UsingWidget.Execute>(instance);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }

                private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
                {
                    if (CheckDodge(instance))
                    {
                        return;
                    }

                    if (CheckDash(instance))
                    {
                        return;
                    }

                    if (CheckAim(instance))
                    {
                        return;
                    }

                    if (CheckItem(instance))
                    {
                        return;
                    }

                    var hero = (Hero)(instance.User);
                    // A release is acted on only after 0.25 s, so with the 0.75 s or 1 s charge a
                    // released input cancels the widget at that point and it is not consumed.
                    if (!hero.WantsToHero.MaintainWidgetUse && hero.TimeSinces[TimeSince.WidgetUseStarted] > 0.25f)
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }

            protected class Execute : State
            {
                
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(ItemAnimID.BlimpCoolDown);

                    // Important to Execute the Widget first, as after execution the widget may
                    // be destroyed...
                    hero.EquippedWidget.Execute(hero);

                    // ...and removed from the inventory without this consume call.
                    hero.Inventory.ConsumeWidget(hero.EquippedWidget);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    // The cool-down animation ending returns control.
                    StateMachine.ChangeState<AutoChangeState>(instance);
                }
            }

            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                // IsUsingWidget is true across WarmUp and Execute and cleared on any exit,
                // including a dodge or dash.
                hero.IsUsingWidget = true;
                StateMachine.ChangeState<WarmUp>(instance);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.IsUsingWidget = false;
            }
        }

        protected class Attacking : FighterStateMachine.Attacking
        {
            private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
            {
                // Dodge and dash cancel any attack before the base attack logic sees the message.
                if (CheckDodge (instance))
                {
                    return;
                }

                if (CheckDash (instance))
                {
                    return;
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }

            protected class AttackChargeRelease : FighterStateMachine.Attacking.AttackChargeRelease
            {
                #region STATES

                protected class ChargeUp : FighterStateMachine.Attacking.AttackChargeRelease.ChargeUp
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var hero = (Hero)instance.User;
                        // Both flags reset on each charge: released is set only by
                        // GoToNextAttackState, fully charged only by the timer.
                        hero.isChargeAttackVoluntarilyReleased = false;
                        hero.isHammerFullyCharged = false;

                        float hammerChargeDuration = Hero.BaseHammerChargeUpDuration;
                        bool hammerQuickCharge = hero.Inventory.HasGearThatEnablesFunctionality(
                            GearAttribute.GearEnabledFunctionality.HammerQuickCharge);
                        if (hammerQuickCharge)
                        {
                            // 0.923 s halves to 0.4615 s.
                            hammerChargeDuration *= 0.5f; 
                        }

                        // Begin a timer for the charge-up which casts the AOE on completion (charging up to duration)
                        hero.Timers.StartTimer(TimerIDs.HammerChargeUpComplete, hammerChargeDuration);

                        // Spawn the initial charge-up FX
                        FX prefab = hammerQuickCharge
                            ? hero.hammerChargeUpFXQuick
                            : hero.hammerChargeUpFX;
                        hero.attackChargeUpFX = WorldObject.Spawn2D(prefab, hero.CenterOfMassNode.TopDownPosition);
                        // Parented with its world position kept, so the FX follows the hero from
                        // where it spawned.
                        hero.attackChargeUpFX.transform.SetParent(hero.CenterOfMassNode.transform, true);

                        // Apply the hammer movement buff if the Hero supports it
                        if (hero.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.HammerWalkFast))
                        {
                            hero.BuffUser.ApplyBuff(hero.hammerMoveFastBuffTemplate);
                        }

                        // Stored so ChargeUp.Exit can stop the charge sound.
                        hero.hammerChargeSFXInstance =
                            SoundManager.Instance.PlaySoundOn(hero.hammerChargeUpSFX, hero);
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        if(msg.TimerId == TimerIDs.HammerChargeUpComplete)
                        {
                            var hero = (Hero)instance.User;
                            hero.isHammerFullyCharged = true;

                            // Play "chime" SFX
                            SoundManager.Instance.PlaySoundOn(hero.hammerChargeChimeSFX, hero);

                            // Flash HitFlashers
                            var hitFlashers = hero.GetComponentsInChildrenPooled<HitFlash>();
                            foreach(HitFlash hitFlash in hitFlashers)
                            {
                                // The colour is swapped, Flash is called, and the original colour
                                // is written back right after, so later hit flashes keep their
                                // normal colour.
                                Color origColor = hitFlash.HitFlashColor;

                                // Modify Hit flash color temporarily
                                hitFlash.HitFlashColor = new Color32(30, 244, 210, 255);
                                hitFlash.Flash();

                                hitFlash.HitFlashColor = origColor;
                            }
                            // The pooled component list goes back to ListPool.
                            ListPool.Free(hitFlashers);
                        }
                        else
                        {
                            StateMachine.StateNextHandler(instance, ref msg);
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, Fighter.Messages.GoToNextAttackState msg)
                    {
                        // Mark the charge attack as voluntarily released...
                        var hero = (Hero)instance.User;
                        hero.isChargeAttackVoluntarilyReleased = true;

                        StateMachine.StateNextHandler(instance, ref msg);
                    }

                    private static void Exit(StateMachine.Instance instance)
                    {
                        var hero = (Hero)instance.User;
                        // Exit always stops the charge sound and removes the FX, released or not.
                        hero.hammerChargeSFXInstance.Stop();

                        if (hero.attackChargeUpFX != null)
                        {
                            hero.attackChargeUpFX.SendMsg(new FX.Messages.Die());
                            hero.attackChargeUpFX = null;
                        }

                        if(!hero.isChargeAttackVoluntarilyReleased)
                        {
                            // Play "whoops" sound when charge is released without executing
                            SoundManager.Instance.PlaySoundOn(hero.hammerChargeDownSFX, hero);
                        }

                        // If the "Move Fast When Charging" perk is hooked, turn it off
                        hero.BuffUser.CancelBuffsOfTemplate(hero.hammerMoveFastBuffTemplate);
                    }
                }

                protected class Execute : FighterStateMachine.Attacking.AttackChargeRelease.Execute
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var hero = (Hero)instance.User;
                        
                        // The slam sound plays on every execute; the chime is added only when the
                        // charge timer finished before release.
                        SoundManager.Instance.PlaySoundOn(hero.hammerChargeSlamSFX, hero);

                        // Play "spice sound" when charge is fully charged
                        if (hero.isHammerFullyCharged)
                        {
                            SoundManager.Instance.PlaySoundOn(hero.hammerChargeSlamChimeSFX, hero);
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, Hero.Messages.SpawnHammerAOE msg)
                    {
                        var hero = (Hero)instance.User;
                        // The powered AOE is chosen only when the charge timer completed; a
                        // missing AOE reference spawns nothing.
                        AOE slamAOE = hero.isHammerFullyCharged ?
                            hero.hammerPoweredSlamAOE : hero.hammerUnpoweredSlamAOE;

                        // Spread it from the base of the hammer
                        TopDown2DVector aoeCastLocation = hero.FindNodeByID(NodeID.Attack2).TopDownPosition;

                        if (slamAOE != null)
                        {
                            var aoe = AOE.Spawn(slamAOE, aoeCastLocation, new DamageOwner(hero));

                            // Apply 50% size increase to AOE given perk
                            if (hero.Inventory.HasGearThatEnablesFunctionality(
                                GearAttribute.GearEnabledFunctionality.HammerLargeShockwave))
                            {
                                // Scale 1.5 is applied to the spawned AOE after it exists, only
                                // with HammerLargeShockwave gear.
                                aoe.Scale = 1.5f;
                            }
                        }
                    }
                }
                #endregion	// STATES
            }
        }

        protected class Aiming : State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.PlayAnim(AnimID.Aim);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                var hero = (Hero)instance.User;
                // Each update picks ZTarget or LockFeet from the gameplay options.
                hero.UpdateSpeed();

                if (hero.GameplayOptions.UseZTargetInsteadOfAim)
                {
                    hero.UpdateMoveAndFaceDirections(MoveStyle.ZTarget);
                }
                else
                {
                    hero.UpdateMoveAndFaceDirections(MoveStyle.LockFeet);
                }
            }

            private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
            {
                if (CheckAttack(instance))
                {
                    return;
                }

                if (CheckItem(instance))
                {
                    return;
                }

                if (CheckWidget(instance))
                {
                    return;
                }

                if (CheckDodge(instance))
                {
                    return;
                }

                if (CheckDash(instance))
                {
                    return;
                }

                if (CheckAim(instance))
                {
                    return;
                }

                // Reaching this point means aim was released and no other action was requested.
                StateMachine.ChangeState<AutoChangeState>(instance);
            }
        }

        /// <summary>
        /// The State for the Hero performing a dodge action.
        /// </summary>
        protected class Dodging : State
        {
            #region STATES
            
            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                // Dodging and RocketDash share faceRotationDampingBeforeDashing and the
                // DodgeStarted entry, so each saves and restores the damping itself.
                hero.PlayAnim(AnimID.Roll);

                // Lock face direction to move direction
                hero.UpdateMoveAndFaceDirections(MoveStyle.FaceInMoveDirection);
                
                // Snap directions to current desires
                hero.BipedController.SnapFaceDirection(hero.BipedController.DesiredBiped2d.FaceDirection);
                hero.BipedController.SnapMoveDirection(hero.BipedController.DesiredBiped2d.MoveDirection);

                // Disable face rotation during the roll
                hero.faceRotationDampingBeforeDashing = hero.BipedController.ConfigBiped2d.FaceRotationDamping;
                hero.BipedController.ConfigBiped2d.FaceRotationDamping = 0f;
                
                // Snap to position (just to be sure about stopping your leaps)
                hero.BipedController.SnapToPosition(hero.Root.TopDownPosition);

                hero.TimeSinces[TimeSince.DodgeStarted] = 0f;
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.BipedController.DesiredBiped2d.MoveScale = 1f;
                hero.BipedController.ConfigBiped2d.FaceRotationDamping = hero.faceRotationDampingBeforeDashing;
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                var hero = (Hero)instance.User;
                // MoveScale is forced to 1 on every update and cut to 0.6 below for a turn outside
                // the arc.
                hero.BipedController.DesiredBiped2d.MoveScale = 1f;

                // For the first 0.05 s the facing stays rigid.
                if (hero.TimeSinces[TimeSince.DodgeStarted] < 0.05f)
                {
                    // Snap direction at start of roll
                    hero.BipedController.ConfigBiped2d.FaceRotationDamping = 0f;
                }
                else
                {
                    // Reenable Face Rotation Damping but allow Hero to steer slightly away from
                    // Current Face Direction...
                    hero.BipedController.ConfigBiped2d.FaceRotationDamping = hero.faceRotationDampingBeforeDashing;

                    // To allow Spin to Win over moderate turns, but not make 180 changes
                    Vector2 moveDir = hero.WantsTo.MoveDirection;
                    Vector2 faceDir = hero.Root.FaceDirection;

                    // When IsDirectionWithinArc accepts the input against the facing with 180, the
                    // direction moves 20 percent toward the input: facing (1,0) with input (0,1)
                    // gives (0.8,0.2), normalised to about (0.97,0.24), a turn of roughly 14
                    // degrees.
                    if(moveDir.IsDirectionWithinArc(faceDir, 180f))
                    {
                        moveDir = Vector2.Lerp(faceDir, moveDir, 0.2f);
                        moveDir.Normalize();
                    }
                    else
                    {
                        // Otherwise the input is ignored and the roll slows to 0.6.
                        moveDir = faceDir;
                        hero.BipedController.DesiredBiped2d.MoveScale = 0.6f;
                    }

                    // Writing the blended direction back into WantsTo makes
                    // UpdateMoveAndFaceDirections follow it.
                    hero.WantsTo.MoveDirection = moveDir;
                    hero.WantsTo.FaceDirection = moveDir;
                }

                hero.UpdateMoveAndFaceDirections(MoveStyle.FaceInMoveDirection);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
                StateMachine.ChangeState<AutoChangeState>(instance);
            }
            
            #endregion	// STATES
        }

        protected class RocketDash : State
        {
            #region STATES

            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;

                Gear rocketBootsGear = hero.FetchRocketBootsGear();

                // Consume energy from Hero
                var energyUser = hero.GetComponent<EnergyUser>();
                // CheckDash lets the dash start with any energy above 0; the full BaseCost is
                // requested here.
                energyUser.Energy.ConsumeEnergy(rocketBootsGear.EnergyCost.BaseCost);

                hero.PlayAnim(AnimID.Dash);

                // With no throttle the dash goes where the hero faces; otherwise the hero turns to
                // face the input.
                if (Mathf.Approximately(hero.WantsTo.MoveThrottle, 0f))
                {
                    hero.UpdateMoveAndFaceDirections(MoveStyle.MoveInFaceDirection);
                }
                else
                {
                    // Lock face direction to move direction
                    hero.UpdateMoveAndFaceDirections(MoveStyle.FaceInMoveDirection);
                }

                // Snap directions to current desires
                hero.BipedController.SnapFaceDirection(hero.BipedController.DesiredBiped2d.FaceDirection);
                hero.BipedController.SnapMoveDirection(hero.BipedController.DesiredBiped2d.MoveDirection);

                // Disable face rotation during the dash
                hero.faceRotationDampingBeforeDashing = hero.BipedController.ConfigBiped2d.FaceRotationDamping;
                hero.BipedController.ConfigBiped2d.FaceRotationDamping = 0f;

                // Snap to position (just to be sure about stopping your leaps)
                hero.BipedController.SnapToPosition(hero.Root.TopDownPosition);

                hero.TimeSinces[TimeSince.DodgeStarted] = 0f;

                // Listeners receive a Dashed notification carrying this hero.
                hero.NotificationListeners.SendMessageToAll(new Notify.Dashed { Hero = hero });
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.BipedController.ConfigBiped2d.FaceRotationDamping = hero.faceRotationDampingBeforeDashing;
                // Exit restores face damping and attractor influence but leaves MoveScale
                // unchanged.
                hero.BipedController.AttractorInfluenceScale = 1f;
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                var hero = (Hero)instance.User;

                // For the first 0.05 s directions keep following input with damping off;
                // afterwards the damping returns, directions freeze with DontUpdate and the
                // attractor influence drops to 0.6.
                if (hero.TimeSinces[TimeSince.DodgeStarted] < 0.05f)
                {
                    // Snap direction at start of roll
                    hero.BipedController.ConfigBiped2d.FaceRotationDamping = 0f;


                    if (Mathf.Approximately(hero.WantsTo.MoveThrottle, 0f))
                    {
                        hero.UpdateMoveAndFaceDirections(MoveStyle.MoveInFaceDirection);
                    }
                    else
                    {
                        // Lock face direction to move direction
                        hero.UpdateMoveAndFaceDirections(MoveStyle.FaceInMoveDirection);
                    }

                }
                else
                {

                    // Reenable Face Rotation Damping but allow Hero to steer slightly away from
                    // Current Face Direction...
                    hero.BipedController.ConfigBiped2d.FaceRotationDamping = hero.faceRotationDampingBeforeDashing;
                    hero.UpdateMoveAndFaceDirections(MoveStyle.DontUpdate);
                }

                // Reduce Attractor Influence Scale during dash
                if (hero.TimeSinces[TimeSince.DodgeStarted] > 0.05f)
                {
                    hero.BipedController.AttractorInfluenceScale = 0.6f;
                }
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
                StateMachine.ChangeState<AutoChangeState>(instance);
            }

            #endregion // STATES
        }

        protected class Hit : FighterStateMachine.Hit
        {
            protected class HitStart : FighterStateMachine.Hit.HitStart
            {
                private static void Enter(StateMachine.Instance instance)
                {
                }
            }
        }

        protected class Emoting : State
        {
            protected class EmotingStart : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;

                    // Emotes are always south-facing
                    hero.Root.FaceHeading = Vector2Utilities.GetHeadingFromDirection(Vector2Utilities.South);
                    hero.BipedController.SnapFaceDirection(hero.Root.FaceDirection);

                    Desired.Emote currentEmote = hero.currentEmote;
                    hero.PlayAnim(currentEmote.StartAnimID);

                    // The pickup sound plays only for emotes that carry a reward.
                    if (hero.cheerItemSFX != null && currentEmote.RewardToCheerAbout != null)
                    {
                        SoundManager.Instance.PlaySound2D(hero.cheerItemSFX);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<EmotingLoop>(instance);
                }
            }

            protected class EmotingLoop : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    Desired.Emote emote = hero.currentEmote;

                    hero.PlayAnim(emote.LoopAnimID);

                    Reward itemToCheerAbout = emote.RewardToCheerAbout;
                    // ShowInfo is set exactly when EnqueueCheerEmote received a reward, so this
                    // branch covers reward cheers.
                    if (emote.ShowInfo && itemToCheerAbout != null)
                    {
                        var hud = LevelManager.Instance.SpawnedHUD as HUD;
                        if (hud != null)
                        {
                            // Pop up dialog that closes on click.
                            hud.ShowRewardDialog(itemToCheerAbout, () =>
                            {
                                // Send a message so the emote animations and other behavior gets wrapped up 
                                hero.SendMsg(new Hero.Messages.DialogClosed());
                            });
                        }
                        else
                        {
                            // Without a HUD the emote ends on a one-second timer instead of on
                            // dialog close.
                            hero.Timers.StartTimer(TimerIDs.EmoteTimeUp, 1f);
                        }
                        

                        // The reward FX spawns at the FX1 node and is kept so Emoting.Exit can
                        // kill it.
                        Node cameraAttachNode = hero.FindNodeByID(NodeID.FX1);
                        ItemAcquiredFX itemFX = WorldObject.Spawn2D(hero.cheerItemFX, cameraAttachNode.TopDownPosition);
                        itemFX.Reward = emote.RewardToCheerAbout;
                        hero.emoteCheerFX = itemFX;
                    }
                    else if (emote.TalkNode != null)
                    {
                        hero.radioTalker.ChatBubbleColor = Consts.RadioChatBubbleColor;
                        // Radio emotes end when the talker's completion callback posts
                        // DialogClosed.
                        hero.radioTalker.Speak(emote.TalkNode, null, (rootNode, lastSpokenNode) =>
                        {
                            hero.SendMsg(new Hero.Messages.DialogClosed());
                        });
                    }
                    else
                    {
                        // Emotes with neither reward info nor a talk node last one second.
                        hero.Timers.StartTimer(TimerIDs.EmoteTimeUp, 1f);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    StateMachine.StateNextHandler(instance, ref msg);

                    var hero = (Hero)instance.User;
                    // The cancel flag is consumed here so it cannot end the next emote.
                    if (hero.wantsToHero.CancelCurrentEmote)
                    {
                        hero.wantsToHero.CancelCurrentEmote = false;
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }
                }

                private static void Handle(StateMachine.Instance instance, Hero.Messages.DialogClosed msg)
                {
                    var hero = (Hero)instance.User;

                    // Clear flags that maybe got set from dialog and could result
                    // in unwanted auto behaviors.
                    hero.WantsToHero.UseBestInteractable = false;
                    hero.WantsToHero.Dodge = false;
                    hero.WantsToHero.RocketDash = false;

                    Desired.Emote emote = hero.currentEmote;
                    // The callback comes from EnqueueRadioEmote and runs before the state is left.
                    if(emote.EmoteCompleteCallback != null)
                    {
                        emote.EmoteCompleteCallback();
                    }

                    StateMachine.ChangeState<AutoChangeState>(instance);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    if (msg.TimerId == TimerIDs.EmoteTimeUp)
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }
            }

            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.IsEmoting = true;
                // For the whole emote the hero is invulnerable, unpushable and unable to interact;
                // Exit undoes all three.
                hero.HealthUser.SetInvulnerable(true);
                
                // Disable movement and prevent the player from interacting with interactables
                hero.BipedController.IsPushable = false;
                hero.CachedInteractUser.enabled = false;

                // DequeueEmote throws on an empty queue; entry normally comes through CheckEmote,
                // whose PlayEmote needs at least one queued emote.
                hero.currentEmote = hero.WantsToHero.DequeueEmote();
                hero.wantsToHero.CancelCurrentEmote = false;

                // Mark item as seen in case the Gear-Manager needs to know about it.
                if(hero.currentEmote.RewardToCheerAbout)
                {
                    ApplicationManager.Instance.CurrentSaveGameData.SetRewardSeen(hero.currentEmote.RewardToCheerAbout, true);
                }

                StateMachine.ChangeState<EmotingStart>(instance);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.IsEmoting = false;
                hero.HealthUser.SetInvulnerable(false);

                // Re-enable movement and allow player to interact with interactables.
                hero.BipedController.IsPushable = true;
                hero.CachedInteractUser.enabled = true;

                if (hero.emoteCheerFX != null)
                {
                    hero.emoteCheerFX.SendMsg(new FX.Messages.Die());
                }
            }
        }

        protected class JumpInDoor : State
        {
            /// <summary>
            /// The lerp takes 0.7 s but the state lasts 0.95 s, leaving 0.25 s at the target before
            /// AutoChangeState.
            /// </summary>
            const float LerpDuration = 0.7f;

            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.PlayAnim(AnimID.JumpInSinkhole);
                hero.UpdateMoveAndFaceDirections(MoveStyle.FaceInMoveDirection);

                hero.BipedController.LerpToPosition(hero.WantsToHero.JumpToPoint, LerpDuration);

                hero.TimeSinces[TimeSince.JumpIntoDoorStarted] = 0f;
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                // Writing Zero back stops CheckJumpToPoint from firing again.
                hero.WantsToHero.JumpToPoint = TopDown2DVector.Zero;
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                StateMachine.StateNextHandler(instance, ref msg);

                var hero = (Hero)instance.User;
                if (hero.TimeSinces[TimeSince.JumpIntoDoorStarted] > 0.95f)
                {
                    StateMachine.ChangeState<AutoChangeState>(instance);
                }
            }
        }

        protected class EdgeFall : State
        {
            const float LerpDuration = 0.25f;

            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;

                // Infinity is what CastForEdgeFallLocation writes on a failed cast.
                if (hero.edgeFallAirLocation.Equals(TopDown2DVector.Infinity))
                {
                    // no location cast properly, flag as error and move on
                    StateMachine.ChangeState<AutoChangeState>(instance);
                    return;
                }

                hero.PlayAnim(AnimID.EdgeJump);
                hero.BipedController.LerpToPosition(hero.edgeFallAirLocation, LerpDuration);

                hero.TimeSinces[TimeSince.EdgeFallStarted] = 0f;
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                StateMachine.StateNextHandler(instance, ref msg);
                var hero = (Hero)instance.User;

                // Landing needs both the 0.25 s lerp to have run and the controller to report
                // ground.
                if (hero.TimeSinces[TimeSince.EdgeFallStarted] > LerpDuration && hero.BipedController.IsGrounded)
                {
                    // A few more things to do...
                    // Check layer 'density' to determine impact VFX and audio
                    float airYposition = hero.edgeFallAirLocation.GameHeight;
                    float landingYPosition = hero.Root.TopDownPosition.GameHeight;
                    // Absolute height difference between the cast point and where the hero
                    // actually landed.
                    float heightChange = Mathf.Abs(landingYPosition - airYposition);

                    if(hero.edgeFallLandingFXPrefab != null)
                    {
                        TopDown2DVector landingWorldLocation = hero.Root.TopDownPosition;

                        var landingFX = WorldObject.Spawn2D(hero.edgeFallLandingFXPrefab, landingWorldLocation);

                        // The particle velocity dampen scales from 1 at the lower bound to 0.4 at
                        // the upper: a height change halfway between them gives t = 0.5 and a
                        // multiplier of 0.7; values beyond either bound clamp.
                        float t = Mathf.InverseLerp(17.4206543f, 69.6826172f, heightChange);
                        float dampen = Mathf.Lerp(1f, 0.4f, t);
                        foreach(var ps in landingFX.GetComponentsInChildren<ParticleSystem>())
                        {
                            var psLimitVelocity = ps.limitVelocityOverLifetime;
                            psLimitVelocity.dampen *= dampen;
                        }
                    }

                    if (hero.edgeFallSFX != null)
                    {
                        SoundManager.Instance.PlaySoundAt(hero.edgeFallSFX, hero.Root.TopDownPosition);
                    }

                    // The raw height change is passed on, and the achievement helper converts it
                    // to layers.
                    hero.TryAwardAccumulatedJumpDownTilesAchievement(heightChange);

                    StateMachine.ChangeState<AutoChangeState>(instance);
                }
            }
        }

        protected class EnterDeepLiquid : State
        {
            const float LerpDuration = 0.25f;

            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;

                // TrySwim fills edgeFallAirLocation from GetBestPositionForTileAttraction before
                // this state is entered.
                if (hero.edgeFallAirLocation.Equals(TopDown2DVector.Infinity))
                {
                    // no location cast properly, flag as error and move on
                    StateMachine.ChangeState<AutoChangeState>(instance);
                    return;
                }

                hero.PlayAnim(AnimID.EnterDeepLiquid);
                hero.BipedController.LerpToPosition(hero.edgeFallAirLocation, LerpDuration);

                hero.TimeSinces[TimeSince.EdgeFallStarted] = 0f;
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                StateMachine.StateNextHandler(instance, ref msg);
                var hero = (Hero)instance.User;

                // No ground check here: after 0.25 s the hero moves on to Swimming.
                if (hero.TimeSinces[TimeSince.EdgeFallStarted] > LerpDuration)
                {
                    StateMachine.ChangeState<Swimming>(instance);
                }
            }
        }

        protected class Shrunken : State
        {
            protected class ShrunkenIdle : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(AnimID.ShrunkIdleLoop);
                }

                private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
                {
                    var hero = (Hero)instance.User;

                    if(!hero.WantsToHero.Shrink)
                    {
                        // Shrink ended.
                        EndShrunkNormally(instance);
                        return;
                    }

                    // CheckItem accepts only a toggled-on Miniaturizer while IsShrunken is true.
                    if (CheckItem(instance))
                    {
                        return;
                    }

                    // Moving is allowed only 0.4 s after the shrink began.
                    if (hero.WantsToMove() && hero.TimeSinces[TimeSince.ShrunkenStarted] > 0.4f)
                    {
                        StateMachine.ChangeState<ShrunkenMove>(instance);
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                    var hero = (Hero)instance.User;

                    hero.UpdateSpeed();

                    hero.UpdateMoveAndFaceDirections(MoveStyle.DirectControl);
                }
            }

            protected class ShrunkenMove : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(AnimID.ShrunkMoveLoop);
                }

                private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
                {
                    var hero = (Hero)instance.User;

                    if (!hero.WantsToHero.Shrink)
                    {
                        // Shrink ended.
                        EndShrunkNormally(instance);
                        return;
                    }

                    if (CheckItem(instance))
                    {
                        return;
                    }

                    if (!hero.WantsToMove())
                    {
                        StateMachine.ChangeState<ShrunkenIdle>(instance);
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                    var hero = (Hero)instance.User;

                    hero.UpdateSpeed();

                    hero.UpdateMoveAndFaceDirections(MoveStyle.FaceInMoveDirection);
                }
            }

            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.IsShrunken = true;
                // Collision scale halves for the shrink and returns to 1 on Exit.
                hero.SetCollisionScale(0.5f);

                if(hero.shrinkSFX != null)
                {
                    SoundManager.Instance.PlaySoundOn(hero.shrinkSFX, hero);
                }

                // A positive duration schedules an automatic end; 0 or less keeps the hero shrunk
                // until the flag clears or another end event arrives.
                if(hero.WantsToHero.ShrinkDuration > 0f)
                {
                    hero.Timers.StartTimer(TimerIDs.AutoUnshrinkTimeUp, hero.WantsToHero.ShrinkDuration);
                }

                hero.TimeSinces[TimeSince.ShrunkenStarted] = 0f;
                StateMachine.ChangeState<ShrunkenIdle>(instance);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.IsShrunken = false;
                hero.SetCollisionScale(1f);

                if (hero.unshrinkSFX != null)
                {
                    SoundManager.Instance.PlaySoundOn(hero.unshrinkSFX, hero);
                }
            }

            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {
                var hero = (Hero)instance.User;
                if (msg.ReceivedDamage.Info.Amount > 0f)
                {
                    if (!hero.IsDead)
                    {
                        // If damaged by Hero's equipped Miniaturizer (which should be the only item that sets NoKnockback on its own Hit)
                        // Then we'll treat it special since otherwise with no feedback controls are inadvertantly disabled on both
                        // ends of the Miniaturizer's use.
                        Item miniaturizer = hero.EquippedItems.SingleOrDefault(i => i is Miniaturizer);
                        if(miniaturizer != null && miniaturizer.IsToggledUseOn)
                        {
                            miniaturizer.SendMsg(new Item.Messages.CancelUseFromUser());
                        }
                        else
                        {
                            hero.WantsToHero.Shrink = false;
                        }
                    }
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, Item.Notify.UseCancelledFromItem notify)
            {
                // This should only get called when the Miniaturizer event gets ended from other sources, such as the Item
                // getting depowered or destroyed.

                // Events from within the use of the Miniaturizer have a chance to end the use in a normal way (state change below this comment)
                // but since it is not ending normally here, we'll end the shrink with knockback feedback
                EndShrunkWithKnockback(instance);
            }

            private static void Handle(StateMachine.Instance instance, Hero.Messages.HandleTinyCaveEnter msg)
            {
                var hero = (Hero)instance.User;
                hero.IsInTinyCave = true;

                // Handle tiny cave entering as if the shrink period has run to completion.
                EndShrunkNormally(instance);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
            {
                if(msg.TimerId == TimerIDs.AutoUnshrinkTimeUp)
                {
                    EndShrunkNormally(instance);
                }
                else
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }

            private static void EndShrunkNormally(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.WantsToHero.Shrink = false;
                StateMachine.ChangeState<AutoChangeState>(instance);
            }

            private static void EndShrunkWithKnockback(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;

                // Fake a knockback to the Hero opposite its Move direction (force mostly straight down, but with the move direction actually applied)
                DamageInfo damageInfo = ScriptableObject.CreateInstance<DamageInfo>();
                damageInfo.Reaction = DamageInfo.HitReaction.Knockback;
                damageInfo.Method = DamageInfo.DamageMethod.Melee;
                damageInfo.DefaultForce = 800f;

                // The knockback points opposite the controller's move direction, pitched up 80
                // degrees by PitchUp.
                TopDown2DVector heroKnockbackDirection = new TopDown2DVector(-hero.BipedController.MoveDirection);
                heroKnockbackDirection.PitchUp(80f);

                var fakeDamage = new Damage(damageInfo, hero.Root.TopDownPosition, heroKnockbackDirection, DamageOwner.None, null);
                // This only sends a DamageReceived to the hero; no state change happens here, so
                // leaving Shrunken follows from how that message is handled.
                hero.SendMsg(new Health.Notify.DamageReceived{ReceivedDamage = fakeDamage});
            }
        }

        protected class Swimming : State
        {
            protected class SwimmingIdle : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(AnimID.SwimIdleLoop);
                }

                private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
                {
                    var hero = (Hero)instance.User;

                    // Diving takes priority over movement.
                    if(hero.WantsToHero.Dive)
                    {
                        StateMachine.ChangeState<Diving>(instance);
                        return;
                    }

                    if (hero.WantsToMove())
                    {
                        StateMachine.ChangeState<SwimmingMove>(instance);
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                    var hero = (Hero)instance.User;

                    hero.UpdateSpeed();

                    hero.UpdateMoveAndFaceDirections(MoveStyle.DirectControl);
                }
            }

            protected class SwimmingMove : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(AnimID.SwimMoveLoop);
                }

                private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
                {
                    var hero = (Hero)instance.User;

                    if (hero.WantsToHero.Dive)
                    {
                        StateMachine.ChangeState<Diving>(instance);
                        return;
                    }

                    if (!hero.WantsToMove())
                    {
                        StateMachine.ChangeState<SwimmingIdle>(instance);
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                    var hero = (Hero)instance.User;

                    hero.UpdateSpeed();

                    hero.UpdateMoveAndFaceDirections(MoveStyle.FaceInMoveDirection);
                }
            }

            protected class IllegalSwimming : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(AnimID.SwimIdleLoop);
                    // After 0.2 s the hero is snapped back to ResetLocation.
                    hero.Timers.StartTimer(TimerIDs.IllegalSwimTimeUp, 0.2f);

                    // Give player some time to recover from the fake fall and apply flicker feedback
                    hero.ApplyInvulnerabilityAndFlickerBuffs();
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    if( msg.TimerId == TimerIDs.IllegalSwimTimeUp)
                    {
                        var hero = (Hero)instance.User;
                        hero.BipedController.SnapToPosition(hero.ResetLocation);
                        // Goes to Idle directly rather than through AutoChangeState.
                        StateMachine.ChangeState<Idle>(instance);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }
            }

            protected class Diving : State
            {
                protected class DiveDown : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var hero = (Hero)instance.User;
                        hero.PlayAnim(AnimID.SwimDiveDown);
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        StateMachine.ChangeState<DiveLoop>(instance);
                    }
                }

                protected class DiveLoop : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var hero = (Hero)instance.User;
                        hero.PlayAnim(AnimID.SwimDiveLoop);
                        // The dive loop lasts one second.
                        hero.Timers.StartTimer(TimerIDs.DiveLoopDurationComplete, 1f);

                        // If the next best interactable is a whirlpool, use it
                        var interactableUser = hero.GetComponent<InteractableUser>();
                        Interactable plannedInteractable = interactableUser.GetBestInteractable();
                        // Only a DoorInteractable is used; as in CheckInteract, the Desired input
                        // is replaced first.
                        if (plannedInteractable != null && plannedInteractable is DoorInteractable)
                        {
                            hero.WantsToHero = new Hero.Desired();
                            interactableUser.StartUsingInteractableWhenAble(plannedInteractable);

                            if (hero.whirlpoolEnterSFX != null)
                            {
                                SoundManager.Instance.PlaySoundOn(hero.whirlpoolEnterSFX, hero);
                            }
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        if (msg.TimerId == TimerIDs.DiveLoopDurationComplete)
                        {
                            StateMachine.ChangeState<DiveUp>(instance);
                        }
                        else
                        {
                            StateMachine.StateNextHandler(instance, ref msg);
                        }
                    }
                }
                
                protected class DiveUp : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        var hero = (Hero)instance.User;
                        hero.PlayAnim(AnimID.SwimDiveUp);
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                    {
                        var hero = (Hero)instance.User;
                        if (hero.WantsToMove())
                        {
                            StateMachine.ChangeState<SwimmingMove>(instance);
                        }
                        else
                        {
                            StateMachine.ChangeState<SwimmingIdle>(instance);
                        }
                    }
                }

                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    // Invulnerable for the whole dive, through down, loop and up.
                    hero.HealthUser.SetInvulnerable(true);

                    StateMachine.ChangeState<DiveDown>(instance);
                }

                private static void Exit(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.HealthUser.SetInvulnerable(false);
                }
            }

            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                hero.BipedController.ClearDrivingVelocity();

                if(!hero.CanSwim)
                {
                    // Trigger fake hit fall!
                    StateMachine.ChangeState<IllegalSwimming>(instance);
                    return;
                }

                if(hero.WantsToMove())
                {
                    StateMachine.ChangeState<SwimmingMove>(instance);
                    return;
                }

                StateMachine.ChangeState<SwimmingIdle>(instance);
            }

            private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
            {
                Hero hero = (Hero)instance.User;
                // Hits in water keep their amount but lose reaction and force, so nothing knocks
                // the swimmer back.
                msg.IncomingDamage.Info.Reaction = DamageInfo.HitReaction.None;
                msg.IncomingDamage.Info.DefaultForce = 0f;
                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, Fighter.Messages.ExitedDeepLiquid msg)
            {
                StateMachine.StateNextHandler(instance, ref msg);
                // Leaving deep liquid always ends swimming, including during a dive.
                StateMachine.ChangeState<AutoChangeState>(instance);
            }
        }

        protected class QuicksandPit : State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;

                if (hero.HasAnim(AnimID.SwimIdleLoop))
                {
                    hero.PlayAnim(AnimID.SwimIdleLoop);
                }

                // After 0.5 s the hero is knocked back to ResetLocation; all damage is blocked
                // until then.
                hero.Timers.StartTimer(TimerIDs.QuicksandPitTimeUp, 0.5f);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                if (hero.currentQuicksandPit != null)
                {
                    hero.currentQuicksandPit.SendMsg(new FX.Messages.Die());
                    hero.currentQuicksandPit = null;
                }
            }

            private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
            {
                // Block all damage from qucksand
                msg.IncomingDamage.Info.Amount = 0;
                msg.IncomingDamage.Info.Reaction = DamageInfo.HitReaction.None;
                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
            {
                if (msg.TimerId == TimerIDs.QuicksandPitTimeUp)
                {
                    var hero = (Hero)instance.User;
                    hero.PerformFakeKnockbackToPosition(hero.ResetLocation);
                }
                else
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }
        }

        protected class CompanionUse : State
        {
            protected class CompanionUseWarmUp : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(ItemAnimID.BlimpWarmUp);

                    SoundManager.Instance.PlaySoundOn(hero.Companion.TakeControlSFX, hero.Companion);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<CompanionUseExecute>(instance);
                }
            }

            protected class CompanionUseExecute : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.IsControllingCompanion = true;
                    hero.PlayAnim(ItemAnimID.BlimpExecute);

                    // Control passes to the hero's player. Exit hands it back with null only while
                    // hero and companion still share a controlling player, so control taken by
                    // someone else is not undone.
                    hero.Companion.ObeyNewPlayer(Player.FromGameObject(hero.gameObject));
                }

                private static void Exit(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.IsControllingCompanion = false;

                    // If the Hero still has control of the Companion, we need to clear this control,
                    // but not if they have lost control in favor of the player.
                    if(hero.Brain.ControllingPlayer == hero.Companion.Brain.ControllingPlayer)
                    {
                        hero.Companion.ObeyNewPlayer(null);
                    }
                }

                private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
                {
                    // Special functionality in this case where a re-use request indicates to cancel the companion
                    var hero = (Hero)instance.User;
                    // Ends companion use once UseCompanion is false.
                    if (!hero.WantsToHero.UseCompanion)
                    {
                        StateMachine.ChangeState<CompanionUseCoolDown>(instance);
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    var hero = (Hero)instance.User;
                    // Losing the shared controlling player also ends use.
                    if(hero.Brain.ControllingPlayer != hero.Companion.Brain.ControllingPlayer)
                    {
                        StateMachine.ChangeState<CompanionUseCoolDown>(instance);
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }

            protected class CompanionUseCoolDown : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(ItemAnimID.BlimpCoolDown);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<AutoChangeState>(instance);
                }
            }

            private static void Enter(StateMachine.Instance instance)
            {
                StateMachine.ChangeState<CompanionUseWarmUp>(instance);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;
                // Clearing the flag stops CheckCompanion from restarting use straight after the
                // cool-down.
                hero.wantsToHero.UseCompanion = false;
            }
        }

        protected class Frozen : State
        {
            protected class FrozenStart : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(BuffUser.AnimID.FreezeStart);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<FrozenIdle>(instance);
                }
            }

            protected class FrozenIdle : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(BuffUser.AnimID.FreezeLoop);
                    // Tap-out progress starts at 0 and decays by 1 per second.
                    hero.frozenTapLevel = 0f;
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    var hero = (Hero)instance.User;

                    // Check for attempts to tap out
                    if (hero.WantsToHero.RocketDash || hero.WantsToHero.Dodge)
                    {
                        // Each dash or dodge input adds 0.3: from 0.8 one tap gives 1.1, minus a
                        // 0.016 s frame is 1.084, clamped to 1, which starts FrozenEnd.
                        hero.frozenTapLevel += 0.3f;

                        // Spawn feedback
                        if(hero.BuffUser.FreezeTapFXPrefab != null)
                        {
                            WorldObject.Spawn2D(hero.BuffUser.FreezeTapFXPrefab, hero.Root.TopDownPosition);
                        }
                    }

                    hero.frozenTapLevel = Mathf.Clamp01(hero.frozenTapLevel - Time.deltaTime / 1f);

                    // Check for Freeze process going to 100%, in which Hero is defrosted...
                    var descriptor = new StatDescriptor { StatType = StatType.FreezeLevel };
                    if (Mathf.Approximately(hero.frozenTapLevel, 1f))
                    {
                        StateMachine.ChangeState<FrozenEnd>(instance);
                    }

                    // ... but defrosting can be stopped by some cause; hit again, entered water, etc. In those cases,
                    // we short-circuit back into the auto state, allowing whatever existing buff to continue.

                    // Go to normal state when no buff ther ein effect
                    if (hero.BuffUser.ApplyBuffsToStat(descriptor, 0f) <= 0f)
                    {
                        StateMachine.ChangeState<AutoChangeState>(instance);
                    }
                }
            }

            protected class FrozenEnd : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var hero = (Hero)instance.User;
                    hero.PlayAnim(BuffUser.AnimID.FreezeEnd);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<AutoChangeState>(instance);
                }
            }

            private static void Enter(StateMachine.Instance instance)
            {
                StateMachine.ChangeState<FrozenStart>(instance);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                var hero = (Hero)instance.User;

                // Remove buffs
                var descriptor = new StatDescriptor { StatType = StatType.FreezeLevel };
                // Freeze buffs are cancelled on any exit, including the thaw-out.
                hero.BuffUser.CancelBuffsThatModifyStat(descriptor);

                // Zero out control inputs in case input was spammed while frozen
                hero.WantsToHero.Dodge = false;
                hero.WantsToHero.RocketDash = false;
                hero.WantsTo.MoveDirection = Vector2.down;
                hero.WantsTo.FaceDirection = Vector2.down;
            }

            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {
                // While frozen only knockback hits deal damage; all others pass through with an
                // amount of 0.
                if(msg.ReceivedDamage.Info.Reaction != DamageInfo.HitReaction.Knockback)
                {
                    msg.ReceivedDamage.Info.Amount = 0f;
                }
                
                StateMachine.StateNextHandler(instance, ref msg);
            }
        }
    }

    #region Hero_Desired

    /// <summary>
    /// A container class that holds all of the input from the player.
    /// This gets set by the <see cref="HeroBrain"/> then analyzed by the HeroStateMachine to determine
    /// which actions to take based on the current state.
    ///
    /// Angles should be in degrees in the range of (-180, 180]
    /// </summary>
    public class Desired : System.ICloneable
    {
        /// <summary>
        /// Cheer emotes set RewardToCheerAbout and ShowInfo, radio emotes set TalkNode and an
        /// optional callback; EmotingLoop tests reward info first, then TalkNode, then falls back
        /// to a one-second timer.
        /// </summary>
        public class Emote
        {
            public Reward RewardToCheerAbout { get; set; }
            public bool ShowInfo { get; set; }

            public SpeechDialogueNode TalkNode { get; set; }

            public AnimID StartAnimID { get; set; }

            public AnimID LoopAnimID { get; set; }

            public UnityAction EmoteCompleteCallback { get; set; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the character wants to Aim.
        /// </summary>
        public bool Aim { get; set; }

        public bool ZTargetWhileAiming { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the character wants to use the Dodge roll.
        /// </summary>
        public bool Dodge { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the character wants to use the rocket dash (used with Rocket-boots).
        /// </summary>
        public bool RocketDash { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the character wants to charge a hammer attack
        /// </summary>
        public bool ChargeHammer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the character wants to begin using their equipped item at the set slot
        /// </summary>
        public bool StartEquippedItemUse { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the character wants to maintain the current equipped item use, if the item supports it.
        /// </summary>
        public bool MaintainEquippedItemUse { get; set; }

        /// <summary>
        /// Gets or sets the slot enumeration indicating where the currently equipped item to use is.
        /// </summary>
        public int EquippedItemSlot { get; set; }

        public bool Shrink { get; set; }

        public float ShrinkDuration { get; set; }

        public bool UseWidget { get; set; }
        public bool MaintainWidgetUse { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the character wants to dive down (used while swimming)
        /// </summary>
        public bool Dive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the current companion.
        /// </summary>
        public bool UseCompanion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use the best interactable.
        /// </summary>
        public bool UseBestInteractable { get; set; }

        /// <summary>
        /// Gets or sets the jump to point of interest, with which the Hero will finish moving towards by the end
        /// of the Dodge State. Set to TopDown2DVector.Zero if unused, to prevent any extra state transitions.
        /// </summary>
        public TopDown2DVector JumpToPoint { get; set; }

        /// <summary>
        /// Reading PlayEmote creates the list if it is missing.
        /// </summary>
        public bool PlayEmote { get { return this.QueuedEmotes.Count > 0; } }

        private List<Emote> queuedEmotes;
        /// <summary>
        /// Created on first use, so a fresh Desired or one that never queued an emote has no list
        /// until needed.
        /// </summary>
        private List<Emote> QueuedEmotes
        {
            get
            {
                if(this.queuedEmotes == null)
                {
                    this.queuedEmotes = new List<Emote>();
                }
                return this.queuedEmotes;
            }
        }

        public bool CancelCurrentEmote { get; set; }

        public void EnqueueCheerEmote(Reward itemToCheerAbout = null)
        {
            var emote = new Emote();
            emote.RewardToCheerAbout = itemToCheerAbout;
            // ShowInfo follows whether a reward was given, so EnqueueCheerEmote() with no reward
            // is a plain one-second cheer.
            emote.ShowInfo = itemToCheerAbout != null;
            emote.StartAnimID = AnimID.EmoteCheerStart;
            emote.LoopAnimID = AnimID.EmoteCheerLoop;
            this.EnqueueEmote(emote);
        }

        public void EnqueueRadioEmote(SpeechDialogueNode nodeToSpeak, UnityAction callback = null)
        {
            var emote = new Emote();
            emote.TalkNode = nodeToSpeak;
            emote.StartAnimID = AnimID.EmoteRadioStart;
            emote.LoopAnimID = AnimID.EmoteRadioLoop;
            if (callback != null)
            {
                emote.EmoteCompleteCallback = callback;
            }
            this.EnqueueEmote(emote);
        }

        public void EnqueueEmote(Emote emote)
        {
            this.QueuedEmotes.Add(emote);
        }

        public Emote DequeueEmote()
        {
            // Throws InvalidOperationException on an empty queue; callers check PlayEmote first.
            if (this.queuedEmotes == null || this.queuedEmotes.Count == 0)
            {
                throw new System.InvalidOperationException(string.Format("Hero trying to Dequeue a celebration, but there are no celebrations to dequeue."));
            }

            // The oldest emote comes out first.
            Emote emote = this.queuedEmotes[0];
            this.queuedEmotes.RemoveAt(0);
            return emote;
        }

        public Desired Clone()
        {
            // MemberwiseClone is shallow: the clone shares the same queuedEmotes list, so
            // dequeuing from one also removes from the other.
            return (Desired)this.MemberwiseClone();
        }

        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
    }
    #endregion // Hero_Desired

    /// <summary>
    /// Toggles read through GameplayOptions: UseZTargetInsteadOfAim in Aiming,
    /// SkipJumpForLegalSwimming in TrySwim and UseWidgetsInstantly in CheckWidget.
    /// </summary>
    [System.Serializable]
    public struct GameplayHeroOptions
    {
        public bool AllowDodgeIfDeadstick;

        public bool DodgeInFaceDirection;

        public bool UseConditionalCombo;

        public bool UseZTargetInsteadOfAim;

        public bool SkipJumpForLegalSwimming;

        public bool UseWidgetsInstantly;

        public float PitAttractionSpeed;
    }

    #region CLASS_CONSTANTS
    /// <summary>
    /// The two slam AOEs are chosen by whether the charge timer completed; either may be left
    /// empty, in which case no AOE spawns.
    /// </summary>
    [HeaderAttribute("Hero")]
    [SerializeField, Tooltip("The AOE to use for the Hero's unpowered hammer-slam.")]
    AOE hammerUnpoweredSlamAOE;

    [SerializeField, Tooltip("The AOE to use for the Hero's powered hammer-slam.")]
    AOE hammerPoweredSlamAOE;

    [SerializeField, Tooltip("The SoundEffect to play when the Hero starts to charge-up the Hammer.")]
    SoundEffect hammerChargeUpSFX;

    [SerializeField, Tooltip("The FX to play when the Hero starts to charge-up the Hammer.")]
    FX hammerChargeUpFX;

    /// <summary>
    /// Used in place of hammerChargeUpFX when HammerQuickCharge gear halves the charge time.
    /// </summary>
    [SerializeField, Tooltip("The (quick) FX to play when the Hero starts to charge-up the Hammer.")]
    FX hammerChargeUpFXQuick;

    [SerializeField, Tooltip("The spice SoundEffect to play when the Hero's Hammer has fully charged-up.")]
    SoundEffect hammerChargeChimeSFX;

    [SerializeField, Tooltip("The SoundEffect to play when the Hero's HammerCharge ends without executing.")]
    SoundEffect hammerChargeDownSFX;

    [SerializeField, Tooltip("The SoundEffect to play when the Hero's HammerCharge executes.")]
    SoundEffect hammerChargeSlamSFX;

    [SerializeField, Tooltip("The spice SoundEffect to play when the Hero's HammerCharge executes with full power.")]
    SoundEffect hammerChargeSlamChimeSFX;

    /// <summary>
    /// Applied at charge start with HammerWalkFast gear and cancelled in ChargeUp.Exit.
    /// </summary>
    [NotNull, SerializeField, Tooltip("The BuffTemplate to apply when charging the Hammer when the Hero has the 'HammerMoveFast' skill/patch.")]
    BuffTemplate hammerMoveFastBuffTemplate;

    [SerializeField, Tooltip("The SoundEffect to play when starting to use/charge a Widget.")]
    SoundEffect widgetUseStartSFX;

    [SerializeField, Tooltip("The FX to play when recycling a Widget charge.")]
    FX widgetRecycledFX;

    [SerializeField, Tooltip("The fx that plays when an item is acquired")]
    ItemAcquiredFX cheerItemFX;
    [SerializeField, Tooltip("The sfx that plays when an item is acquired")]
    SoundEffect cheerItemSFX;

    [SerializeField, Tooltip("Prefab that plays when hero lands after an EdgeFall.")]
    FX edgeFallLandingFXPrefab;
    [SerializeField, Tooltip("The sfx that plays when hero lands after an EdgeFall")]
    SoundEffect edgeFallSFX;

    [NotNull, SerializeField, Tooltip("The Talker component responsible for displaying radio (hint) dialog.")]
    Talker radioTalker;

    /// <summary>
    /// One of the two light prefabs is instantiated once in LateInitialize, depending on SparkLight
    /// gear.
    /// </summary>
    [SerializeField, Tooltip("Reference to the Light prefab to use without the SparkLight gadget.")]
    LightMapLight lightPrefabDefault;

    [SerializeField, Tooltip("Reference to the Light prefab to use with the SparkLight gadget.")]
    LightMapLight lightPrefabSparkLight;

    /// <summary>
    /// The laser spawns DesiredLength above the hero during TeleportIn.
    /// </summary>
    [SerializeField, Tooltip("Reference to the FXLaser prefab to spawn for teleporting-in.")]
    VaultSealLaserFX teleportInLaserPrefab;

    [SerializeField, Tooltip("Reference to the SoundEffect to play for teleporting-in.")]
    SoundEffect teleportInSFX;

    [SerializeField, Tooltip("Reference to the SoundEffect to play when not enough energy.")]
    SoundEffect notEnoughEnergySFX;

    /// <summary>
    /// Awarded when RequiredRCBlimpMultiHits lethal explosive gadget hits land on Badguys within
    /// one update.
    /// </summary>
    [NotNull, SerializeField, Tooltip("Reference to the achievement to award for hitting 3 enemies with the RCBlimp.")]
    UserAchievement threeRCBlimpHitAchievement;

    [NotNull, SerializeField, Tooltip("Reference to the achievement to award for accumulating X fall distance.")]
    UserAchievement accumulateFallDistAchievement;

    /// <summary>
    /// CanShrink is true when the inventory holds any of these inventions.
    /// </summary>
    [SerializeField, Tooltip("Reference to all items that allow shrinking.")]
    InventionData[] shrinkinators;

    [SerializeField, Tooltip("The SoundEffect to play when shrinking.")]
    SoundEffect shrinkSFX;

    [SerializeField, Tooltip("The SoundEffect to play when un-shrinking.")]
    SoundEffect unshrinkSFX;

    [SerializeField, Tooltip("The SoundEffect to play when entering a Whirlpool.")]
    SoundEffect whirlpoolEnterSFX;

    /// <summary>
    /// Hidden instantly in LateInitialize and shown only during an item warm-up.
    /// </summary>
    [HeaderAttribute("--Reticles")]
    [NotNull, SerializeField]
    ReticleFX peaShooterReticleFX;
    [NotNull, SerializeField]
    ReticleFX plasmaGunReticleFX;
    [NotNull, SerializeField]
    ReticleFX lightningGunReticleFX;

    [HeaderAttribute("--Debug Options")]
    [SerializeField, Tooltip("Options to try out different gameplay features.")]
    GameplayHeroOptions gameplayOptions;

    /// <summary>
    /// Widget charge time before gear; ModifiedWidgetChargeTime scales it by 0.75 with
    /// WidgetQuickCharge.
    /// </summary>
    private const float BaseWidgetUseDuration = 1f;
    #endregion // CLASS_CONSTANTS

    #region CLASS_MEMBERS

    /// <summary>
    /// Gets or sets the mode the Hero uses when spawning.
    /// </summary>
    public SpawnMode DesiredSpawnMode { get; set; }

    /// <summary>
    /// Replaced wholesale by CheckInteract and DiveLoop, which discards all pending input flags and
    /// any queued emotes.
    /// </summary>
    private Hero.Desired wantsToHero = new Hero.Desired();
    public Hero.Desired WantsToHero
    {
        get { return this.wantsToHero; }
        set { this.wantsToHero = value; }
    }

    public GameplayHeroOptions GameplayOptions { get { return this.gameplayOptions; } }

    private InteractableUser cachedInteractUser;
    /// <summary>
    /// Saved by Dodging and RocketDash on entry and restored on their exit.
    /// </summary>
    private float faceRotationDampingBeforeDashing;
    /// <summary>
    /// Created with two slots in Initialize; a null entry is an empty slot.
    /// </summary>
    private Item[] equippedItems;
    private Widget equippedWidget;
    private PatchBoard patchBoard;
    /// <summary>
    /// Holds the item chosen by CheckItem, a retrigger or a prototype until StartUsingItem moves it
    /// into itemInUse, which UsingItem.Exit clears.
    /// </summary>
    private Item queuedItemToUse;
    private Item itemInUse;
    /// <summary>
    /// These item-use fields are filled from the current stage config and read by UsingItem's
    /// update handler.
    /// </summary>
    private float currentItemMoveScale;
    private bool isItemMovementAllowed;
    private MoveStyle currentItemMoveStyle;
    private int itemWarmUpAnimLevel;
    private bool isChargeAttackVoluntarilyReleased;
    private FX attackChargeUpFX;
    private bool isHammerFullyCharged;
    private SoundInstance hammerChargeSFXInstance;
    /// <summary>
    /// Last snapped push direction; the edge-fall timer restarts whenever it changes.
    /// </summary>
    private Vector2 prevEdgeFallPushDirection;
    /// <summary>
    /// Target for EdgeFall and EnterDeepLiquid; Infinity means no valid target.
    /// </summary>
    private TopDown2DVector edgeFallAirLocation;
    /// <summary>
    /// Reset at the start of every CharacterBaseUpdate, so it counts qualifying kills within one
    /// update.
    /// </summary>
    private int numConcurrentRCBlimpHits;
    /// <summary>
    /// Buff granted by the current surface, ended when the surface changes.
    /// </summary>
    private Buff currentSurfaceBuff;
    private DesertQuicksandPit currentQuicksandPit;
    /// <summary>
    /// Tap-out progress between 0 and 1 while frozen.
    /// </summary>
    private float frozenTapLevel;
    private SoundInstance activeWidgetUseStartSFX;

    /// <summary>
    /// Gets the array of the currently equipped items in the Hero's inventory.
    /// </summary>
    public Item[] EquippedItems { get { return this.equippedItems; } }
    
    /// <summary>
    /// Gets the widget the Hero has equipped from the Toybelt.
    /// </summary>
    public Widget EquippedWidget { get { return this.equippedWidget; } }

    /// <summary>
    /// Gets the PatchBoard Instance specific to this Hero.
    /// </summary>
    public PatchBoard PatchBoard { get { return this.patchBoard; } }

    /// <summary>
    /// Get or set the Hero Inventory.  Proxy from the <see cref="InventoryUser"/> component.
    /// </summary>
    public Inventory Inventory
    {
        // Looked up through GetExpectedComponent on every access.
        get { return this.GetExpectedComponent<InventoryUser>().Inventory; }
        set { this.GetExpectedComponent<InventoryUser>().Inventory = value; }
    }

    /// <summary>
    /// Gets a value indicating whether the hero is currently using a companion <see cref="CompanionUse"/> state.
    /// </summary>
    public bool IsControllingCompanion { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the hero is shrunken/miniaturized.
    /// </summary>
    public bool IsShrunken { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the hero is currently emoting.
    /// </summary>
    public bool IsEmoting { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether hero is in a tiny cave.
    /// </summary>
    public bool IsInTinyCave { get; private set; }

    private Desired.Emote currentEmote;
    private FX emoteCheerFX;

    /// <summary>
    /// HealthUser ID of the enemy currently considered on a Temporal Anchor power-up
    /// </summary>
    public string OffseniveBonusEnemyHealthUserID { get; set; }

    /// <summary>
    /// Gets or sets the Companion the Hero is using, if any
    /// </summary>
    public Companion Companion { get; set; }

    /// <summary>
    /// Gets a value indicating whether the hero is interacting with any world objects.
    /// </summary>
    public bool IsInteracting
    {
        get { return this.CachedInteractUser.IsInteracting; }
    }

    public bool IsUsingWidget { get; private set; }

    public float WidgetChargePercent
    {
        // Elapsed warm-up time over charge time, not clamped: 0.375 s with a 0.75 s charge gives
        // 0.5.
        get { return this.TimeSinces[TimeSince.WidgetUseStarted] / this.ModifiedWidgetChargeTime; }
    }

    public bool CanShrink
    {
        get
        {
            // One listed invention is enough; an empty list gives false.
            foreach(InventionData inventionData in shrinkinators)
            {
                if(this.Inventory.HasInvention(inventionData))
                {
                    return true;
                }
            }

            return false;
        }
    }

    #endregion	// CLASS_MEMBERS

    #region CLASS_PROPERTIES

    /// <summary>
    /// Gets the widget charge time for the hero, which can be modified by gear attributes.
    /// </summary>
    private float ModifiedWidgetChargeTime
    {
        get
        {
            // 1 s base, or 0.75 s with WidgetQuickCharge gear.
            float useDuration = BaseWidgetUseDuration;
            bool quickCharge = this.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.WidgetQuickCharge);
            if(quickCharge)
            {
                float chargeAdjustScale = 0.75f; 
                useDuration *= chargeAdjustScale;
            }

            return useDuration;
        }
    }

    protected override bool CanReset
    {
        get { return true; }
    }

    private bool CanSwim
    {
        get
        {
            return this.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.Swimming);
        }
    }

    protected Node HandNode
    {
        // Items spawn at and attach to the Attach0 node.
        get { return FindNodeByID(NodeID.Attach0); }
    }

    private InteractableUser CachedInteractUser
    {
        get
        {
            if (this.cachedInteractUser == null)
            {
                this.cachedInteractUser = GetComponent<InteractableUser>();
            }

            return this.cachedInteractUser;
        }
    }

    #endregion	// CLASS_PROPERTIES

    #region CLASS_FUNCTIONS

    public override bool IsTargetable()
    {
        // Shrunken heroes cannot be targeted.
        if(IsShrunken)
        {
            return false;
        }

        return base.IsTargetable();
    }

    public void EquipItem(ItemData itemData, int slotIndex)
    {
        // Non-equippable data is ignored; null clears the slot and, for the player, saves the
        // empty slot.
        if (itemData != null && !itemData.IsEquippable)
        {
            return;
        }

        if (itemData == null)
        {
            this.equippedItems[slotIndex] = null;

            // Only player is tracked in save data
            if (this.IsPlayer)
            {
                ApplicationManager.Instance.CurrentSaveGameData.SetEquippedItem(itemData, slotIndex);
            }

            return;
        }

        Node itemParentNode = this.HandNode;
        Item itemPrefab = itemData.Prefab;
        Item itemToEquip = this.equippedItems[slotIndex];
        if (itemToEquip != null)
        {
            // Re-equipping the same data keeps the existing item and skips the save write.
            if (itemToEquip.Data == itemData)
            {
                return;
            }

            // The old item is cancelled and destroyed before its replacement spawns.
            this.DestroyItem(itemToEquip);
        }

        itemToEquip = this.SpawnItem(itemPrefab, itemParentNode);

        // During upgrade process in the gear-manager, upgrades must be re-applied to items
        // when they are spawned.
        itemToEquip.SetUpgrades(this.Inventory.ItemUpgrades);

        this.equippedItems[slotIndex] = itemToEquip;

        // Only player is tracked in save data
        if (this.IsPlayer)
        {
            ApplicationManager.Instance.CurrentSaveGameData.SetEquippedItem(itemData, slotIndex);
        }
    }

    public void EquipWidget(Widget widget)
    {
        // Non-equippable widgets are ignored; null unequips.
        if (widget != null && !widget.Data.IsEquippable)
        {
            return;
        }

        this.equippedWidget = widget;

        // Only player is tracked in save data
        if (this.IsPlayer)
        {
            ApplicationManager.Instance.CurrentSaveGameData.SetEquippedWidget(widget);
        }
    }

    /// <summary>
    /// Helper function for allowing debug options to circumvent how
    /// items get the equipped on the Hero, and avoid the cheer animation as well.
    /// </summary>
    public void DEBUG_GiveHeroItem(ItemData itemData)
    {
        // During debug invent, mark as reward "seen" so the Hero doesn't get distracted by cheer.
        ApplicationManager.Instance.CurrentSaveGameData.SetRewardSeen(itemData, true);

        // Items already in the inventory are equipped into slot 0, replacing whatever is there;
        // new items are added as rewards instead.
        if (this.Inventory.HasEquippableItem(itemData))
        {
            this.EquipItem(itemData, slotIndex: 0);
        }
        else
        {
            this.Inventory.AddReward(itemData);   
        }
    }

    /// <summary>
    /// Calls to this method are compiled out unless DEBUG_HACKS is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_HACKS")]
    public void DEBUG_RefreshHeroMenuDebugs()
    {
        this.HealthUser.SetInvincible(SparkliteDebug.IsInvulnerable);

        Energy energy = this.GetComponent<EnergyUser>().Energy;
        // Cheats is read, changed and assigned back as a whole.
        var energyFlags = energy.Cheats;
        energyFlags.InfiniteEnergy = SparkliteDebug.HasInfiniteEnergy;
        energy.Cheats = energyFlags;

        if(SparkliteDebug.HasInfiniteEnergy)
        {
            // Infinite energy also tops energy up to MaxEnergy.
            energy.GainEnergy(energy.MaxEnergy);
        }
    }

    protected override void Initialize()
    {
        base.Initialize();

        // Two equip slots; TryAutoEquipItem and the save restore both loop over this length.
        this.equippedItems = new Item[2];
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        this.peaShooterReticleFX.HideInstantly();
        this.plasmaGunReticleFX.HideInstantly();
        this.lightningGunReticleFX.HideInstantly();

        // Registers for inventory notifications; OnDestroy removes the listener.
        this.Inventory.NotificationListeners.AddListener(this);

        this.patchBoard = new PatchBoard(this);
        this.patchBoard.InitializeFromData(ApplicationManager.Instance.CurrentSaveGameData.SavedPatchBoardData);

        // Set player rigidbody's sleep mode so no objects can touch it while paused (or shift the position).
        if (!this.IsAIControlled)
        {
            this.GetExpectedComponent<Rigidbody2D>().sleepMode = RigidbodySleepMode2D.NeverSleep;
        }

        // Track changes to Health.
        if (this.IsPlayer)
        {
            // The player's health and energy are tied to the save data's points.
            this.GetComponent<HealthUser>().Health.TrackHealthPoints(ApplicationManager.Instance.CurrentSaveGameData.SavedHealthPoints);
            this.GetComponent<EnergyUser>().Energy.TrackEnergyPoints(ApplicationManager.Instance.CurrentSaveGameData.SavedEnergyPoints);
        }

        // Depending on Gear equipped by Hero, different light prefabs with different radii are equipped, so
        // we do the lookup here (ideally this would always be refreshed at room enter if the Inventory changed)
        LightMapLight lightPrefab = this.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.SparkLight) ?
            this.lightPrefabSparkLight :
            this.lightPrefabDefault;

        // Parent the light prefabs to the Center-of-mass...
        Node lightAttachPoint = this.CenterOfMassNode;

        // Note that we stamp the containing gameobject for the light prefab,
        // not the light prefab itself since many of its components are coupled.
        GameObject spawnedLight = Instantiate(lightPrefab.gameObject);
        // worldPositionStays false places the light at the centre-of-mass node's origin.
        spawnedLight.transform.SetParent(lightAttachPoint.transform, worldPositionStays: false);

        if (this.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.ImprovedSparkLight))
        {
            // ImprovedSparkLight doubles the light object's scale on every axis.
            spawnedLight.transform.localScale = new Vector3(
                    2f,
                    2f,
                    2f);
        }

    }

    /// <summary>
    /// Resets the count of RCBlimp hits registered within the current update.
    /// </summary>
    protected override void CharacterBaseUpdate()
    {
        // Reset before the base update, so every hit counted afterwards belongs to this update.
        this.numConcurrentRCBlimpHits = 0;
        base.CharacterBaseUpdate();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if(this.Inventory != null)
        {
            this.Inventory.NotificationListeners.RemoveListener(this);
        }
    }

    protected override void OnSurfaceChanged(object sender, BaseController2D.SurfaceChangedEventArgs e)
    {
        base.OnSurfaceChanged(sender, e);

        // Remove surface buff from before
        if (this.currentSurfaceBuff != null)
        {
            // Only one surface buff is kept; the previous one ends before the new surface's
            // template, if any, is applied.
            this.currentSurfaceBuff.End();
            this.currentSurfaceBuff = null;
        }

        // Check new surface data for buffs
        BuffTemplate surfaceBuffTemplate =
            SurfaceManager.Instance.GetSurfaceData(e.NewSurfaceID).BuffTemplate;

        if (surfaceBuffTemplate != null)
        {
            this.currentSurfaceBuff = this.BuffUser.ApplyBuff(surfaceBuffTemplate);
        }
    }

    private void SetReticleShown(ReticleID reticleID, bool shown)
    {
        ReticleFX reticleFX = this.GetReticleFXByID(reticleID);

        if (shown)
        {
            reticleFX.Show();
        }
        else
        {
            reticleFX.Hide();
        }
    }

    // helper function to get the FX for a corresponding reticle ID
    private ReticleFX GetReticleFXByID(ReticleID reticleID)
    {
        switch (reticleID)
        {
            case ReticleID.PeaShooter:
                return this.peaShooterReticleFX;
            case ReticleID.PlasmaGun:
                return this.plasmaGunReticleFX;
            case ReticleID.LightningGun:
                return this.lightningGunReticleFX;
            default:
                // Unknown ids return null.
                return null;
        }
    }

    private void UpdateReticleFX(ReticleID reticleID, float percentCharge)
    {
        ReticleFX reticle = this.GetReticleFXByID(reticleID);
        reticle.SetChargePercentage(percentCharge);
    }

    /// <summary>
    /// Attempt to equip item to Hero in first empty slot.
    /// </summary>
    /// <param name="itemData">The item to equip.</param>
    private void TryAutoEquipItem(ItemData itemData)
    {
        if (itemData != null && !itemData.IsEquippable)
        {
            return;
        }

        // The first empty slot wins: slots [A, null] put the new item in slot 1; with both full
        // nothing is equipped.
        for (int i = 0; i < this.EquippedItems.Length; ++i)
        {
            // Put the item in the first empty slot
            if (this.EquippedItems[i] == null)
            {
                this.EquipItem(itemData, i);
                return;
            }
        }
    }

    /// <summary>
    /// Attempt to equip widget to Hero in the toybelt empty slot.
    /// </summary>
    /// <param name="itemData">The item to equip.</param>
    private void TryAutoEquipWidget(Widget widget)
    {
        if (widget != null && !widget.Data.IsEquippable)
        {
            return;
        }

        // Put the item in the first empty slot
        if (this.EquippedWidget == null)
        {
            // Only fills an empty toybelt; an equipped widget is never replaced.
            this.EquipWidget(widget);
        }
    }

    /// <summary>
    /// Spawns the item and attaches it to the Hero.
    /// </summary>
    private Item SpawnItem(Item itemPrefab, Node spawnNode)
    {
        // The item is spawned at the node, attached, owned by the hero and subscribed to the
        // hero's health notifications.
        Item spawnedItem = WorldObject.Spawn2D<Item>(itemPrefab, spawnNode.TopDownPosition);
        spawnedItem.AttachTo(spawnNode, false);
        spawnedItem.SetNewOwner(this);
        this.HealthUser.Health.NotificationListeners.AddListener(spawnedItem);

        return spawnedItem;
    }

    /// <summary>
    /// Destories the item attached to the player character.
    /// </summary>
    private void DestroyItem(Item item)
    {
        // The item is told to cancel before its object is destroyed.
        item.SendMsg(new Item.Messages.CancelUseFromUser());
        Destroy(item.gameObject);
    }

    /// <summary>
    /// Cast forward/down to locate best position for Hero to jump into,
    /// for use with edge-fall and deep-liquids
    /// </summary>
    public static bool CastForEdgeFallLocation(
        TopDown2DVector currentPosition,
        Vector2 edgeFallDirection,
        out TopDown2DVector edgeFallAirLocation)
    {
        // Infinity is the out value on every failed return.
        edgeFallAirLocation = TopDown2DVector.Infinity;

        // Check height at current posniton, and then look a few more tiles forward, and then back down until it
        // marks a valid edge fall position. The loop reverses on purpose to slightly move the Hero further back
        // onto the platform it was on, else the height-cast lands exactly on the cross-section of the two,
        // which seems hard to aim for.
        float heightAtCurrentPosition = WorldPhysics.GetHeightAtPosition(currentPosition);
        float tileSize = Consts.TileSize.x;
        // The first probe is one tile ahead in the push direction.
        TopDown2DVector shiftLocation = new TopDown2DVector(edgeFallDirection * tileSize);
        float heightAtShiftedLocation = WorldPhysics.GetHeightAtPosition(currentPosition + shiftLocation);

        // Sanity - most we'd need to cast up is like 10 tiles...
        int numEscapes = 0;
        // While the probe reads -160 it steps one more tile along Vector2.up, giving up after 100
        // steps.
        while (Mathf.Approximately(heightAtShiftedLocation, -160f))
        {
            numEscapes++;
            if (numEscapes > 100)
            {
                return false;
            }
            TopDown2DVector shiftUp = new TopDown2DVector(Vector2.up * Consts.TileSize.x);
            shiftLocation += shiftUp;
            heightAtShiftedLocation = WorldPhysics.GetHeightAtPosition(currentPosition + shiftLocation);
        }

        float heightDifference = heightAtShiftedLocation - heightAtCurrentPosition;

        // check that we are not over 'solid ground', our perfect EdgeFall target should have
        // a lower z-value than our current height.
        if (heightDifference >= 0)
        {
            // The target must be lower than the current height: current 40 and probe 20 give -20
            // and succeed; an equal or higher probe fails.
            return false;
        }

        edgeFallAirLocation = (currentPosition + shiftLocation);
        return true;
    }

    private void ApplyInvulnerabilityAndFlickerBuffs()
    {
        // Without a BuffUser the flicker runs with a duration of 0.
        float invulnDuration = 0f;
        if (this.BuffUser != null)
        {
            invulnDuration = this.BuffUser.ApplyBuff(ApplicationManager.Instance.BuffTemplates.HitInvulnerability).TimeRemaining;
        }

        // Make the Hero flash red too...
        var flashers = this.GetComponentsInChildrenPooled<HitFlicker>();
        foreach(HitFlicker flicker in flashers)
        {
            flicker.Flash(invulnDuration);
        }
        ListPool.Free(flashers);
    }

    private Gear FetchRocketBootsGear()
    {
        var equippedGear = new List<Gear>(this.Inventory.Gear);
        // Returns the first gear enabling RocketDash, or null when there is none, since List.Find
        // returns the default on no match.
        return equippedGear.Find(g => g.EnablesFunctionality(GearAttribute.GearEnabledFunctionality.RocketDash));
    }

    private SpawnMode GetSpawnMode()
    {
        // Checks run in order and the first match wins: town after the boss kill teleports in,
        // town after death spawns incapacitated, the final boss room with a zeroed teleport
        // request teleports in, the named scene teleports in, and anything else uses
        // DesiredSpawnMode.
        if (LevelManager.Instance is TownLevelManager 
            && ApplicationManager.Instance.CurrentSaveGameData.GameEndScenario == GameEndScenario.BossKilled)
        {
            return SpawnMode.TeleportIn;
        }

        if (LevelManager.Instance is TownLevelManager
            && ApplicationManager.Instance.CurrentSaveGameData.GameEndScenario == GameEndScenario.Death)
        {
            return SpawnMode.Incapacitated;
        }

        if (LevelManager.Instance.CurrentRoom?.Encounter is BaronFinalBossEncounter 
            && TimeSinces[TimeSince.BaronPlatformTeleportRequested] <= 0f)
        {
            return SpawnMode.TeleportIn;
        }

        if(this.gameObject.scene.name == "DigsiteBaron")
        {
            return SpawnMode.TeleportIn;
        }

        return DesiredSpawnMode;
    }

    private void TryAwardThreeRCBlimpKillAchievement(Health.Notify.DamageAccepted msg)
    {
        UserAchievement achievement = this.threeRCBlimpHitAchievement;
        if (!Player.Primary.User.Achievements.HasAwarded(achievement))
        {
            var victimTeamUser = msg.Victim != null ? msg.Victim.GetComponent<TeamUser>() : null;
            // Counts lethal explosive gadget hits on Badguys; CharacterBaseUpdate clears the
            // count, so the required number must land within one update.
            if(msg.IsLethal && victimTeamUser != null && victimTeamUser.Team == Team.Badguys
                && msg.AcceptedDamage.Info.Element == DamageInfo.DamageElement.Explosive &&
                msg.AcceptedDamage.Info.Source == DamageInfo.DamageSource.Gadget)
            {
                this.numConcurrentRCBlimpHits++;

                var globals = ApplicationManager.Instance.GlobalAchievementData;
                if(this.numConcurrentRCBlimpHits >= globals.RequiredRCBlimpMultiHits)
                {
                    Player.Primary.User.Achievements.Award(achievement);
                }
            }
        }
    }

    private void TryAwardAccumulatedJumpDownTilesAchievement(float heightChange)
    {
        UserAchievement achievement = this.accumulateFallDistAchievement;
        if (!Player.Primary.User.Achievements.HasAwarded(achievement))
        {
            var data = ApplicationManager.Instance.CurrentSaveGameData;

            int numFallingTilesAlready = data.AccumulatedJumpDownTiles;

            // Can be negative, because you can close holes.
            // Bound result to in range 0 to data.GlobalAchievementData.RequiredAccumulatedJumpDownTiles
            // Closing holes does not reduce the accumumlated total below 0.
            int heightDiffAway = Mathf.RoundToInt(WorldPhysics.GetLayerForHeight(heightChange));
            int numFallingTilesMax = ApplicationManager.Instance.GlobalAchievementData.RequiredAccumulatedJumpDownTiles;
            int numFallingTilesTotal = Mathf.Clamp(numFallingTilesAlready + heightDiffAway, 0, numFallingTilesMax);
            
            ApplicationManager.Instance.CurrentSaveGameData.AccumulatedJumpDownTiles = numFallingTilesTotal;

            // Give achievement if above limit
            if (numFallingTilesTotal == numFallingTilesMax)
            {
                Player.Primary.User.Achievements.Award(achievement);
            }
        }
    }

    [System.Diagnostics.Conditional("DEBUG_HACKS")]
    void DEBUG_HandleEasyKillDebug(Damage damage, WorldObject victim)
    {
        if (SparkliteDebug.IsEasyKillEnabled)
        {
            var victimHealthUser = victim.GetComponent<HealthUser>();
            if (victimHealthUser != null)
            {
                
                // Sets the hit to just over half the victim's max health, so MaxHealth 10 gives 6
                // and two hits kill; victims without a HealthUser take five times the damage.
                damage.Info.Amount = victimHealthUser.Health.MaxHealth / 2 + 1;
            }
            else
            {
                damage.Info.Amount *= 5;
            }
        }
    }

    [System.Diagnostics.Conditional("DEBUG_HACKS")]
    void DEBUG_HandleFastSpeedDebug()
    {
        if (SparkliteDebug.IsFastSpeedEnabled)
        {
            // Doubles the move scale and sets acceleration to 100.
            this.BipedController.DesiredBiped2d.MoveScale *= 2f;
            this.BipedController.ConfigBiped2d.MoveAcceleration = 100f;
        }
    }
    #endregion // CLASS_FUNCTIONS

    #region MSGS
    public static partial class Messages
    {
        /// <summary>
        /// Starts a prototype item from ItemData; HeroStateMachine spawns its prefab and UsingItem
        /// restarts at StartUsingItem.
        /// </summary>
        public struct UseProtoWidget
        {
            public ItemData protoItemData { get; set; }
        }
    }
    #endregion

    #region NOTIFY
    public static class Notify
    {
        /// <summary>
        /// Sent to notification listeners when RocketDash starts.
        /// </summary>
        public struct Dashed
        {
            public Hero Hero { get; set; }
        }
    }
    #endregion
}
