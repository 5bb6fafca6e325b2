using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Component that reveal the combatants/enemies when they step into muck.
/// </summary>
public class MuckWatcher : WorldObject
{
	[Header("MuckWatcher")]

	/// <summary>
	/// Combatants to reveal
	/// </summary>
	[SerializeField] private GameObject[] objectsToReveal;

	/// <summary>
	/// FX to use when object reveals
	/// </summary>
	[SerializeField] private FX revealFX;

	/// <summary>
	/// Visibility is rechecked every update, so revealed objects hide again as soon as this watcher
	/// goes back into muck.
	/// </summary>
	protected override void BaseUpdate(float deltaTime)
	{
		if (LevelManager.Instance.HasStartedRunning)
		{
			SurfaceID surface = SurfaceManager.Instance.GetSurfaceBelowPosition(this.Root.TopDownPosition);
			bool isInMuck = surface == SurfaceID.MuckShallow || surface == SurfaceID.MuckDeep;
			foreach (GameObject obj in objectsToReveal)
			{
				if (obj != null)
				{
					// The FX is spawned only on the hidden-to-visible change, not on every frame
					// the object is shown.
					if (!obj.activeSelf && !isInMuck && this.revealFX != null)
					{
						Spawn2D<FX>(this.revealFX,
							new TopDown2DVector(obj.transform.position), -90f);
					}
					obj.SetActive(!isInMuck);
				}
			}
		}
	}
	/// <summary>
	/// Draws a line to each object to reveal, so the links can be seen in the scene view.
	/// </summary>
	private void OnDrawGizmos()
	{
		foreach (GameObject instance in this.objectsToReveal)
		{
			if (instance != null)
			{
				Debug.DrawLine(this.transform.position, instance.transform.position);
			}
		}
	}
}
