/*
 * Central audio service. It spawns a SoundInstance GameObject for each played effect and
 * optionally parents or positions it. It creates and destroys the AudioSource children that those
 * instances request, and it maps user volume settings onto exposed AudioMixer parameters in
 * decibels. Initialize finds the AudioListener and builds the flag-to-parameter table that
 * SetMixerVolume reads; LateInitialize then applies the primary player's saved volumes, and Update
 * moves the listener to the camera each frame.
 */
using MelbeTiaGames.Tools;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : Singleton<SoundManager>
{
    /// <summary>
    /// The decibel range that user volumes map onto: a level of 0 ends at -80 dB and a level of 1
    /// at 0 dB.
    /// </summary>
    private const float LowestAttenuationLevel = -80f;
    private const float HighestAttenuationLevel = 0f;

    private const string ExposedParamUserMasterVolume = "user.volume.master";
    private const string ExposedParamUserMusicVolume = "user.volume.music";
    private const string ExposedParamUserAmbienceVolume = "user.volume.ambience";
    private const string ExposedParamUserFXVolume = "user.volume.fx";
    private const string ExposedParamUserVOVolume = "user.volume.vo";
    private const string ExposedParamUserUIVolume = "user.volume.ui";

    [NotNull]
    [SerializeField]
    [Tooltip("Global AudioMixer for all audio.")]
    private AudioMixer audioMixer;

    [SerializeField]
    [Tooltip("")]
    private GlobalSounds globalSounds;

    private GameObject audioListenerObject;

    // Since strings are used so often to access these mixer variables, it's error-prone to write them directly in code.
    // This structure and function handles that for us.
    private Dictionary<ExposedUserMixerVolume, string> userVolumeMixerParamNames;

    /// <summary>
    /// Each value is a single bit, so several mixer volumes can be set in one SetMixerVolume call
    /// by OR-ing flags.
    /// </summary>
    [System.Flags]
    public enum ExposedUserMixerVolume
    {
        None                = 0,
        UserMasterVolume    = 0x1,
        UserFXVolume        = 0x2,
        UserMusicVolume     = 0x4,
        UserUIVolume        = 0x8,
        UserAmbienceVolume  = 0x10,
        UserVOVolume        = 0x20,
    }

    public GlobalSounds GlobalSoundEffects
    {
        get
        {
            return this.globalSounds;
        }
    }

    /// <summary>
    /// Raises the twelfth root of two, about 1.05946, to the shift: +12 semitones gives about 2.0,
    /// -12 about 0.5, and 0 gives exactly 1.
    /// </summary>
    public static float ConvertSemitoneShiftToPitchScale(float semitoneShift)
    {
        return Mathf.Pow(1.05946f, semitoneShift);
    }

    // Only adds the new Sound Instance a child of the object which it's placed on. It does
    // not actually need to live on that object at any point.
    public SoundInstance PlaySoundOn(SoundEffect soundEffect, WorldObject worldObject, NodeID nodeID = NodeID.Root)
    {
        // PlaySoundInternal sets AutoPlay, so the instance is already playing before it is
        // reparented. SetParent with worldPositionStays false places it at the node's own
        // position.
        SoundInstance instance = this.PlaySoundInternal(soundEffect);

        Node node = worldObject.FindNodeByID(nodeID);
        instance.transform.SetParent(node.transform, false);
        return instance;
    }

    public SoundInstance PlaySoundAt(SoundEffect soundEffect, TopDown2DVector position)
    {
        SoundInstance instance = this.PlaySoundInternal(soundEffect);
        // Sets the world position only; the instance stays unparented and does not follow any
        // object.
        instance.transform.position = position.WorldSpaceVector;
        return instance;
    }

    // Play a non-diegetic sound (no position associated with the actual audio).
    public SoundInstance PlaySound2D(SoundEffect soundEffect)
    {
        // No position is set, so the instance stays at the world origin; how it is heard depends
        // on each set's SpatialBlend.
        return this.PlaySoundInternal(soundEffect);
    }

    /// <summary>
    /// Each source gets its own new child GameObject under audioObject, with playOnAwake off. There
    /// is no pooling: ReturnAudioSources destroys these objects again.
    /// </summary>
    public AudioSource[] RequestAudioSources(GameObject audioObject, int numSources)
    {
        AudioSource[] sources = new AudioSource[numSources];
        for (int i = 0; i < numSources; i++)
        {
            GameObject sourceObj = new GameObject("AudioSourceObject");
            sourceObj.transform.SetParent(audioObject.transform, false);
            sources[i] = sourceObj.AddComponent<AudioSource>();
            sources[i].playOnAwake = false;
        }

        return sources;
    }

    public void ReturnAudioSources(AudioSource[] audioSources)
    {
        for (int i = 0; i < audioSources.Length; i++)
        {
            Destroy(audioSources[i].gameObject);
        }
    }

    /// <summary>
    /// A normalized 0.5 becomes 1 - 0.5*0.5 = 0.75, and Lerp over -80..0 gives -20 dB; 0 gives -80
    /// dB and 1 gives 0 dB. Mathf.Lerp clamps its factor to 0..1.
    /// </summary>
    public void SetMixerVolume(ExposedUserMixerVolume mixerVolumes, float normalizedLevel)
    {
        // Setting the "FX" volumes also sets Ambience and VO
        if ((mixerVolumes & ExposedUserMixerVolume.UserFXVolume) != 0)
        {
            mixerVolumes |= ExposedUserMixerVolume.UserAmbienceVolume;
            mixerVolumes |= ExposedUserMixerVolume.UserVOVolume;
        }

        float attenuatedLevel = 1 - ((1 - normalizedLevel) * (1 - normalizedLevel));
        float dBForLevel = Mathf.Lerp(LowestAttenuationLevel, HighestAttenuationLevel, attenuatedLevel);

        // Each dictionary key is one flag, so every mixer parameter whose bit is in the combined
        // mask receives the same dB value.
        foreach (ExposedUserMixerVolume key in this.userVolumeMixerParamNames.Keys)
        {
            if ((key & mixerVolumes) != 0)
            {
                this.audioMixer.SetFloat(this.userVolumeMixerParamNames[key], dBForLevel);
            }
        }
    }

    /// <summary>
    /// A null profile changes nothing. Ambience and VO have no setting of their own here and follow
    /// the sfx value through the FX flag. The 0.8 default maps to 1 - 0.04 = 0.96, or -3.2 dB.
    /// </summary>
    public void InitializeUserSettings(UserProfile profile)
    {
        if (profile != null)
        {
            // Normalized to our scales of 0-1
            var mixerToNamedSetting = new List<(string, float, ExposedUserMixerVolume)>();
            mixerToNamedSetting.Add(("audio.master_volume", 0.8f, ExposedUserMixerVolume.UserMasterVolume));
            mixerToNamedSetting.Add(("audio.sfx_volume",    0.8f, ExposedUserMixerVolume.UserFXVolume));
            mixerToNamedSetting.Add(("audio.music_volume",  0.8f, ExposedUserMixerVolume.UserMusicVolume));
            mixerToNamedSetting.Add(("audio.ui_volume",     0.8f, ExposedUserMixerVolume.UserUIVolume));

            foreach ((string id, float defaultValue, ExposedUserMixerVolume mixerParam) in mixerToNamedSetting)
            {
                float normalizedLevel = profile.GetFloat(id, defaultValue);
                this.SetMixerVolume(mixerParam, normalizedLevel);
            }
        }
    }

    /// <summary>
    /// Requires an AudioListener on this object or a child. The parameter table must exist before
    /// SetMixerVolume runs, and LateInitialize relies on it.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        AudioListener audioListener = this.gameObject.GetComponentInChildren<AudioListener>();
        this.audioListenerObject = audioListener.gameObject;

        this.AssignExposedMixerVariableNames();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        // Null-conditional access passes null when there is no primary player, user or profile,
        // and InitializeUserSettings ignores a null profile.
        this.InitializeUserSettings(Player.Primary?.User?.Profile);
    }

    private void Update()
    {
        this.UpdateAudioListener();
    }

    /// <summary>
    /// AutoPlay and AutoDestroyOnStop are set before LoadSoundEffect, so the sound starts at once
    /// and the GameObject removes itself after the sound ends or is stopped.
    /// </summary>
    private SoundInstance PlaySoundInternal(SoundEffect soundEffect)
    {
        GameObject soundObj = new GameObject("SFX_" + soundEffect.name);

        SoundInstance soundInst = soundObj.AddComponent<SoundInstance>();
        soundInst.AutoPlay = true;
        soundInst.AutoDestroyOnStop = true;
        soundInst.LoadSoundEffect(soundEffect);

        return soundInst;
    }

    /// <summary>
    /// With no camera the list stays empty, the average stays Vector3.zero and the listener moves
    /// to the world origin. Dividing each position by the count before summing gives the mean.
    /// </summary>
    private void UpdateAudioListener()
    {
        // Move the audio listener position to the average of the listener positions (the camera).
        List<Vector3> listenerPositions = ListPool.Allocate<Vector3>();

        if (CameraManager.Instance != null && CameraManager.Instance.Camera != null)
        {
            listenerPositions.Add(CameraManager.Instance.Camera.transform.position);
        }

        Vector3 averagePos = Vector3.zero;

        foreach(Vector3 pos in listenerPositions)
        {
            averagePos = averagePos + (pos / listenerPositions.Count);
        }

        ListPool.Free(listenerPositions);

        this.audioListenerObject.transform.position = averagePos;
    }

    private void AssignExposedMixerVariableNames()
    {
        this.userVolumeMixerParamNames = new Dictionary<ExposedUserMixerVolume, string>()
        {
            { ExposedUserMixerVolume.UserMasterVolume,   ExposedParamUserMasterVolume },
            { ExposedUserMixerVolume.UserMusicVolume,    ExposedParamUserMusicVolume },
            { ExposedUserMixerVolume.UserAmbienceVolume, ExposedParamUserAmbienceVolume },
            { ExposedUserMixerVolume.UserFXVolume,       ExposedParamUserFXVolume },
            { ExposedUserMixerVolume.UserVOVolume,       ExposedParamUserVOVolume },
            { ExposedUserMixerVolume.UserUIVolume,       ExposedParamUserUIVolume }
        };

        // For sanity, ensure that each volume parameter can be accessed, since adding a volume setting to both the enum and here is important
        foreach (ExposedUserMixerVolume exposedVolValue in System.Enum.GetValues(typeof(ExposedUserMixerVolume)))
        {
            // None is left out because it has no mixer parameter and would never match a mask in
            // SetMixerVolume.
            if (exposedVolValue != ExposedUserMixerVolume.None)
            {
                Debug.Assert(this.userVolumeMixerParamNames.ContainsKey(exposedVolValue), string.Format("Coundn't find key for {0}", exposedVolValue.ToString()));
            }
        }
    }

    /// <summary>
    /// Editor-assigned effects for common UI feedback, exposed read-only through
    /// GlobalSoundEffects.
    /// </summary>
    [System.Serializable]
    public class GlobalSounds
    {
        [SerializeField]
        [Tooltip("")]
        private SoundEffect uiConfirm;

        [SerializeField]
        [Tooltip("")]
        private SoundEffect uiBack;

        [SerializeField]
        [Tooltip("")]
        private SoundEffect uiSelect;

        [SerializeField]
        [Tooltip("")]
        private SoundEffect uiDeselect;

        public SoundEffect UIConfirm
        {
            get
            {
                return this.uiConfirm;
            }
        }

        public SoundEffect UIBack
        {
            get
            {
                return this.uiBack;
            }
        }

        public SoundEffect UISelect
        {
            get
            {
                return this.uiSelect;
            }
        }

        public SoundEffect UIDeselect
        {
            get
            {
                return this.uiDeselect;
            }
        }
    }
}
