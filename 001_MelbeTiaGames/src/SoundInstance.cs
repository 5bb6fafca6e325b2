/*
 * Plays one SoundEffect by splitting it into one playback unit per AudioClipSet, each with its own
 * child AudioSources, timing coroutines and optional volume curve. LoadSoundEffect must run first
 * to build those units; Play, Pause, UnPause, Stop and AdjustPitch then fan out to every unit. A
 * unit plays its clips in sequence, at random or all at once, then either repeats or reports
 * through OnAudioClipSetFinished. The sound counts as finished only when every unit has reported,
 * and with AutoDestroyOnStop it then destroys its GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SoundInstance : RBMonoBehaviour
{
    [SerializeField]
    [Tooltip("The SoundEffect to play when this SoundInstance starts.")]
    private SoundEffect soundEffect;

    [SerializeField]
    [Tooltip("Indicates whether this SoundInstance should automatically play or not.")]
    private bool autoPlay;

    [SerializeField]
    [Tooltip("Indicates whether this SoundInstance should automatically destroy itself when it is stopped/finished or not.")]
    private bool autoDestroyOnStop;

    /// <summary>
    /// Set only by LoadSoundEffect; Stop, AdjustPitch and LateInitialize check it so they do
    /// nothing before the units exist.
    /// </summary>
    private bool isLoaded;
    /// <summary>
    /// True from Play until the sound finishes or is stopped; OnEnable and OnDisable use it to act
    /// only on a sound that was running.
    /// </summary>
    private bool isPlaying;

    /// <summary>
    /// One entry per AudioClipSet of the loaded effect, in the same order; null until
    /// LoadSoundEffect runs.
    /// </summary>
    private AudioClipSetInstance[] audioClipSetInstances;

    #region Properties
    public SoundEffect SoundEffect
    {
        get
        {
            return this.soundEffect;
        }
    }

    public bool AutoPlay
    {
        get
        {
            return this.autoPlay;
        }

        set
        {
            this.autoPlay = value;
        }
    }

    public bool AutoDestroyOnStop
    {
        get
        {
            return this.autoDestroyOnStop;
        }

        set
        {
            this.autoDestroyOnStop = value;
        }
    }

    #endregion

    /// <summary>
    /// The units are built before isLoaded is set, so an AutoPlay start sees a complete array. Each
    /// unit requests its AudioSources in its constructor, parented under this GameObject.
    /// </summary>
    public void LoadSoundEffect(SoundEffect soundEffect)
    {
        this.soundEffect = soundEffect;
        this.audioClipSetInstances = new AudioClipSetInstance[soundEffect.AudioClipSets.Length];
        for (int i = 0; i < soundEffect.AudioClipSets.Length; i++)
        {
            this.audioClipSetInstances[i] = new AudioClipSetInstance(this, soundEffect.AudioClipSets[i]);
        }

        this.isLoaded = true;

        if (this.AutoPlay)
        {
            this.Play();
        }
    }

    /// <summary>
    /// Assumes LoadSoundEffect has run, because the array it loops over is created there. isPlaying
    /// is set even if some unit's play mode started nothing.
    /// </summary>
    public void Play()
    {
        for (int i = 0; i < this.audioClipSetInstances.Length; i++)
        {
            this.audioClipSetInstances[i].Play();
        }

        this.isPlaying = true;
    }

    public void Pause()
    {
        for (int i = 0; i < this.audioClipSetInstances.Length; i++)
        {
            this.audioClipSetInstances[i].Pause();
        }
    }

    /// <summary>
    /// Only units still unfinished restart, through their own Play, so a unit that completed before
    /// the pause stays silent.
    /// </summary>
    public void UnPause()
    {
        for (int i = 0; i < this.audioClipSetInstances.Length; i++)
        {
            this.audioClipSetInstances[i].UnPause();
        }
    }

    /// <summary>
    /// A unit's Stop does not call back into OnAudioClipSetFinished, so the finish step runs here
    /// directly, which also destroys the object when AutoDestroyOnStop is set.
    /// </summary>
    public void Stop()
    {
        if (!this.isLoaded)
        {
            return;
        }

        for (int i = 0; i < this.audioClipSetInstances.Length; i++)
        {
            this.audioClipSetInstances[i].Stop();
        }

        this.OnSoundEffectFinished();
    }

    /// <summary>
    /// Each unit scales from the pitch its sources got in InitAudioSource, so calls do not
    /// accumulate. A shift of 12 roughly doubles that pitch (1.05946^12), and a later shift of 0
    /// restores it.
    /// </summary>
    public void AdjustPitch(float semitoneShift)
    {
        if (!this.isLoaded)
        {
            return;
        }

        for (int i = 0; i < this.audioClipSetInstances.Length; i++)
        {
            this.audioClipSetInstances[i].AdjustPitch(semitoneShift);
        }
    }

    /// <summary>
    /// Loads an effect assigned in the Inspector. If code already called LoadSoundEffect, isLoaded
    /// prevents a second set of units and sources.
    /// </summary>
    protected override void LateInitialize()
    {
        base.LateInitialize();

        if (this.soundEffect != null && !this.isLoaded)
        {
            this.LoadSoundEffect(this.soundEffect);
        }
    }

    /// <summary>
    /// Pairs with OnDisable: a sound disabled mid-play restarts when re-enabled, while one that
    /// already finished stays silent.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        if (this.isPlaying)
        {
            this.UnPause();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (this.isPlaying)
        {
            this.Pause();
        }
    }

    /// <summary>
    /// The null check covers objects destroyed before any effect was loaded. CleanUp stops
    /// unfinished units and destroys their AudioSource objects.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (this.audioClipSetInstances == null)
        {
            return;
        }

        foreach (AudioClipSetInstance audioClipSet in this.audioClipSetInstances)
        {
            audioClipSet.CleanUp();
        }
    }

    /// <summary>
    /// Called by each unit when its playback ends without repeating. With two units, the first to
    /// report returns early because the other is unfinished; the second report finds all finished
    /// and ends the sound. A unit holding a looping clip never reports, so such a sound ends only
    /// through Stop.
    /// </summary>
    private void OnAudioClipSetFinished()
    {
        for (int i = 0; i < this.audioClipSetInstances.Length; i++)
        {
            if (!this.audioClipSetInstances[i].IsFinished)
            {
                return;
            }
        }

        this.OnSoundEffectFinished();
    }

    private void OnSoundEffectFinished()
    {
        this.isPlaying = false;

        if (this.AutoDestroyOnStop)
        {
            Destroy(this.gameObject);
        }
    }

    private class AudioClipSetInstance
    {
        private SoundInstance soundInstance;
        private AudioClipSet audioClipSet;

        private AudioSource[] audioSources;
        private SoundParamUpdater soundParamUpdater;
        private bool isFinished;
        /// <summary>
        /// Drawn once in the constructor when FiniteRepeats is set and never redrawn, so replays
        /// started through Pause and UnPause keep counting down from the same budget.
        /// </summary>
        private int numRepeatsRemaining;
        /// <summary>
        /// Pitch each source got from InitAudioSource, indexed like audioSources; AdjustPitch
        /// scales from these values.
        /// </summary>
        private float[] initialPitches;

        private Coroutine playbackCoroutine;
        private int initialPlaybackSample;
        private bool hasPlaybackStarted;
        private Coroutine markPlaybackStartedCoroutine;

        public AudioClipSetInstance(SoundInstance soundInstance, AudioClipSet audioClipSet)
        {
            this.soundInstance = soundInstance;
            this.audioClipSet = audioClipSet;
            this.audioSources = SoundManager.Instance.RequestAudioSources(this.soundInstance.gameObject, (int)this.audioClipSet.NumRequiredAudioSources);
            this.initialPitches = new float[this.audioSources.Length];
            this.isFinished = false;
            this.hasPlaybackStarted = false;

            if (this.audioClipSet.FiniteRepeats)
            {
                this.numRepeatsRemaining = this.audioClipSet.RandomRepeatRange.GetRandomValueWithinBounds();
            }
        }

        public bool IsFinished
        {
            get
            {
                return this.isFinished;
            }
        }

        /// <summary>
        /// Stopping first ends the coroutines and the volume updater before the sources are
        /// destroyed. The source return is skipped when no SoundManager instance exists.
        /// </summary>
        public void CleanUp()
        {
            if (!this.isFinished)
            {
                this.Stop();
            }

            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.ReturnAudioSources(this.audioSources);
            }
        }

        /// <summary>
        /// StartCoroutine runs the chosen coroutine up to its first yield at once, so
        /// InitAudioSource has already set the randomized volumes when the SoundParamUpdater below
        /// captures them as base values. An unknown mode returns before any of that, which leaves
        /// the set unfinished with nothing playing.
        /// </summary>
        public void Play()
        {
            this.isFinished = false;
            switch (this.audioClipSet.PlayMode)
            {
                case AudioClipSet.PlayBackMode.Sequential:
                    this.playbackCoroutine = this.soundInstance.StartCoroutine(this.PlaySequentially());
                    break;
                case AudioClipSet.PlayBackMode.Random:
                    this.playbackCoroutine = this.soundInstance.StartCoroutine(this.PlayRandomly());
                    break;
                case AudioClipSet.PlayBackMode.All:
                    this.playbackCoroutine = this.soundInstance.StartCoroutine(this.PlayAll());
                    break;
                default:
                    return;
            }

            // Any previous updater is destroyed before a fresh one is added, so a repeat restarts
            // the volume curve from time zero.
            if (this.audioClipSet.VolumeCurve != null)
            {
                if (this.soundParamUpdater != null)
                {
                    Destroy(this.soundParamUpdater);
                }

                this.soundParamUpdater = this.soundInstance.gameObject.AddComponent<SoundParamUpdater>();
                this.soundParamUpdater.Initialize(
                    this.audioSources,
                    SoundParamUpdater.SoundParam.Volume,
                    this.audioClipSet.VolumeCurve);
            }

            // Read after the coroutine has started source 0, as the baseline for detecting when
            // its playback actually advances.
            this.initialPlaybackSample = this.audioSources[0].timeSamples;
            this.markPlaybackStartedCoroutine = this.soundInstance.StartCoroutine(this.MarkPlaybackStartedAtEndOfFrame());
        }

        /// <summary>
        /// Pausing an unfinished set is a full stop with the finished flag cleared, so UnPause
        /// restarts the set from its first clip.
        /// </summary>
        public void Pause()
        {
            if (this.isFinished)
            {
                return;
            }

            this.Stop();
            this.isFinished = false;
        }

        public void UnPause()
        {
            if (this.isFinished)
            {
                return;
            }

            Play();
        }

        /// <summary>
        /// Clears both coroutine handles so a later Stop or CleanUp skips them. It marks the set
        /// finished but does not notify the owner; SoundInstance.Stop does that.
        /// </summary>
        public void Stop()
        {
            if (this.markPlaybackStartedCoroutine != null)
            {
                this.soundInstance.StopCoroutine(this.markPlaybackStartedCoroutine);
                this.markPlaybackStartedCoroutine = null;
            }

            if (this.playbackCoroutine != null)
            {
                this.soundInstance.StopCoroutine(this.playbackCoroutine);
                this.playbackCoroutine = null;
            }

            this.StopAllAudio();

            if (this.soundParamUpdater != null)
            {
                Destroy(this.soundParamUpdater);
            }

            this.isFinished = true;
        }

        public void AdjustPitch(float semitoneShift)
        {
            if (IsFinished)
            {
                return;
            }

            for (int i = 0; i < this.audioSources.Length; i++)
            {
                this.audioSources[i].pitch = this.initialPitches[i] * SoundManager.ConvertSemitoneShiftToPitchScale(semitoneShift);
            }
        }

        /// <summary>
        /// Pitch is chosen in semitones: a random value from PitchRange, rounded with PitchInterval
        /// when that is non-zero, plus the set's PitchShift, then converted to a scale factor. For
        /// a PitchShift of 2 and a rolled 0, the pitch is 1.05946^2, about 1.12. The factor is also
        /// written through the ref into initialPitches, so AdjustPitch can rescale from it.
        /// </summary>
        private void InitAudioSource(AudioSource audioSource, AudioClipSet.AudioClipData audioData, ref float initialPitch)
        {
            audioSource.outputAudioMixerGroup = this.soundInstance.SoundEffect.MixerGroup;
            audioSource.clip = audioData.AudioClip;
            audioSource.loop = audioData.Looping;
            // Volume is a random pick from VolumeRange times the set's VolumeScale, rolled again
            // on every play and repeat.
            audioSource.volume = audioData.VolumeRange.GetRandomValueWithinBounds() * this.audioClipSet.VolumeScale;

            float roundedPitch = audioData.PitchRange.GetRandomValueWithinBounds();

            if (audioData.PitchInterval != 0)
            {
                roundedPitch = MelbeTiaGames.Tools.MathfUtilities.RoundToNearest(roundedPitch, audioData.PitchInterval);
            }

            initialPitch = SoundManager.ConvertSemitoneShiftToPitchScale(this.audioClipSet.PitchShift + roundedPitch);
            audioSource.pitch = initialPitch;
            audioSource.spatialBlend = this.audioClipSet.SpatialBlend;
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.maxDistance = soundInstance.SoundEffect.MaxDistance;
            audioSource.dopplerLevel = 0f;

            if (audioData.RandomStartOffset)
            {
                audioSource.time = UnityEngine.Random.Range(0f, audioSource.clip.length);
            }
        }

        /// <summary>
        /// Plays clips in array order, alternating between sources 0 and 1 so the next clip can be
        /// scheduled on one source while the other finishes. With more than one clip, the set
        /// therefore needs at least two sources. For a 4-second clip at pitch 2, clipLength is 2 s:
        /// the coroutine waits 1 s, finds about 1 s played, schedules the next clip 1 s ahead on
        /// the DSP clock, then waits that 1 s. After the last clip it still waits out the remainder
        /// before finishing.
        /// </summary>
        private IEnumerator PlaySequentially()
        {
            int clipIndex = 0;
            int audioSourceIndex = 0;
            this.InitAudioSource(this.audioSources[audioSourceIndex], this.audioClipSet.AudioClipDatas[clipIndex], ref this.initialPitches[audioSourceIndex]);
            this.audioSources[audioSourceIndex].Play();

            while (clipIndex < this.audioClipSet.AudioClipDatas.Length)
            {
                // Checked for the current source on every pass, including a clip that was just
                // scheduled, so any looping clip ends the coroutine there and the set never
                // finishes on its own.
                if (this.audioSources[audioSourceIndex].loop)
                {
                    // Audio sources set to loop will take over forever once playing.
                    yield break;
                }

                // Need to adjust this duration by the pitch.
                // Think of an audio source playing back at 2x pitch. It will play 2 seconds
                // of its own clip in 1 second. So when the clip takes one second, we need to
                // adjust it by half a second here.
                double clipLength = this.audioSources[audioSourceIndex].clip.length / (double)this.audioSources[audioSourceIndex].pitch;

                // Wait until the next sound is halfway done
                float durationToWaitBeforePlayingNextClip = (float)clipLength / 2f;
                // WaitForSecondsRealtime uses unscaled time, so with PlayInRealTime a change to
                // Time.timeScale does not stretch the gap between clips.
                if (this.soundInstance.SoundEffect.PlayInRealTime)
                {
                    yield return new WaitForSecondsRealtime(durationToWaitBeforePlayingNextClip);
                }
                else
                {
                    yield return new WaitForSeconds(durationToWaitBeforePlayingNextClip);
                }

                // Get the fraction we have played (already adjusted for pitch)
                // We calculate this since the clip might run *longer* than we expected when considering
                // the pitch of the audio source. Adding some fractional time into the
                // audio source's playback time is really difficult and results in slight clicks/skew in timing
                // if we were to use "PlayScheduled" or "PlayDelayed."
                // By taking the remaining fraction of the clip before starting the next sequence, we can
                // stop this clip exactly (begin the next on the next frame), or basically exactly.
                double playedFraction = (double)this.audioSources[audioSourceIndex].timeSamples / this.audioSources[audioSourceIndex].clip.frequency / this.audioSources[audioSourceIndex].pitch;

                // So then we want to wait for the remaining amount (that's not been elapsed for the clip)
                // so it will start one frame later
                double remainingTimeBeforeFinish = clipLength - playedFraction;

                clipIndex++;
                if (clipIndex < this.audioClipSet.AudioClipDatas.Length)
                {
                    // Swap audio sources to re-use the second half.
                    audioSourceIndex = (audioSourceIndex == 0) ? 1 : 0;
                    this.InitAudioSource(this.audioSources[audioSourceIndex], this.audioClipSet.AudioClipDatas[clipIndex], ref this.initialPitches[audioSourceIndex]);
                    this.audioSources[audioSourceIndex].PlayScheduled(AudioSettings.dspTime + remainingTimeBeforeFinish);
                }

                // Wait until the next sound starts (although, not realtime, since that's controlled by the audio clips)
                if (this.soundInstance.SoundEffect.PlayInRealTime)
                {
                    yield return new WaitForSecondsRealtime((float)remainingTimeBeforeFinish);
                }
                else
                {
                    yield return new WaitForSeconds((float)remainingTimeBeforeFinish);
                }
            }

            this.OnAudioCoroutineFinished();
        }

        /// <summary>
        /// Plays one clip from GetRandomClipData on source 0 per round; a repeat draws again
        /// through Play.
        /// </summary>
        private IEnumerator PlayRandomly()
        {
            AudioClipSet.AudioClipData audioData = this.audioClipSet.GetRandomClipData();
            this.InitAudioSource(audioSources[0], audioData, ref this.initialPitches[0]);
            audioSources[0].Play();

            if (this.audioSources[0].loop)
            {
                // Audio sources set to loop will take over forever once playing.
                yield break;
            }

            // The wait uses clip length divided by pitch, so the wait matches the pitched
            // playback time.
            float durationToWaitBeforeFinish = this.audioSources[0].clip.length / this.audioSources[0].pitch;
            if (this.soundInstance.SoundEffect.PlayInRealTime)
            {
                yield return new WaitForSecondsRealtime(durationToWaitBeforeFinish);
            }
            else
            {
                yield return new WaitForSeconds(durationToWaitBeforeFinish);
            }

            this.OnAudioCoroutineFinished();
        }

        /// <summary>
        /// Starts clip i on source i, so the set needs at least as many sources as clips. It waits
        /// for the longest pitched length: clips of 3 s at pitch 1 and 4 s at pitch 2 give 3 s and
        /// 2 s, so it waits 3 s. If any clip loops, the set never finishes by itself.
        /// </summary>
        private IEnumerator PlayAll()
        {
            float maxLength = 0f;
            bool hasLoopingTrack = false;

            for (int i = 0; i < this.audioClipSet.AudioClipDatas.Length; i++)
            {
                this.InitAudioSource(this.audioSources[i], this.audioClipSet.AudioClipDatas[i], ref this.initialPitches[i]);
                this.audioSources[i].Play();

                hasLoopingTrack = hasLoopingTrack || this.audioSources[i].loop;

                maxLength = Mathf.Max(maxLength, this.audioSources[i].clip.length / this.audioSources[i].pitch);
            }

            if (hasLoopingTrack)
            {
                // Audio sources set to loop will take over forever once playing.
                yield break;
            }

            if (this.soundInstance.SoundEffect.PlayInRealTime)
            {
                yield return new WaitForSecondsRealtime(maxLength);
            }
            else
            {
                yield return new WaitForSeconds(maxLength);
            }

            this.OnAudioCoroutineFinished();
        }

        /// <summary>
        /// With FiniteRepeats, a rolled count of 2 gives three plays. After the first round 2
        /// becomes 1 and Play runs, after the second 1 becomes 0 and Play runs, and after the third
        /// the count is 0, so the set finishes. Repeat without FiniteRepeats replays forever, and
        /// without Repeat the set finishes after one round.
        /// </summary>
        private void OnAudioCoroutineFinished()
        {
            bool shouldStartOver = this.audioClipSet.Repeat;

            if (shouldStartOver && this.audioClipSet.FiniteRepeats)
            {
                if (this.numRepeatsRemaining > 0)
                {
                    this.numRepeatsRemaining--;
                }
                else
                {
                    shouldStartOver = false;
                }
            }

            if (shouldStartOver)
            {
                // If we should repeat, just start from the beginning.
                this.Play();
            }
            else
            {
                if (this.soundParamUpdater != null)
                {
                    Destroy(this.soundParamUpdater);
                }

                // Else, we're done, and should finish this
                this.isFinished = true;
                // isFinished must already be true here, because the owner checks IsFinished on
                // every set, this one included, and may destroy the GameObject during this call.
                this.soundInstance.OnAudioClipSetFinished();
            }
        }

        private void StopAllAudio()
        {
            for (int i = 0; i < this.audioSources.Length; i++)
            {
                this.audioSources[i].volume = 0f;
                this.audioSources[i].Stop();
            }
        }

        private void PauseAllAudio()
        {
            for (int i = 0; i < this.audioSources.Length; i++)
            {
                this.audioSources[i].Pause();
            }
        }

        /// <summary>
        /// One flag, tracked on source 0, decides for every source: once source 0 has moved, all
        /// sources are unpaused, and otherwise all are started with Play.
        /// </summary>
        private void UnPauseAllAudio()
        {
            for (int i = 0; i < this.audioSources.Length; i++)
            {
                if (this.hasPlaybackStarted)
                {
                    this.audioSources[i].UnPause();
                }
                else
                {
                    this.audioSources[i].Play();
                }
            }
        }

        // Because you can't check if an audio source has been started but not finished
        // (that is, using it in a "PlayScheduled" where it doesn't play yet).
        // So we need to rely on this coroutine to check the audio clip's playback and
        // mark a flag when it has started playing.
        private IEnumerator MarkPlaybackStartedAtEndOfFrame()
        {
            // Polls once per frame and ends as soon as source 0 reports any sample position other
            // than the one captured in Play.
            while (this.audioSources[0].timeSamples == this.initialPlaybackSample)
            {
                yield return null;
            }

            this.hasPlaybackStarted = true;
            this.markPlaybackStartedCoroutine = null;
        }
    }
}
