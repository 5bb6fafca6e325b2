/*
 * Drives scene weather. A precipitation config controls a RainParticles object, and the stormier
 * intensities enable periodic lightning, which flashes by bending the master color-grading curve
 * of a per-instance copy of a post-processing profile. OnEnable swaps that copy onto the
 * PostProcessingBehaviour, and OnDisable restores the previous profile and destroys the copy.
 * Update starts one lightning coroutine at a time. The coroutine animates the curve, plays
 * thunder, schedules the next strike and then clears its handle so Update can start another.
 */
using System.Collections;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.PostProcessing;

/// <summary>
/// This component lets us control weather effects on the scene.
/// </summary>
public class WeatherEffect : RBMonoBehaviour
{
    [Header("References")]

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Reference to the post processing behavior that's shown on the camera.")]
    private PostProcessingBehaviour postProcessingBehaviour;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    [Tooltip("Reference to the particles to use as precipitation")]
    private RainParticles precipitationParticles;

    [Header("Config")]
    [SerializeField]
    private PostProcessingProfile sourcePostProcessingProfile;

    /// <summary>
    /// Applied by RefreshParticlesForCurrentPrecipitationMode on enable and whenever the
    /// PrecipitationMode property is set.
    /// </summary>
    [SerializeField]
    private PrecipitationConfig precipitationMode;

    [Header("Lightning Configuration")]
    [SerializeField]
    [Tooltip("List of intensity curves to randomly use each time lightning strikes.")]
    private List<Curve> lightningCurves;

    [SerializeField]
    [Tooltip("Range for lifetime of each lighting strike.")]
    private FloatBounds lifetimeRange;

    [SerializeField]
    [ReadOnly]
    [Tooltip("Range for curve tangents to use for luminosity in the color grade settings. Exposed to editor for fast tweaking only.")]
    private FloatBounds curveTangentRange;

    [SerializeField]
    [Tooltip("Range for delays between each lightning strike.")]
    private FloatBounds delayRange;

    [SerializeField]
    [Tooltip("SoundEffect to play when lightning occurs.")]
    private SoundEffect thunderSFX;

    /// <summary>
    /// A flat 0.2 curve, created in Reset or lazily in Update.
    /// </summary>
    private AnimationCurve defaultCurve;

    private PostProcessingProfile runtimePostProcessingProfile;
    /// <summary>
    /// The profile the behaviour had before OnEnable; OnDisable puts it back.
    /// </summary>
    private PostProcessingProfile oldPostProcessingProfile;
    /// <summary>
    /// Set only by SetIntensity: false for Drizzle, true for Downpour and Hurricane.
    /// </summary>
    private bool isLightningEnabled;
    /// <summary>
    /// The Time.timeSinceLevelLoad after which Update may start the next strike; zeroed on enable
    /// so a strike can start at once.
    /// </summary>
    private float timeForNextLightning = 0f;
    /// <summary>
    /// Non-null while a strike runs; Update starts no new strike until it is cleared.
    /// </summary>
    private Coroutine currentLightningCoroutine;

    public PrecipitationConfig PrecipitationMode
    {
        get
        {
            return this.precipitationMode;
        }

        // Setting the mode reapplies the particles immediately, which also stops any strike in
        // progress.
        set
        {
            this.precipitationMode = value;
            this.RefreshParticlesForCurrentPrecipitationMode();
        }
    }

    /// <summary>
    /// Falls back to a component on this GameObject when the serialized reference is missing.
    /// </summary>
    private PostProcessingBehaviour PostProcessingBehaviour
    {
        get
        {
            if (this.postProcessingBehaviour == null)
            {
                this.postProcessingBehaviour = GetComponent<PostProcessingBehaviour>();
            }

            return this.postProcessingBehaviour;
        }
    }

    /// <summary>
    /// Starts the given curve at once and cancels a running strike without resetting the grading or
    /// rescheduling; the new coroutine does both when it ends.
    /// </summary>
    public void DoLightning(Curve lightningCurve)
    {
        // Running lightning already, stop it and start next lightning.
        if (this.currentLightningCoroutine != null)
        {
            StopCoroutine(this.currentLightningCoroutine);
            this.currentLightningCoroutine = null;
        }

        this.currentLightningCoroutine = StartCoroutine(this.DoLightningOverTime(lightningCurve.Data));
    }

    protected override void OnEnable()
    {
        this.timeForNextLightning = 0f;

        // Want to avoid changing the default asset, so we instantiate a new profile.
        this.runtimePostProcessingProfile = Instantiate(this.sourcePostProcessingProfile);
        // Reading through the property fills the field if it was empty, and the next line relies
        // on that.
        this.oldPostProcessingProfile = this.PostProcessingBehaviour.profile;
        this.postProcessingBehaviour.profile = this.runtimePostProcessingProfile;
        if (this.precipitationParticles != null)
        {
            this.precipitationParticles.gameObject.SetActive(true);
        }

        this.RefreshParticlesForCurrentPrecipitationMode();
    }

    /// <summary>
    /// Stops any strike, puts back the saved profile and destroys the copy made in OnEnable.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        if (this.currentLightningCoroutine != null)
        {
            StopCoroutine(this.currentLightningCoroutine);
            this.currentLightningCoroutine = null;
        }

        if (this.PostProcessingBehaviour != null)
        {
            this.PostProcessingBehaviour.profile = this.oldPostProcessingProfile;
        }

        Destroy(this.runtimePostProcessingProfile);
        this.runtimePostProcessingProfile = null;
        if (this.precipitationParticles != null && this.precipitationParticles.gameObject != null)
        {
            this.precipitationParticles.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Editor defaults: a strike lasts 0.6 to 1.5 times its curve lifetime, tangents span 0.15 to
    /// 16, and strikes are spaced 1 to 6 seconds apart.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        this.defaultCurve = AnimationCurve.Linear(0f, (0.2f), 1f, (0.2f));

        this.lifetimeRange = new FloatBounds(0.6f, 1.5f);
        this.curveTangentRange = new FloatBounds(0.15f, 16f);
        this.delayRange = new FloatBounds(1f, 6f);
    }

    [System.Serializable]
    public struct PrecipitationConfig
    {
        [SerializeField]
        private bool splatterEnabled;

        [SerializeField]
        private bool dropletsEnabled;

        [SerializeField]
        private RainIntensity intensity;

        public bool SplatterEnabled
        {
            get
            {
                return this.splatterEnabled;
            }

            set
            {
                this.splatterEnabled = value;
            }
        }

        public bool DropletsEnabled
        {
            get
            {
                return this.dropletsEnabled;
            }

            set
            {
                this.dropletsEnabled = value;
            }
        }

        public RainIntensity Intensity
        {
            get
            {
                return this.intensity;
            }

            set
            {
                this.intensity = value;
            }
        }

        public enum RainIntensity
        {
            Drizzle,
            Downpour,
            Hurricane,
        }
    }

    /// <summary>
    /// A strike starts only when lightning is enabled, none is running and the scheduled time has
    /// passed; it uses a random entry of lightningCurves or the default curve.
    /// </summary>
    private void Update()
    {
        if (this.isLightningEnabled && this.currentLightningCoroutine == null && Time.timeSinceLevelLoad > this.timeForNextLightning)
        {
            AnimationCurve curveToUse;
            if (this.lightningCurves.Count > 0)
            {
                curveToUse = this.lightningCurves.GetRandomElement().Data;
            }
            else
            {
                if (this.defaultCurve == null)
                {
                    this.defaultCurve = AnimationCurve.Linear(0f, (0.2f), 1f, (0.2f));
                }

                curveToUse = this.defaultCurve;
            }

            this.currentLightningCoroutine = StartCoroutine(this.DoLightningOverTime(curveToUse));
        }
    }

    private void RefreshParticlesForCurrentPrecipitationMode()
    {
        // Starting from everything off also stops a running strike and resets the grading curve.
        this.TurnOffAllEffects();

        this.precipitationParticles.SetSplatterEnabled(this.precipitationMode.SplatterEnabled);
        this.precipitationParticles.SetRainEnabled(this.precipitationMode.DropletsEnabled);
        // The particle object stays active only when droplets are on, so with splatter alone the
        // flag is set but the object is left inactive.
        this.precipitationParticles.gameObject.SetActive(this.precipitationMode.DropletsEnabled);

        // Modify intensity settings.
        this.SetIntensity(this.precipitationMode.Intensity);
    }

    private void TurnOffAllEffects()
    {
        this.precipitationParticles.SetRainEnabled(false);
        this.precipitationParticles.SetSplatterEnabled(false);
        this.precipitationParticles.gameObject.SetActive(false);

        if (this.currentLightningCoroutine != null)
        {
            StopCoroutine(this.currentLightningCoroutine);
            this.currentLightningCoroutine = null;
            this.SetColorGradingCurve(this.curveTangentRange.Min);
        }
    }

    private void SetIntensity(PrecipitationConfig.RainIntensity intensity)
    {
        // These starting values remain only for an intensity outside the three cases below.
        float windAngle = -45f;
        float speedMultiplier = 1f;
        float density = 1f;
        float height = 405f;
        switch (intensity)
        {
            case PrecipitationConfig.RainIntensity.Drizzle:

                windAngle = -20;
                speedMultiplier = 0.5f;
                density = 0.5f;
                height = 205;
                break;
            case PrecipitationConfig.RainIntensity.Downpour:

                windAngle = -35;
                speedMultiplier = 1;
                density = 1f;
                height = 405;
                break;
            case PrecipitationConfig.RainIntensity.Hurricane:

                windAngle = -60;
                speedMultiplier = 2;
                density = 1.5f;
                height = 405;
                break;
        }

        this.precipitationParticles.SetWindAngle(windAngle);
        this.precipitationParticles.SetRainSpeedMultiplier(speedMultiplier);
        this.precipitationParticles.SetRainDensity(density);
        this.precipitationParticles.SetRainHeightOffset(height);
        
        // Stormy weather to allow lightning
        this.isLightningEnabled = intensity != PrecipitationConfig.RainIntensity.Drizzle;
    }

    /// <summary>
    /// Strike length is a random lifetimeRange factor times the curve's lifetime, and elapsed time
    /// is mapped back onto the curve's own timeline. For example, with curve lifetime 1 and factor
    /// 1.2 the strike lasts 1.2 s; at 0.6 s the curve is sampled at 0.5, and with the flat 0.2
    /// default and a range of 0.15 to 16 the tangent is 0.2 × 15.85 + 0.15 = 3.32.
    /// </summary>
    private IEnumerator DoLightningOverTime(AnimationCurve currentCurve)
    {
        // Play thunder after a delay.
        bool playedSound = false;
        const float THUNDER_DELAY = 0.2f;

        float thunderLerpTime = this.lifetimeRange.GetRandomValueWithinBounds() * currentCurve.GetLifetime();
        float elapsedTime = 0f;
        while (elapsedTime < thunderLerpTime)
        {
            // Thunder plays once, on the first frame after 0.2 seconds, and only if a sound is
            // assigned, so a strike shorter than that stays silent.
            if (!playedSound && elapsedTime > THUNDER_DELAY && this.thunderSFX != null)
            {
                SoundManager.Instance.PlaySound2D(this.thunderSFX);
                playedSound = true;
            }

            // Set height value between 0 and 1
            float offsetHeight = elapsedTime / thunderLerpTime * currentCurve.GetLifetime();

            float curveHeightValue = currentCurve.Evaluate(offsetHeight); // it's 0 to 1
            curveHeightValue *= this.curveTangentRange.Max - this.curveTangentRange.Min;
            curveHeightValue += this.curveTangentRange.Min;
            this.SetColorGradingCurve(curveHeightValue);

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Returns the grading to rest and schedules the next strike a random delayRange later,
        // before clearing the handle that Update waits on.
        this.SetColorGradingCurve(this.curveTangentRange.Min);
        this.timeForNextLightning = Time.timeSinceLevelLoad + this.delayRange.GetRandomValueWithinBounds();

        this.currentLightningCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// Only the first key's out tangent changes. AnimationCurve.keys returns a copy, so the edited
    /// array is assigned back, and each enclosing value is reassigned in turn up to the behaviour's
    /// profile, which OnEnable set to the runtime copy.
    /// </summary>
    private void SetColorGradingCurve(float endValue)
    {
        // Post Processing is really annoying about modifying values in between frames.
        // Must get settings, set the values, then overwrite the current settings with the new lerped settings.
        var settings = this.runtimePostProcessingProfile.colorGrading.settings;
        var curves = settings.curves;
        var curve = curves.master.curve;
        var keys = curve.keys;

        // End tangent at the lightning brightest point, then flat again, and back down.
        keys[0].outTangent = endValue;

        curve.keys = keys;
        curves.master.curve = curve;
        settings.curves = curves;

        this.PostProcessingBehaviour.profile.colorGrading.settings = settings;
    }
}
