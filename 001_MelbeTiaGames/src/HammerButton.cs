/*
 * Turns a damage switch into a button that lies flat while on: entering On sorts its sprite onto a
 * fixed ground layer, hides its shadow and disables the colliders, and entering Off undoes all
 * three. With autoPopup set, the nested On state starts a 0.35-second timer whose completion sends
 * TurnOff, so the button springs back up after each hit.
 */
using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public class HammerButton : DamageOnOffSwitch
{
    protected class HammerButtonStateMachine : DamageOnOffSwitchStateMachine
    {
        protected class On : OnOffSwitchStateMachine.On
        {
            private const float PopupTime = 0.35f;
            
            private static void Enter(Instance instance)
            {
                HammerButton button = ((HammerButton)instance.User);
                if (button.autoPopup)
                {
                    button.Timers.StartTimer(TimerIDs.PopupTime, HammerButton.HammerButtonStateMachine.On.PopupTime);
                }
            }

            private static void Handle(Instance instance, CommonMessages.TimerCompleted msg)
            {
                // Only the popup timer is handled here; any other timer ID is passed on to the
                // next handler unchanged.
                if (msg.TimerId == TimerIDs.PopupTime)
                {
                    ((HammerButton)instance.User).SendMsg(new OnOffSwitch.Messages.TurnOff());
                }
                else
                {
                    StateNextHandler(instance, ref msg);
                }
            }
        }
    }
    
    [Header("Hammer Button")]
    [Tooltip("When the button is slammed, have it pop back up, like pressing a button instead of a switch.")]
    [SerializeField]
    private bool autoPopup;
    
    private static class TimerIDs
    {
        public const string PopupTime = "PopupTime";
    }

    protected override void OnEnterOn()
    {
        base.OnEnterOn();

        this.RenderToGround(true);
        this.SetCollidersEnabled(false);
    }

    protected override void OnEnterOff()
    {
        base.OnEnterOff();

        this.RenderToGround(false);
        this.SetCollidersEnabled(true);
    }

    protected void SetCollidersEnabled(bool turnOn)
    {
        // The list comes from a pool and is handed back with ListPool.Free after the loop, so it
        // must not be kept past this method.
        List<Collider2D> colliders = this.GetComponentsInChildrenPooled<Collider2D>();
        foreach (var collider in colliders)
        {
            collider.enabled = turnOn;
        }

        ListPool.Free(colliders);
    }

    private void RenderToGround(bool shouldRenderToGround)
    {
        // Only the first SpriteRenderer found is moved between layers; sorting layer ID 0 is
        // Unity's default layer.
        SpriteRenderer sprite = this.GetComponentInChildren<SpriteRenderer>();

        if (shouldRenderToGround)
        {
            sprite.sortingLayerID = 1956985553;

            this.SetShadowEnabled(false);
        }
        else
        {
            sprite.sortingLayerID = 0;

            this.SetShadowEnabled(true);
        }
    }
}
