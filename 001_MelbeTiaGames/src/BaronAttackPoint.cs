using UnityEngine;
using MelbeTiaGames.Tools;

[RequireComponent(typeof(Node))]
public class BaronAttackPoint : RBMonoBehaviour
{
	#region Variables (Serializable)

	[Header("Baron Attack Point")]
	[SerializeField, Tooltip(""), EnumFlags]
	private Baron.AttackID allowedAttacks;

	#endregion

	#region Variables (Private)

	private Node root;

	#endregion 

	#region Properties (Public)

	public TopDown2DVector Position { get { return root.TopDownPosition; } }
	public TopDown2DVector GroundPosition { get { return root.GetGroundPointBelowNode(); } }
	public TopDown2DVector[] LightningRainPositions { get; private set; }

	#endregion

	#region Functions (Extensions from RBMonoBehaviour)

	/// <summary>
	/// The positions are cached here, so LightningRainPositions is null until Initialize has run.
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();

		root = this.GetExpectedComponent<Node>();

		CacheLightningRainPositions();
	}

	#endregion

	#region Functions (Private)

	private void CacheLightningRainPositions()
	{
		// Get lightning positions and sort them by distance, farthest first.
		var markers = this.GetComponentsInChildrenPooled<BaronLightningMarker>(true);
		// The comparison returns 1 when a is nearer, so nearer markers sort after farther ones. It
		// returns 0 when two markers are at equal distance.
		markers.Sort(new System.Comparison<BaronLightningMarker>(delegate (BaronLightningMarker a, BaronLightningMarker b) { return (b.Position - this.Position).SqrMagnitude.CompareTo((a.Position - this.Position).SqrMagnitude); }));

		LightningRainPositions = new TopDown2DVector[markers.Count];
		for (int i = 0; i < LightningRainPositions.Length; i++)
		{
			LightningRainPositions[i] = markers[i].Position;
			// Markers only carry a position, so they are destroyed once it is copied. Later reads
			// use the cached array, never the markers.
			GameObject.Destroy(markers[i].gameObject);
		}

		// The pooled list is returned only after the loop, because the loop still reads it.
		ListPool.Free(markers);
	}
	#endregion
}
