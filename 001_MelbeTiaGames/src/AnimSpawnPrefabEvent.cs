using UnityEngine;
using MelbeTiaGames.Tools;
using System.Collections;

/// <summary>
/// Simple, scriptable anim event that spawns a prefab at a node.
/// Useful for spawning a particle effect, like dust under an object.
/// </summary>
public class AnimSpawnPrefabEvent : AnimEvent
{
    [SerializeField]
    [Tooltip("Offset from world object itself where prefab will spawn, applied last.")]
    private Vector2 spawnPositionOffset = Vector2.zero;

    [NotNull]
    [SerializeField]
    [Tooltip("The prefab to spawn from the animating object")]
    private GameObject prefabToSpawn = null;

    [SerializeField]
    [Tooltip("The node to spawn from.")]
    private NodeID spawnNodeID = default(NodeID);

	[SerializeField]
	[Tooltip("If true, the object will be spawned on the ground below the Node.")]
	private bool useGroundPosition = false;
	
	[SerializeField]
	[Tooltip("If true, the spawned object will remain unattached to the object playing this animation.")]
	private bool isDetached = false;

    /// <summary>
    /// Override the <see cref="AnimEvent.Execute(WorldObject)"/> method to 
    /// spawn a prefab with some params.
    /// </summary>
    /// <param name="worldObject">World object.</param>
    public override void Execute(WorldObject worldObject)
    {
        // Does nothing when either the world object or the prefab is null, so the event is a no-op
        // on an unset prefab.
        if (worldObject != null && this.prefabToSpawn != null)
        {
			Node spawnNode = worldObject.FindNodeByID(this.spawnNodeID);
			TopDown2DVector spawnPosition = spawnNode.TopDownPosition;
			
			// Ground position replaces the node position entirely; the offset is still added on
			// top afterwards.
			if (this.useGroundPosition)
			{
				spawnPosition = spawnNode.GetGroundPointBelowNode();
			}

			GameObject spawnedObject = null;
			// A prefab carrying a WorldObject goes through Spawn2D in top-down space and takes the
			// node's facing; any other prefab is instantiated at the world-space point with the
			// owner's rotation.
			if (this.prefabToSpawn.GetComponent<WorldObject>() != null)
			{
				// If the spawn object is a world object, spawn it as a world object.
				// Stack the spawn position on top of the spawn node
				TopDown2DVector spawnPositionWithOffset = spawnPosition + new TopDown2DVector(this.spawnPositionOffset);
				WorldObject spawnedWorldObject = WorldObject.Spawn2D(
                    this.prefabToSpawn.GetComponent<WorldObject>(),
                    spawnPositionWithOffset,
					spawnNode.FaceHeading);

				spawnedObject = spawnedWorldObject.gameObject;
			}
			else
			{
				// Stack the spawn position on top of the spawn node
				Vector3 spawnPositionWithOffset = spawnPosition.WorldSpaceVector + (Vector3)this.spawnPositionOffset;
				spawnedObject =
					GameObject.Instantiate<GameObject>(
						this.prefabToSpawn,
                        spawnPositionWithOffset,
						worldObject.transform.rotation);
			}
			
			// Objects that are not detached are parented under the animating object,
			// keeping their world position.
			if (!this.isDetached)
			{
				spawnedObject.transform.SetParent(worldObject.transform, true);
			}
        }
    }
}
