/*
 * Sets Unity's global Time.timeScale every LateUpdate from two sources: a count of outstanding
 * pause requests and a list of slow-motion entries. Any pause request forces the scale to 0.
 * Otherwise each slow-mo evaluates its curve at its progress, and the lowest value, clamped to
 * 0..1, wins; the scale is 1 when none are active. Slow-mos count down on unscaled time, so they
 * still expire while time runs slowly, and they do not count down while paused. Initialize must
 * run before BeginSlowMo because it creates the list.
 */
using UnityEngine;

using System.Collections.Generic;

public class TimeManager : MelbeTiaGames.Tools.Singleton<TimeManager>
{
    private int pauseRequests;
    private List<SlowMoInstance> slowMos;

    private class SlowMoInstance
    {
        private float timeRemaining;

        private float duration;

        private Curve timeScaleOverDuration;

        public SlowMoInstance(float desiredTimeScale, float duration) : this(Curve.CreateCurve(
            new Keyframe(0, desiredTimeScale),
            new Keyframe(1, desiredTimeScale)
        ), duration)
        { }

        public SlowMoInstance(Curve timeScaleOverDuration, float duration)
        {
            this.timeRemaining = duration;
            this.duration = duration;
            this.timeScaleOverDuration = timeScaleOverDuration;
        }

        public bool IsComplete
        {
            get
            {
                // The test is strictly below zero, so an entry survives the frame that brings it
                // exactly to 0.
                return this.timeRemaining < 0;
            }
        }

        public void Update(float dt)
        {
            this.timeRemaining -= dt;
        }

        public float Evaluate()
        {
            if (this.IsComplete || this.timeScaleOverDuration == null)
            {
                return 1;
            }

            // Progress runs from 0 at the start to 1 at the end; e.g. duration 2 with 0.5
            // remaining gives 1 - 0.25 = 0.75 as the curve input.
            var percentageComplete = 1 - this.timeRemaining / this.duration;
            return this.timeScaleOverDuration.Data.Evaluate(percentageComplete);
        }
    }

    public bool IsPaused
    {
        get
        {
            return this.pauseRequests > 0;
        }
    }

    private float ScaledTimeScale
    {
        get
        {
            if (this.pauseRequests > 0)
            {
                return 0;
            }

            return Mathf.Clamp01(this.GetTimeScaleFromSlowMo());
        }
    }

    public void RequestPause()
    {
        this.pauseRequests++;
        this.ResolveTimeScale();
    }

    public void RequestUnpause()
    {
        this.pauseRequests--;

        // Extra unpause calls are clamped, so the count never goes negative and a later pause
        // still takes effect.
        if (this.pauseRequests < 0)
        {
            this.pauseRequests = 0;
        }

        this.ResolveTimeScale();
    }

    public void BeginSlowMo(float desiredTimeScale, float duration)
    {
        this.slowMos.Add(new SlowMoInstance(desiredTimeScale, duration));
    }

    public void BeginSlowMo(Curve timeScaleOverDuration, float duration)
    {
        if (timeScaleOverDuration == null)
        {
            return;
        }

        this.slowMos.Add(new SlowMoInstance(timeScaleOverDuration, duration));
    }

    protected override void Initialize()
    {
        base.Initialize();

        this.slowMos = new List<SlowMoInstance>();
    }

    protected void LateUpdate()
    {
        this.UpdateSlowMos();

        this.ResolveTimeScale();
    }

    private void UpdateSlowMos()
    {
        if (this.IsPaused)
        {
            return;
        }

        foreach (var slowMo in this.slowMos)
        {
            slowMo.Update(Time.unscaledDeltaTime);
        }

        this.slowMos.RemoveAll((slowMo) => { return slowMo.IsComplete; });
    }

    private void ResolveTimeScale()
    {
        Time.timeScale = this.ScaledTimeScale;
    }

    private float GetTimeScaleFromSlowMo()
    {
        var result = 1f;
        foreach (var slowMo in this.slowMos)
        {
            var evaluated = slowMo.Evaluate();
            result = Mathf.Min(result, evaluated);
        }

        return result;
    }
}
