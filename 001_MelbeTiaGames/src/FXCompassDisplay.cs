/*
 * An effect that follows a transform and points its Root toward the direction a room-grid compass
 * picks from the current room's cell, hiding its sprite when the compass returns no direction.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class FXCompassDisplay : FX
{
	[Header("FX CompassDisplay")]
	[SerializeField][Tooltip("Sprite renderer to show and hide depending on proximity")]
	private SpriteRenderer spriteRenderer = null;

	private RoomGridBlueprintUtilities.RoomGridCompass followedCompass;
	private Transform followTarget;

	public void SetFollowTarget(Transform target)
    {
		this.followTarget = target;
    }

	public void SetCompass(RoomGridBlueprintUtilities.RoomGridCompass compass)
    {
		this.followedCompass = compass;
    }

	/// <summary>
	/// Runs after the Update phase, so the copied position reflects this frame's movement;
	/// SetCompass and a current room must both be in place before it runs.
	/// </summary>
	private void LateUpdate()
    {
		if (this.followTarget != null)
        {
			this.transform.position = this.followTarget.transform.position;
		}

		// Check if any direction from the current cell contains the relevant wall key, otherwise clear
		var worldCoordinate = LevelManager.Instance.CurrentRoom.WorldCoordinate;
		var bestDirection = this.followedCompass.GetBestDirectionFromCell(worldCoordinate.Coordinate);

		// Only visibility depends on None; the heading is still set from whatever direction was
		// returned.
		this.spriteRenderer.enabled = bestDirection != RoomWalls.None;

		var bestDirectionAsVector = RoomWallsUtilities.GetDirectionForWall(bestDirection);
		this.Root.FaceHeading = Vector2Utilities.GetHeadingFromDirection(new Vector2(bestDirectionAsVector.x, bestDirectionAsVector.y));
	}
}
