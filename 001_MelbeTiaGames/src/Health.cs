using System;
using UnityEngine;

/// <summary>
/// Health points of a WorldObject and the rules by which it takes damage. Each hit is told to the
/// attacker (<see cref="Notify.DamageSent"/>, then <see cref="Notify.DamageAccepted"/> or
/// <see cref="Notify.DamageDenied"/>) and to the victim (<see cref="Notify.ReceivingDamage"/>,
/// then <see cref="Notify.DamageReceived"/> and, at zero, <see cref="Notify.Died"/>); a side
/// hears through its own Health when it has one, so its listeners hear too.
/// </summary>
[Serializable]
public class Health : INotificationSender
{
    [SerializeField]
    private ClampedValue healthPoints;

    private WorldObject owner;
    private HealthConfig config;
    private NotificationListeners notificationListeners;
    private float lastHitTime = float.NegativeInfinity;

    /// <summary>
    /// Starts at full health.
    /// </summary>
    /// <param name="owner">The WorldObject that is hurt and is told about its hits.</param>
    /// <param name="config">Max health, invulnerability after a hit and immunities.</param>
    public Health(WorldObject owner, HealthConfig config)
    {
        this.owner = owner;
        this.config = config;
        this.healthPoints = new ClampedValue(config.MaxHealth, config.MaxHealth);
    }

    public NotificationListeners NotificationListeners
    {
        get
        {
            if (this.notificationListeners == null)
            {
                this.notificationListeners = new NotificationListeners();
            }

            return this.notificationListeners;
        }
    }

    /// <summary>
    /// Gets the ID of the kind of object this health belongs to, used to count kills per kind.
    /// </summary>
    public string OwnerHealthUserID
    {
        get { return this.config.HealthUserID; }
    }

    public int CurrentHealth
    {
        get { return this.healthPoints.Current; }
    }

    public int MaxHealth
    {
        get { return this.healthPoints.Max; }
        set { this.healthPoints.Max = value; }
    }

    public float CurrentHealthPercentage
    {
        get { return this.healthPoints.CurrentPercentage; }
    }

    public bool IsDead
    {
        get { return this.healthPoints.IsEmpty; }
    }

    /// <summary>
    /// Gets or sets whether every hit is denied.
    /// </summary>
    public bool IsInvulnerable { get; set; }

    /// <summary>
    /// Gets or sets whether hits are taken but never bring health below one point.
    /// </summary>
    public bool IsInvincible { get; set; }

    /// <summary>
    /// Uses the given points from now on, so the health and their keeper (e.g. the save game)
    /// change together.
    /// </summary>
    public void TrackHealthPoints(ClampedValue healthPoints)
    {
        this.healthPoints = healthPoints;
    }

    /// <summary>
    /// Adds points up to the maximum. Healing a dead health brings it back. Negative amounts are
    /// ignored.
    /// </summary>
    public void Heal(int amount)
    {
        if (amount > 0)
        {
            this.healthPoints.Current += amount;
        }
    }

    /// <summary>
    /// Tells whether a hit of this kind would be taken now: not while dead or invulnerable, nor
    /// of a method, element or source the config is immune to.
    /// </summary>
    public bool IsVulnerableToDamageInfo(DamageInfo damageInfo)
    {
        if (this.IsDead || this.IsInvulnerable)
        {
            return false;
        }

        return (damageInfo.Method & this.config.ImmuneMethods) == 0
            && (damageInfo.Element & this.config.ImmuneElements) == 0
            && (damageInfo.Source & this.config.ImmuneSources) == 0;
    }

    /// <summary>
    /// Takes a hit. Hits on the dead, on the owner of the damage and on the owner's team are
    /// ignored unless the damage allows them. Otherwise the attacker and then the victim may change
    /// the damage; it is denied when the victim sets IsDenied, is not vulnerable to it, or is within
    /// the invulnerability that follows a hurting hit. The amount taken is rounded down.
    /// </summary>
    public void TakeDamage(Damage damage)
    {
        if (this.IsDead || !this.IsHitAllowedByOwnership(damage))
        {
            return;
        }

        Health.NotifyAttacker(damage, new Notify.DamageSent() { SentDamage = damage, Victim = this.owner });
        this.NotifyVictim(new Notify.ReceivingDamage() { IncomingDamage = damage });

        bool isInHitInvulnerability = Time.time - this.lastHitTime < this.config.HitInvulnerabilityDuration
            && !damage.Info.IgnoreInvulnerability;
        if (damage.IsDenied || isInHitInvulnerability || !this.IsVulnerableToDamageInfo(damage.Info))
        {
            damage.IsDenied = true;
            Health.NotifyAttacker(damage, new Notify.DamageDenied() { DeniedDamage = damage, Victim = this.owner });
            return;
        }

        int amount = Mathf.Max(0, Mathf.FloorToInt(damage.Info.Amount));
        if (this.IsInvincible)
        {
            amount = Mathf.Min(amount, this.healthPoints.Current - 1);
        }

        if (amount > 0)
        {
            this.healthPoints.Current -= amount;
            this.lastHitTime = Time.time;
        }

        bool isLethal = this.IsDead;
        Health.NotifyAttacker(damage, new Notify.DamageAccepted() { AcceptedDamage = damage, Victim = this.owner, IsLethal = isLethal });
        this.NotifyVictim(new Notify.DamageReceived() { ReceivedDamage = damage });
        if (isLethal)
        {
            this.NotifyVictim(new Notify.Died() { Victim = this.owner });
        }
    }

    private static void NotifyAttacker<T>(Damage damage, T msg) where T : struct
    {
        WorldObject attacker = damage.Owner.WorldObject;
        if (attacker == null)
        {
            return;
        }

        HealthUser attackerHealthUser = attacker.GetComponent<HealthUser>();
        if (attackerHealthUser != null)
        {
            attackerHealthUser.Health.NotifyVictim(msg);
        }
        else
        {
            attacker.SendMsg(msg);
        }
    }

    private bool IsHitAllowedByOwnership(Damage damage)
    {
        WorldObject attacker = damage.Owner.WorldObject;
        if (attacker == null)
        {
            return true;
        }

        if (attacker == this.owner)
        {
            return damage.Info.AllowDamageToOwner;
        }

        TeamUser victimTeamUser = this.owner.GetComponent<TeamUser>();
        bool isFriendlyFire = victimTeamUser != null && victimTeamUser.Team == damage.Owner.Team;
        return !isFriendlyFire || damage.Info.AllowFriendlyFire;
    }

    private void NotifyVictim<T>(T msg) where T : struct
    {
        this.owner.SendMsg(msg);
        this.NotificationListeners.SendMessageToAll(msg);
    }

    /// <summary>
    /// Notifications of a Health, sent to its owner and its listeners. The Damage they carry is
    /// the hit itself, so changes made by handlers count.
    /// </summary>
    public static class Notify
    {
        /// <summary>
        /// Told to the attacker before the victim sees the hit, so it can change what it deals.
        /// </summary>
        public struct DamageSent
        {
            public Damage SentDamage;
            public WorldObject Victim;
        }

        /// <summary>
        /// Told to the victim before the hit is decided, so it can change or deny it.
        /// </summary>
        public struct ReceivingDamage
        {
            public Damage IncomingDamage;
        }

        /// <summary>
        /// Told to the attacker when the hit was taken.
        /// </summary>
        public struct DamageAccepted
        {
            public Damage AcceptedDamage;
            public WorldObject Victim;
            public bool IsLethal;
        }

        /// <summary>
        /// Told to the attacker when the hit was refused.
        /// </summary>
        public struct DamageDenied
        {
            public Damage DeniedDamage;
            public WorldObject Victim;
        }

        /// <summary>
        /// Told to the victim after the hit was taken and its health lowered.
        /// </summary>
        public struct DamageReceived
        {
            public Damage ReceivedDamage;
        }

        /// <summary>
        /// Told to the victim when a hit brought its health to zero.
        /// </summary>
        public struct Died
        {
            public WorldObject Victim;
        }
    }
}
