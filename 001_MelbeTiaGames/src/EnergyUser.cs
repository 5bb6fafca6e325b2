/*
 * Recharges an Energy pool over time and shows a recharge icon while the pool is below full. Each
 * Tick advances the time-since counters and grants rechargeAmount once both the interval and the
 * post-use delay have passed. It then fades a named scene sprite in or out and sets its spin and
 * color. Initialize must run before Tick because it creates the counters.
 */
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public class EnergyUser : RBMonoBehaviour, ITickableComponent, IMessageReceiver
{
    [SerializeField]
    [BackingFieldTooltip]
    private Energy energy;

	[SerializeField]
	[Tooltip("How much time to wait before gaining a Recharge Amount.")]
	private float rechargeInterval = 1.0f;

	[SerializeField]
	[Tooltip("Amount of energy to recharge per Recharge Interval.")]
	private int rechargeAmount = 1;

    [SerializeField]
    [Tooltip("How much time to wait after using energy before recharging begins.")]
    private float rechargeDelayAfterUse;

    /// <summary>
    /// Shared by every EnergyUser; SendMsg passes the receiving instance along with each message.
    /// </summary>
    private static MessageDispatcher<EnergyUser> dispatcher = new MessageDispatcher<EnergyUser>();

    protected static class TimeSince
    {
        public const string LastRecharge = "LastCharge";
        public const string LastEnergyUse = "LastEnergyUse";
    }

    private TimeSinceSet timeSince;

    private bool isRecharging;
    private bool isRechargingIconOn;
    private float currentRechargeTickInterval;

    /// <summary>
    /// Set from outside. While it is true, UpdateRechargeEnergyAmount keeps resetting the post-use
    /// timer.
    /// </summary>
    private bool isEnergyBeingConsumed;

    public Energy Energy
    {
        get { return this.energy; }
    }

    public bool IsEnergyBeingConsumed
    {
        get { return this.isEnergyBeingConsumed; }
        set { this.isEnergyBeingConsumed = value; }
    }

    private float CurrentRechargeTickInterval
    {
        get
        {
            return this.rechargeInterval;
        }
    }

    public void Tick(float deltaTime)
    {
        // Order matters: the counters advance first, then the recharge check sets isRecharging,
        // and the icon update reads that flag in the same tick.
        this.timeSince.Update(deltaTime);
        this.UpdateRechargeEnergyAmount();
        this.UpdateRechargeAnimation();
    }

    public void SendMsg<T>(T msg) where T : struct
    {
        dispatcher.Dispatch(this, msg);
    }

    private void Handle(Energy.Notify.EnergyGained energyGained)
    {
    }

    private void Handle(Energy.Notify.EnergyConsumed energyConsumed)
    {
        this.timeSince[TimeSince.LastEnergyUse] = 0f;
    }

    private void Handle(Energy.Notify.EnergyFull energyFull)
    {
    }

    private void Handle(Energy.Notify.EnergyDepleted energyDepleted)
    {
        this.timeSince[TimeSince.LastEnergyUse] = 0f;
    }


    protected override void Initialize()
    {
        base.Initialize();
        this.timeSince = new TimeSinceSet();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.Energy.NotificationListeners.AddListener(this);
    }

    private void UpdateRechargeEnergyAmount()
    {
        this.isRecharging = false;

        if (this.IsEnergyBeingConsumed)
        {
            // With rechargeDelayAfterUse at 0, this does not block recharging, since a timer of 0
            // already meets the >= test.
            this.timeSince[TimeSince.LastEnergyUse] = 0f;
        }

        if (!(this.Energy.IsFull))
        {
            // LastRecharge is reset only by a gain, so it keeps counting through the post-use
            // delay. For example, with an interval of 1 and a delay of 2, the first gain comes as
            // soon as 2 seconds pass without use, then one follows every second.
            if (this.timeSince[TimeSince.LastRecharge] >= this.CurrentRechargeTickInterval && this.timeSince[TimeSince.LastEnergyUse] >= rechargeDelayAfterUse)
            {
                this.Energy.GainEnergy(this.rechargeAmount);
                this.timeSince[TimeSince.LastRecharge] = 0;
            }
        }

        // True whenever energy is below full after this tick, even while the post-use delay runs,
        // so the icon also shows during the wait.
        this.isRecharging = !(this.Energy.IsFull);
    }

    private void UpdateRechargeAnimation()
    {
        this.LazyCacheRechargeAnimation();

        if (this.rechargeIcon != null)
        {
            if (this.isRecharging)
            {
                // Fade on
                if (!this.isRechargingIconOn)
                {
                    this.isRechargingIconOn = true;
                    DG.Tweening.DOTween.ToAlpha(() => this.rechargeIcon.color, (c) => { this.rechargeIcon.color = c; }, 1.0f, 0.25f);
                }
            }
            else
            {
                // Fade off
                if (this.isRechargingIconOn)
                {
                    this.isRechargingIconOn = false;
                    DG.Tweening.DOTween.ToAlpha(() => this.rechargeIcon.color, (c) => { this.rechargeIcon.color = c; }, 0.0f, 0.25f);
                }
            }

            this.SetRechargeSpriteRotation();
            this.SetRechargeSpriteColor();
        }
    }

    private AutoRotateSprite rechargeAnimation;
    private SpriteRenderer rechargeIcon;

    private void LazyCacheRechargeAnimation()
    {
        if (this.rechargeAnimation == null)
        {
            // Looked up by name in the scene; if nothing is found, the search runs again on the
            // next tick.
            GameObject rechargeAnimGO = GameObject.Find("RechargeIcon");

            if (rechargeAnimGO != null)
            {
                this.rechargeAnimation = rechargeAnimGO.GetExpectedComponent<AutoRotateSprite>();
                this.rechargeIcon = rechargeAnimGO.GetComponent<SpriteRenderer>();

                Color c = this.rechargeIcon.color;
                c.a = 0;
                this.rechargeIcon.color = c;
            }
        }
    }

    private void SetRechargeSpriteRotation()
    {
        float oneWholeSpin = -7.5f;

        if (this.rechargeAnimation != null)
        {
            // With the default interval of 1, this gives -7.5 radians per second; a shorter
            // interval spins the icon faster.
            this.rechargeAnimation.RadiansPerSecond = oneWholeSpin / this.CurrentRechargeTickInterval;
        }
    }

    private void SetRechargeSpriteColor()
    {
        // Keeps the tweened alpha while forcing the color itself to cyan on every tick.
        Color c = Color.cyan;
        c.a = this.rechargeIcon.color.a;

        this.rechargeIcon.color = c;
    }

    private bool IsPlayerInCombat()
    {
        var sceneTeamUsers = this.gameObject.scene.FindComponentsOfType<TeamUser>(false);
        List<TeamUser> enemies = new List<TeamUser>();

        foreach(TeamUser teamUser in sceneTeamUsers)
        {
            if(teamUser.Team == Team.Badguys)
            {
                enemies.Add(teamUser);
            }
        }

        var player = Player.FromIndex(0);
        GameObject playerGo = player.PlayerObject;

        foreach(TeamUser enemy in enemies)
        {
            // Compares squared distances against the threshold, so no square root is taken.
            float dist = Vector3.SqrMagnitude(enemy.transform.position - playerGo.transform.position);
            if(dist <= 50625f)
            {
                return true;
            }
        }

        return false;
    }

}
