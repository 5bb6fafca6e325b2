/*
 * Replaces this object with another one in a single instant use. On exit it spawns the
 * replacement, then destroys its own GameObject.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

public class RepairInteractable : Interactable
{
    [Header("Repair Interactable")]
    [NotNull]
    [SerializeField]
    [BackingFieldTooltip]
    private WorldObject replacementObject;

    [SerializeField]
    [Tooltip("Node from which to spawn the replacementObject.")]
    private Node replacementSpawnNode;

    protected WorldObject ReplacementObject
    {
        get { return this.replacementObject; }
    }

    protected override bool IsInstantUse
    {
        get { return true; }
    }

    public override bool IsUsable()
    {
        return true;
    }

    protected override void OnExitUseInteractable()
    {
        base.OnExitUseInteractable();

        // Without a spawn node, the replacement appears at the root node of this object's root
        // WorldObject.
        Node nodeToSpawnReplacement = (this.replacementSpawnNode != null)
            ? this.replacementSpawnNode
            : this.gameObject.GetRootWorldObject().Root;

        WorldObject.Spawn2D<WorldObject>(this.ReplacementObject, nodeToSpawnReplacement.TopDownPosition, -90f);
        // The replacement is spawned before this object is destroyed.
        GameObject.Destroy(this.gameObject);
    }
}
