using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Component to sort a sprite or sprites according to their Y-position in the world
/// </summary>
[DisallowMultipleComponent]
public class SortSpriteByY : RBMonoBehaviour
{
	/// <summary>
	/// Flag to regenerate the sort position on Update. Use this for moving things.
	/// </summary>
	[Tooltip("Flag to regenerate the sort position on Update. Use this for moving things.")]
	[SerializeField]
	private bool refreshEveryFrame;

	[SerializeField, BackingFieldTooltip]
	private int sortOffset = 0;

	/// <summary>
	/// The node to base sorting off of. Typically this is the root of the object. If no node is specified, transform position will be used.
	/// </summary>
	[Tooltip("The node to base sorting off of. Typically this is the root of the object. If no node is specified, transform position will be used.")]
	[SerializeField]
	private Node sortNode;

	/// <summary>
	/// References to the SpriteRenderers that should sort according to the sort Node.
	/// </summary>
	[Tooltip("References to the SpriteRenderers that should sort according to the sort Node.")]
	[SerializeField]
	private SpriteRenderer[] spritesToSort = new SpriteRenderer[0];

	/// <summary>
	/// References to the ParticleSystems that should sort according to the sort Node.
	/// </summary>
	[Tooltip("References to the ParticleSystems that should sort according to the sort Node.")]
	[SerializeField]
	private ParticleSystem[] particleSystemsToSort = new ParticleSystem[0];

	private Coroutine refreshSortCoroutine;

	public bool RefreshEveryFrame
	{
		get
		{
			return this.refreshEveryFrame;
		}

		set
		{
			this.refreshEveryFrame = value;

			// Turning this off needs no work here, because the coroutine exits once the flag is
			// false.
			if (this.refreshEveryFrame && this.enabled)
			{
				if (this.refreshSortCoroutine != null)
				{
					base.StopCoroutine(this.refreshSortCoroutine);
				}

				this.refreshSortCoroutine = base.StartCoroutine(this.RefreshSortForInterval());
			}
		}
	}

	public int SortOffset
	{
		get
		{
			return this.sortOffset;
		}

		set
		{
			this.sortOffset = value;
		}
	}

	public static SortSpriteByY AddToObject(GameObject parent, Node sortNode,
		SpriteRenderer[] spritesToSort, ParticleSystem[] particleSystemsToSort)
	{
		SortSpriteByY sorter = parent.AddComponent<SortSpriteByY>();
		sorter.Setup(sortNode, spritesToSort, particleSystemsToSort);
		return sorter;
	}

	/// <summary>
	/// Reapplies sorting order to all sprites in the current scene
	/// </summary>
	public void RefreshAllSprites()
	{
		// The pooled list must be returned after use, and it covers active objects in this scene
		// only.
		List<SortSpriteByY> spriteSorters = this.gameObject.scene.FindComponentsOfTypePooled<SortSpriteByY>(inactiveObjects: false);
		foreach (SortSpriteByY sorter in spriteSorters)
		{
			sorter.RefreshSorting();
		}

		ListPool.Free(spriteSorters);
	}

	/// <summary>
	/// Update the renderer's sorting order based on where the sortNode is.
	/// </summary>
	public void RefreshSorting()
	{
		// Lower objects get higher orders and draw in front. For example, y = 2.3 with offset 5
		// gives -2 + 5 = 3.
		int sortOrder = -Mathf.FloorToInt(this.GetSortingWorldPosition().y) + this.sortOffset;

		// Set the sorting order
		List<Renderer> renderersToSort = this.GetRenderersToSort();
		foreach (Renderer renderer in renderersToSort)
		{
			if (renderer != null)
			{
				renderer.sortingOrder = sortOrder;
			}
		}

		// The list is returned to the pool. Do not keep it beyond this method.
		ListPool.Free(renderersToSort);
	}

	protected override void Reset()
	{
		base.Reset();
		Node node = this.GetComponent<Node>();
		if (node == null)
		{
			node = this.GetComponentInParent<Node>();
		}

		this.Setup(node, this.GetComponentsInChildren<SpriteRenderer>(), this.GetComponentsInChildren<ParticleSystem>());
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		this.RefreshSorting();

		// The null check stops a second refresh loop from starting.
		if (this.refreshEveryFrame && this.refreshSortCoroutine == null)
		{
			this.refreshSortCoroutine = base.StartCoroutine(this.RefreshSortForInterval());
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Stop any applicable coroutines.
		if (this.refreshSortCoroutine != null)
		{
			base.StopCoroutine(this.refreshSortCoroutine);
			this.refreshSortCoroutine = null;
		}
	}

	/// <summary>
	/// Coroutine to refresh the sort at a specified time.
	/// </summary>
	/// <returns>Coroutine enumerator</returns>
	private IEnumerator RefreshSortForInterval()
	{
		// At a specified frequency, update the sort position.
		WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
		while (this.refreshEveryFrame)
		{
			this.RefreshSorting();
			// Refreshing at end of frame picks up this frame's movement before rendering.
			yield return waitForEndOfFrame;
		}
	}

	private void Setup(Node sortNode, SpriteRenderer[] spritesToSort, ParticleSystem[] particleSystemsToSort)
	{
		this.sortNode = sortNode;

		// Null arrays keep the existing non-null defaults, so the sort loop never iterates null.
		if (spritesToSort != null)
		{
			this.spritesToSort = spritesToSort;
		}

		if (particleSystemsToSort != null)
		{
			this.particleSystemsToSort = particleSystemsToSort;
		}
	}

	[NotNull]
	private List<Renderer> GetRenderersToSort()
	{
		List<Renderer> rendererList = ListPool.Allocate<Renderer>();
		rendererList.AddRange(this.spritesToSort);

		foreach (ParticleSystem particleSystem in this.particleSystemsToSort)
		{
			// A particle system with no Renderer adds null here. RefreshSorting skips nulls.
			rendererList.Add(particleSystem.GetComponent<Renderer>());
		}

		return rendererList;
	}

	private Vector3 GetSortingWorldPosition()
	{
		Vector3 position = Vector3.zero;
		// Outside play mode the node's ground point is not used, and the transform position is
		// used instead.
		if (this.sortNode != null && Application.isPlaying)
		{
			position = this.sortNode.GetGroundPointBelowNode().GameSpaceXY;
		}
		else
		{
			position = this.transform.position;
		}

		return position;
	}
}
