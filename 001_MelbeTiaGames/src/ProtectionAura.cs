using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The Protection Aura character is a Fighter who buffs allies with armor/damage reduction.
/// </summary>
[RequireComponent(typeof(BuffUser))]
public class ProtectionAura : Fighter
{
    [Header("Protection Aura")]
    [SerializeField, Tooltip("Reference to the BuffTemplate to apply to allies.")]
    private BuffTemplate protectionBuff = null;

    private bool hasStartedTracking = false;
    private BuffMaintainer buffMaintainer;

    protected override void LateInitialize()
    {
        base.LateInitialize();

        BuffMaintainer.Config buffConfig = new BuffMaintainer.Config()
        {
            ApplicationInterval = 0.25f,
            RemoveBuffsWhenFinished = true,
            BuffsToApply = new BuffTemplate[] { this.protectionBuff }
        };
        // The maintainer starts with an empty target list. Targets are filled once the containing
        // room is known.
        this.buffMaintainer = BuffMaintainer.CreateInstance(this.gameObject, buffConfig, new List<BuffUser>());
    }

    protected override void CharacterBaseUpdate()
    {
        base.CharacterBaseUpdate();

        if (this.hasStartedTracking == false)
        {
            // If we don't already have a reference to our enemies, keep trying to grab them. If we grab them early on,
            // sometimes enemies who spawn later in the room don't get buffs; see AGP-1384
            this.TryStartEnemyTracking();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The room listener added in TryStartEnemyTracking is removed when this object is
        // destroyed, so the room no longer notifies a destroyed object.
        Room room = this.GetContainingRoom();
        if (room != null)
        {
            room.NotificationListeners.RemoveListener(this);
        }
    }

    private void TryStartEnemyTracking()
    {
        Room room = this.GetContainingRoom();
        // A null room means room membership isn't set up yet, so the whole attempt is retried on
        // the next update.
        if (room == null)
        {
            // Keep trying to find the enemies until we've initialized
            return;
        }
        // Subscribe before reading room.Enemies, so EnemyAdded and EnemyRemoved notifications
        // reach the state machine handlers below.
        room.NotificationListeners.AddListener(this);

        // We shouldn't buff buffers (we shouldn't buff ourselves :))
        List<Character> enemiesToBuff = new List<Character>();
        enemiesToBuff.AddRange(room.Enemies);
        // Every ProtectionAura is excluded, this one and any others in the room, so auras never
        // buff each other.
        enemiesToBuff.RemoveAll((Character e) => e is ProtectionAura);
        List<BuffUser> targets = enemiesToBuff.Select(c => c.GetComponent<BuffUser>()).ToList();
        // Enemies without a BuffUser component are dropped rather than stored as null targets.
        targets.RemoveNullEntries();
        this.buffMaintainer.Targets.AddRange(targets);

        this.hasStartedTracking = true;
    }

    private void HandleEnemyAdded(Character enemy)
    {
        if (enemy is ProtectionAura)
        {
            // No need to include ourselves as enemies
            return;
        }

        BuffUser target = enemy.GetComponent<BuffUser>();
        // The Contains check keeps a repeated EnemyAdded notification from adding a second entry
        // for the same target.
        if (target != null && this.buffMaintainer.Targets.Contains(target) == false)
        {
            this.buffMaintainer.Targets.Add(target);
        }
    }

    private void HandleEnemyRemoved(Character enemy)
    {
        BuffUser target = enemy.GetComponent<BuffUser>();
        if (target != null && this.buffMaintainer.Targets.Contains(target))
        {
            this.buffMaintainer.Targets.Remove(target);
        }
    }

    protected class ProtectionAuraStateMachine : FighterStateMachine // <- stateMachine Base Class
    {
        private static void Handle(StateMachine.Instance instance, Room.Notify.EnemyAdded msg)
        {
            ProtectionAura owner = instance.User as ProtectionAura;
            // Room changes are ignored after death, because the Died handler has already destroyed
            // the maintainer.
            if (owner.IsDead == false)
            {
                owner.HandleEnemyAdded(msg.Enemy);
            }

            StateMachine.StateNextHandler(instance, ref msg);
        }

        private static void Handle(StateMachine.Instance instance, Room.Notify.EnemyRemoved msg)
        {
            ProtectionAura owner = instance.User as ProtectionAura;
            if (owner.IsDead == false)
            {
                owner.HandleEnemyRemoved(msg.Enemy);
            }

            StateMachine.StateNextHandler(instance, ref msg);
        }

        private static void Handle(StateMachine.Instance instance, Health.Notify.Died msg)
        {
            ProtectionAura owner = instance.User as ProtectionAura;
            // With RemoveBuffsWhenFinished set, destroying the maintainer removes the protection
            // buff from every ally at once.
            Destroy(owner.buffMaintainer);
            owner.buffMaintainer = null;

            // Always run the base handler
            StateMachine.StateNextHandler(instance, ref msg);
        }
    }
}
