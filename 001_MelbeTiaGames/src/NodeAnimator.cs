using JetBrains.Annotations;
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Component that shifts a Node when Tick is called by that Node.
/// </summary>
public class NodeAnimator : RBMonoBehaviour, ITickableComponent
{
	/// <summary>
	/// Reference to the Node to apply animation to.
	/// </summary>
	[NotNull]
	[SerializeField]
	[Tooltip("Reference to the Node to apply animation to.")]
	private Node nodeToAnimate;

	/// <summary>
	/// The name of the animation to play in Start().
	/// </summary>
	[SerializeField]
	[Tooltip("If filled, the name of the animation to play in Start().")]
	private string animToPlayOnStart;

	/// <summary>
	/// The list of possible animations to play.
	/// </summary>
	[SerializeField]
	[Tooltip("The list of possible animations to play.")]
	private NodeAnimation[] animations;

	/// <summary>
	/// This is cached on each play. When it is set, movement goes through SnapTo2D on the world
	/// object instead of the raw transform.
	/// </summary>
	private WorldObject worldObjectToAnimateHACK;

	private bool isPaused;

	private NodeAnimation currentAnimation;
	private float currentAnimationTimeElapsed;

	private TopDown2DVector lastFrameOffset;

	/// <summary>
	/// Gets a value indicating whether this <see cref="NodeAnimator"/> is playing an animation.
	/// </summary>
	public bool IsPlaying { get { return this.currentAnimation != null; } }

	/// <summary>
	/// Gets the playback duration of the current animation.
	/// </summary>
	public float CurrentAnimPlaybackDuration
	{
		get
		{
			if (!this.IsPlaying)
			{
				return 0;
			}

			// This is wall-clock length. For example, a duration of 2 at a time scale of 0.5 plays
			// for 4 seconds.
			return this.currentAnimation.Duration / this.currentAnimation.PlaybackTimeScale;
		}
	}

	/// <summary>
	/// Gets the elapsed portion of the current animation, relative to its duration.
	/// </summary>
	public float CurrentAnimPlaybackPercent
	{
		get
		{
			if (!this.IsPlaying)
			{
				return 0;
			}

			// This is measured in animation time, so it ignores the time scale and reaches 1 at
			// completion.
			return this.currentAnimationTimeElapsed / this.currentAnimation.Duration;
		}
	}

	/// <summary>
	/// Tick the animator, animating the node.
	/// </summary>
	/// <param name="deltaTime">The time elapsed since the last frame.</param>
	void ITickableComponent.Tick(float deltaTime)
	{
		this.UpdateAnimation(deltaTime);
	}

	/// <summary>
	/// Plays the animation at the specified index.
	/// The index refers to the index in the editor Inspector's ArrayField element.
	/// Start playing an animation will StopCurrent an animation already playing.
	/// </summary>
	/// <param name="index">The index of the animation to play.</param>
	/// <param name="startOffsetPercent">The playback start offset, lets you start an animation in the middle.</param>
	public void PlayAnim(int index, float startOffsetPercent = 0.0f)
	{
		// Out-of-range indexes are ignored. A negative index passes this check and fails on the
		// array access.
		if (this.animations.Length < index + 1)
		{
			return;
		}

		this.InternalPlayAnim(this.animations[index], startOffsetPercent);
	}

	/// <summary>
	/// Start playing the specified animation.
	/// It is a no-op if the animation with the name does not exist.
	/// Start playing an animation will StopCurrent an animation already playing.
	/// </summary>
	/// <param name="name">The name of the animation to play.</param>
	/// <param name="startOffsetPercent">The playback start offset, lets you start an animation in the middle.</param>
	public void PlayAnim(string name, float startOffsetPercent = 0.0f)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}

		// SingleOrDefault throws if two animations share a name, so names must be unique.
		NodeAnimation animationToPlay = this.animations.SingleOrDefault(a => a.Name == name);
		if (animationToPlay != null)
		{
			this.InternalPlayAnim(animationToPlay, startOffsetPercent);
		}
	}

	/// <summary>
	/// Pause any current playback, halting evaulation of the current animation.
	/// </summary>
	public void PauseAnimPlayback()
	{
		this.isPaused = true;
	}

	/// <summary>
	/// Resumes playback after being paused.  Animation resumes at the point where it was paused.
	/// </summary>
	public void ResumeAnimPlayback()
	{
		this.isPaused = false;
	}

	/// <summary>
	/// Stops the current playing animation, snapping the node back to its initial position.
	/// </summary>
	public void StopAnim()
	{
		this.currentAnimation = null;
		this.currentAnimationTimeElapsed = 0.0f;
		// This resets the transform directly, so it assumes the node's rest position is its local
		// origin. The WorldObject path is not reset here.
		this.nodeToAnimate.transform.localPosition = Vector3.zero;
	}

	protected override void LateInitialize()
	{
		base.LateInitialize();
		if (!string.IsNullOrEmpty(this.animToPlayOnStart))
		{
			this.PlayAnim(this.animToPlayOnStart);
		}
	}

	private void InternalPlayAnim(NodeAnimation animation, float startOffsetPercent)
	{
		if (this.IsPlaying)
		{
			this.StopAnim();
		}

		// This is looked up on every play in case the node's components have changed.
		this.worldObjectToAnimateHACK = this.nodeToAnimate.GetComponent<WorldObject>();

		// The offset baseline is reset so the first frame moves by the full evaluated offset. This
		// matters with a start offset.
		this.lastFrameOffset = TopDown2DVector.Zero;
		this.currentAnimation = animation;
		// For example, a start offset of 0.5 with a duration of 3 starts 1.5 seconds in.
		this.currentAnimationTimeElapsed = startOffsetPercent * animation.Duration;
	}

	/// <summary>
	/// Updates the animation.
	/// </summary>
	/// <param name="dT">The time delta since the last animation update.</param>
	private void UpdateAnimation(float dT)
	{
		if (!this.IsPlaying || this.isPaused)
		{
			return;
		}

		bool isAnimationComplete = false;
		// The time scale multiplies delta time, so 2 plays twice as fast.
		this.currentAnimationTimeElapsed += dT * this.currentAnimation.PlaybackTimeScale;

		if (this.currentAnimationTimeElapsed > this.currentAnimation.Duration)
		{
			if (this.currentAnimation.IsLooping)
			{
				// Looping wraps the overshoot, so 3.2 in a 3-second loop becomes 0.2. The offset
				// then jumps back toward the curve's start.
				this.currentAnimationTimeElapsed %= this.currentAnimation.Duration;
			}
			else
			{
				// Time is clamped so the final frame evaluates the exact end pose before playback
				// stops.
				this.currentAnimationTimeElapsed = this.currentAnimation.Duration;
				isAnimationComplete = true;
			}
		}

		TopDown2DVector offset = this.currentAnimation.Evaluate(this.currentAnimationTimeElapsed);

		// Because we're setting the positions per frame, we need to offset by
		// the amount that we offset on the last frame.
		TopDown2DVector frameOffsetOverLastFrame = offset - lastFrameOffset;

		if (this.worldObjectToAnimateHACK != null)
		{
			this.worldObjectToAnimateHACK.SnapTo2D(this.worldObjectToAnimateHACK.Root.TopDownPosition + offset - lastFrameOffset);
		}
		else
		{
			this.nodeToAnimate.transform.localPosition += frameOffsetOverLastFrame.WorldSpaceVector;
		}

		this.lastFrameOffset = offset;

		if (isAnimationComplete)
		{
			// The node stays at its end offset. It is not snapped back unless StopAnim is called.
			this.currentAnimation = null;
		}
	}

	/// <summary>
	/// Data-object for an animation that this NodeAnimator can play.
	/// </summary>
	[Serializable]
	private class NodeAnimation
	{
		/// <summary>
		/// A unique name to identify this animation.
		/// </summary>
		[SerializeField]
		[Tooltip("A unique name to identify this animation.")]
		private string name;

		/// <summary>
		/// The playback time scale of this animation (1 = normal time).
		/// </summary>
		[SerializeField]
		[Tooltip("The playback time scale of this animation (1 = normal time).")]
		private float playbackTimeScale = 1.0f;

		/// <summary>
		/// The playback move scale of this animation, applied to all axes (1 = normal scale).
		/// </summary>
		[SerializeField]
		[Tooltip("The playback move scale of this animation, applied to all axes (1 = normal scale).")]
		private float playbackMoveScale = 1.0f;

		/// <summary>
		/// Whether or not this animation should automatically loop when reaching its end.
		/// </summary>
		[SerializeField]
		[Tooltip("Whether or not this animation should automatically loop when reaching its end.")]
		private bool isLooping = false;

		/// <summary>
		/// Data on how to animate/move along the world X-axis in relative GameSpace.
		/// </summary>
		[SerializeField]
		[Tooltip("Data on how to animate/move along the world X-axis in relative GameSpace.")]
		private NodeAnimationAxisInfo axisInfoX;

		/// <summary>
		/// Data on how to animate/move along the world Y-axis in relative GameSpace.
		/// </summary>
		[SerializeField]
		[Tooltip("Data on how to animate/move along the world Y-axis in relative GameSpace.")]
		private NodeAnimationAxisInfo axisInfoY;

		/// <summary>
		/// Data on how to animate/move along the world Z-axis in relative GameSpace.
		/// </summary>
		[SerializeField]
		[Tooltip("Data on how to animate/move along the world Z-axis in relative GameSpace.")]
		private NodeAnimationAxisInfo axisInfoHeight;

		/// <summary>
		/// Gets a unique name to identify this animation.
		/// </summary>
		public string Name { get { return this.name; } }

		/// <summary>
		/// Gets the playback time scale of this animation (1 = normal time).
		/// </summary>
		public float PlaybackTimeScale { get { return this.playbackTimeScale; } }

		/// <summary>
		/// Gets whether or not this animation should automatically loop when reaching its end.
		/// </summary>
		public bool IsLooping { get { return this.isLooping; } }

		/// <summary>
		/// Gets the duration of this animation, in seconds.  This is defined by the duration
		/// of the longest sub-animation among all configured axes.
		/// </summary>
		public float Duration
		{
			get
			{
				float xDuration = this.axisInfoX != null ? this.axisInfoX.Duration : 0.0f;
				float yDuration = this.axisInfoY != null ? this.axisInfoY.Duration : 0.0f;
				float zDuration = this.axisInfoHeight != null ? this.axisInfoHeight.Duration : 0.0f;

				// An axis with no curve counts as 0, so the longest axis sets the length.
				return Mathf.Max(xDuration, yDuration, zDuration);
			}
		}

		/// <summary>
		/// Evaluate the animation output for the specified time input.
		/// </summary>
		/// <param name="time">The time input to use to evaluate the animation.</param>
		/// <returns>The evaluated animation output displacement.</returns>
		public TopDown2DVector Evaluate(float time)
		{
			// This dereferences each axis object directly. A null axis object throws here, even
			// though Duration tolerates it.
			float xOutput = this.axisInfoX.Evaluate(time) * this.playbackMoveScale;
			float yOutput = this.axisInfoY.Evaluate(time) * this.playbackMoveScale;
			float heightOutput = this.axisInfoHeight.Evaluate(time) * this.playbackMoveScale;

			return new TopDown2DVector(new Vector2(xOutput, yOutput)) { GameHeight = heightOutput };
		}
	}

	/// <summary>
	/// Data-object for a single axis of an animation.
	/// </summary>
	[Serializable]
	private class NodeAnimationAxisInfo
	{
		/// <summary>
		/// A scale to be applied to the Curve's Y-axis.  Used to scale the distance that the animation moves
		/// in this axis.
		/// </summary>
		[SerializeField]
		[Tooltip("A scale to be applied to the Curve's Y-axis.  Used to scale the distance that the animation moves in this axis.")]
		private float ValueScale = 1.0f;

		/// <summary>
		/// The Curve that defines this axis' movement.  The Curve's X-axis represents time in seconds, and its
		/// Y-axis represents distance in GameSpace.
		/// </summary>
		[SerializeField]
		[Tooltip("The Curve that defines this axis' movement.  The Curve's X-axis represents time in seconds, and its Y-axis represents distance in GameSpace.")]
		private Curve AnimCurve;

		/// <summary>
		/// Gets the duration of this axes' animation, in seconds.
		/// </summary>
		public float Duration { get { return this.AnimCurve != null ? this.AnimCurve.Length : 0.0f; } }

		/// <summary>
		/// Evaluate the animation output for the specified time input.
		/// </summary>
		/// <param name="time">The time input to use to evaluate the animation.</param>
		/// <returns>The evaluated animation output displacement.</returns>
		public float Evaluate(float time)
		{
			// Evaluating past a curve's end follows the Unity AnimationCurve wrap mode, so shorter
			// axes hold or wrap based on their curve settings.
			return this.AnimCurve != null ? this.AnimCurve.Data.Evaluate(time) * this.ValueScale : 0.0f;
		}
	}
}
