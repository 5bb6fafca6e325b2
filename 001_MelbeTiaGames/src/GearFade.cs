using System;
using DG.Tweening;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// The full-screen gear wipe of door and level transitions and of the hero's death: fading in
/// covers the screen, fading out uncovers it.
/// </summary>
public class GearFade : Singleton<GearFade>
{
    [NotNull]
    [SerializeField]
    [Tooltip("The full-screen gear graphic; its alpha follows how much of the screen is covered.")]
    private CanvasGroup canvasGroup;

    [SerializeField]
    [Tooltip("Seconds a fade takes when the caller gives no duration.")]
    private float defaultDuration = 0.5f;

    private Tweener fadeTween;

    /// <summary>
    /// How much of the screen is covered, from 0 (clear) to 1 (covered).
    /// </summary>
    public float Coverage { get; private set; }

    /// <summary>
    /// Covers the screen in the default time, then calls <paramref name="onComplete"/>.
    /// </summary>
    public void FadeIn(Action onComplete)
    {
        this.FadeIn(this.defaultDuration, 0f, onComplete, false);
    }

    /// <summary>
    /// Covers the screen over <paramref name="duration"/> seconds after
    /// <paramref name="delay"/>, then calls <paramref name="onComplete"/>; with
    /// <paramref name="ignoreTimeScale"/> the fade runs in real time (as during the death slow
    /// motion).
    /// </summary>
    public void FadeIn(float duration, float delay, Action onComplete, bool ignoreTimeScale)
    {
        this.Fade(1f, duration, delay, onComplete, ignoreTimeScale);
    }

    /// <summary>
    /// Uncovers the screen in the default time, then calls <paramref name="onComplete"/>.
    /// </summary>
    public void FadeOut(Action onComplete = null)
    {
        this.Fade(0f, this.defaultDuration, 0f, onComplete, false);
    }

    /// <summary>
    /// Holds the running fade where it is, or lets it go on.
    /// </summary>
    public void SetPaused(bool paused)
    {
        if (this.fadeTween == null)
        {
            return;
        }

        if (paused)
        {
            this.fadeTween.Pause();
        }
        else
        {
            this.fadeTween.Play();
        }
    }

    private void Fade(float coverage, float duration, float delay, Action onComplete, bool ignoreTimeScale)
    {
        this.fadeTween?.Kill();
        this.fadeTween = DOTween.To(() => this.Coverage, this.SetCoverage, coverage, duration)
            .SetDelay(delay)
            .SetUpdate(ignoreTimeScale)
            .OnComplete(() =>
            {
                this.fadeTween = null;
                onComplete?.Invoke();
            });
    }

    private void SetCoverage(float coverage)
    {
        this.Coverage = coverage;
        this.canvasGroup.alpha = coverage;
    }
}
