using UnityEngine;

/// <summary>
/// A simple implementation of a BaseController2D. This script records how far the object moved during each fixed update.
/// </summary>
/// <seealso cref="BaseController2D"/>
public class PlatformController2D : BaseController2D
{
	[Header("Platform Controller")]
	private TopDown2DVector lastFramePosition;
	private TopDown2DVector mostRecentDisplacement;

	public TopDown2DVector MostRecentDisplacement
	{
		get
		{
			return mostRecentDisplacement;
		}
	}

	protected override void Initialize()
	{
		base.Initialize();
		lastFramePosition = TopDown2DVector.Zero;
		mostRecentDisplacement = TopDown2DVector.Zero;
	}

	protected override void FixedUpdate()
	{
		// Sampled before base.FixedUpdate moves the platform, so the difference covers exactly
		// this step's motion.
		lastFramePosition = this.Root.TopDownPosition;

		base.FixedUpdate();

		mostRecentDisplacement = this.Root.TopDownPosition - lastFramePosition;
	}
}
