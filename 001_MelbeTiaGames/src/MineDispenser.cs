/*
 * Drops the configured mine at the owner's root position with heading 0, crediting damage to the
 * owner.
 */
using UnityEngine;
using MelbeTiaGames.StateMachine;

public class MineDispenser : Gadget
{
    protected override Doodad SpawnGadgetDoodad()
    {
        return Mine.Spawn((Mine)this.DoodadPrefab, this.Owner.Root.TopDownPosition, new DamageOwner(this.Owner), 0f);
    }
}
