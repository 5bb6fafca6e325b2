/*
 * Places a shadow sprite at the ground point below a tracked Node, hides it in some cases, and can
 * move a reflection transform down in proportion to the node's height above ground. LateUpdate
 * calls Refresh every frame. Refresh also reapplies the fixed sorting layer. LateInitialize
 * assigns the shared shadow material and records the reflection's starting local position, which
 * Refresh uses as the base for its offset.
 */
using UnityEngine;
using MelbeTiaGames.Tools;
using BitStrap;

[RequireComponent(typeof(SpriteRenderer))]
public class WorldShadow : RBMonoBehaviour
{
	/// <summary>
	/// Sorting layer id, applied when the component is created and again on every Refresh.
	/// </summary>
	public const int ShadowSortingLayer = -413221549;

	[Tooltip("The Node to align the shadow with. When the node is at 0 height, the shadow will be directly on the node.")]
	[SerializeField]
	private Node nodeToTrack = null;

	// Reflection sprite is a gameobject used to show reflections in water. It's optional.
	[Tooltip("Reflection sprite is a gameobject used to show reflections in water. It's optional.")]
	[SerializeField]
	private Transform reflectionSprite = null;

	private SpriteRenderer spriteRenderer;
	private Vector3 initialReflectionOffset;

	public SpriteRenderer SpriteRenderer
	{
		get
		{
			if (this.spriteRenderer == null)
			{
				// Cached on first use, adding a SpriteRenderer if one is missing, so AddToObject
				// can set the sprite straight after AddComponent.
				this.spriteRenderer = this.GetOrAddComponent<SpriteRenderer>();
			}

			return this.spriteRenderer;
		}
	}

	public static WorldShadow AddToObject(GameObject parent, Sprite shadowSprite, Node trackingNode)
	{
		WorldShadow worldShadow = parent.AddComponent<WorldShadow>();

		worldShadow.nodeToTrack = trackingNode;
		worldShadow.SpriteRenderer.sprite = shadowSprite;
		worldShadow.SpriteRenderer.sortingLayerID = ShadowSortingLayer;

		return worldShadow;
	}

	[Button]
	public void Refresh()
	{
		if (this.nodeToTrack != null)
		{
			TopDown2DVector groundPointDirectlyBelowNode = this.nodeToTrack.GetGroundPointBelowNode();
			// The sprite is hidden when the ground height below is greater than the node's height,
			// or when the ground height is exactly -160.
			bool isNodeAboveGround = groundPointDirectlyBelowNode.GameHeight > this.nodeToTrack.TopDownPosition.GameHeight;

			// This will need to be changed if we support rendering below ground levels for some reason (holes in ground)
			bool isTrackingOutsideLevels = groundPointDirectlyBelowNode.GameHeight == -160f;
			this.SpriteRenderer.enabled = !(isNodeAboveGround || isTrackingOutsideLevels);

			this.transform.position = groundPointDirectlyBelowNode.WorldSpaceVector;

			if (this.reflectionSprite != null)
			{
				float nodeHeight = this.nodeToTrack.TopDownPosition.GameHeight;
				float heightAboveGround = nodeHeight - groundPointDirectlyBelowNode.GameHeight;
				// Very approximate derived value to represent a negative "height" of the ground for the reflection
				float reflectionNegativeHeightInTopDown = 0.91845f * heightAboveGround;
				this.reflectionSprite.localPosition = this.initialReflectionOffset + new Vector3(0, -reflectionNegativeHeightInTopDown, 0);
			}
		}

		this.UpdateSorting();
	}

	protected override void Reset()
	{
		base.Reset();

		// Find the node in the parent
		this.nodeToTrack = this.GetComponentInParent<Node>();
	}

	protected override void LateInitialize()
	{
		base.LateInitialize();
		Material shadowMaterial = ApplicationManager.Instance.ShadowMaterial;
		if (shadowMaterial != null)
		{
			// The material is only replaced when the application supplies one; otherwise the
			// renderer keeps its current material.
			SpriteRenderer.sharedMaterial = shadowMaterial;
		}

		if (this.reflectionSprite != null)
		{
			this.initialReflectionOffset = this.reflectionSprite.localPosition;
		}

		this.ErrorForShadowColor();
	}

	private void LateUpdate()
	{
		this.Refresh();
	}

	private void UpdateSorting()
	{
		this.SpriteRenderer.sortingLayerID = ShadowSortingLayer;
	}

	private void OnValidate()
	{
		this.ErrorForShadowColor();
	}

	private void ErrorForShadowColor()
	{
	}
}
