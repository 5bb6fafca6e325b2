/*
 * Makes a damage-driven switch drive a light: its luminosity goes to 1 on entering On and to 0 on
 * entering Off, including the start state, and the lighting sound plays as each turn-on begins,
 * before any TurningOn animation or instant jump to On.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class Lantern : DamageOnOffSwitch
{
    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("light")]
    [Tooltip("Reference to the light used by this Lantern.")]
    private LightMapLight lightmapLight;

    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("light")]
    [Tooltip("Reference to the light used by this Lantern.")]
    private SoundEffect lightingSoundEffect;

    protected override void OnEnterOn()
    {
        base.OnEnterOn();

        this.lightmapLight.SetLuminosity(1.0f);
    }

    protected override void OnEnterOff()
    {
        base.OnEnterOff();

        this.lightmapLight.SetLuminosity(0.0f);
    }

    protected override void OnEnterTurningOn()
    {
        base.OnEnterTurningOn();

        SoundManager.Instance.PlaySoundOn(this.lightingSoundEffect, this, NodeID.Root);
    }
}
