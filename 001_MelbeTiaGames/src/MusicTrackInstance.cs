/*
 * Plays one MusicTrack as a set of layers, each owning an intro AudioSource and a looping
 * AudioSource taken from SoundManager. When the component's LateInitialize runs, it builds a
 * LayerInstance for every LayerID and schedules them all, so MusicTrack must already be assigned,
 * as MusicManager does right after AddComponent. Stop forwards the fade time to every layer, which
 * fades its volume and ends both sources at that time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MelbeTiaGames.Tools;

public class MusicTrackInstance : RBMonoBehaviour
{
    private class LayerInstance
    {
        private MusicTrackInstance musicTrackInstance;

        private AudioSource introAudioSource;
        private AudioSource loopAudioSource;

        private SoundParamUpdater soundParamUpdater;

        public LayerInstance(MusicTrackInstance musicTrackInstance, MusicTrack.Layer musicTrackLayer)
        {
            this.musicTrackInstance = musicTrackInstance;

            // Index 0 becomes the intro source and index 1 the loop source, so the request must
            // return at least two.
            AudioSource[] audioSources = SoundManager.Instance.RequestAudioSources(musicTrackInstance.gameObject, 2);

            this.introAudioSource = audioSources[0];
            this.introAudioSource.outputAudioMixerGroup = musicTrackInstance.MusicTrack.MixerGroup;
            this.introAudioSource.clip = musicTrackLayer.IntroClip;
            this.introAudioSource.volume = musicTrackInstance.MusicTrack.VolumeScale;

            this.loopAudioSource = audioSources[1];
            this.loopAudioSource.outputAudioMixerGroup = musicTrackInstance.MusicTrack.MixerGroup;
            this.loopAudioSource.clip = musicTrackLayer.LoopClip;
            this.loopAudioSource.volume = musicTrackInstance.MusicTrack.VolumeScale;
            this.loopAudioSource.loop = true;
        }

        public void Play()
        {
            // This is the delta ahead of dspTime that is played ahead to ensure that the audio gets scheduled.
            // So, "play" audio on one frame, but it won't be heard until the next frame. This helps stabilize the playback of multi-part
            // sounds, as there are no frame inconsistencies.
            double scheduleDelta = 0.5;

            // We count on the intro clip length, if it exists, to offset the loop time.
            float clipDelta = 0f;
            // Both clips are scheduled against the DSP clock so the loop starts exactly when the
            // intro ends: with an 8-second intro, the loop begins 8.5 seconds after now. A layer
            // without an intro starts its loop after the 0.5-second delay alone, and a missing
            // clip is simply not scheduled.
            if (this.introAudioSource.clip != null)
            {
                this.introAudioSource.PlayScheduled(AudioSettings.dspTime + scheduleDelta);
                clipDelta = introAudioSource.clip.length;
            }

            if (this.loopAudioSource.clip != null)
            {
                this.loopAudioSource.PlayScheduled(AudioSettings.dspTime + scheduleDelta + clipDelta);
            }
        }

        public void Stop(float time)
        {
            // Each call adds a new SoundParamUpdater that ramps both sources' volume from the
            // track's VolumeScale to 0 over time, and the scheduled end times below cut playback
            // once that ramp finishes.
            this.soundParamUpdater = this.musicTrackInstance.gameObject.AddComponent<SoundParamUpdater>();
            this.soundParamUpdater.Initialize(
                new AudioSource[] { this.introAudioSource, this.loopAudioSource },
                SoundParamUpdater.SoundParam.Volume,
                this.musicTrackInstance.MusicTrack.VolumeScale,
                0f,
                time);

            this.introAudioSource.SetScheduledEndTime(AudioSettings.dspTime + time);
            this.loopAudioSource.SetScheduledEndTime(AudioSettings.dspTime + time);
        }
    }

    private MusicTrack musicTrack;
    private Dictionary<MusicTrack.LayerID, LayerInstance> layerInstances;

    public MusicTrack MusicTrack
    {
        get { return this.musicTrack; }
        set { this.musicTrack = value; }
    }

    public void Play()
    {
        foreach (KeyValuePair<MusicTrack.LayerID, LayerInstance> layerInstance in this.layerInstances)
        {
            layerInstance.Value.Play();
        }
    }

    public void Stop(float time)
    {
        foreach (KeyValuePair<MusicTrack.LayerID, LayerInstance> layerInstance in this.layerInstances)
        {
            layerInstance.Value.Stop(time);
        }
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.LoadMusicTrack(this.musicTrack);
        this.Play();
    }

    private void LoadMusicTrack(MusicTrack musicTrack)
    {
        this.musicTrack = musicTrack;
        this.layerInstances = new Dictionary<MusicTrack.LayerID, LayerInstance>();

        // Every LayerID gets a layer, Base, Action and Spice alike, so three layers and six
        // AudioSources are requested even if some layers have no clips.
        foreach (MusicTrack.LayerID layerID in Enum.GetValues(typeof(MusicTrack.LayerID)))
        {
            this.layerInstances.Add(layerID, new LayerInstance(this, musicTrack.TrackLayers[layerID]));
        }
    }
}
