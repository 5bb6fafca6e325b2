/*
 * Grows and shrinks a chain of FX nodes along a path of offsets from Root, one node at a time,
 * spaced by timeBetweenNodeSpawns. The state machine sets a desired segment count: the full prefab
 * count on start when spawnChainOnStart is set, zero on Die, and full again on Respawn. Each Idle
 * Update then adds or removes at most one node and snaps every spawned node to its slot on the
 * path. Slots are spread evenly by a parameter t, which ChainPath turns into a position by walking
 * distance along its points. Listeners hear about nodes through OnNodeAdded and OnNodeRemoved.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

// Chains allow a list of FX to represent a link that can be extended or shortened upon request
public partial class FXChain : WorldObject
{
    /// <summary>
    /// Raised after a node is spawned, added to spawnedNodes and parented to this chain.
    /// </summary>
    public event Action<FX> OnNodeAdded;

    /// <summary>
    /// Raised before the node is sent Die and removed from spawnedNodes.
    /// </summary>
    public event Action<FX> OnNodeRemoved;

    #region Constants
    private static class TimerIDs
    {
        public const string ReadyForNextSegment = "ReadyForNextSegment";
    }
    #endregion

    #region Serialized : Editable In Inspector
    [Header("FX Chain")]
    [SerializeField][Tooltip("Flag the vine to spawn extended.")]
    private bool spawnChainOnStart = false;

    /// <summary>
    /// Points are offsets from Root's position; Reset and OnValidate keep at least one point.
    /// </summary>
    [SerializeField][Tooltip("Path nodes that define the path of the vine.")]
    private ChainPath path = null;

    /// <summary>
    /// Node i always uses prefab i, so the list order sets the look from root to tip and its count
    /// sets MaxNumNodes.
    /// </summary>
    [SerializeField][Tooltip("Prefabs to use for each ndoe along the vine. This also defines the number of nodes that will spawn.")]
    private List<FX> nodePrefabs = null;

    /// <summary>
    /// Minimum gap between successive adds or removals. The first change after the chain has
    /// reached its target happens at once, because no timer is left running then.
    /// </summary>
    [SerializeField][Tooltip("The amount of time before the next node in the chain spawns (or destroys)")]
    private float timeBetweenNodeSpawns = 0.25f;
    #endregion

    #region Member Variables
    /// <summary>
    /// Target node count. AddNode indexes nodePrefabs with the current count, so this must stay at
    /// or below MaxNumNodes.
    /// </summary>
    private int desiredNumSegments;

    private int currentNumNodes;

    // It's optimized to pre-spawn FX, rather than spawning and destroying each segment as needed
    private List<FX> spawnedNodes;
    #endregion

    #region Properties
    protected ChainPath Path { get { return this.path; } }

    protected int DesiredNumSegments { get { return this.desiredNumSegments; } set { this.desiredNumSegments = value; } }

    protected List<FX> SpawnedNodes { get { return this.spawnedNodes; } }

    /// <summary>
    /// Taken from the list, not from the currentNumNodes field.
    /// </summary>
    protected int CurrentNumNodes { get { return this.spawnedNodes.Count; } }

    protected int MaxNumNodes { get { return this.nodePrefabs.Count; } }

    private List<FX> NodePrefabs { get { return this.nodePrefabs; } }
    #endregion

    #region Messages
    #endregion

    #region General
    protected override void Initialize()
    {
        base.Initialize();

        // Created here so AddNode and the state handlers have a list before the first Update.
        this.spawnedNodes = new List<FX>();
    }

    protected override void Reset()
    {
        base.Reset();

        this.nodePrefabs = new List<FX>();
        // Starts with a single zero offset, which is Root itself.
        this.path = new ChainPath();
        this.path.Add(TopDown2DVector.Zero);
    }
    #endregion

    #region Engine (include only those used)
    /// <summary>
    /// Keeps at least one point because OnDrawGizmos reads path[0].
    /// </summary>
    protected void OnValidate()
    {
        if (this.path.NumPoints == 0)
        {
            this.path.Add(TopDown2DVector.Zero);
        }
    }

    protected void OnDrawGizmos()
    {
        // Draws the path as line segments between consecutive points, each offset by Root's
        // position.
        TopDown2DVector previousPoint = this.Root.TopDownPosition + this.path[0];
        for (int pathIdx = 1; pathIdx < this.path.NumPoints; pathIdx++)
        {
            TopDown2DVector point = this.Root.TopDownPosition + this.path[pathIdx];
            Gizmos.DrawLine(previousPoint.WorldSpaceVector, point.WorldSpaceVector);
            previousPoint = point;
        }

        // Marks every slot a node could occupy, spawned or not, using the same t as PositionNodes.
        for (int nodeIdx = 0; nodeIdx < this.NodePrefabs.Count; nodeIdx++)
        {
            float t = this.GetTForNodeIndex(nodeIdx);
            TopDown2DVector nodePoint = this.Root.TopDownPosition + this.path.GetPositionAtT(t);
            Vector3 nodeWorldPoint = nodePoint.WorldSpaceVector;
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(nodeWorldPoint, 8f);
            Gizmos.color = Color.clear;
            Gizmos.DrawSphere(nodeWorldPoint, 8f);
        }
    }
    #endregion

    #region Public
    #endregion

    #region Protected Methods & Coroutines
    protected virtual void AddNode()
    {
        // The next prefab is chosen by how many nodes already exist; the node is spawned at Root
        // and placed on the path by the next PositionNodes call.
        FX nodePrefab = this.nodePrefabs[this.CurrentNumNodes];
        FX node = WorldObject.Spawn2D(nodePrefab, this.Root.TopDownPosition);
        this.spawnedNodes.Add(node);
        node.transform.SetParent(this.transform);

        if (this.OnNodeAdded != null)
        {
            this.OnNodeAdded(node);
        }
    }

    protected virtual void DestroyLastNode()
    {
        // Only the tip node is removed, so nodes come off in the reverse order they were added.
        FX node = this.spawnedNodes.Last();

        if (this.OnNodeRemoved != null)
        {
            this.OnNodeRemoved(node);
        }
        // A default Die message has DestroyImmediately false, so the node plays its normal dying
        // sequence even though it has already left the list.
        node.SendMsg(new FX.Messages.Die());
        this.spawnedNodes.RemoveAt(this.spawnedNodes.Count - 1);
    }
    #endregion

    #region Private Methods & Coroutines
    private void PositionNodes()
    {
        // Runs on every Idle Update, so the nodes follow Root when it moves.
        for (int nodeIdx = 0; nodeIdx < this.spawnedNodes.Count; nodeIdx++)
        {
            FX node = this.spawnedNodes[nodeIdx];

            // t depends on the node's index and the prefab count, not on how many nodes exist, so
            // each node keeps a fixed slot while the chain grows or shrinks.
            float t = this.GetTForNodeIndex(nodeIdx);
            TopDown2DVector position = this.path.GetPositionAtT(t);
            node.SnapTo2D(this.Root.TopDownPosition + position);
        }
    }

    private void AdjustNumSegmentsToDesiredCount()
    {
        // Nothing changes while the timer runs; this is what spaces additions and removals apart.
        if (this.Timers.GetTimeRemaining(TimerIDs.ReadyForNextSegment) > 0f)
        {
            return;
        }

        // At most one node is added or removed per call.
        if (this.CurrentNumNodes < this.desiredNumSegments)
        {
            this.AddNode();
        }
        else if (this.spawnedNodes.Count > this.desiredNumSegments)
        {
            this.DestroyLastNode();
        }
        else
        {
            // CurrentNumNodes == DesiredNumSegments
            return;
        }

        // If there are nodes remaining to extend or destroy, trigger a timer until the next extension is ready
        if (this.spawnedNodes.Count != this.desiredNumSegments)
        {
            // For example, going from 0 to 3 nodes adds one now and starts the timer; the second
            // and third come on later Updates as each timer runs out, and no timer starts after
            // the third.
            this.Timers.StartTimer(TimerIDs.ReadyForNextSegment, timeBetweenNodeSpawns);
        }
    }

    /// <summary>
    /// Spreads nodes evenly over t from 0 to 1: with 5 prefabs, index 2 gives 2 / 4 = 0.5 and index
    /// 4 gives 1. With one prefab or none, the only slot is t 0.
    /// </summary>
    private float GetTForNodeIndex(int nodeIndex)
    {
        if (this.MaxNumNodes <= 1)
        {
            return 0f;
        }
        return (float)nodeIndex / (float)(this.MaxNumNodes - 1);
    }
    #endregion

    #region Nested Classes
    [Serializable]
    public class ChainPath
    {
        [SerializeField]
        private List<LinePoint> points;

        public ChainPath()
        {
            this.points = new List<LinePoint>();
        }

        public int NumPoints
        {
            get
            {
                return this.points.Count;
            }
        }

        /// <summary>
        /// Reads and writes a point's offset; the setter does not update t, which GetPositionAtT
        /// recalculates on every call.
        /// </summary>
        public TopDown2DVector this[int index]
        {
            get
            {
                if (index < 0 || index > this.points.Count)
                {
                    throw new IndexOutOfRangeException(string.Format("Index [{0}] out of range on path [{1}]", index, this));
                }

                return this.points[index].Position;
            }

            set
            {
                if (index < 0 || index > this.points.Count)
                {
                    throw new IndexOutOfRangeException(string.Format("Index [{0}] out of range on path [{1}]", index, this));
                }

                this.points[index].Position = value;
            }
        }

        /// <summary>
        /// New points start with t 0, and then every t value is recomputed.
        /// </summary>
        public void Add(TopDown2DVector point)
        {
            this.points.Add(new LinePoint(point, 0f));
            this.RecalculateTs();
        }

        // Given a value on 0-1 representing a point along a path, return the lerped position between two existing points
        public TopDown2DVector GetPositionAtT(float t)
        {
            // Recomputed on each call because offsets may have changed through the indexer or the
            // inspector.
            this.RecalculateTs();
            if (this.points.Count == 0)
            {
                return TopDown2DVector.Zero;
            }

            LinePoint previousPoint = this.points[0];

            // Finds the first point whose t is at least the requested t and interpolates on the
            // segment leading to it. For example, offsets (0,0), (3,0), (3,4) with game-space
            // lengths 3 and 4 give ts 0, 3/7 and 1, so t 0.5 sits (0.5 - 3/7) / (4/7) = 0.125
            // along the second segment, at (3, 0.5).
            for (int pointIdx = 1; pointIdx < this.points.Count; pointIdx++)
            {
                LinePoint point = this.points[pointIdx];
                if (t <= point.T)
                {
                    float progressBetweenPoints = (t - previousPoint.T) / (point.T - previousPoint.T);
                    TopDown2DVector direction = point.Position - previousPoint.Position;
                    return previousPoint.Position + (direction * progressBetweenPoints);
                }
                previousPoint = point;
            }

            // Reached when t is above the last point's t.
            Debug.LogErrorFormat("Could not find position at T. Path [{0}] Final t [{1}]", this, t);
            return TopDown2DVector.Zero;
        }

        private void RecalculateTs()
        {
            // With exactly two points, the ts are set to 0 and 1 without measuring any distance.
            if (this.NumPoints == 2)
            {
                // Simple case
                this.points[0].T = 0f;
                this.points[1].T = 1f;
                return;
            }

            float totalDistance = this.GetPathDistance();
            float distanceWalked = 0f;
            // The first point keeps the t of 0 it was created with. Each later point gets the
            // length walked so far divided by the total length, so the last point gets 1.
            for (int pointIdx = 1; pointIdx < this.points.Count; pointIdx++)
            {
                LinePoint point = this.points[pointIdx];
                TopDown2DVector direction = point.Position - this.points[pointIdx - 1].Position;
                distanceWalked += direction.GameSpaceVector.magnitude;
                point.T = distanceWalked / totalDistance;
            }
        }

        /// <summary>
        /// Sums the lengths of consecutive segments, measured on GameSpaceVector.
        /// </summary>
        private float GetPathDistance()
        {
            float distance = 0f;
            for (int pointIdx = 1; pointIdx < this.points.Count; pointIdx++)
            {
                TopDown2DVector direction = this.points[pointIdx].Position - this.points[pointIdx - 1].Position;
                distance += direction.GameSpaceVector.magnitude;
            }
            return distance;
        }

        /// <summary>
        /// Stores the position as a serialized game-space Vector3. T has no serialized backing
        /// field, so RecalculateTs supplies it.
        /// </summary>
        [Serializable]
        private class LinePoint
        {
            [SerializeField]
            private Vector3 gameSpacePoint;

            public LinePoint(TopDown2DVector point, float t)
            {
                this.Position = point;
                this.T = t;
            }

            public TopDown2DVector Position
            {
                get
                {
                    return TopDown2DVector.FromGameSpace(this.gameSpacePoint);
                }

                set
                {
                    this.gameSpacePoint = value.GameSpaceVector;
                }
            }

            public float T { get; set; }
        }
    }

    // (Container Class for States)
    protected class FXChainStateMachine : StateMachine
    {
        #region Constants
        #endregion

        #region States
        [State.InitialState]
        protected class Initialize : State
        {
            #region Constants
            #endregion

            #region Messages
            /// <summary>
            /// With spawnChainOnStart, the chain fills from the first Idle step; otherwise the
            /// desired count stays 0 and nothing spawns until Respawn.
            /// </summary>
            private static void Handle(Instance instance, CommonMessages.InitializationCompleted msg)
            {
                FXChain fxChain = (FXChain)instance.User;
                if (fxChain.spawnChainOnStart)
                {
                    // Setting the desired segments will result in the chain spawning as many nodes as possible
                    fxChain.DesiredNumSegments = fxChain.MaxNumNodes;
                }

                ChangeState<Idle>(instance);
            }
            #endregion
        }

        protected class Idle : State
        {
            #region Constants
            #endregion

            #region Messages
            /// <summary>
            /// Makes the first adjustment on entry instead of waiting for the first Update.
            /// </summary>
            private static void Enter(Instance instance)
            {
                ((FXChain)instance.User).AdjustNumSegmentsToDesiredCount();
            }

            private static void Handle(Instance instance, CommonMessages.Update msg)
            {
                FXChain fxChain = (FXChain)instance.User;
                fxChain.AdjustNumSegmentsToDesiredCount();

                // If the root changes location, we want all of the nodes to move along with it. We do this using the messages, and
                // in an every-frame basis because (eh...)
                fxChain.PositionNodes();
            }

            /// <summary>
            /// Setting the target to 0 removes nodes one at a time, tip first, at
            /// timeBetweenNodeSpawns intervals, while the chain object itself stays.
            /// </summary>
            private static void Handle(Instance instance, Messages.Die msg)
            {
                // Retracts the nodes spawned by the FXChain to the root.
                FXChain fxChain = (FXChain)instance.User;
                fxChain.DesiredNumSegments = 0;
            }

            /// <summary>
            /// Regrows the chain to the full prefab count with the same pacing.
            /// </summary>
            private static void Handle(Instance instance, Messages.Respawn msg)
            {
                FXChain fxChain = (FXChain)instance.User;
                fxChain.DesiredNumSegments = fxChain.MaxNumNodes;
            }
            #endregion
        }
        #endregion
    }
    #endregion
}
