using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// An object that simulates an attraction effect for BaseController2D objects.
/// <para>This will require a Unity Collider2D to be attached, which will define the 'visible area' of the attractor. The collider overlap (or relative) position of the object, and of the attractor, will be considered for attraction force.</para>
/// </summary>
[RequireComponent(typeof(Node))]
[RequireComponent(typeof(Collider2D))]
public class Controller2DAttractor : RBMonoBehaviour
{
	/// <summary>
	/// Gets or sets the strength of the attraction force. Setting this positive will cause an attraction force, setting negative will cause a repulsion force.
	/// </summary>
	/// <value>The strength of the attraction force.</value>
	public float Strength
	{
		get { return strength; }
		set { strength = value; }
	}
	
	public Vector2 AttractionAreaTriggerOffset
	{
		get { return attractionAreaTrigger.offset; }
		set { attractionAreaTrigger.offset = value; }
	}

	[Header("Controller2D Attractor")]
	[SerializeField]
	[Tooltip("")]
	private Node attractionSource;

	[SerializeField]
	[Tooltip("The type of attraction movement.")]
	private AttractionMode attractionMode;

	[SerializeField]
	[MelbeTiaGames.Tools.ConditionalShow("attractionMode", true, (int)AttractionMode.AttractToLine)]
	[Tooltip("The space of the attraction line (World: the line is in world-space. Self: the line is relative to facing.)")]
	private Space attractionLineSpace;

	[SerializeField]
	[MelbeTiaGames.Tools.ConditionalShow("attractionMode", true, (int)AttractionMode.AttractToLine)]
	[Tooltip("The (infinite) line that attracting objects will be attracted to.")]
	private Vector2 attractionLine = Vector2.right;

	[SerializeField]
	[Tooltip("The strength of the attraction force. Set negative to repel.")]
	private float strength;

	[SerializeField]
	[Tooltip("Whether or not to consider the attracting object's mass when calculating attraction.")]
	private bool isObjectMassConsidered;

	[SerializeField]
	[Tooltip("Whether or not to only affect objects that are considered to be on the ground.")]
	private bool onlyAffectGroundedObjects;

	[SerializeField]
	[Tooltip("Whether or not to only affect objects that are *not* considered to be on the ground.")]
	private bool onlyAffectNonGroundedObjects;

	[SerializeField]
	[Tooltip("A list of objects that should ignore attraction from this attractor.")]
	private List<BaseController2D> ignoredObjects;

	private Collider2D attractionAreaTrigger;
	private WorldObject owner;

	public void AddIgnoredObject(BaseController2D ignoredObject)
	{
		if (!ignoredObjects.Contains(ignoredObject)) {
			ignoredObjects.Add(ignoredObject);
		}
	}

	public void RemoveIgnoredObject(BaseController2D ignoredObject)
	{
		ignoredObjects.Remove(ignoredObject);
	}

	public TopDown2DVector CalculateAttractionFor(BaseController2D baseController2d, float timeStep = 1f)
	{
		if (!this.gameObject.activeInHierarchy ||
		    !attractionAreaTrigger.enabled ||
		    ignoredObjects.Contains(baseController2d) ||
		    (onlyAffectGroundedObjects && !baseController2d.IsGrounded) ||
		    (onlyAffectNonGroundedObjects && baseController2d.IsGrounded)) {

			return TopDown2DVector.Zero;
		}

		var rawAttraction = GetVectorToAttractorSource(baseController2d.Root.TopDownPosition);
		// The direction is normalized, so strength sets the magnitude regardless of distance.
		var attraction = rawAttraction.Normalized() * strength * timeStep;

		// A zero or negative mass is skipped so the division never happens.
		if (isObjectMassConsidered && baseController2d.Mass > 0) {
			attraction /= baseController2d.Mass;
		}

		attraction *= baseController2d.AttractorInfluenceScale;

		// Caps the pull at the full distance to the target, so one step cannot overshoot the point
		// or line. For a negative strength the push is left uncapped so it keeps pointing away.
		if (strength > 0 && attraction.WorldSpaceVector.sqrMagnitude > rawAttraction.WorldSpaceVector.sqrMagnitude) {
			attraction = rawAttraction;
		}

		return attraction;
	}

	protected override void Initialize()
	{
		base.Initialize();

		this.CacheAttractionSource();

		attractionAreaTrigger = this.GetExpectedComponent<Collider2D>();
		// The attractor never acts on the controller that owns it.
		owner = attractionAreaTrigger.GetMasterWorldObject();

		if (owner != null) {
			var owningController = owner.GetComponent<BaseController2D>();
			if (owningController != null) {
				this.AddIgnoredObject(owningController);
			}
		}

		// Trigger has to be true in order for it to be usable
		if (!attractionAreaTrigger.isTrigger) {
			attractionAreaTrigger.isTrigger = true;
		}
	}

	private void CacheAttractionSource()
	{
		if (attractionSource == null) {
			this.attractionSource = this.GetExpectedComponent<Node>();
		}
	}

	private TopDown2DVector GetVectorToAttractorSource(TopDown2DVector victimPosition)
	{
		var targetVector = TopDown2DVector.Zero;
		var unadjustedTargetVector = attractionSource.TopDownPosition - victimPosition;

		switch (attractionMode) {
		case AttractionMode.AttractToPoint:
			// In order to get the vector to the attractor, we need to find the vector from
			// the affected object, and then add that vector to the affected object's position
			// in order to get the attractor's position (the target destination.)
			targetVector = unadjustedTargetVector;
			break;
			
		case AttractionMode.AttractToLine:
			Vector2 direction = attractionLine;

			// Convert to world space, as we will be comparing against a vector that is defined in world space.
			if (attractionLineSpace == Space.Self) {
				// Rotates the line by the source's facing, so a Self-space line turns with the
				// source.
				direction = direction.RotateClockwiseByRadians(-attractionSource.FaceHeading * Mathf.Deg2Rad);
			}
			direction.Normalize();
			
			// Project the vector to the attractor onto the perpendicular of the line direction,
			// which gives the shortest vector from the affected object to the line.
			Vector2 adjacentDirection = new Vector2(-direction.y, direction.x);
			targetVector = new TopDown2DVector(adjacentDirection * Vector2.Dot(unadjustedTargetVector.GameSpaceXY, adjacentDirection));

			break;

		case AttractionMode.AttractToFacing:
			// Scaled far out so that, after normalizing, the pull is always toward the facing
			// direction and the distance cap in CalculateAttractionFor does not shrink it.
			targetVector = new TopDown2DVector(attractionSource.FaceDirection) * 10000;
			break;

		default:
			return TopDown2DVector.Zero;
		}

		return targetVector;
	}

	protected override void Reset()
	{
		base.Reset();
		this.CacheAttractionSource();
	}

	/// <summary>
	/// Defines the various modes of attraction available. Each mode will have slightly different functionality.
	/// </summary>
	private enum AttractionMode
	{
		/// <summary>
		/// The object will be attracted toward a specific point, defined by the position of the attractor "Node" component.
		/// </summary>
		AttractToPoint = 0,
		
		/// <summary>
		/// The object will be attracted to a line, rather than a point. The line will be defined by the attractionLine variable,
		/// which can be defined in either world or local (to the object) space.
		/// </summary>
		AttractToLine = 1,
		
		/// <summary>
		/// The object will be pulled toward the "front" of the object (defined as the center, plus an offset in the direction of the FaceDirection).
		/// </summary>
		AttractToFacing = 2
	}
}
