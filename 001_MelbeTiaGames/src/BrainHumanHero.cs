/*
 * Turns a player's Rewired input into the hero's desired-action state, building on the fighter
 * brain. AddInputChecks registers three callbacks, one into DebugActions and two into
 * NormalActions, each given the Player and the controlled object. The gameplay callbacks only read
 * buttons and write flags onto the hero's WantsTo and WantsToHero records. The debug callback acts
 * on the spot instead, applying force, damage, upgrades and achievement resets. ResetDesiredVars
 * gives WantsToHero a fresh Hero.Desired after the base reset, so a flag that a check leaves
 * unwritten keeps its value from that reset. Every handler treats the controlled object as a Hero.
 */
using System;
using System.Linq;
using Rewired;
using Action = RewiredConsts.Action;
using UnityEngine;

public class BrainHumanHero : BrainHumanFighter
{
    protected override void ResetDesiredVars()
    {
        // The base reset runs first, and then WantsToHero is replaced with a new Hero.Desired so
        // the hero-only flags also start from their defaults.
        base.ResetDesiredVars();
        (ControlledObject as Hero).WantsToHero = new Hero.Desired();
    }

    protected override void AddInputChecks()
    {
        base.AddInputChecks();
        // The debug check goes into its own list, apart from the gameplay checks, and attacks are
        // registered ahead of the other hero actions.
        DebugActions.Add(CheckHeroDebug);
        NormalActions.Add(CheckHeroAttacks);
        NormalActions.Add(CheckHeroActions);
    }

    private void CheckHeroDebug(Player player, WorldObject controlledObject)
    {
        var hero = ControlledObject as Hero;

        var input = player.Input;
        // Debug grant of blimp-dispenser upgrades: for each equipped RCBlimpDispenser, the owned
        // upgrade count goes up by one until every RCBlimpUpgrade in the item library is held.
        if (input.GetButtonDown(Action.Debug_MaxHeroPointsForBlimpDispenser))
        {
            foreach (var equippableItem in hero.EquippedItems)
            {
                if (equippableItem is RCBlimpDispenser)
                {
                    // Add a point (if we haven't already maxed out the upgrades)
                    ItemUpgrade[] itemUpgrades = MelbeTiaGames.Tools.Singleton<ItemLibrary>
                        .Instance.AllItemUpgrades.Where(i =>  i is RCBlimpUpgrade).ToArray();
                    // With n upgrades in the inventory and more RC upgrades available, the first
                    // n+1 RC entries are walked and any missing one is added; for example, with 2
                    // owned and 5 in the library, entries 0 to 2 are checked. If the library has
                    // no RC upgrades, nothing happens.
                    int numRCUpgrades = hero.Inventory.ItemUpgrades.Length;
                    if (numRCUpgrades < itemUpgrades.Length)
                    {
                        // The new amount should be the current amount + 1
                        System.Collections.Generic.List<ItemUpgrade> upgradesToAssign = new();
                        for (int i = 0; i < numRCUpgrades + 1; i++)
                        {
                            upgradesToAssign.Add(itemUpgrades[i]);
                        }
                        
                        foreach (var item in upgradesToAssign)
                        {
                            if (!hero.Inventory.ItemUpgrades.Contains(item))
                            {
                                hero.Inventory.AddReward(item);
                            }
                        }
                        // The dispenser is handed the inventory's upgrade list after any
                        // additions, so it matches what the inventory now holds.
                        equippableItem.SetUpgrades(hero.Inventory.ItemUpgrades);
                    }
                }
            }
        }

        // B applies a fixed push of 1200 along the direction the hero faces.
        if (UnityEngine.Input.GetKeyDown(KeyCode.B))
        {
            hero.BipedController.ApplyForce(hero.Root.FaceDirection * 1200.0f);
        }

        // Holding H alone does nothing, because one of the keys 1, 2 or 3 must go down in the same
        // frame to pick a reaction. Otherwise the method returns here, which also skips the
        // instakill, celebrate and achievement checks below.
        if (UnityEngine.Input.GetKey(KeyCode.H))
        {
            DamageInfo damageInfo = ScriptableObject.CreateInstance<DamageInfo>();
            damageInfo.Amount = 4.0f;
            damageInfo.DefaultForce = 1200.0f;
            damageInfo.Reaction = DamageInfo.HitReaction.Knockback;
            damageInfo.Method = DamageInfo.DamageMethod.Melee;
            // The DamageOwner built below is the hero itself, which is why damage to the owner is
            // allowed.
            damageInfo.AllowDamageToOwner = true;

            TopDown2DVector knockbackVector = default;
            // Key 1 gives a stumble and key 2 a stun, both pushed along the facing direction.
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha1))
            {
                knockbackVector = new TopDown2DVector(hero.Root.FaceDirection);
                damageInfo.Reaction = DamageInfo.HitReaction.Stumble;
            }
            else if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha2))
            {
                knockbackVector = new TopDown2DVector(hero.Root.FaceDirection);
                damageInfo.Reaction = DamageInfo.HitReaction.Stun;
            }
            else if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha3))
            {
                // Key 3 gives knockback: Left Shift pushes along the facing direction, while Right
                // Shift or no shift pushes Up.
                damageInfo.Reaction = DamageInfo.HitReaction.Knockback;
                if (UnityEngine.Input.GetKey(KeyCode.RightShift))
                {
                    knockbackVector = TopDown2DVector.Up;
                }
                else if (UnityEngine.Input.GetKey(KeyCode.LeftShift))
                {
                    knockbackVector = new TopDown2DVector(hero.Root.FaceDirection);
                }
                else
                {
                    knockbackVector = TopDown2DVector.Up;
                }
                // Normalizing keeps only the direction of whichever vector was chosen.
                knockbackVector.Normalize();
                damageInfo.DefaultForce = 1200.0f;
            }
            else
            {
                // No keys - exit.
                return;
            }

            // The damage is placed at the hero's own top-down position, with no source object.
            Damage damage = new Damage(
                damageInfo: damageInfo,
                position: hero.Root.TopDownPosition,
                knockbackVector,
                new DamageOwner(hero),
                sourceObject: null);

            hero.GetComponent<HealthUser>().Health.TakeDamage(damage);
        }

        // The instakill deals 4000 damage with a knockback vector opposite to where the hero
        // faces.
        if (input.GetButtonDown(Action.Debug_InstaKill))
        {
            // Debug instakill
            DamageInfo damageInfo = ScriptableObject.CreateInstance<DamageInfo>();
            damageInfo.Amount = 4000.0f;
            damageInfo.DefaultForce = 800.0f;
            damageInfo.Reaction = DamageInfo.HitReaction.Knockback;
            damageInfo.Method = DamageInfo.DamageMethod.Melee;
            damageInfo.AllowDamageToOwner = true;
            TopDown2DVector knockbackVector = new TopDown2DVector(-hero.Root.FaceDirection);

            Damage damage = new Damage(
                damageInfo: damageInfo,
                position: hero.Root.TopDownPosition,
                knockbackVector,
                new DamageOwner(hero),
                sourceObject: null);
            
            hero.GetComponent<HealthUser>().Health.TakeDamage(damage);
        }

        if (input.GetButtonDown(Action.Debug_Celebrate))
        {
            DebugCelebrate();
        }

        // The null-conditional gives null when there is no primary player, which skips both
        // achievement shortcuts.
        UserAchievements achievements = Player.Primary?.User.Achievements;
        if (achievements != null)
        {
            // Debug: Reset all achievements
            if (UnityEngine.Input.GetKeyDown(KeyCode.R) &&
                UnityEngine.Input.GetKey(KeyCode.LeftControl) &&
                UnityEngine.Input.GetKey(KeyCode.LeftShift))
            {
                achievements.ResetAll();
            }

            // Debug: Log all progress
            if (UnityEngine.Input.GetKeyDown(KeyCode.L) &&
                UnityEngine.Input.GetKey(KeyCode.LeftControl) &&
                UnityEngine.Input.GetKey(KeyCode.LeftShift))
            {
                achievements.LogAll();
            }
        }
    }

    private void DebugCelebrate()
    {
        var hero = ControlledObject as Hero;
        // The cheer is queued on WantsToHero rather than played directly.
        hero.WantsToHero.EnqueueCheerEmote();
    }

    private void CheckHeroActions(Player player, WorldObject controlledObject)
    {
        var hero = controlledObject as Hero;
        var input = player.Input;

        // GetButtonDown is true only on the press frame and GetButton for as long as the button is
        // held, so UseWidget marks the start of the Widget action and MaintainWidgetUse marks its
        // hold.
        hero.WantsToHero.UseBestInteractable = input.GetButtonDown(Action.UseWidget);
        hero.WantsToHero.UseWidget = input.GetButtonDown(Action.Widget);
        hero.WantsToHero.MaintainWidgetUse = input.GetButton(Action.Widget);

        // Rocket dash and dive are read only when gear enables them; otherwise those flags are
        // left untouched here.
        if (hero.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.RocketDash))
        {
            hero.WantsToHero.RocketDash = input.GetButtonDown(Action.RocketDash);
        }

        if (hero.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.Swimming))
        {
            hero.WantsToHero.Dive = input.GetButtonDown(Action.Dive);
        }

        // Aim is read as it already stands in WantsToHero, not from input. With the z-target
        // option it is copied into ZTargetWhileAiming; without that option, aiming zeroes both the
        // move and face throttles.
        if (hero.GameplayOptions.UseZTargetInsteadOfAim)
        {
            hero.WantsToHero.ZTargetWhileAiming = hero.WantsToHero.Aim;
        }
        else
        {
            if (hero.WantsToHero.Aim)
            {
                var allowedMoveThrottle = 0.0f;
                var allowedFaceThrottle = 0.0f;
                hero.WantsTo.MoveThrottle = allowedMoveThrottle;
                hero.WantsTo.FaceThrottle = allowedFaceThrottle;
            }
        }

        // Item use is cleared on each call, and slot -1 means no slot. If both slot buttons are
        // held, B is checked last and wins with slot 1.
        hero.WantsToHero.StartEquippedItemUse = false;
        hero.WantsToHero.MaintainEquippedItemUse = false;
        hero.WantsToHero.EquippedItemSlot = -1;

        if (input.GetButton(Action.EquipSlotA))
        {
            hero.WantsToHero.MaintainEquippedItemUse = true;
            hero.WantsToHero.StartEquippedItemUse = input.GetButtonDown(Action.EquipSlotA);
            hero.WantsToHero.EquippedItemSlot = 0;
        }
        if (input.GetButton(Action.EquipSlotB))
        {
            hero.WantsToHero.MaintainEquippedItemUse = true;
            hero.WantsToHero.StartEquippedItemUse = input.GetButtonDown(Action.EquipSlotB);
            hero.WantsToHero.EquippedItemSlot = 1;
        }

        SaveGameData saveData = MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        // Companion use needs loaded save data, an unlocked companion, a fresh press and no second
        // player; each press that qualifies flips UseCompanion.
        if (saveData != null && saveData.HasUnlockedCompanion && input.GetButtonDown(Action.UseCompanion)
            && !Player.Is2ndPlayerPresent)
        {
            hero.WantsToHero.UseCompanion = !hero.WantsToHero.UseCompanion;
        }
    }

    private void CheckHeroAttacks(Player player, WorldObject controlledObject)
    {
        // This direct cast throws if the controlled object is not a Hero, whereas the other
        // handlers use as.
        var hero = (Hero)ControlledObject;

        var input = player.Input;

        // While charging, holding Attack keeps the Special1 attack going; releasing it sets Attack
        // to false, which also ends ChargeHammer.
        if (hero.WantsToHero.ChargeHammer)
        {
            // Control charge and attack
            hero.WantsTo.Attack = input.GetButton(Action.Attack);
            hero.WantsTo.AttackType = Hero.AttackType.Special1;
            hero.WantsToHero.ChargeHammer = hero.WantsTo.Attack;
        }
        else
        {
            // The timed press fires once Attack has been held for 0.25 s, so a tap reaches the
            // GetButtonDown branch first, and only a hold with Hammer gear starts the charge.
            if (input.GetButtonTimedPressDown(Action.Attack, 0.25f))
            {
                if (hero.Inventory.HasGearThatEnablesFunctionality(GearAttribute.GearEnabledFunctionality.Hammer))
                {
                    hero.WantsTo.Attack = true;
                    hero.WantsTo.AttackType = Hero.AttackType.Special1;
                    hero.WantsToHero.ChargeHammer = true;
                }
            }
            else if (input.GetButtonDown(Action.Attack))
            {
                hero.WantsTo.Attack = true;
                // With the conditional combo, a hit during the current attack picks Melee3 and a
                // miss picks Melee1; without it, every press is Melee2.
                if (hero.GameplayOptions.UseConditionalCombo)
                {
                    if (hero.HasHitSomethingDuringAttack)
                    {
                        hero.WantsTo.AttackType = Hero.AttackType.Melee3;
                    }
                    else
                    {
                        hero.WantsTo.AttackType = Hero.AttackType.Melee1;
                    }
                }
                else
                {
                    hero.WantsTo.AttackType = Hero.AttackType.Melee2;
                }
                hero.WantsToHero.ChargeHammer = false;
            }
            else
            {
                // With no attack input, the attack and its type are cleared and any charge ends.
                hero.WantsTo.Attack = false;
                hero.WantsTo.AttackType = null;
                hero.WantsToHero.ChargeHammer = false;
            }
        }
    }
}
