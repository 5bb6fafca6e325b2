/*
 * Turns every listed OnOffSwitch on or off by sending it a TurnOn or TurnOff message, chosen by
 * setOn; trigger hits and void events both run this.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sets a switch on or off,
/// </summary>

[AddComponentMenu("TriggerActions/SetOnOffSwitch")]
public class SetOnOffSwitch : RBMonoBehaviour, ITriggerAction
{
    [SerializeField]
    [Tooltip("Flag whether to turn the switches on or off")]
    private bool setOn;

    [SerializeField]
    [Tooltip("Switches to turn on or off.")]
    private List<OnOffSwitch> switches;

    public void HandleTriggerEvent(Collider2D touchingCollider)
    {
        this.Execute();
    }

    public void HandleVoidEvent()
    {
        this.Execute();
    }

    private void Execute()
    {
        SetSwitchesOn(this.switches, this.setOn);
    }

    /// <summary>
    /// The choice is made per switch but depends only on isOn, so all switches get the same
    /// message; an empty list sends nothing.
    /// </summary>
    private static void SetSwitchesOn(IEnumerable<OnOffSwitch> switches, bool isOn)
    {
        foreach (OnOffSwitch target in switches)
        {
            if (isOn)
            {
                target.SendMsg(default(OnOffSwitch.Messages.TurnOn));
            }
            else
            {
                target.SendMsg(default(OnOffSwitch.Messages.TurnOff));
            }
        }
    }
}
