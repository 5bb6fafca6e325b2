using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Component that stamps objects into the world.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(PolygonCollider2D))]
public class ObjectStampGroup : RBMonoBehaviour
{
	private const string RecyclingBinGameObjectName = "Recycling Bin";

	[SerializeField]
	[Tooltip("")]
	private bool isMasterSceneGroup;

	/// <summary>
	/// Flags whether or not the bounding box is visible in the Editor.
	/// </summary>
	[SerializeField]
	[Tooltip("Flags whether or not the bounding box is visible in the Editor.")]
	private bool showBoundingBox;

	/// <summary>
	/// The stamps to use for this group.
	/// </summary>
	[SerializeField]
	[Tooltip("The stamps to use for this group.")]
	private List<Stamp> stamps;

	/// <summary>
	/// The distance between each placed object.
	/// </summary>
	[SerializeField]
	[Tooltip("The distance between each placed object.")]
	private Vector2 offset;

	/// <summary>
	/// The amount to offset odd-numbered rows by.
	/// </summary>
	[SerializeField]
	[Tooltip("The amount to offset odd-numbered rows by.")]
	private float rowShift;

	/// <summary>
	/// The placed objects current in this group.
	/// </summary>
	[SerializeField]
	[ReadOnly]
	[Tooltip("The placed objects current in this group.")]
	private List<PlacedObject> placedObjects;

	private PolygonCollider2D polyCollider;
	private Transform recyclingBin;

	protected override void Initialize()
	{
		// The class runs in edit mode. Initialization and collider disabling happen only in play
		// mode, so the polygon stays editable in the editor.
		if (Application.isPlaying)
		{
			base.Initialize();
			// In play mode the polygon only marks the stamp area, so it is disabled to keep it out
			// of physics.
			this.GetExpectedComponent<PolygonCollider2D>().enabled = false;
		}
	}

	/// <summary>
	/// Placed objects info.
	/// </summary>
	[System.Serializable]
	private struct PlacedObject
	{
		/// <summary>
		/// Position of the placed object in the grid.
		/// </summary>
		public Vector2 Index;

		/// <summary>
		/// The object itself.
		/// </summary>
		public GameObject Instance;
	}

	/// <summary>
	/// Stamp info.
	/// </summary>
	[System.Serializable]
	private struct Stamp
	{
		///Reference to the object's prefab.
		public GameObject Prefab;

		/// <summary>
		/// Relative weight of this Stamp.
		/// Larger weights mean the stamp will be placed in the group with more frequency.
		/// </summary>
		public int Weight;
	}
}
