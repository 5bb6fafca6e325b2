/*
 * Adds a HeroCloneController to the owner's GameObject, then spawns the gadget's doodad as usual.
 */
using UnityEngine;

public class AutonomousReplicatorDispenser : Gadget
{
    protected override Doodad SpawnGadgetDoodad()
    {
        this.Owner.gameObject.AddComponent<HeroCloneController>();
        return base.SpawnGadgetDoodad();
    }
}
