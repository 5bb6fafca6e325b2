using UnityEngine;
using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using System;

/// <summary>
/// Maps numeric IDs to typed message structs, so callers holding only an ID, such as serialized
/// data, can send a typed message.
/// </summary>
public static class SerializedMessage
{
    /// <summary>
    /// The identing enum for the message being SENT, which helps the sender match with the correct addressee and message data.
    /// </summary>
    public enum ID : uint
    {
        /// <summary>
        /// The numbers are stored as serialized values, so existing ones must never be renumbered;
        /// new IDs go in the gaps or at the end.
        /// </summary>
        None = 0,
        Companion_PullOutClawFishResult = 1,
        Companion_SpawnMuckVacLootOrb = 2,
        BoreTitan_HandleBodySlamImpact = 10,
        ScorpioTitanPincers_EnableCollision = 20,
        ScorpioTitanPincers_DisableCollision = 21,
        ScorpioTitanPincers_EnableAttackCollision = 22,
        ScorpioTitanPincers_DisableAttackCollision = 23,
        AcidWorm_LaunchAcidBlob = 30,
        BombThrower_SpawnBomb = 40,
        BombThrower_LaunchBomb = 41,
        CatersplitterNode_ShootProjectile = 50,
        MoleHog_SpawnRocks = 60,
        FrostGolem_HandleFistSlamImpact = 70,
        FrostGolem_LockTargetPosition = 71,
        RocketLauncher_LaunchRocket = 80,
        SandGolem_HandleFistSlamImpact = 90,
        StandingRanged_ShootProjectile = 100,
        Hero_SpawnHammerAOE = 110,
        TreasureChest_DropLoot = 120,
        GremlinSpawner_Spawn = 130
    }

    /// <summary>
    /// A MsgSender is just a way to send messages by their ID. It never gets sent ITSELF, just its template-class child.
    /// </summary>
    private abstract class MsgSender
    {
        public abstract void SendTo(IMessageReceiver recipient);
    }
    /// <summary>
    /// A generic MsgSender subclass, sets up its type to make it easier to Marshall all our behavior data for sending.
    /// </summary>
    private class MsgSender<T> : MsgSender where T : struct
    {
        /// <summary>
        /// Sent as default(T), so every message carries no payload.
        /// </summary>
        private T msg; // if it's not a struct you're doing something wrong >_>
        public override void SendTo(IMessageReceiver recipient)
        {
            recipient.SendMsg(this.msg);
        }
    }

    /// <summary>
    /// Every ID except None needs an entry here, or sending it throws.
    /// </summary>
    private static readonly Dictionary<ID, MsgSender> msgIDMap = new Dictionary<ID, MsgSender>()
    {
        { ID.Companion_PullOutClawFishResult, new MsgSender<Companion.Messages.PullOutClawFishResult>() },
        { ID.Companion_SpawnMuckVacLootOrb, new MsgSender<Companion.Messages.SpawnMuckVacLoot>() },
        { ID.BoreTitan_HandleBodySlamImpact, new MsgSender<BoreTitan.Messages.HandleBodySlamImpact>() },
        { ID.ScorpioTitanPincers_EnableCollision, new MsgSender<ScorpioTitanPincers.Messages.EnableCollision>() },
        { ID.ScorpioTitanPincers_DisableCollision, new MsgSender<ScorpioTitanPincers.Messages.DisableCollision>() },
        { ID.ScorpioTitanPincers_EnableAttackCollision, new MsgSender<ScorpioTitanPincers.Messages.EnableAttackCollision>() },
        { ID.ScorpioTitanPincers_DisableAttackCollision, new MsgSender<ScorpioTitanPincers.Messages.DisableAttackCollision>() },
        { ID.AcidWorm_LaunchAcidBlob, new MsgSender<AcidWorm.Messages.LaunchAcidBlob>() },
        { ID.BombThrower_SpawnBomb, new MsgSender<BombThrower.Messages.SpawnBomb>() },
        { ID.BombThrower_LaunchBomb, new MsgSender<BombThrower.Messages.LaunchBomb>() },
        { ID.CatersplitterNode_ShootProjectile, new MsgSender<CatersplitterNode.Messages.ShootProjectile>() },
        { ID.MoleHog_SpawnRocks, new MsgSender<MoleHog.Messages.SpawnRocks>() },
        { ID.FrostGolem_HandleFistSlamImpact, new MsgSender<FrostGolem.Messages.HandleFistSlamImpact>() },
        { ID.FrostGolem_LockTargetPosition, new MsgSender<FrostGolem.Messages.LockTargetPosition>() },
        { ID.RocketLauncher_LaunchRocket, new MsgSender<RocketLauncher.Messages.LaunchRocket>() },
        { ID.SandGolem_HandleFistSlamImpact, new MsgSender<SandGolem.Messages.HandleFistSlamImpact>() },
        { ID.StandingRanged_ShootProjectile, new MsgSender<StandingRanged.Messages.ShootProjectile>() },
        { ID.Hero_SpawnHammerAOE, new MsgSender<Hero.Messages.SpawnHammerAOE>() },
        { ID.TreasureChest_DropLoot, new MsgSender<TreasureChest.Messages.DropLoot>() },
        { ID.GremlinSpawner_Spawn, new MsgSender<GremlinSpawner.Messages.SpawnGremlin>() }
    };

    /// <summary>
    /// Sends a message by its serialized message ID, perfect for code that needs to send messages without knowing its type (like with Message objects).
    /// </summary>
    public static void SendMsgByID(IMessageReceiver recipient, ID msgID)
    {
        // A null recipient or None is ignored without error, while an unmapped ID throws.
        if (recipient == null || msgID == ID.None)
        {
            return;
        }
        if (!msgIDMap.ContainsKey(msgID))
        {
            throw new System.Exception(string.Format("Attempted to send a SerializedMessage with unhandled message ID [{0}] - please fix!", msgID.ToString()));
        }

        msgIDMap[msgID].SendTo(recipient);
    }
}
