// Stand-in for the Unity engine's AudioSource: nothing is heard, but the play position runs with
// AudioSettings.dspTime, so playing, scheduling, pausing and the end of a clip behave as in the engine.
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// Plays an <see cref="AudioClip"/>.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private double startDspTime;
        private double endDspTime = double.PositiveInfinity;
        private float startPosition;
        private float pausedPosition;
        private float stoppedPosition;

        /// <summary>
        /// Clip played.
        /// </summary>
        public AudioClip clip { get; set; }

        /// <summary>
        /// Loudness, 0 to 1.
        /// </summary>
        public float volume { get; set; } = 1f;

        /// <summary>
        /// Playback speed.
        /// </summary>
        public float pitch { get; set; } = 1f;

        /// <summary>
        /// Whether the clip starts over at its end.
        /// </summary>
        public bool loop { get; set; }

        /// <summary>
        /// Whether the source plays when its object starts.
        /// </summary>
        public bool playOnAwake { get; set; } = true;

        /// <summary>
        /// Blend between 2D (0) and 3D (1) sound.
        /// </summary>
        public float spatialBlend { get; set; }

        /// <summary>
        /// How the sound fades with distance.
        /// </summary>
        public AudioRolloffMode rolloffMode { get; set; }

        /// <summary>
        /// Distance past which the sound no longer fades.
        /// </summary>
        public float maxDistance { get; set; } = 500f;

        /// <summary>
        /// Strength of the doppler effect.
        /// </summary>
        public float dopplerLevel { get; set; } = 1f;

        /// <summary>
        /// Mixer group the sound goes through.
        /// </summary>
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>
        /// Whether the clip plays (or waits for its scheduled start).
        /// </summary>
        public bool isPlaying
        {
            get
            {
                return this.playing && !this.paused && AudioSettings.dspTime < this.endDspTime
                    && (this.loop || this.ClipLength <= 0f || this.RunningPosition() < this.ClipLength);
            }
        }

        /// <summary>
        /// Play position in seconds.
        /// </summary>
        public float time
        {
            get
            {
                if (this.paused)
                {
                    return this.pausedPosition;
                }

                if (!this.isPlaying)
                {
                    return this.playing ? 0f : this.stoppedPosition;
                }

                float position = this.RunningPosition();
                return this.loop && this.ClipLength > 0f ? position % this.ClipLength : position;
            }

            set
            {
                if (this.paused)
                {
                    this.pausedPosition = value;
                }
                else if (this.isPlaying)
                {
                    this.startPosition = value;
                    this.startDspTime = System.Math.Max(this.startDspTime, AudioSettings.dspTime);
                }
                else
                {
                    this.stoppedPosition = value;
                }
            }
        }

        /// <summary>
        /// Play position in samples.
        /// </summary>
        public int timeSamples
        {
            get { return this.clip != null ? (int)(this.time * this.clip.frequency) : 0; }
        }

        private float ClipLength
        {
            get { return this.clip != null ? this.clip.length : 0f; }
        }

        /// <summary>
        /// Plays the clip from <see cref="time"/>.
        /// </summary>
        public void Play()
        {
            this.PlayScheduled(AudioSettings.dspTime);
        }

        /// <summary>
        /// Plays the clip from <see cref="time"/> once the audio clock reaches the time.
        /// </summary>
        public void PlayScheduled(double time)
        {
            this.startPosition = this.playing || this.paused ? 0f : this.stoppedPosition;
            this.playing = true;
            this.paused = false;
            this.startDspTime = time;
            this.endDspTime = double.PositiveInfinity;
        }

        /// <summary>
        /// Stops the clip once the audio clock reaches the time.
        /// </summary>
        public void SetScheduledEndTime(double time)
        {
            this.endDspTime = time;
        }

        /// <summary>
        /// Pauses the clip.
        /// </summary>
        public void Pause()
        {
            if (this.isPlaying)
            {
                this.pausedPosition = this.time;
                this.paused = true;
            }
        }

        /// <summary>
        /// Goes on from where the clip was paused.
        /// </summary>
        public void UnPause()
        {
            if (this.paused)
            {
                this.paused = false;
                this.startPosition = this.pausedPosition;
                this.startDspTime = AudioSettings.dspTime;
            }
        }

        /// <summary>
        /// Stops the clip and rewinds it.
        /// </summary>
        public void Stop()
        {
            this.playing = false;
            this.paused = false;
            this.stoppedPosition = 0f;
        }

        private float RunningPosition()
        {
            double elapsed = System.Math.Max(0.0, AudioSettings.dspTime - this.startDspTime);
            return this.startPosition + (float)(elapsed * this.pitch);
        }
    }

    /// <summary>
    /// How a 3D sound fades with distance.
    /// </summary>
    public enum AudioRolloffMode
    {
        /// <summary>Fades fast near the source.</summary>
        Logarithmic = 0,

        /// <summary>Fades evenly.</summary>
        Linear = 1,
    }
}
