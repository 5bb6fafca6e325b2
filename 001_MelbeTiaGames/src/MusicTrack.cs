using UnityEngine;
using MelbeTiaGames.Tools;
using UnityEngine.Audio;

/// <summary>
/// MusicTrack defines the data necessary to play a track of Music. MusicTracks have one or more MusicLayers, which enable layered playback
/// for adaptive music.
/// </summary>
public class MusicTrack : ScriptableObject
{
    /// <summary>
    /// MusicTrackInstance builds one layer for every value of this enum. Adding a value therefore
    /// needs a matching entry in trackLayers.
    /// </summary>
    public enum LayerID
    {
        Base,
        Action,
        Spice
    }

    [Header("Config")]
    [SerializeField, Tooltip("Which AudioMixerGroup to play this MusicTrack on.")]
    private AudioMixerGroup mixerGroup;

    /// <summary>
    /// Tempo and beatsPerBar are not read by any playback code here.
    /// </summary>
    [SerializeField, Tooltip("The tempo (in BPM) of this MusicTrack - used to sync Stingers to beats.")]
    private int tempo;

    [SerializeField, Tooltip("The number of beats per bar of this MusicTrack - used to sync Stingers to bars.")]
    private int beatsPerBar;

    /// <summary>
    /// Used as each layer's starting volume and as the level a stop fade starts from.
    /// </summary>
    [SerializeField, Tooltip("The amount to scale the volume of this MusicTrack by when it's played."), Range(0f, 1f)]
    private float volumeScale;

    [Header("Track Layers")]
    [SerializeField, Tooltip("The set of MusicLayers that comprise this MusicTrack."), EnumKey(typeof(MusicTrack.LayerID))]
    private EnumKeyedListMusicTrackLayer trackLayers;

    public EnumKeyedListMusicTrackLayer TrackLayers
    {
        get { return this.trackLayers; }
    }

    public AudioMixerGroup MixerGroup
    {
        get { return this.mixerGroup; }
    }

    public int Tempo
    {
        get { return this.tempo; }
    }

    public int BeatsPerBar
    {
        get { return this.beatsPerBar; }
    }

    public float VolumeScale
    {
        get { return this.volumeScale; }
    }

    /// <summary>
    /// Enum-keyed list of Layers.
    /// </summary>
    [System.Serializable]
    public class EnumKeyedListMusicTrackLayer : EnumKeyedList<MusicTrack.Layer>
    {
    }

    /// <summary>
    /// MusicLayers define a single layer in a MusicTrack, containing an intro and loop clip. MusicTracks contain one or more MusicLayers;
    /// the Base layer should be played, and any number of additional layers can be played simultaneously.
    /// </summary>
    [System.Serializable]
    public struct Layer
    {
        /// <summary>
        /// Either clip may be null. Play skips a source with no clip, and the loop then starts with
        /// no intro offset.
        /// </summary>
        [SerializeField, Tooltip("The non-looping part of a MusicTrack to play prior to the looping part.")]
        public AudioClip IntroClip;

        [SerializeField, Tooltip("The looping part of a MusicTrack")]
        public AudioClip LoopClip;
    }
}
