/*
 * Drives the volume or pitch of a group of AudioSources over time, either along a Curve or as a
 * linear ramp between two values. Every frame it multiplies each source's base value by the
 * current value. Once the curve length or ramp time is reached, it applies the end value and
 * destroys itself. SoundInstance uses it for per-set volume curves.
 */
using UnityEngine;

public class SoundParamUpdater : RBMonoBehaviour
{
    private AudioSource[] audioSources;
    private SoundParam soundParam;
    private Curve paramCurve;

    // We can also just transition this parameter between arbitrary levels using the auto transition
    private float autoStartValue;
    private float autoTargetValue;
    private float autoTargetTime;

    private float[] initialValues;
    private float elapsedTime;
    private bool isPaused;

    public enum SoundParam
    {
        Volume,
        Pitch,
    }

    /// <summary>
    /// Base values are the sources' current volume or pitch, so a curve value of 0.5 halves
    /// whatever they were set to. Applying time 0 immediately keeps the sound from playing a frame
    /// at its unscaled level.
    /// </summary>
    public void Initialize(AudioSource[] audioSources, SoundParam soundParam, Curve paramCurve)
    {
        this.elapsedTime = 0;
        this.audioSources = audioSources;
        this.soundParam = soundParam;

        if (paramCurve != null)
        {
            this.paramCurve = paramCurve;

            this.initialValues = new float[audioSources.Length];
            switch (this.soundParam)
            {
                case SoundParam.Volume:
                    for (int i = 0; i < this.initialValues.Length; i++)
                    {
                        this.initialValues[i] = audioSources[i].volume;
                    }
                    break;
                case SoundParam.Pitch:
                    for (int i = 0; i < this.initialValues.Length; i++)
                    {
                        this.initialValues[i] = audioSources[i].pitch;
                    }
                    break;
            }
        }

        this.ApplyParamValue(0.0f);
    }

    public void Initialize(AudioSource[] audioSources, SoundParam soundParam, float startValue, float targetValue, float time)
    {
        this.autoStartValue = startValue;
        this.autoTargetValue = targetValue;
        this.autoTargetTime = time;

        // Set initial values to one so the lerped value is applied as is
        this.initialValues = new float[audioSources.Length];
        for (int i = 0; i < this.initialValues.Length; i++)
        {
            this.initialValues[i] = 1.0f;
        }

        // Passing a null curve skips the capture branch, so these base values of 1 survive.
        this.Initialize(audioSources, soundParam, null);
    }

    public void Pause()
    {
        this.isPaused = true;
    }

    public void UnPause()
    {
        this.isPaused = false;
    }

    /// <summary>
    /// Applies before advancing, so the first frame re-applies time 0. Pause freezes both
    /// elapsedTime and the applied value.
    /// </summary>
    private void Update()
    {
        if (!this.isPaused)
        {
            this.ApplyParamValue(this.elapsedTime);
            this.elapsedTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// Ramp example: start 0, target 1 and time 2 s give 0.25 at t 0.5. A t beyond the end is
    /// clamped, so the exact final value is applied before the component destroys itself.
    /// </summary>
    private void ApplyParamValue(float t)
    {
        t = Mathf.Min(t, this.paramCurve != null ? this.paramCurve.Length : this.autoTargetTime);
        float value = this.paramCurve != null ? this.paramCurve.Data.Evaluate(t) : Mathf.Lerp(this.autoStartValue, this.autoTargetValue, t / this.autoTargetTime);

        switch (this.soundParam)
        {
            case SoundParam.Volume:
                for (int i = 0; i < this.audioSources.Length; i++)
                {
                    this.audioSources[i].volume = this.initialValues[i] * value;
                }
                break;
            case SoundParam.Pitch:
                for (int i = 0; i < this.audioSources.Length; i++)
                {
                    this.audioSources[i].pitch = this.initialValues[i] * value;
                }
                break;
        }

        // If we're at or past the end of the curve, destroy this component.
        if (this.paramCurve != null ? t >= this.paramCurve.Length : t >= this.autoTargetTime)
        {
            Destroy(this);
        }
    }
}
