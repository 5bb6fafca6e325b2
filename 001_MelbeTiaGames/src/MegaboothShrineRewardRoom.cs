/*
 * Keeps a shrine room's three god-ray sprites hidden until its reward chest opens, then brightens
 * the room and shows the rays. A coroutine waits 0.5 s and ramps lightness from 0 to 1 over 0.25
 * s, while a timed Invoke turns the rays on after 1 s, just after the ramp ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MegaboothShrineRewardRoom : Room
{
    [Header("Megabooth Shrine Reward Room")]
    [SerializeField]
    private TreasureChest rewardChest;

    [SerializeField]
    private SpriteRenderer godRayA;

    [SerializeField]
    private SpriteRenderer godRayB;

    [SerializeField]
    private SpriteRenderer godRayC;

    private float timeElapsed;

    protected override void LateInitialize()
    {
        base.LateInitialize();

        this.rewardChest.Opened.AddListener(this.LightUpTheRoom);
        this.SetGodRaysActive(false);
    }

    private void LightUpTheRoom()
    {
        StartCoroutine(this.ChangeLightOverTime(0.25f));
        // Invoke finds TurnOnGodRays by its string name, so renaming that method breaks this call
        // without any compile error.
        this.Invoke(
            "TurnOnGodRays",
            1f);
    }

    private IEnumerator ChangeLightOverTime(float transitionTime)
    {
        yield return new WaitForSeconds(0.5f);
        this.timeElapsed = 0f;
        do
        {
            this.SetLightness(Mathf.Lerp(
                0f,
                1f,
                this.timeElapsed / transitionTime));
            yield return null;
            this.timeElapsed += Time.deltaTime;
        }
        while (this.timeElapsed <= transitionTime);

        // The loop's last lerp can stop short of 1, so full lightness is set here explicitly.
        this.SetLightness(1f);
    }

    private void TurnOnGodRays()
    {
        this.SetGodRaysActive(true);
    }

    private void SetGodRaysActive(bool active)
    {
        this.godRayA.gameObject.SetActive(active);
        this.godRayB.gameObject.SetActive(active);
        this.godRayC.gameObject.SetActive(active);
    }
}
