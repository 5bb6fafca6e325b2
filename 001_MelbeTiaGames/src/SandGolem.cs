/*
 * On a fist-slam impact during its attack, the golem spawns a line sequencer of sand blasts from a
 * node picked by its facing. It then aims the line at the target's last known position and gives
 * the sequencer a damage owner for its projectiles.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// An NPC that is a palyer-hitting slab of solid sand.
/// </summary>
public partial class SandGolem : Fighter
{
    [Header("Sand Golem")]
    [SerializeField]
    [Tooltip("The prefab to spawn for spawning the line of sand blasts.")]
    private SpawnerTrapLineSequencer sandBlastSpawnerPrefab;

    [SerializeField]
    [Tooltip("The NodeID to spawn the SandBlastSpawnerPrefab from when facing right.")]
    private NodeID sandBlastSpawnerNodeIDRight;

    [SerializeField]
    [Tooltip("The NodeID to spawn the SandBlastSpawnerPrefab from when facing left.")]
    private NodeID sandBlastSpawnerNodeIDLeft;

    protected class SandGolemStateMachine : FighterStateMachine
    {
        protected class Attacking : FighterStateMachine.Attacking
        {
            private static void Handle(StateMachine.Instance instance, Messages.HandleFistSlamImpact msg)
            {
                var sandGolem = (SandGolem)instance.User;

                // Any facing other than Right uses the left node.
                NodeID sandBlastNodeId =
                    sandGolem.CurrentFacingBlend == BlendDirection.Right
                        ? sandGolem.sandBlastSpawnerNodeIDRight
                        : sandGolem.sandBlastSpawnerNodeIDLeft;

                var spawnPos2d = sandGolem.FindNodeByID(sandBlastNodeId).TopDownPosition;
                var spawner = WorldObject.Spawn2D(
                    sandGolem.sandBlastSpawnerPrefab,
                    spawnPos2d,
                    -90);

                // spawn-to-victim gets the resultant horizontal vector.
                Vector2 spawnDir = (((BrainAIFighter)sandGolem.Brain).LastKnownTargetPosition - spawnPos2d).GameSpaceXY.normalized;
                // Keeps the line's length but turns it toward the target. For example, a SpawnLine
                // of (0, 5) with a direction of (0.6, 0.8) becomes (3, 4), still 5 long.
                spawner.SpawnLine = spawnDir * spawner.SpawnLine.magnitude;

                // Setup a damage owner so the sand blast projectiles know who spawned them.
                spawner.DamageOwner = new DamageOwner(sandGolem);
            }
        }
    }
}
