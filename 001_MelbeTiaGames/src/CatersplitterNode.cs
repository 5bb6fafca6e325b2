using MelbeTiaGames.StateMachine;
using PathCreation;
using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

public partial class CatersplitterNode : Fighter
{
    /// <summary>
    /// Head leads the chain, Body follows, and Weak is the node whose death splits or kills the
    /// chain.
    /// </summary>
    private enum NodeType
    {
        Head,
        Body,
        Weak
    }

    /* 
     * A Catersplitter is a kind of enemy that is a caterpillar of linked nodes.
     * 
     * There are two kinds of chains: Splitters and Spitters.
     * Splitters split into two smaller Catersplitters if their Weak node is killed.
     * Spitters kill the whole chain if their Weak node is killed.
     * 
     * 
     * Splitter:    ( H )( W )( B )( B )( B )
     * Spitter:     ( H )( B )( B )( B )( W )
     * 
     */

    private const float DesiredNodeSeparationDist = 13f;

    [Header("Catersplitter Node")]

    [SerializeField]
    [EnumKey(typeof(NodeType))]
    private EnumKeyedListNodePrefab nodePrefabs = null;

    [SerializeField]
    private NodeType nodeType = NodeType.Head;

    [SerializeField]
    private NodeType[] subsequentNodeTypes = null;

    [SerializeField]
    private Projectile shootProjectilePrefab = null;

    // ## PROPERTIES

    public bool IsHeadNode => this.nodeType == NodeType.Head;
    public bool IsWeakNode => this.nodeType == NodeType.Weak;

    private CatersplitterNode HeadNode { get; set; }
    private CatersplitterNode AheadNode { get; set; }
    private CatersplitterNode BehindNode { get; set; }
    /// <summary>
    /// Decided by the head's brain type. It throws if HeadNode is unset.
    /// </summary>
    private bool IsSpitter => this.HeadNode.Brain is BrainAICaterspitter;

    // ## INTERFACE

    public void AlignToPathIfHead(PathCreator path)
    {
        if (this.IsHeadNode == false)
        {
            return;
        }

        if (path == null)
        {
            return;
        }

        // Teleport the Head to the path
        Vector3 closestHeadPoint = path.path.GetClosestPointOnPath(this.Root.TopDownPosition.WorldSpaceVector);
        this.SnapTo2D(new TopDown2DVector(closestHeadPoint));
        float closestHeadDist = path.path.GetClosestDistanceAlongPath(closestHeadPoint);

        CatersplitterNode node = this.BehindNode;
        while (node != null)
        {
            closestHeadDist -= DesiredNodeSeparationDist;
            Vector3 nodePos = path.path.GetPointAtDistance(closestHeadDist, EndOfPathInstruction.Loop);
            node.SnapTo2D(new TopDown2DVector(nodePos));

            node = node.BehindNode;
        }
    }

    /// <summary>
    /// Walks back to the head first, so the list is the whole chain in front-to-back order,
    /// whichever node it is called on.
    /// </summary>
    public List<CatersplitterNode> GetAllNodesInChain()
    {
        CatersplitterNode headNode = this.GetHeadNode();
        List<CatersplitterNode> nodes = new List<CatersplitterNode>();
        CatersplitterNode node = headNode;
        while (node != null)
        {
            nodes.Add(node);
            node = node.BehindNode;
        }
        return nodes;
    }

    // ## ENTITY

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // The chain is built in LateInitialize, so the head's own setup and parenting are finished
        // before the nodes are spawned.
        this.BuildCaterNodeChainIfHead();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Ignore collisions on self
        CatersplitterNode headNode = this.HeadNode;
        while (headNode != null)
        {
            CatersplitterNode node = headNode.BehindNode;
            while (node != null)
            {
                headNode.SetCollisionIgnoredAgainstWorldObject(node);
                node = node.BehindNode;
            }

            headNode = headNode.BehindNode;
        }
    }

    // ## HELPERS

    private CatersplitterNode GetHeadNode()
    {
        // Find the Head
        CatersplitterNode prevNode = this.AheadNode;
        CatersplitterNode headNode = this;
        while (prevNode != null)
        {
            headNode = prevNode;
            prevNode = prevNode.AheadNode;
        }

        return headNode;
    }

    private void BuildCaterNodeChainIfHead()
    {
        if (this.IsHeadNode == false)
        {
            // Returns early if this is not the head, or if the chain already exists, so the chain
            // is never built twice.
            return; // Not links chained after this node if this isn't node 0
        }

        if (this.BehindNode != null)
        {
            return; // Already created
        }

        // Build
        this.HeadNode = this;
        CatersplitterNode currentNode = this;
        for (int i = 0; i < this.subsequentNodeTypes.Length; i++)
        {
            NodeType nodeType = this.subsequentNodeTypes[i];
            // Extra Head entries and missing prefabs are skipped, so the chain can be shorter than
            // the list.
            if (nodeType == NodeType.Head)
            {
                continue;
            }

            CatersplitterNode nodePrefab = this.nodePrefabs[nodeType];
            if (nodePrefab == null)
            {
                continue;
            }

            // Spawn the next node prefab
            CatersplitterNode nextNode = Spawn2D(nodePrefab, this.Root.TopDownPosition, -90);

            // Node hasn't exited level bounds yet - safe to re-parent
            // NOTE This means the CaterChildren shouldn't be lined up on first "level" of hierarchy,
            // since the actual parent is not them.
            if (this.transform.parent)
            {
                nextNode.transform.SetParent(this.transform.parent, true);
            }

            nextNode.HeadNode = this;
            nextNode.AheadNode = currentNode;
            currentNode.BehindNode = nextNode;

            // Ignore colliding against all previous nodes
            CatersplitterNode aheadNode = currentNode;
            while (aheadNode != null)
            {
                nextNode.SetCollisionIgnoredAgainstWorldObject(aheadNode);
                aheadNode = aheadNode.AheadNode;
            }

            // Next pair
            currentNode = nextNode;
        }
    }

    /// <summary>
    /// Sends Die to this node and every node behind it, so it must be called on the head to take
    /// the whole chain.
    /// </summary>
    private void KillCaterNodeChainIfHead()
    {
        if (this.IsHeadNode == false)
        {
            return; // Not links chained after this node if this isn't node 0
        }

        // Die for the rest of the chain behind me
        CatersplitterNode node = this;
        while (node != null)
        {
            node.SendMsg(new Character.Messages.Die());
            node = node.BehindNode;
        }
    }

    /// <summary>
    /// Cuts the chain at the killed Weak node into a front part and a back part. A part of a single
    /// node dies. A longer part gets a Weak node if it lacks one. The back part is reversed so its
    /// old tail leads.
    /// </summary>
    private void SplitIntoTwoIfHead(CatersplitterNode killedWeakNode)
    {
        if (this.IsHeadNode == false)
        {
            return; // Not links chained after this node if this isn't node 0
        }


        // Sever the chain. Detach this from behind
        CatersplitterNode aheadHead = null;
        CatersplitterNode behindHead = null;

        CatersplitterNode detachedAftNode = killedWeakNode.AheadNode;
        if (detachedAftNode != null)
        {
            detachedAftNode.BehindNode = null;

            // If the last node, just die
            if (detachedAftNode.AheadNode == null)
            {
                detachedAftNode.SendMsg(new Character.Messages.Die());
            }
            else
            {
                aheadHead = detachedAftNode.HeadNode;
                if (aheadHead.HasWeakNodeInChain() == false)
                {
                    // Since this entirely split chain is new, it won't have a Weak Node anchoring it
                    aheadHead.FindAndChangeBestNodeToWeak();
                }
            }
        }
        // Find the next killed HeadNode via behind weak node
        CatersplitterNode detachedForeNode = killedWeakNode.BehindNode;
        if (detachedForeNode != null)
        {
            detachedForeNode.AheadNode = null;

            // If the last node, just die
            if (detachedForeNode.BehindNode == null)
            {
                detachedForeNode.SendMsg(new Character.Messages.Die());
            }
            else
            {
                // Re-assemble the chain so the normal head is at the start; switcharoo behind and ahead
                CatersplitterNode lastNode = detachedForeNode.FindLastNode();
                CatersplitterNode tempNode = detachedForeNode;
                while (tempNode != null)
                {
                    CatersplitterNode oldAheadNode = tempNode.AheadNode;
                    tempNode.AheadNode = tempNode.BehindNode;
                    tempNode.BehindNode = oldAheadNode;

                    // After the swap, AheadNode holds the old Behind link, so this keeps walking
                    // toward the old tail.
                    tempNode = tempNode.AheadNode;
                }

                // ChangeToNodeOfType replaces the old tail with a new instance and rewrites
                // HeadNode for the whole part. The local reference is stale after this.
                lastNode.ChangeToNodeOfType(NodeType.Head);
                lastNode = null;

                // Read after re-heading, so this is the new head's reference.
                behindHead = detachedForeNode.HeadNode;
                if (behindHead.HasWeakNodeInChain() == false)
                {
                    // Since this entirely split chain is new, it won't have a Weak Node anchoring it
                    behindHead.FindAndChangeBestNodeToWeak();
                }
            }
        }

        // Ignore colliding for each split sub-chain
        CatersplitterNode node1 = aheadHead;
        while (node1 != null)
        {
            CatersplitterNode node2 = behindHead;
            while (node2 != null)
            {
                node1.SetCollisionIgnoredAgainstWorldObject(node2, false);
                node2 = node2.BehindNode;
            }

            node1 = node1.BehindNode;
        }
    }

    private CatersplitterNode FindLastNode()
    {
        CatersplitterNode node = this;
        while (node.BehindNode != null)
        {
            node = node.BehindNode;
        }

        return node;
    }

    /// <summary>
    /// Searches both directions from this node, so it works from any node in the chain.
    /// </summary>
    private bool HasWeakNodeInChain()
    {
        CatersplitterNode node = this;
        while (node != null)
        {
            if (node.nodeType == NodeType.Weak)
            {
                return true;
            }

            node = node.AheadNode;
        }

        node = this;
        while (node != null)
        {
            if (node.nodeType == NodeType.Weak)
            {
                return true;
            }

            node = node.BehindNode;
        }

        // No Weak node!
        return false;
    }

    /// <summary>
    /// Counts the nodes ahead and behind plus this one, so any node gives the full length.
    /// </summary>
    private int CalculateNumNodesInChain()
    {
        int numNodes = 1;
        CatersplitterNode node = this.AheadNode;
        while (node != null)
        {
            ++numNodes;
            node = node.AheadNode;
        }

        node = this.BehindNode;
        while (node != null)
        {
            ++numNodes;
            node = node.BehindNode;
        }

        return numNodes;
    }

    /// <summary>
    /// The node type cannot change in place. A replacement of the new type is spawned, relinked
    /// into the chain in the same slot, and the old instance is destroyed at once.
    /// </summary>
    private void ChangeToNodeOfType(NodeType newNodeType)
    {
        if (this.nodeType == newNodeType)
        {
            // Same!
            return;
        }

        // Only a node with nothing ahead of it can become the head.
        if (newNodeType == NodeType.Head && this.AheadNode != null)
        {
            // If I'm in the middle (or end) of the chain, I can't turn into a Head node
            return;
        }

        CatersplitterNode newNode = Spawn2D(this.nodePrefabs[newNodeType], this.Root.TopDownPosition, this.Root.FaceHeading);

        // Node hasn't exited level bounds yet - safe to re-parent
        // NOTE This means the CaterChildren shouldn't be lined up on first "level" of hierarchy,
        // since the actual parent is not them.
        if (this.transform.parent)
        {
            newNode.transform.SetParent(this.transform.parent, true);
        }

        newNode.HeadNode = this.HeadNode;
        newNode.AheadNode = this.AheadNode;
        newNode.BehindNode = this.BehindNode;

        if (this.AheadNode != null)
        {
            this.AheadNode.BehindNode = newNode;
        }
        if (this.BehindNode != null)
        {
            this.BehindNode.AheadNode = newNode;
        }

        if (newNodeType == NodeType.Head)
        {
            // If we're a new head, update our HeadNodes
            CatersplitterNode behindNode = newNode;
            while (behindNode != null)
            {
                behindNode.HeadNode = newNode;
                behindNode = behindNode.BehindNode;
            }
        }

        // Update colliders
        CatersplitterNode aheadNode = newNode.AheadNode;
        while (aheadNode != null)
        {
            newNode.SetCollisionIgnoredAgainstWorldObject(aheadNode);
            aheadNode = aheadNode.AheadNode;
        }

        CatersplitterNode otherBehindNode = newNode.BehindNode;
        while (otherBehindNode != null)
        {
            newNode.SetCollisionIgnoredAgainstWorldObject(otherBehindNode);
            otherBehindNode = otherBehindNode.BehindNode;
        }

        // Remove the old instance
        this.SendMsg(new Character.Messages.Die() { DestroyImmediately = true });
    }

    /// <summary>
    /// Picks the middle node, at index n/2 from the head. With 5 nodes that is index 2, and with 2
    /// nodes it is the tail.
    /// </summary>
    private void FindAndChangeBestNodeToWeak()
    {
        if (this.IsHeadNode == false)
        {
            return;
        }

        int numNodes = this.CalculateNumNodesInChain();
        int goalNodeIdx = numNodes / 2;
        CatersplitterNode goalNode = this;
        for (int i = 0; i < goalNodeIdx; i++)
        {
            goalNode = goalNode.BehindNode;
        }

        // Turning the head itself into Weak would drop its Head type, but n/2 is at least 1 for
        // any chain of two or more.
        goalNode.ChangeToNodeOfType(NodeType.Weak);
    }

    private void FixedUpdate()
    {
        this.UpdateCaterNodeMovement();
    }

    // Follow the node ahead, keeping the desired separation from it
    private void UpdateCaterNodeMovement()
    {
        if (this.AheadNode == null)
        {
            return;
        }

        TopDown2DVector aheadPosition = this.AheadNode.Root.TopDownPosition;
        // The node's target point is 13 units from the node ahead, on the line toward this node.
        // The node trails its leader instead of taking a fixed slot.
        TopDown2DVector offsetFromAhead = (this.Root.TopDownPosition - aheadPosition).Normalized() * DesiredNodeSeparationDist;
        TopDown2DVector toDesiredPosition = aheadPosition + offsetFromAhead - this.Root.TopDownPosition;
        TopDown2DVector moveDirection = toDesiredPosition.Normalized();
        float distToDesiredPosition = toDesiredPosition.GameSpaceVector.magnitude;

        // Throttle ramps from 0 to 1 over 7.5 units of error, and anything under 0.05, about 0.375
        // units, counts as arrived, which prevents jitter.
        this.WantsTo.MoveThrottle = Mathf.InverseLerp(0, 7.5f, distToDesiredPosition);
        if (Mathf.Abs(this.WantsTo.MoveThrottle) < 0.05f)
        {
            // Close enough - stop
            this.WantsTo.MoveThrottle = 0;
        }

        this.WantsTo.MoveDirection = moveDirection.GameSpaceXY.normalized;
    }

    [Serializable]
    private class EnumKeyedListNodePrefab : EnumKeyedList<CatersplitterNode> { }

    private enum AttackAnimID
    {
        Attack = 0
    };

    // ## FSM

    protected class CatersplitterNodeStateMachine : Fighter.FighterStateMachine
    {
        private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
        {
            StateNextHandler(instance, ref msg);
            // Only knockback reactions apply to a catersplitter - all other reactions are ignored
            if (msg.IncomingDamage.Info.Reaction != DamageInfo.HitReaction.Knockback)
            {
                msg.IncomingDamage.Info.Reaction = DamageInfo.HitReaction.None;
            }
        }


        /// <summary>
        /// A non-Weak node calls KillCaterNodeChainIfHead on itself, so only a dying head takes the
        /// chain with it. A dead body node dies alone.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Health.Notify.Died msg)
        {
            CatersplitterNode thisNode = instance.User as CatersplitterNode;

            // Cleanup this node: destroy it, and destroy the rest of its chain
            if (thisNode.nodeType == NodeType.Weak)
            {
                if (thisNode.IsSpitter)
                {
                    // Just kill the chain
                    thisNode.HeadNode.KillCaterNodeChainIfHead();
                }
                else
                {
                    // Split the chain into two
                    thisNode.HeadNode.SplitIntoTwoIfHead(thisNode);
                }
            }
            else
            {
                // Just destroy the chain
                thisNode.KillCaterNodeChainIfHead();
            }

            StateNextHandler(instance, ref msg);
        }

        protected class Attacking : Fighter.FighterStateMachine.Attacking
        {
            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                StateNextHandler(instance, ref msg);

                // Always pivot my front node to face the front of the body
                CatersplitterNode caterNode = instance.User as CatersplitterNode;
                // Pivot45 is optional. When it exists it tracks the facing every frame.
                Node pivot = caterNode.Root.FindNodeByID(NodeID.Pivot45);
                if (pivot)
                {
                    pivot.FaceHeading = caterNode.Root.FaceHeading;
                }
            }

            /// <summary>
            /// Fires a projectile at the current target.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, CatersplitterNode.Messages.ShootProjectile msg)
            {
                CatersplitterNode caterNode = instance.User as CatersplitterNode;
                BrainAIFighter brain = caterNode.Brain as BrainAIFighter;
                // Nothing fires without a prefab or a current target.
                if (caterNode.shootProjectilePrefab != null && brain.CurrentTarget != null)
                {
                    var config = new Projectile.Configuration();
                    config.DamageOwner = new DamageOwner(caterNode);
                    // Aimed at the target's position when the shot is fired, with no lead.
                    config.MoveDirection = (brain.CurrentTarget.Root.TopDownPosition - caterNode.Root.TopDownPosition).GameSpaceXY;
                    config.FaceHeading = config.MoveDirection.GetHeadingFromDirection();
                    config.ControllerConfig = caterNode.shootProjectilePrefab.InitialControllerConfig;

                    Node spawnNode = caterNode.Root.FindNodeByID(NodeID.Proj0);
                    Projectile.Spawn(caterNode.shootProjectilePrefab, spawnNode.TopDownPosition, config, null);
                }
            }
        }


        protected class Dying : Fighter.FighterStateMachine.Dying
        {
        }
    }
}
