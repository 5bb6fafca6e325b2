using UnityEngine;
using MelbeTiaGames.Tools;

/// @brief Drifting cloud particles sized to cover an area.
public class CloudParticles : RBMonoBehaviour
{
    [NotNull]
    [SerializeField]
    private ParticleSystem clouds;

    /// @brief Set up the particle system so clouds cross the whole given area.
    /// @param sizeRect The area the clouds should cover.
    public void InitializeForSize(Rect sizeRect)
    {
        ParticleSystem.MainModule main = clouds.main;
        ParticleSystem.MinMaxCurve startLifetime = main.startLifetime;
        // Lifetime is set so a particle covers the area's width plus one standard room width of
        // tiles at the slowest start speed.
        startLifetime.constant = (sizeRect.width + Room.StandardSize.x * Consts.TileSize.x) / clouds.main.startSpeed.constantMin;
        main.startLifetime = startLifetime;

        // Assumes clouds drift in negative x, so the sign flip gives a positive distance covered
        // over one lifetime.
        float driftDistance = clouds.velocityOverLifetime.x.constantMax * -1f * startLifetime.constant;
        ParticleSystem.ShapeModule shape = clouds.shape;
        // Widened by the drift so clouds spawned off to one side still drift across the whole
        // area's height.
        shape.radius = (sizeRect.height + driftDistance) * 0.5f;

        Vector2 emitterPosition = sizeRect.position + Vector2.up * sizeRect.height * 0.5f;
        clouds.transform.SetPositionAndRotation(
            emitterPosition + new Vector2(0f, -(driftDistance * 0.5f)),
            Quaternion.Euler(new Vector3(0f, 0f, -90f)));
    }

    /// @brief Show or hide the clouds, restarting them when shown.
    public void SetEnabled(bool isEnabled)
    {
        gameObject.SetActive(isEnabled);
        clouds.gameObject.SetActive(isEnabled);
        // Clear then Stop and Play restarts emission from nothing each time the clouds are shown.
        clouds.Clear();
        if (isEnabled)
        {
            clouds.Stop();
            clouds.Play();
        }
    }
}
