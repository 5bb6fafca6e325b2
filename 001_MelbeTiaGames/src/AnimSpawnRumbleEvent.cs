using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Anim event for spawning a rumble effect.
/// </summary>
public class AnimSpawnRumbleEvent : AnimEvent
{
    [NotNull]
    [SerializeField]
    [Tooltip("The Rumble to spawn from the animating object")]
    private RumbleInfo rumbleToSpawn = null;

    [SerializeField]
    [Tooltip("The node to spawn from.")]
    private NodeID spawnNodeID = default(NodeID);

    /// <summary>
    /// Override the <see cref="AnimEvent.Execute(WorldObject)"/> method to spawn a rumble.
    /// </summary>
    /// <param name="worldObject">World object.</param>
    public override void Execute(WorldObject worldObject)
    {
        if (worldObject != null && this.rumbleToSpawn != null)
        {
            // The rumble starts at the node's position, not its top-down or ground position.
            Node spawnNode = worldObject.FindNodeByID(this.spawnNodeID);
            RumbleManager.Instance.StartRumble(spawnNode.Position, this.rumbleToSpawn);
        }
    }
}
