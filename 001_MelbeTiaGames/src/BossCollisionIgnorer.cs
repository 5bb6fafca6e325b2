using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Forces whatever collider on the object to ignore all other bosses.
/// </summary>
[RequireComponent(typeof(WorldObject))]
public class BossCollisionIgnorer : RBMonoBehaviour {
    [Header("Boss Collision Ignorer")]
    [SerializeField]
    [Tooltip("Whether or not trigger colliders (for both parties) should be affected.")]
    private bool affectTriggers;

    protected override void LateInitialize() {
        base.LateInitialize();

        WorldObject worldObject = this.GetExpectedComponent<WorldObject>();
        BossEncounter bossEncounter = worldObject.GetContainingRoom().Encounter as BossEncounter;
        // Objects outside a boss encounter room are left as they are.
        if (bossEncounter) {

            // If the WorldObject has a collider, set it to be ignored by the boss
            bossEncounter.Boss.SetCollisionIgnoredAgainstWorldObject(worldObject, true, this.affectTriggers);
        }
    }
}
