using UnityEngine;

/// <summary>
/// Plays after a town building is unlocked: the camera pans to the building, holds, and the
/// cinematic ends.
/// </summary>
public class UpgradeTownBuildingCinematic : CinematicManager
{
    [Header("Upgrade Town Building Cinematic")]
    [SerializeField]
    [Tooltip("Where the camera looks while the building is shown.")]
    private Transform buildingCameraTarget;

    [SerializeField]
    private float panDuration = 1f;

    [SerializeField]
    private float holdDuration = 2f;

    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(this.panDuration + this.holdDuration);
        this.AddCinematicEvent(0f, this.PanToBuilding);
    }

    private void PanToBuilding()
    {
        if (this.buildingCameraTarget != null)
        {
            this.MoveCameraToPosition(this.buildingCameraTarget.position, this.panDuration);
        }
    }
}
