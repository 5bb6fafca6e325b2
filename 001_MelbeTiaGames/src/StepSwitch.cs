/*
 * On/off switch pressed by anything entering or staying in stepTrigger: a press turns it on unless
 * the surface below its root is one of blockingSurfaces, and leaving turns it off only when popsUp
 * is set. Turning on moves the sprite to the pressed sorting layer, hides the shadow and disables
 * every child collider except the trigger's; turning off reverses all three.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using System.Linq;
using Prime31.UtilityKit;
using UnityEngine.Events;

/// <summary>
/// Switch that the hero stands on to turn it on or off. Used for things like spike pacing
/// or turning on a door.
/// </summary>
public class StepSwitch : OnOffSwitch
{
	private enum PressStatus
	{
		Unpressed,
		Pressed
	}

	[Header("Step Switch")]
	[SerializeField]
	[Tooltip("")]
	private Constants.SortingLayersEnum pressedSortingLayer = Constants.SortingLayersEnum.Decals;

	[SerializeField]
	[Tooltip("")]
	private Constants.SortingLayersEnum unpressedSortingLayer = Constants.SortingLayersEnum.GroundCover;

	[SerializeField]
	[Tooltip("")]
	private bool disableInteractOnStart = false;

	[SerializeField]
	[Tooltip("")]
	private bool popsUp = false;

	[SerializeField]
	[Tooltip("")]
	private Trigger stepTrigger;

	[SerializeField]
	[Tooltip("This StepSwitch being under any of these Surfaces will prevent it from being turned on.")]
	private SurfaceID[] blockingSurfaces;

	public void SetPressureDetectEnabled(bool enabled)
	{
		stepTrigger.gameObject.SetActive(enabled);
	}

	protected override void OnEnterOn()
	{
		base.OnEnterOn();
		SetRenderMode(PressStatus.Pressed);
		SetCollidersEnabled(false);
	}

	protected override void OnEnterOff()
	{
		base.OnEnterOff();
		SetRenderMode(PressStatus.Unpressed);
		SetCollidersEnabled(true);
	}

	protected override void Initialize()
	{
		base.Initialize();

		if (stepTrigger != null)
		{
			// Stay is handled like enter, so a user still standing on a switch that was blocked or
			// turned off presses it again on a later stay event.
			stepTrigger.EnterEvent.AddListener(HandleUserEnterOrStay);
			stepTrigger.StayEvent.AddListener(HandleUserEnterOrStay);
			stepTrigger.ExitEvent.AddListener(HandleUserExit);

			// Deactivating the trigger's object stops these events until
			// SetPressureDetectEnabled(true) is called.
			if (disableInteractOnStart)
			{
				this.SetPressureDetectEnabled(false);
			}
		}
	}

	protected void SetCollidersEnabled(bool turnOn)
	{
		var collidersInKids = this.GetComponentsInChildrenPooled<Collider2D>();
		foreach (var collider in collidersInKids)
		{
			// The step trigger's own collider stays enabled so the switch can still be stepped on
			// and off.
			if (collider != stepTrigger.GetComponent<Collider2D>())
			{
				collider.enabled = turnOn;
			}
		}

		// The list comes from a pool, so it is returned here and must not be used afterward.
		ListPool.Free(collidersInKids);
	}

	private void HandleUserEnterOrStay(Collider2D userCollider)
	{
		if (!this.IsOn)
		{
			// Return without turning on if we're blocked by any of the surfaces specified
			bool blockedBySurface = false;
			if ((this.blockingSurfaces != null) && (this.blockingSurfaces.Length > 0))
			{
				var surfaceBelow = Singleton<SurfaceManager>.Instance.GetSurfaceBelowPosition(this.Root.TopDownPosition);
				foreach (var s in this.blockingSurfaces)
				{
					if (surfaceBelow == s)
					{
						blockedBySurface = true;
						break;
					}
				}
			}

			if (!blockedBySurface)
			{
				this.DebugTurnOn();
			}
		}
	}

	private void HandleUserExit(Collider2D userCollider)
	{
		if (this.popsUp)
		{
			this.DebugTurnOff();
		}
	}

	private void SetRenderMode(PressStatus pressStatus)
	{
		var sortingLayer = (pressStatus == PressStatus.Pressed) ? this.pressedSortingLayer : this.unpressedSortingLayer;
		// The enum value is cast straight to sortingLayerID, so its values must equal the
		// project's sorting layer ids.
		this.GetComponentInChildren<SpriteRenderer>().sortingLayerID = (int)sortingLayer;
		this.SetShadowEnabled(pressStatus == PressStatus.Unpressed);
	}
}
