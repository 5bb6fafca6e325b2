/*
 * Reports a marker's top-down position, looking up its Node on first access and reusing it
 * afterwards.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

[RequireComponent(typeof(Node))]
[RequireComponent(typeof(SpriteRenderer))]
public class BaronLightningMarker : RBMonoBehaviour
{
	private Node root;
	public TopDown2DVector Position { get
		{
			if (this.root == null)
			{
				this.root = this.GetExpectedComponent<Node>();
			}
			return this.root.TopDownPosition;
		}
	}
}
