/*
 * Holds the serialized playback settings for a group of AudioClipData entries: the playback mode,
 * repeat rules, volume, pitch, spatial blend and curves are exposed through read-only properties.
 * NumRequiredAudioSources turns the playback mode into a count of AudioSources a player must have
 * ready. GetRandomClipData picks an entry for Random mode and remembers the previous pick, so the
 * same clip is not returned twice in a row when more than one exists.
 */
using System;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// AudioClipSet contains the info about how a set of AudioClips should play. AudioClipSets are made up of AudioClipData structs, each
/// defining an individual AudioClip, as well as how they should play back - i.e. all at once, randomly, or in sequence.
/// </summary>
[System.Serializable]
public class AudioClipSet
{
    public enum PlayBackMode
    {
        Random,
        Sequential,
        All
    }

    [SerializeField, Tooltip("")]
    private AudioClipData[] audioClipDatas;

    [SerializeField, Tooltip("")]
    private PlayBackMode playbackMode;

    [SerializeField, Tooltip("Flags whether or not this AudioClipSet should repeat after finishing its playback.")]
    private bool repeat;

    [SerializeField, Tooltip("If Repeat is enabled, this flags whether this AudioClipSet should only repeat a limited number of times (vs infinite)."), ConditionalShow("repeat", true, true)]
    private bool finiteRepeats;

    [SerializeField, Tooltip("If FiniteRepeats is enabled, this AudioClipSet will repeat a random number of times within this range."), ConditionalShow("finiteRepeats", true, true)]
    private IntBounds randomRepeatRange;

    /// <summary>
    /// Range only bounds the Inspector slider for this field and the next two; the properties
    /// return whatever value was serialized.
    /// </summary>
    [SerializeField, Tooltip(""), Range(0f, 1f)]
    private float volumeScale;

    [SerializeField, Tooltip(""), Range(-12f, 12f)]
    private float pitchShift;

    [SerializeField, Tooltip(""), Range(0f, 1f)]
    private float spatialBlend;

    [SerializeField, Tooltip("")]
    private Curve volumeCurve;

    [SerializeField, Tooltip("")]
    private Curve pitchCurve;

    /// <summary>
    /// Not serialized, so it starts at 0 on every load; it only steers GetRandomClipData away from
    /// the previous pick.
    /// </summary>
    private int lastSelectedClipDataIndex;

    public AudioClipData[] AudioClipDatas
    {
        get { return this.audioClipDatas; }
    }

    public PlayBackMode PlayMode
    {
        get { return this.playbackMode; }
    }

    public bool Repeat
    {
        get { return this.repeat; }
    }

    public bool FiniteRepeats
    {
        get { return this.finiteRepeats; }
    }

    public IntBounds RandomRepeatRange
    {
        get { return this.randomRepeatRange; }
    }

    public float VolumeScale
    {
        get { return this.volumeScale; }
    }

    public float PitchShift
    {
        get { return this.pitchShift; }
    }

    public float SpatialBlend
    {
        get { return this.spatialBlend; }
    }

    public Curve VolumeCurve
    {
        get { return this.volumeCurve; }
    }

    public Curve PitchCurve
    {
        get { return this.pitchCurve; }
    }

    public int NumRequiredAudioSources
    {
        get
        {
            // All needs one source per clip and Sequential at most two (5 clips → 2, 1 clip → 1),
            // while Random needs a single one; an unrecognized mode logs an error and yields 0.
            switch (this.playbackMode)
            {
                case AudioClipSet.PlayBackMode.All:
                    return this.audioClipDatas.Length;
                case AudioClipSet.PlayBackMode.Sequential:
                    return Mathf.Min(2, this.audioClipDatas.Length);
                case AudioClipSet.PlayBackMode.Random:
                    return 1;
                default:
                    Debug.LogError("Attempting to get the number of required AudioSources for an AudioClipSet, but it has an invalid PlayBack Mode!");
                    return 0;
            }
        }
    }

    public AudioClipData GetRandomClipData()
    {
        int numIndices = this.audioClipDatas.Length;
        // Random.Range with ints excludes the upper bound, so the offset is 1 to numIndices-1 and
        // the index never repeats the last one: with 4 clips and a last index of 2, the result is
        // 3, 0 or 1. With one clip, Range(1, 1) gives 1 and 1 % 1 is 0. An empty array makes the
        // modulo divide by zero.
        int index = (this.lastSelectedClipDataIndex + UnityEngine.Random.Range(1, numIndices)) % numIndices;
        this.lastSelectedClipDataIndex = index;
        return this.audioClipDatas[index];
    }

    /// <summary>
    /// AudioClipDatas define individual AudioClips and information about how they should be played, such as volume, pitch, and if they're looping.
    /// </summary>
    [System.Serializable]

    public struct AudioClipData
    {
        public AudioClip AudioClip;

        public bool Looping;

        [ConditionalShow("Looping", true, true)]
        public bool RandomStartOffset;

        public FloatBounds VolumeRange;
        public FloatBounds PitchRange;

        public int PitchInterval;
    }
}
