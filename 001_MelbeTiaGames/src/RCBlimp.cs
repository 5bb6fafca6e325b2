using DG.Tweening;
using JetBrains.Annotations;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// A radio-controlled blimp that is an explosive unit which moves around and that the player can drive and remote detonate.
/// </summary>
public partial class RCBlimp : Mine
{
	[Header("RC Blimp")]
	[NotNull]
	[SerializeField]
	[Tooltip("The prefab of the RC Blimp's balloon to spawn.")]
	private FX balloonPrefab;

	[SerializeField]
	[BackingFieldTooltip]
	private int numNitrosAvailable;

	[SerializeField]
	[BackingFieldTooltip]
	private float nitroBoostAmount;

	[SerializeField]
	[BackingFieldTooltip]
	private bool hasHighImpact;

	private Transform camTarget;

	public int NumNitrosAvailable
	{
		get { return this.numNitrosAvailable; }
		set { this.numNitrosAvailable = value; }
	}

	public float NitroBoostAmount
	{
		get { return this.nitroBoostAmount; }
		set { this.nitroBoostAmount = value; }
	}

	public bool HasHighImpact
	{
		get { return this.hasHighImpact; }
		set { this.hasHighImpact = value; }
	}

	protected override void Initialize()
	{
		base.Initialize();

		// Spawn the balloon
		Node rootNode = this.Root.FindNodeByID(NodeID.Attach0);
		// The balloon spawns at the Attach0 node facing -90 and is attached to that node so it
		// follows the blimp.
		Spawn2D(this.balloonPrefab, rootNode.TopDownPosition, -90).AttachTo(rootNode, keepCurrentPosition: false);

		this.AddCameraTarget();
	}

	private void AddCameraTarget()
	{
		// Child of the blimp, so the camera follows it while the blimp moves.
		this.camTarget = new GameObject("Temp RC Blimp Target").transform;

		this.camTarget.SetParent(transform, false);
		CameraManager.Instance.AddFollowTarget(this.camTarget, 0f);
	}

	protected void RemoveCameraTargetSmoothly()
	{
		// Can't do anything weird with local transforms, as the duration is unknown
		this.camTarget.SetParent(transform.parent);

		// Hopefully we don't go out of range yet...
		CameraManager.Instance.RemoveFollowTarget(this.camTarget, 1.0f);
		// Destroyed just after the 1 second removal so the camera never references a destroyed
		// transform mid-blend.
		Destroy(this.camTarget.gameObject, 1.02f);
	}

	private void TryPerformNitro()
	{
		// Each nitro spends one charge; with none left the request does nothing.
		if (this.numNitrosAvailable > 0)
		{
			((BipedController2D)this.BaseController2D).ApplyForce(this.Root.FaceDirection * this.nitroBoostAmount);

			--this.numNitrosAvailable;
		}
	}

	#region Player Control HACK

	// Set this to true and the RCBlimp will turn opposite to the Left/Right buttons, rather than going
	// in the DirectionPad's respective direction, making it act more like drift controls for a missile.
	// Having the RCBlimp not go in the direction of the DPad makes it hard to know which direction you went,
	// and makes it harder to wind up and hit someone from behind.
	private bool useRCControlsHACK = true;

	#endregion Player Control HACK

	protected class RCBlimpStateMachine : MineStateMachine
	{
		protected class Active : MineStateMachine.Active
		{
			protected class Idle : MineStateMachine.Active.Idle
			{
				private static void Enter(StateMachine.Instance instance)
				{
					RCBlimp rcBlimp = (RCBlimp)instance.User;
					BipedController2D controller = (BipedController2D)rcBlimp.BaseController2D;
					controller.DesiredBiped2d.MoveDirection = rcBlimp.Root.FaceDirection;
					controller.DesiredBiped2d.FaceDirection = rcBlimp.Root.FaceDirection;
				}

				private static void Handle(StateMachine.Instance instance, Messages.UpdateSteering msg)
				{
					RCBlimp rcBlimp = (RCBlimp)instance.User;
					BipedController2D controller = (BipedController2D)rcBlimp.BaseController2D;

					if (rcBlimp.useRCControlsHACK)
					{
						float currentHeading = rcBlimp.Root.FaceHeading;
						// A full steer value of 1 or -1 turns the facing 90 degrees; the sign flip
						// makes a positive value turn by a negative offset.
						float degreeOffset = -90f * msg.NormalizedSteerValue;

						Vector2 adjustedFaceDirection = Vector2Utilities.GetDirectionFromHeading(currentHeading + degreeOffset);
						controller.DesiredBiped2d.FaceDirection = adjustedFaceDirection;

						// Keep the MoveDirection straight forward.
						controller.DesiredBiped2d.MoveDirection = rcBlimp.Root.FaceDirection;
					}
					else
					{
						// It's oddly hard to tell the actual direction you are going and shoot someone...
						// Keeping the MoveDirection straight forward.
						Vector2 adjustedMoveDirection = rcBlimp.Root.FaceDirection;
						// A zero pad direction keeps the current facing.
						Vector2 adjustedFaceDirection = msg.HACKMoveDirection == Vector2.zero ? adjustedMoveDirection : msg.HACKMoveDirection;
						controller.DesiredBiped2d.FaceDirection = adjustedFaceDirection;
						controller.DesiredBiped2d.MoveDirection = rcBlimp.Root.FaceDirection;
					}
				}

				private static void Handle(StateMachine.Instance instance, Messages.PerformNitro msg)
				{
					RCBlimp rcBlimp = (RCBlimp)instance.User;
					rcBlimp.TryPerformNitro();
				}
			}
		}

		protected class Destroying : FXStateMachine.Destroying
		{
			private static void Enter(StateMachine.Instance instance)
			{
				RCBlimp rcBlimp = (RCBlimp)instance.User;
				rcBlimp.RemoveCameraTargetSmoothly();

				TopDown2DVector nodePosition = rcBlimp.Root.GetGroundPointBelowNode();
				// On destruction the blimp drops to the ground point below its root node.
				rcBlimp.SnapTo2D(nodePosition);
			}
		}
	}

	public static partial class Messages
	{
		public struct UpdateSteering
		{
			public float NormalizedSteerValue;

			public Vector2 HACKMoveDirection;
		}
	}
}
