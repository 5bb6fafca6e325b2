using PathCreation;

/// <summary>
/// Task to move to a position, to a node (following it as it moves), or along a path.
/// </summary>
public class TaskNavToDestination : Task
{
    /// <summary>
    /// Distance from the destination that counts as arrived, when none is given.
    /// </summary>
    public const float DefaultDestinationTolerance = 2.5f;

    private readonly Node destinationNode;
    private TopDown2DVector destination;

    /// <summary>
    /// Moves to a fixed position.
    /// </summary>
    /// <param name="destination">Where to go.</param>
    /// <param name="moveThrottle">Share of full speed to move at.</param>
    /// <param name="maximumDistance">Distance from the destination that counts as arrived.</param>
    /// <param name="optionalTimeout">Seconds after which the task ends anyway; zero or less for none.</param>
    public TaskNavToDestination(TopDown2DVector destination, float moveThrottle = 1f, float maximumDistance = DefaultDestinationTolerance, float optionalTimeout = 0f)
    {
        this.destination = destination;
        this.MoveThrottle = moveThrottle;
        this.DestinationTolerance = maximumDistance;
        this.OptionalTimeout = optionalTimeout;
    }

    /// <summary>
    /// Moves to a node, wherever it is when checked.
    /// </summary>
    /// <param name="destinationNode">The node to go to.</param>
    /// <param name="moveThrottle">Share of full speed to move at.</param>
    /// <param name="shouldFollow">If set, arriving does not end the task; it keeps following the node until the timeout.</param>
    /// <param name="maximumDistance">Distance from the node that counts as arrived.</param>
    /// <param name="optionalTimeout">Seconds after which the task ends anyway; zero or less for none.</param>
    public TaskNavToDestination(Node destinationNode, float moveThrottle, bool shouldFollow, float maximumDistance, float optionalTimeout)
    {
        this.destinationNode = destinationNode;
        this.destination = destinationNode.TopDownPosition;
        this.MoveThrottle = moveThrottle;
        this.ShouldFollow = shouldFollow;
        this.DestinationTolerance = maximumDistance;
        this.OptionalTimeout = optionalTimeout;
    }

    /// <summary>
    /// Follows a path, looping, until the timeout.
    /// </summary>
    /// <param name="destinationPath">The path to follow.</param>
    /// <param name="moveThrottle">Share of full speed to move at.</param>
    /// <param name="maximumDistance">Distance from the path that counts as on it.</param>
    /// <param name="optionalTimeout">Seconds after which the task ends; zero or less for never.</param>
    public TaskNavToDestination(PathCreator destinationPath, float moveThrottle, float maximumDistance, float optionalTimeout)
    {
        this.DestinationPath = destinationPath;
        this.MoveThrottle = moveThrottle;
        this.ShouldFollow = true;
        this.DestinationTolerance = maximumDistance;
        this.OptionalTimeout = optionalTimeout;
    }

    public PathCreator DestinationPath { get; private set; }

    public float MoveThrottle { get; private set; }

    public bool ShouldFollow { get; private set; }

    public float DestinationTolerance { get; private set; }

    public float OptionalTimeout { get; private set; }

    /// <summary>
    /// Gets where to go now: the path follower's point when following a path, else the node's
    /// position (its last known one once it is gone), else the fixed position.
    /// </summary>
    public TopDown2DVector GetDestination(PathFollower pathFollower)
    {
        if (this.DestinationPath != null && pathFollower != null && pathFollower.IsFollowing)
        {
            return new TopDown2DVector(pathFollower.CurrentPosition);
        }

        if (this.destinationNode != null)
        {
            this.destination = this.destinationNode.TopDownPosition;
        }

        return this.destination;
    }
}
