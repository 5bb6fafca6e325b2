/*
 * Builds a hierarchy of facing nodes on a character's transforms, each with an ID, a heading local
 * to its nearest parent node, and optional rounding of the heading when it is read. The world
 * heading is the sum of the unrounded local headings up the Parent chain, and it is rounded only
 * at the end. Changing a local heading re-places every descendant marked parentIsPivot. Each such
 * node's captured offset is rotated through its ancestors' new combined heading. Lookups by ID
 * stay inside the family that shares the nearest CharacterRoot, and GetOrAddToGameObject creates a
 * child node when an ID is missing.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
[ExecuteInEditMode]
public class Node : RBMonoBehaviour
{
	/// <summary>
	/// Heading that Reset gives a node with no parent node; a node that has a parent node gets 0
	/// instead.
	/// </summary>
	public const float DefaultFaceHeading = -90f;

    [System.Serializable]
    public class EnumKeyedListNode : EnumKeyedList<Node>
    {
    }

	[SerializeField]
	[BackingFieldTooltip]
    private NodeID nodeID;

	[SerializeField]
	[Tooltip("The node should pivot about the parent using its current local offset")]
	private bool parentIsPivot;

	[SerializeField]
	[Range(-180f, 180f)]
	private float localFaceHeading;

	[SerializeField]
	[Range(0f, 360f)]
	[Tooltip("The nearest degree to round the rotation to.")]
	private int degreeRounding;

    private Node parent;

	/// <summary>
	/// Position relative to the parent with the ancestors' combined heading rotated out, so it can
	/// be rotated again whenever a heading above changes.
	/// </summary>
	private Vector3 pivotOffset;
	/// <summary>
	/// Lets PivotOffset capture lazily when it is read before Initialize, Reset or OnValidate has
	/// run.
	/// </summary>
	private bool hasCapturedPivotOffset;

    /// <summary>
    /// Set by OnTransformParentChanged and Reset so the Parent getter searches again instead of
    /// returning the cached node.
    /// </summary>
    private bool parentNodeIsDirty = true;

    private CachedDirection faceDirection = new CachedDirection();
    private CachedDirection localFaceDirection = new CachedDirection();

    #region Properties

    public NodeID NodeID
    {
        get 
        {
            return this.nodeID;
        }
    }

    public float LocalFaceHeading
    {
        get
        {
			// Rounding applies only to the value read; the field keeps the raw heading, so
			// repeated sets and gets don't drift.
			float storedHeading = this.localFaceHeading;
			if (this.degreeRounding > 0)
			{
				return MathfUtilities.RoundToNearest(storedHeading, this.degreeRounding);
			}

			return storedHeading;
        }

        set
        {
            // Only invalidate the pivots if the value is not approximately the current value
			bool shouldUpdatePivots = !Mathf.Approximately(this.localFaceHeading, value);

			// Assigned before the loop because each child's rotation is derived from the headings
			// above it, including this new one.
			this.localFaceHeading = value;

			if (shouldUpdatePivots)
			{
				// Includes inactive descendants at every depth, not just direct children; the
				// pooled list is handed back to ListPool after the loop.
				var allNodes = this.GetComponentsInChildrenPooled<Node>(true);
				foreach (var node in allNodes)
				{
					if (node == this)
					{
						// Ignore invalidating ourselves
						continue;
					}

					if (!node.parentIsPivot)
					{
						continue;
					}

					// Rebuilds the child's local position from its captured offset, rotated by its
					// ancestors' current combined heading.
					var offsetFromPivot = node.GetOffsetFromPivotRotated();
					node.transform.localPosition = offsetFromPivot;
				}

				ListPool.Free(allNodes);
			}
        }
    }

	public float FaceHeading
	{
		get
		{
			float storedHeading = this.UnroundedFaceHeading;
			if (this.degreeRounding > 0)
			{
				return MathfUtilities.RoundToNearest(storedHeading, this.degreeRounding);
			}

			return storedHeading;
		}

		set
		{
			var actualParentHeading = this.Parent ? this.Parent.UnroundedFaceHeading : 0f;

			// DeltaAngle keeps the stored local heading within -180 to 180: a parent at 170 and a
			// target of -170 give 20 rather than -340.
			float delta = Mathf.DeltaAngle(actualParentHeading, value);
            this.LocalFaceHeading = delta;
		}
	}

	public float UnroundedFaceHeading
	{
		get
		{
			float heading = this.UnroundedLocalFaceHeading;

			// Apply our parent heading
			if (this.Parent != null)
			{
				// The parent's unrounded heading is added, so rounding does not compound down
				// the chain.
				heading += this.Parent.UnroundedFaceHeading;
			}

			return heading;
		}
	}

	public Vector2 FaceDirection
	{
		get
		{
			return this.faceDirection.GetDirectionForHeading(this.FaceHeading);
		}
	}

	public Vector2 LocalFaceDirection
	{
		get
		{
			return this.localFaceDirection.GetDirectionForHeading(this.LocalFaceHeading);
		}
	}

    [System.Serializable]
    private class CachedDirection
    {
        private Vector2 cachedDirection;
        private float lastCalculatedHeading = float.NaN;

        public Vector2 GetDirectionForHeading(float heading)
        {
            // lastCalculatedHeading starts as NaN, which never compares approximately equal, so
            // the first call always computes a direction.
            if (!Mathf.Approximately(lastCalculatedHeading, heading))
            {
                cachedDirection = Vector2Utilities.GetDirectionFromHeading(heading);
                lastCalculatedHeading = heading;
            }
            return cachedDirection;
        }
    }

	public Node Parent
	{
		get
		{
            // Always find the parent node when in edit mode (otherwise editor doesnt update)
            if (this.parentNodeIsDirty || (Application.isEditor && !Application.isPlaying))
            {
    			this.parent = this.FindParentNode();
                this.parentNodeIsDirty = false;
            }

			return this.parent;
		}
	}

    public Vector3 Position
    {
        get
        {
            return this.transform.position;
        }
    }

	public TopDown2DVector TopDownPosition
	{
		get
        {
            return new TopDown2DVector(this.transform.position);
        }
	}
	#endregion

	public static Node GetOrAddToGameObject(Node root, NodeID nodeID)
	{
		// Searches only nodes under root that share its CharacterRoot; when the ID is absent, a
		// new child GameObject named after the ID is created under root.
		if (root.HasNode(nodeID))
		{
			return root.FindNodeByID(nodeID);
		}
		else
		{
			var nodeObject = new GameObject(nodeID.ToString());
			nodeObject.transform.SetParent(root.transform);
			var newNode = nodeObject.AddComponent<Node>();
			newNode.nodeID = nodeID;
			return newNode;
		}
	}

	public TopDown2DVector GetGroundPointBelowNode()
	{
		var hit = WorldPhysics.ZCastAtGamePoint(this.TopDownPosition, float.NegativeInfinity);
		if (hit.IsHit)
		{
			return hit.Position2D;
		}

		return this.TopDownPosition;
	}

	public bool HasNode(NodeID id)
	{
		foreach (var node in this.GetChildrenInFamily())
		{
			if (node.NodeID == id)
			{
				return true;
			}
		}

		return false;
	}

	public Node FindNodeByID(NodeID id)
	{
		foreach (var node in this.GetChildrenInFamily())
		{
			if (node.NodeID == id)
			{
				return node;
			}
		}

		throw new KeyNotFoundException(string.Format("Could not find nodeID ({0}) that's a child of node ({1})", id.ToString(), this.name));
	}

	protected override void Initialize()
	{
		base.Initialize();
		this.CapturePivotPosition();
	}

	protected override void Reset()
	{
		base.Reset();
		this.parentNodeIsDirty = true;
		this.localFaceDirection = new CachedDirection();
		this.faceDirection = new CachedDirection();
		// FaceHeading is set before the pivot is captured, so children marked parentIsPivot are
		// first moved by their existing offsets. A node with no parent node gets the default
		// heading and ID value 0; others get heading 0 and ID value 1.
		this.FaceHeading = this.Parent == null ? Node.DefaultFaceHeading : 0f;
		this.nodeID = (NodeID)(this.Parent == null ? 0 : 1);

		this.CapturePivotPosition();

		this.RenameGameObjectForNodeID();
	}

    #region IUnityMethods

    protected void OnTransformParentChanged()
    {
        this.parentNodeIsDirty = true;
    }

	protected void OnValidate()
	{
		this.CapturePivotPosition();
		this.RenameGameObjectForNodeID();
	}

	#endregion

	private Node GetRootNode()
	{
		// Walks up Parent until it reaches a CharacterRoot node; a chain without one reaches a
		// null Parent and throws NullReferenceException.
		if (this.NodeID == NodeID.CharacterRoot)
		{
			return this;
		}
		else
		{
			return this.Parent.GetRootNode();
		}
	}

	private Node FindParentNode()
	{
		// We specifically want only a parent component here, not a component on this GameObject.
		// Specify "include inactive because we want to include this node"
		var nodesWithParents = this.GetComponentsInParent<Node>(true);
		for (int i = 0; i < nodesWithParents.Length; i++)
		{
			// GetComponentsInParent also returns this node's own component; with
			// DisallowMultipleComponent, skipping it leaves the node on the nearest ancestor
			// GameObject.
			if (nodesWithParents[i] != this)
			{
				return nodesWithParents[i];
			}
		}

		return null;
	}

	private Node[] GetNodeFamily()
	{
		var root = this.GetRootNode();

		var allNodes = new List<Node>(root.GetChildrenInFamily());
		allNodes.Add(root);
		return allNodes.ToArray();
	}

	private Node[] GetChildrenInFamily()
	{
		var root = this.GetRootNode();

		// Includes this node itself and inactive nodes; the root check drops nodes that belong to
		// a nested CharacterRoot below this one.
		var allNodes = this.GetComponentsInChildren<Node>(true);
		var allChildrenInFamily = new List<Node>();
		foreach (var node in allNodes)
		{
			if (node.GetRootNode() == root)
			{
				allChildrenInFamily.Add(node);
			}
		}

		return allChildrenInFamily.ToArray();
	}

	/// <summary>
	/// Sets the current position of this Node as the offset from pivot.
	/// </summary>
	private void CapturePivotPosition()
	{
		var localPosition = this.transform.localPosition;
		var rotationFromParents = this.GetRotationFromParents();
		// Example: an ancestors' combined heading of 90 and a local position of (0, 1, 0) store an
		// offset of (1, 0, 0), which GetOffsetFromPivotRotated turns back into (0, 1, 0).
		this.pivotOffset = Quaternion.Inverse(rotationFromParents) * localPosition;
		this.hasCapturedPivotOffset = true;
	}

	private Vector3 GetOffsetFromPivotRotated()
	{
		var rotationFromParents = this.GetRotationFromParents();
		return rotationFromParents * this.PivotOffset;
	}

	private Quaternion GetRotationFromParents()
	{
		// The node's total heading minus its own local heading is the sum of its ancestors' local
		// headings, applied as a rotation about Z.
		return Quaternion.AngleAxis(this.UnroundedFaceHeading - this.UnroundedLocalFaceHeading, Vector3.forward);
	}

	private float UnroundedLocalFaceHeading
	{
		get
		{
			return this.localFaceHeading;
		}
	}

	private Vector3 PivotOffset
	{
		get
		{
			if (!this.hasCapturedPivotOffset)
			{
				this.CapturePivotPosition();
			}

			return this.pivotOffset;
		}
	}

    private void RenameGameObjectForNodeID()
    {
        // The CharacterRoot keeps whatever name it has; for other nodes the name is written only
        // when it differs from the computed one.
        if (this.NodeID != NodeID.CharacterRoot)
        {
            var newName = string.Concat("Node_", this.NodeID.ToString());

            if (!string.Equals(this.transform.name, newName))
            {
                this.transform.name = newName;
            }
        }
    }
}
