/*
 * Grows a vine chain that puts a flower on each node whose index is listed in
 * segmentIndecesWithFlowers, and shrinks the chain to zero segments once every spawned flower is
 * dead. AddNode and DestroyLastNode extend the base node handling to spawn or kill the flower on
 * the end node, and BaseUpdate checks the flowers on every update.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;

/// @brief A vine chain that grows flowers on chosen segments and withers once they are all dead.
public class ForestVine : FXChain
{
    [Header("Vine")]
    [SerializeField]
    [Tooltip("The prefab to use for flowers on this vine.")]
    private Doodad flowerPrefab;

    [SerializeField]
    [Tooltip("Segment indeces that should have flowers.")]
    private List<int> segmentIndecesWithFlowers;

    private List<Doodad> spawnedFlowers;

    private List<Doodad> SpawnedFlowers
    {
        get
        {
            spawnedFlowers.RemoveNullEntries();
            return spawnedFlowers;
        }
    }

    /// @copydoc FXChain::Initialize
    protected override void Initialize()
    {
        base.Initialize();
        spawnedFlowers = new List<Doodad>();
    }

    /// @copydoc FXChain::BaseUpdate
    protected override void BaseUpdate(float deltaTime)
    {
        base.BaseUpdate(deltaTime);
        // HasFlowers comes first because FlowersAreDead returns true for an empty list, which
        // would wither a vine that never had flowers.
        if (HasFlowers() && FlowersAreDead())
        {
            DesiredNumSegments = 0;
        }
    }

    /// @copydoc FXChain::AddNode
    protected override void AddNode()
    {
        base.AddNode();
        FX lastNode = SpawnedNodes.Last();
        // After the base call the new node is last, so its index is CurrentNumNodes - 1; with
        // indices {2, 5} the third and sixth nodes get flowers.
        if (segmentIndecesWithFlowers.Contains(CurrentNumNodes - 1))
        {
            AddFlowerToNode(lastNode);
        }
    }

    /// @copydoc FXChain::DestroyLastNode
    protected override void DestroyLastNode()
    {
        FX lastNode = SpawnedNodes.Last();
        // Checked before the base call, while the node being removed is still counted.
        if (segmentIndecesWithFlowers.Contains(CurrentNumNodes - 1))
        {
            Doodad flower = lastNode.GetComponentInChildren<Doodad>();
            if (flower != null)
            {
                flower.SendMsg<FX.Messages.Die>(default(FX.Messages.Die));
            }
        }

        lastNode.SetShadowEnabled(false);
        base.DestroyLastNode();
    }

    private void AddFlowerToNode(FX node)
    {
        Doodad flower = WorldObject.Spawn2D<Doodad>(flowerPrefab, node.Root.TopDownPosition, -90f);
        // Parented at local zero so the flower moves with its node.
        flower.transform.SetParent(node.transform);
        flower.transform.localPosition = Vector3.zero;
        SpawnedFlowers.Add(flower);
    }

    private bool HasFlowers()
    {
        foreach (Doodad flower in SpawnedFlowers)
        {
            if (flower != null)
            {
                return true;
            }
        }

        return false;
    }

    private bool FlowersAreDead()
    {
        foreach (Doodad flower in SpawnedFlowers)
        {
            if (!flower.IsDead)
            {
                return false;
            }
        }

        return true;
    }
}
