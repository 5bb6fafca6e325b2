/*
 * Drives two particle systems, falling raindrops and ground splatter, through setters for wind
 * angle, speed, density, height and on/off state. Speed and density scale the serialized base
 * values, not the current ones, so repeated calls do not compound. The on/off flags are kept apart
 * from the GameObjects' active state: disabling this component switches both systems off, and
 * enabling it again restores whatever the flags say.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Controls the Rain particles.
/// </summary>
public class RainParticles : RBMonoBehaviour
{
    [Header("Setup")]
    [NotNull]
    [SerializeField]
    private ParticleSystem raindropParticleSystem;

    [SerializeField]
    private ParticleSystem rainSplatterParticleSystem;

    [Header("Config")]
    [SerializeField]
    private IntBounds minMaxSpeed;

    [SerializeField]
    private int normalEmission = 90;

    /// <summary>
    /// Both start false, so neither system shows until its setter is called with true.
    /// </summary>
    private bool rainEnabled;
    private bool splatterEnabled;

    public void SetWindAngle(float degreesFromDown)
    {
        // Rotates the splatter system's parent about Z by the given degrees.
        this.rainSplatterParticleSystem.transform.parent.rotation = Quaternion.Euler(
            0f,
            0f,
            degreesFromDown);
    }

    public void SetRainSpeedMultiplier(float multiplier)
    {
        // Particle modules are struct handles and MinMaxCurve is a struct, so the edited curve has
        // to be assigned back to main.startSpeed for the change to take effect.
        ParticleSystem.MainModule main = this.raindropParticleSystem.main;
        ParticleSystem.MinMaxCurve startSpeed = main.startSpeed;
        // With a base range of 10 to 20 and a multiplier of 1.5, raindrops start between 15 and
        // 30.
        startSpeed.constantMin = this.minMaxSpeed.Min * multiplier;
        startSpeed.constantMax = this.minMaxSpeed.Max * multiplier;
        main.startSpeed = startSpeed;
    }

    public void SetRainDensity(float densityMultiplier)
    {
        ParticleSystem.EmissionModule raindropEmission = this.raindropParticleSystem.emission;
        // With the default 90 and a density of 0.5, raindrops are emitted at 45 per second.
        raindropEmission.rateOverTime = this.normalEmission * densityMultiplier;

        ParticleSystem.EmissionModule splatterEmissionModule = this.rainSplatterParticleSystem.emission;
        // The splatter rate is scaled from the same base emission as the raindrops.
        splatterEmissionModule.rateOverTimeMultiplier = this.normalEmission * densityMultiplier;
    }

    public void SetRainHeightOffset(float heightOffset)
    {
        Vector3 position = this.raindropParticleSystem.transform.localPosition;
        // Only the local y changes; x and z are kept.
        position.y = heightOffset;
        this.raindropParticleSystem.transform.localPosition = position;
    }

    public void SetSplatterEnabled(bool enabled)
    {
        this.splatterEnabled = enabled;
        this.RefereshSplatterVisibility();
    }

    public void SetRainEnabled(bool enabled)
    {
        this.rainEnabled = enabled;
        this.RefereshRaindropVisibility();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.RefereshSplatterVisibility();
        this.RefereshRaindropVisibility();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Switches the GameObjects off directly and leaves the flags alone, so OnEnable can bring
        // back the earlier state.
        this.raindropParticleSystem.gameObject.SetActive(false);
        this.rainSplatterParticleSystem.gameObject.SetActive(false);
    }

    private void RefereshSplatterVisibility()
    {
        this.rainSplatterParticleSystem.gameObject.SetActive(this.splatterEnabled);
    }

    private void RefereshRaindropVisibility()
    {
        this.raindropParticleSystem.gameObject.SetActive(this.rainEnabled);
    }
}
