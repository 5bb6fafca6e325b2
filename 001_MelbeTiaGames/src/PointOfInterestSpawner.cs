/*
 * Maps point-of-interest tag sets to prefabs and spawn nodes, spawns the prefabs for a given tag
 * set and reports which tags this spawner supports. Spawning and HasPOITag need an exact tag-set
 * match, while GetPOITags ORs every entry's tags together.
 */
using UnityEngine;

public class PointOfInterestSpawner : RBMonoBehaviour
{
	[System.Serializable]
	private class TagAndPrefab
	{
		[SerializeField]
		private PointOfInterestTags tags = PointOfInterestTags.None;
		public PointOfInterestTags Tags
		{
			get { return this.tags; }
			set { this.tags = value; }
		}

		[SerializeField]
		private WorldObject prefab = null;
		public WorldObject Prefab
		{
			get { return this.prefab; }
			set { this.prefab = value; }
		}

		[SerializeField]
		private Node node = null;
		public Node Node
		{
			get { return this.node; }
			set { this.node = value; }
		}
	}

	[SerializeField]
	private TagAndPrefab[] possibleTags = null;

	public void SpawnPOITag(Transform parent, PointOfInterestTags tags)
	{
		foreach (TagAndPrefab condition in this.possibleTags)
		{
			if (condition.Tags == tags && condition.Prefab != null)
			{
				// An entry without its own node spawns at the Node on this GameObject, and every
				// matching entry that has a prefab spawns, so duplicate entries give several
				// instances.
				Node node = condition.Node != null ? condition.Node : this.gameObject.GetComponent<Node>();
				WorldObject instance = WorldObject.Spawn2D(condition.Prefab, node.TopDownPosition, faceHeading: -90.0f);
				instance.transform.SetParent(parent);
			}
		}
	}

    /// <summary>
    /// This check ignores whether the entry has a prefab, so it can return true for tags that
    /// SpawnPOITag spawns nothing for.
    /// </summary>
    public bool HasPOITag(PointOfInterestTags tags)
    {
        foreach (TagAndPrefab condition in this.possibleTags)
        {
            if (condition.Tags == tags)
            {
                return true;
            }
        }

        return false;
    }

    public PointOfInterestTags GetPOITags()
    {
	    PointOfInterestTags possibleTagBits = PointOfInterestTags.None;
	    foreach (TagAndPrefab condition in this.possibleTags)
	    {
		    possibleTagBits |= condition.Tags;
	    }

	    return possibleTagBits;
    }
}
