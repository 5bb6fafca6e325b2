using BitStrap;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

/// <summary>
/// Component that parallaxes this object
/// </summary>
public class ParallaxObject : RBMonoBehaviour
{
	[SerializeField]
	private Transform optionalReferencePoint;

	/// <summary>
	/// The scalar for parallaxing
	/// </summary>
	[SerializeField]
	private float parallaxFactor;

	/// <summary>
	/// Gets or sets amount to parallax
	/// </summary>
	public float ParallaxFactor
	{
		get
		{
			return this.parallaxFactor;
		}

		set
		{
			this.parallaxFactor = value;
		}
	}

	/// <summary>
	/// Flag for whether or not we've callibrated our parallax to the camera
	/// </summary>
	private bool hasCallibrated;

	private Vector3 placedPosition;
	private Vector3 cameraOffset;
	private Vector3 startPosition;
	private Vector3 cameraStartPosition;

	[Button]
	public void Recallibrate()
	{
		// Without a reference point, the camera start comes from the ProCamera2D singleton. If
		// looking it up throws a UnityException, calibration is skipped and retried next
		// LateUpdate.
		if (this.optionalReferencePoint == null)
		{
			try
			{
				ProCamera2D camera = ProCamera2D.Instance;
				this.cameraStartPosition = camera.transform.position;
			}
			catch (UnityException)
			{
				return;
			}
		}
		else
		{
			this.cameraStartPosition = this.optionalReferencePoint.position;
		}

		// The object is restored to its placed position first, so recalibrating does not compound
		// earlier parallax shifts.
		this.transform.position = this.placedPosition;
		this.cameraOffset = Vector3.zero;
		this.startPosition = this.transform.position;
		this.hasCallibrated = true;
	}

	/// <summary>
	/// Initializes the parallax.
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		this.hasCallibrated = false;
		this.placedPosition = this.transform.position;
	}

	private void LateUpdate()
	{
		if (!this.hasCallibrated)
		{
			// Calibration is delayed to the first LateUpdate so the camera exists by then.
			this.Recallibrate();
		}

		// This always uses the camera, even when a reference point was used to calibrate.
		ProCamera2D camera = ProCamera2D.Instance;

		// Parallax our position
		this.cameraOffset = this.cameraStartPosition - camera.transform.position;
		// For example, with a factor of 0.5, a camera that moves 10 units right shifts this object
		// 5 units left of its start.
		this.transform.position = this.startPosition + this.cameraOffset * this.parallaxFactor;
	}
}
