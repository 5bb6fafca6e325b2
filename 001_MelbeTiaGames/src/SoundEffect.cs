using System;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// SoundEffect defines the core properties and AudioClips that make up a single sound effect, including playback info such as volume,
/// pitch, looping, etc. SoundEffects can have multiple pools of AudioClips, each of which can play back randomly or sequentially.
/// </summary>
public class SoundEffect : ScriptableObject
{
    [Header("Config")]
    [SerializeField, Tooltip("Which AudioMixerGroup to play this SoundEffect on.")]
    private AudioMixerGroup mixerGroup;

    /// <summary>
    /// Applies to every clip set in this SoundEffect.
    /// </summary>
    [SerializeField, Tooltip("The distance from the AudioSource that all sounds from this SoundEffect stop attenuating at.")]
    private float maxDistance = 300.0f;

    /// <summary>
    /// When set, the coroutines playing this effect are not affected by a paused or scaled game
    /// time.
    /// </summary>
    [SerializeField, Tooltip("Flags whether the Coroutines that play this SoundEffect should run in real-time or not.")]
    private bool playInRealTime;

    [Header("Clips")]
    [SerializeField, Tooltip("Sets of AudioClips that this SoundEffect should play.")]
    private AudioClipSet[] audioClipSets;

    public AudioMixerGroup MixerGroup
    {
        get { return this.mixerGroup; }
    }

    public float MaxDistance
    {
        get { return this.maxDistance; }
    }

    public bool PlayInRealTime
    {
        get { return this.playInRealTime; }
    }

    public AudioClipSet[] AudioClipSets
    {
        get { return this.audioClipSets; }
    }
}
