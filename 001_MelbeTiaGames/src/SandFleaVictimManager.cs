using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Helper class for managing multiple attached SandFleas for a single victim.
/// This will attach to stuck to the victim when the first SandFlea attacks, and removed when the last
/// SandFlea is removed.
/// </summary>
[DisallowMultipleComponent]
public class SandFleaVictimManager : RBMonoBehaviour, IMessageReceiver
{
    /// <summary>
    /// One shared dispatcher routes Handle methods for every manager instance.
    /// </summary>
    private static MessageDispatcher<SandFleaVictimManager> dispatcher = new MessageDispatcher<SandFleaVictimManager>();

    private WorldObject victim;
    private List<SandFlea> attachedSandFleas;

    /// <summary>
    /// Applies a SandFlea to a victim. 
    /// </summary>
    /// <param name="sandFlea">The SandFlea.</param>
    /// <param name="victim">The SandFlea's victim.</param>
    public static void ApplySandFleaToVictim(SandFlea sandFlea, WorldObject victim)
    {
        // At most one manager per victim, made by the first attaching flea and reused by later
        // ones.
        SandFleaVictimManager manager = victim.GetComponent<SandFleaVictimManager>();

        // Create a new manager if the victim doesn't have one.
        if (manager == null)
        {
            manager = victim.gameObject.AddComponent<SandFleaVictimManager>();
            manager.victim = victim;

            // Setup the victim to notify the manager
            victim.NotificationListeners.AddListener(manager);
        }

        manager.AddSandFlea(sandFlea);
    }

    /// <summary>
    /// Removes the specified SandFlea from the victim, clearing the SandFleaVictimManager if needed.
    /// </summary>
    /// <param name="sandFlea">The SandFlea to remove.</param>
    /// <param name="victim">The SandFlea's victim.</param>
    public static void RemoveSandFleaFromVictim(SandFlea sandFlea, WorldObject victim)
    {
        // Expects the manager made in ApplySandFleaToVictim; remove must pair with an earlier
        // apply on the same victim.
        SandFleaVictimManager manager = victim.GetExpectedComponent<SandFleaVictimManager>();
        manager.RemoveSandFlea(sandFlea);
    }

    public void SendMsg<T>(T msg) where T : struct
    {
        dispatcher.Dispatch(this, msg);
    }

    private void Handle(Hero.Notify.Dashed dashed)
    {
        // A dash from the victim will disconnect a single sand flea.
        if (dashed.Hero == this.victim)
        {
            // One dash sheds one flea, the earliest still attached.
            this.PopOffSingleSandFlea();
        }
    }

    private void Handle(Fighter.Notify.PlayingHitReaction playingHitReaction)
    {
        // A hitreaction from the victim will disconnect all sand fleas.
        if (playingHitReaction.Fighter == this.victim && playingHitReaction.HitReaction == DamageInfo.HitReaction.Knockback)
        {
            this.PopOffAllSandFleas();
        }
    }

    protected override void Initialize()
    {
        base.Initialize();
        this.attachedSandFleas = new List<SandFlea>();
    }

    private void AddSandFlea(SandFlea sandFlea)
    {
        this.attachedSandFleas.Add(sandFlea);
    }

    private void RemoveSandFlea(SandFlea sandFlea)
    {
        this.attachedSandFleas.Remove(sandFlea);

        // If there are no more attached SandFleas, destroy this manager.
        if (this.attachedSandFleas.Count <= 0)
        {
            // Once we're dead, we don't need to listen for the thrown event any longer.
            this.victim.NotificationListeners.RemoveListener(this);
            Destroy(this);
        }
    }

    private void PopOffSingleSandFlea()
    {
        // Only called from a dash handler, while the manager exists and so still holds at least
        // one flea.
        this.attachedSandFleas.First().SendMsg(new SandFlea.Messages.DetachFromVictim());
    }

    private void PopOffAllSandFleas()
    {
        // Using a list pool to iterate because we remove the SandFlea from the list in its callback,
        // invalidating the enumerator.
        List<SandFlea> enumeratableList = ListPool.Allocate<SandFlea>(this.attachedSandFleas);
        foreach (var sandFlea in enumeratableList)
        {
            sandFlea.SendMsg(new SandFlea.Messages.DetachFromVictim());
        }

        ListPool.Free<SandFlea>(enumeratableList);
    }
}
