using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// The BipedController2D is a base MonoBehaviour for all 'biped' controllers. It has much more functionality than the BaseController2D, but what is
/// mostly missing is any capacity to interact with input. Player or NPC, this controller will need to be fed state by some other script, from which
/// it can execute appropriate actions.
/// </summary>
/// <seealso cref="BaseController2D"/>
public class BipedController2D : BaseController2D
{
	[Header("Biped Controller")]
	[SerializeField]
	[Tooltip("The configuration for how this biped moves")]
	private Config configBiped2d;

	/// <summary>
	/// Fraction of the configured move speed actually applied; copied from DesiredBiped2d.MoveScale
	/// each fixed step, then forced to 1 while a forced motion curve runs.
	/// </summary>
	private float moveScale;
	private List<AdditionalMovement> additionalMovements;
	/// <summary>
	/// Velocity this controller itself added to the rigidbody last step. It is subtracted back out
	/// before recomputing, so velocity from collisions and pushes can be separated from self-driven
	/// velocity.
	/// </summary>
	private Vector2 cachedDrivingVelocity;
	/// <summary>
	/// Sum of additional movements added last step; removed again next step so a platform's
	/// velocity is never accumulated twice.
	/// </summary>
	private Vector2 cachedAdditionalVelocity;
	private Vector2 cachedSurfaceVelocity;
	/// <summary>
	/// Velocity changes from ApplyForce, held until the next fixed step and then added exactly
	/// once.
	/// </summary>
	private Vector2 queuedForceVelocity;
	private SurfaceUser surfaceUser;
	private DesiredBiped desiredBiped2d = new DesiredBiped();

	/// <summary>
	/// Gets the current movement configuration. This will define properties like movement speed.
	/// </summary>
	/// <value>The config.</value>
	public Config ConfigBiped2d
	{
		get
		{
			return this.configBiped2d;
		}
	}

	/// <summary>
	/// Gets parameters that describe what this biped *should* do on a frame-by-frame basis. This will be mostly a mirror 
	/// of user input/state, though could be different if a power-up causes uncontrollable movement or orientation.
	/// </summary>
	/// <value>The desired biped2d.</value>
	public DesiredBiped DesiredBiped2d
	{
		get
		{
			return this.desiredBiped2d;
		}
	}

	/// <summary>
	/// Gets a value relating to the modifyer of movement speed. This will most likely always be 1 or 0 for a player, as this
	/// attribute is used by a sister script (PlayerController) to represent a player pressing the 'move' button.
	/// </summary>
	/// <value>The move scale.</value>
	public float MoveScale
	{
		get
		{
			return this.moveScale;
		}
		
		private set
		{
			moveScale = value;
		}
	}
	
	/// <summary>
	/// Gets the velocity that this 'biped' thinks it is moving.
	/// </summary>
	/// <value>The velocity.</value>
	public override Vector3 Velocity
	{
		get
		{
			// X and Y come from the rigidbody, so this reflects what physics actually did after
			// collisions; Z keeps the base value.
			return new Vector3(RigidBody2d.velocity.x, RigidBody2d.velocity.y, base.Velocity.z);
		}
	}
	
	/// <summary>
	/// Raised at the end of every fixed controller step, after movement and facing have been
	/// updated for that step.
	/// </summary>
	public event Action PostMovementFixedUpdate;
	
	/// <summary>
	/// Overrides the SnapToPosition method from the BaseController2D, to instead give this biped-specific args.
	/// </summary>
	/// <param name="position">The position to snap to, in game-space.</param>
	public override void SnapToPosition(TopDown2DVector position)
	{
		base.SnapToPosition(position);
		
		// Clear all remembered velocity from the previous position
		ClearDrivingVelocity();
		// Zeroing the rigidbody after ClearDrivingVelocity drops every remaining component,
		// including velocity from collisions.
		RigidBody2d.velocity = Vector3.zero;
		// A force queued before the snap would otherwise push the character away from the new
		// position on the next step.
		this.queuedForceVelocity = Vector2.zero;
		this.cachedAdditionalVelocity = Vector2.zero;
		this.cachedSurfaceVelocity = Vector2.zero;
	}

	/// <summary>
	/// Applies the force.
	/// </summary>
	/// <param name="force">Force.</param>
	public void ApplyForce(Vector2 force)
	{
		// Converted to a velocity change, so the same force moves a heavier biped less. Several
		// calls in one step add together.
		this.queuedForceVelocity += force / Mass;
	}
	
	/// <summary>
	/// Sets an additional movement to this character. This will be combined with the normal movement of the character, as well as all other additional movements.
	/// This is usually used to affix another object $this character's position, such as a moving platform. The object attempting to add additional movement
	/// should update the velocity every frame.
	/// </summary>
	/// <param name="id">The identifier of the additional movement to add, update or remove.</param>
	/// <param name="velocity">The velocity of the additional movement. A zero velocity removes it.</param>
	public void SetAdditionalMovement(string id, Vector2 velocity)
	{
		// IDs are matched by value; only the first entry with a given ID is updated or removed.
		for (int index = 0; index < additionalMovements.Count; index++) {
			if (additionalMovements[index].ID == id) {
				// Setting zero for an existing ID removes it, so the list holds only non-zero
				// movements.
				if (velocity == Vector2.zero) {
					additionalMovements.RemoveAt(index);
					return;
				}
				
				additionalMovements[index].Velocity = velocity;
				return;
			}
		}
		
		// Add a new one
		if (velocity != Vector2.zero) {
			additionalMovements.Add(new AdditionalMovement(id, velocity));
		}
	}
	
	/// <summary>
	/// Modifies the current 'face' direction of this character to point toward newFaceDirection.
	/// </summary>
	/// <param name="newFaceDirection">New face direction.</param>
	public void SnapFaceDirection(Vector2 newFaceDirection)
	{
		this.Root.FaceHeading = Vector2Utilities.GetHeadingFromDirection(newFaceDirection);
		this.DesiredBiped2d.FaceDirection = newFaceDirection;
	}

	/// <summary>
	/// Modifies the current 'move' direction of this character to be newMoveDirection.
	/// </summary>
	/// <param name="newMoveDirection">New move direction.</param>
	public void SnapMoveDirection(Vector2 newMoveDirection)
	{
		this.MoveDirection = newMoveDirection;
		this.DesiredBiped2d.MoveDirection = newMoveDirection;
	}

	/// <summary>
	/// Clears the driving velocity from the RB2D, and from the remembered value.
	/// </summary>
	public void ClearDrivingVelocity()
	{
		// Only the part this controller added is removed; velocity from collisions, forces and
		// additional movements stays on the rigidbody.
		RigidBody2d.velocity -= cachedDrivingVelocity;
		this.cachedDrivingVelocity = Vector2.zero;
	}
	
	protected override void Initialize()
	{
		base.Initialize();

		additionalMovements = new List<AdditionalMovement>();

		// We want to be able to set the velocity AND have physics, so we need to set isKinematic 
		// so that physics gets applied AND it's safe to set velocity.
		RigidBody2d.isKinematic = false;
	}

	protected override void LateInitialize()
	{
		base.LateInitialize();

		// Cache surface user, because GetComponent can be slow.
		surfaceUser = GetComponent<SurfaceUser>();

		// A zero desired direction means unset; fall back to the current facing so the biped does
		// not turn on its first frame.
		if (DesiredBiped2d.FaceDirection == Vector2.zero) {
			DesiredBiped2d.FaceDirection = Root.FaceDirection;
		}
		
		if (DesiredBiped2d.MoveDirection == Vector2.zero) {
			DesiredBiped2d.MoveDirection = Root.FaceDirection;
		}
		
		// Snaps the facing immediately instead of rotating toward it from whatever heading Root
		// started with.
		SnapFaceDirection(DesiredBiped2d.FaceDirection);
		this.MoveScale = DesiredBiped2d.MoveScale;
	}

	/// <summary>
	/// Runs the base lerping update, then updates the facing toward the desired face direction.
	/// </summary>
	protected override void UpdateLerping()
	{
		base.UpdateLerping();

		// Facing is also updated during lerping, so turning still advances on steps when
		// UpdateMovement does not run.
		this.UpdateFacing();
	}

	protected override void FixedControllerUpdate()
	{
		this.UpdateMovement();
		this.UpdateFacing();

		// Subscribers see the velocity and MoveDirection already written for this step.
		this.PostMovementFixedUpdate?.Invoke();
	}

	protected override void OnDrawGizmosSelected()
	{
		Vector3 currentPosition = this.transform.position;
		
		// Accel
		Vector3 desiredMoveDirection = currentPosition + (Vector3)this.DesiredBiped2d.MoveDirection * 30f;
		Debug.DrawLine(currentPosition, desiredMoveDirection, Color.green * Color.grey);
		
		Vector3 actualMoveDirection = currentPosition + (Vector3)this.MoveDirection * 25f;
		Debug.DrawLine(currentPosition, actualMoveDirection, Color.green);
		
		Vector3 faceDirection = currentPosition + (Vector3)DesiredBiped2d.FaceDirection * 20f;
		Debug.DrawLine(currentPosition, faceDirection, Color.cyan * Color.grey);
	}

	private static void FixNotNormalizedVectors(ref Vector2 direction)
	{
		// fix values that probably didn't get normalized...
		if (!direction.IsNormalized()) {
			// Get rid of zero vector, and normalize others
			if (direction == Vector2.zero) {
				// A zero direction cannot be normalized, so it becomes down instead of staying
				// zero. A zero from a setter therefore never reaches the stored field.
				direction = Vector2.down;
			} else {
				direction.Normalize();
			}
		}
	}

	/// <summary>
	/// Updates at a fixed rate, called from FixedControllerUpdate.
	/// 
	/// This updates the movement of the biped, accelerating the driving velocity toward the desired velocity, scaled by the
	/// current surface, motion curve, queued forces and additional movements.
	/// </summary>
	private void UpdateMovement()
	{
		var tileAccelScalar = 1f;
		var tileMoveScalar = 1f;
		// Surface friction and movement scalars apply only while grounded; in the air both stay at
		// 1.
		if (IsGrounded) {
			// Handle occasions where the surface user is temporarily not allowing surface user
			if (surfaceUser == null || !surfaceUser.GetSurfaceOverrideData(CurrentSurfaceID).IgnoreSurface) {
				tileAccelScalar = SurfaceManager.Instance.GetSurfaceData(CurrentSurfaceID).FrictionScalar;
				tileMoveScalar = SurfaceManager.Instance.GetSurfaceData(CurrentSurfaceID).MovementScalar;
			}
		}
		
		MoveScale = DesiredBiped2d.MoveScale;
		
		// With no motion curve the target speed is 0, so the biped only decelerates toward rest.
		var moveSpeed = 0f;
		var moveAccel = ConfigBiped2d.MoveAcceleration;
		if (MotionCurve != null) {
			moveSpeed = ConfigBiped2d.MoveSpeed * GetCurrentMotionCurveValue();
			if (IsMotionCurveForced) {
				MoveScale = 1f;
			}
			
			if (IsMotionCurveIgnoringAccel) {
				// Removes the acceleration clamp, so the driving velocity reaches the curve's
				// speed in a single step.
				moveAccel = float.MaxValue;
			}
			
			// A curve needs a direction to drive along; with none set, the biped moves the way it
			// faces.
			if (DesiredBiped2d.MoveDirection == Vector2.zero) {
				DesiredBiped2d.MoveDirection = DesiredBiped2d.FaceDirection;
			}
		}
		
		// What is left after removing last step's own contributions, for example collision and
		// leftover force velocity. Example: rigidbody (5,0), driving (4,0), additional (1,0)
		// leaves (0,0).
		Vector2 modifiedCurrentVelocity = RigidBody2d.velocity - cachedDrivingVelocity - cachedAdditionalVelocity - cachedSurfaceVelocity;
		
		// fall
		if (!IsFalling) {
			// slow down / counter current horizontal traveling
			Vector2 frictionDelta = Vector2.ClampMagnitude(-modifiedCurrentVelocity,
				ConfigBiped2d.MoveAcceleration * tileAccelScalar);
			modifiedCurrentVelocity += frictionDelta;
		}
		
		// Added after friction, so a push survives at full strength for the step it arrives in.
		if (this.queuedForceVelocity != Vector2.zero) {
			modifiedCurrentVelocity += this.queuedForceVelocity;
			this.queuedForceVelocity = Vector2.zero;
		}
		
		// Target driving velocity minus current driving velocity, limited to accel times friction.
		// Example: target (100,0), current (0,0), accel 15 gives (15,0) this step, reaching 100
		// after 7 steps.
		Vector2 accelVector = Vector2.ClampMagnitude(DesiredBiped2d.MoveDirection * moveSpeed * MoveScale * tileMoveScalar - cachedDrivingVelocity,
			moveAccel * tileAccelScalar);
		
		Vector2 newDriveVelocity = cachedDrivingVelocity + accelVector;
		
		Vector2 aggregatedAdditionalMovements = AggregateAdditionalMovements();
		// Always zero here, but it is still cached and subtracted next step, keeping the
		// bookkeeping symmetric.
		Vector2 aggregatedSurfaceVelocity = Vector2.zero;

		// MaximumMoveSpeed limits the whole sum, including pushes and platform motion, not just
		// driving velocity.
		Vector2 actualVelocity = Vector2.ClampMagnitude(newDriveVelocity + aggregatedAdditionalMovements + aggregatedSurfaceVelocity + modifiedCurrentVelocity, ConfigBiped2d.MaximumMoveSpeed);
		RigidBody2d.velocity = actualVelocity;
		
		// While not driving, the desired direction is kept so MoveDirection never becomes zero.
		if (newDriveVelocity == Vector2.zero) {
			MoveDirection = DesiredBiped2d.MoveDirection;
		} else {
			MoveDirection = newDriveVelocity.normalized;
		}
		
		// These caches must match what was written to the rigidbody this step, because the next
		// step subtracts them back out.
		cachedDrivingVelocity = newDriveVelocity;
		cachedAdditionalVelocity = aggregatedAdditionalMovements;
		cachedSurfaceVelocity = aggregatedSurfaceVelocity;
	}

	/// <summary>
	/// Updates the facing. With the move interpolation, this one is a simple 'rotate toward a given value', so we will never overshoot the mark. In order to 
	/// give character to moving action, we dampen the 'snap' effect of the even rotation to give us a smooth flow.
	/// </summary>
	private void UpdateFacing()
	{
		var targetFaceHeading = Vector2Utilities.GetHeadingFromDirection(DesiredBiped2d.FaceDirection);
		
		// Each step closes (1 - damping) of the remaining angle along the shortest way round. With
		// the default damping of 0.85, turning 90 degrees moves 13.5 this step, so the angle
		// shrinks toward the target and never overshoots.
		var deltaAngle = Mathf.DeltaAngle(Root.UnroundedFaceHeading, targetFaceHeading) * (1f - ConfigBiped2d.FaceRotationDamping);
		Root.FaceHeading = Root.UnroundedFaceHeading + deltaAngle;
	}
	
	private Vector2 AggregateAdditionalMovements()
	{
		Vector2 movementAggregate = Vector2.zero;
		for (int index = 0; index < additionalMovements.Count; index++) {
			movementAggregate += additionalMovements[index].Velocity;
		}
		
		return movementAggregate;
	}

	/// <summary>
	/// Defines the current status of a player's desired movements (should be calculated by separate scripts, but set here.)
	/// </summary>
	public class DesiredBiped
	{
		private float moveScale;
		private Vector2 moveDirection;
		private Vector2 faceDirection;

		#region Movement
		/// <summary>
		/// Gets or sets the move scale. This defines if the character holds movement inputs (1) or not (0).
		/// </summary>
		/// <value>The move scale.</value>
		public float MoveScale
		{
			get
			{
				return this.moveScale;
			}
			set
			{
				this.moveScale = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the move direction. This defines what direction the Player toward which the player should attempt
		/// to accelerate in game space (XY plane).
		/// </summary>
		/// <value>The move direction.</value>
		public Vector2 MoveDirection
		{
			get
			{
				return this.moveDirection;
			}
			set
			{
				// Both setters normalize, and replace zero with down, so readers always get a unit
				// vector. The constructor writes the fields directly, so zero remains possible
				// until the first set.
				FixNotNormalizedVectors(ref value);

				this.moveDirection = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the face direction. This defines what direction the player must face.
		/// </summary>
		/// <value>The face direction.</value>
		public Vector2 FaceDirection
		{
			get
			{
				return this.faceDirection;
			}
			set
			{
				FixNotNormalizedVectors(ref value);

				this.faceDirection = value;
			}
		}
		#endregion
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BipedController2D+DesiredBiped"/> class.
		/// </summary>
		public DesiredBiped()
		{
			this.MoveScale = 0f;
			this.moveDirection = Vector2.zero;
			this.faceDirection = Vector2.zero;
		}
	}
	
	/// <summary>
	/// A Config for storing the movement-related configuration that is likely to tweak with gameplay and balancing.
	/// </summary>
	[Serializable]
	public class Config
	{
		[SerializeField]
		[Tooltip("The normal movement speed of this biped.")]
		private float moveSpeed;

		[SerializeField]
		[Tooltip("The maximum possible movement speed of this biped (terminal speed).")]
		private float maximumMoveSpeed;

		[SerializeField]
		[Tooltip("Acceleration applied to changes in movement.")]
		private float moveAcceleration;

		[SerializeField]
		[Tooltip("Damping to be applied to changes in face direction.")]
		private float faceRotationDamping;

		#region Move Settings / Behavior
		/// <summary>
		/// Gets or sets the move speed. This defines how quickly the player will attempt to move, in arbitrary units.
		/// </summary>
		/// <value>The move speed.</value>
		public float MoveSpeed
		{
			get
			{
				return moveSpeed;
			}
			set
			{
				moveSpeed = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the maximum move speed.
		/// </summary>
		/// <value>The maximum move speed.</value>
		public float MaximumMoveSpeed
		{
			get
			{
				return maximumMoveSpeed;
			}
			set
			{
				maximumMoveSpeed = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the move acceleration. This defines how quickly the character will change between velocities.
		/// </summary>
		/// <value>The move acceleration.</value>
		public float MoveAcceleration
		{
			get
			{
				return moveAcceleration;
			}
			set
			{
				moveAcceleration = value;
			}
		}
		#endregion
		#region Face Settings / Behavior
		public float FaceRotationDamping
		{
			get
			{
				return faceRotationDamping;
			}
			set
			{
				faceRotationDamping = value;
			}
		}
		#endregion
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BipedController2D+Config"/> class.
		/// </summary>
		public Config()
		{
			this.moveSpeed = 100f;
			// Effectively no speed cap by default.
			this.maximumMoveSpeed = int.MaxValue;
			this.moveAcceleration = 15f;
			this.faceRotationDamping = 0.85f;
		}
	}
	
	/// <summary>
	/// Represents a force of movement that should be applied to this character, in a vector. An example of this usage is to attach a Node to
	/// a moving platform, so that anything attached to that platform can also derive the force of movement - effectively affixing the character's
	/// position to a 'moving' position.
	/// </summary>
	public class AdditionalMovement
	{
		private AdditionalMovement()
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BaseController2D+AdditionalMovement"/> class.
		/// This class represents a single additional movement vector, as well as an ID value that represents the identifier
		/// of the controller that is responsible for maintaining this vector (for example, a moving platform might attach its
		/// own ID and its movement vector to 'additional velocity' of a character, in order to affix that character to the platform).
		/// </summary>
		/// <param name="id">The unique string identifier for this additional movement event.</param>
		/// <param name="velocity">The vector force that will be applied to the resting velocity of the character.</param>
		public AdditionalMovement(string id, Vector2 velocity)
		{
			this.ID = id;
			this.Velocity = velocity;
		}
		
		/// <summary>
		/// Gets the I.
		/// The unique string identifier for this additional movement event.
		/// </summary>
		/// <value>The I.</value>
		public string ID { get; private set; }
		
		/// <summary>
		/// Gets or sets the velocity that will be applied to this controller as additional movement. If this is zero, then nothing happens, but if its non-zero, then this will be
		/// applied every frame to whichever BaseController2D has applied this  AdditionalMovement to its list.
		/// </summary>
		/// <value>The velocity.</value>
		public Vector2 Velocity { get; set; }
	}
}
