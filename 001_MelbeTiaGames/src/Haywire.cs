/*
 * Flashes the OnOffSwitch on the same GameObject by sending it a Toggle message, then waiting
 * HaywireToggleSecs, inside an endless coroutine. Turning it off sends TurnOff and stops the
 * coroutine.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Causes an associated OnOffSwitch to be toggled on and off.
/// </summary>
[RequireComponent(typeof(OnOffSwitch))]
public class Haywire : RBMonoBehaviour {

    private bool isHaywiring = false;

    public OnOffSwitch onOffSwitch;
    public float HaywireToggleSecs;
    
    protected override void LateInitialize()
    {
        base.LateInitialize();

        this.onOffSwitch = this.GetComponent<OnOffSwitch>();
    }

    [BitStrap.Button]
    public void ToggleHaywire()
    {
        SetHaywire(!this.isHaywiring);
    }

    public void SetHaywire(bool doHaywire) {
        this.isHaywiring = doHaywire;
        if (this.isHaywiring)
        {
            // Started by name so the string StopCoroutine below can stop it. The interval is
            // captured here, so later edits to HaywireToggleSecs apply only after a restart.
            this.StartCoroutine("HaywireSequence", this.HaywireToggleSecs);
        }
        else
        {
            this.onOffSwitch.SendMsg(new OnOffSwitch.Messages.TurnOff());
            this.StopCoroutine("HaywireSequence");
        }
    }

    private IEnumerator HaywireSequence(float timeToToggle)
    {
        while (true)
        {
            // The first toggle happens immediately, before the first wait.
            this.onOffSwitch.SendMsg(new OnOffSwitch.Messages.Toggle());
            yield return new WaitForSeconds(timeToToggle);
        }
    }

    private void OnValidate()
    {
        // Keeps the reference filled in the editor as well as at LateInitialize.
        this.onOffSwitch = this.GetComponent<OnOffSwitch>();
    }
}
