/*
 * Makes an on/off switch react to damage: Initialize attaches a health component built from
 * healthConfig, and the nested state machine turns each DamageReceived notice into a Toggle, or
 * into a TurnOn when toggleOnHit is false, so hits then never switch it off.
 */
using MelbeTiaGames.StateMachine;
using UnityEngine;

public class DamageOnOffSwitch : OnOffSwitch
{
    protected class DamageOnOffSwitchStateMachine : OnOffSwitchStateMachine
    {
        private static void Handle(Instance instance, Health.Notify.DamageReceived msg)
        {
            if (((DamageOnOffSwitch)instance.User).toggleOnHit)
            {
                instance.SendMsg(new OnOffSwitch.Messages.Toggle());
            }
            else
            {
                instance.SendMsg(new OnOffSwitch.Messages.TurnOn());
            }
        }
    }

    [Header("Damage OnOff Switch")]
    [NotNull]
    [SerializeField]
    [MelbeTiaGames.Tools.EmbeddedInspector(false)]
    private HealthConfig healthConfig;

    [SerializeField]
    private bool toggleOnHit = false;

    protected override void Initialize()
    {
        base.Initialize();

        HealthUser.CreateComponent(this, this.healthConfig);
    }
}
