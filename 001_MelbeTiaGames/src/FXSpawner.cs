/*
 * Spawns the ammo at the given index at the root's position with no further setup.
 */
using UnityEngine;

public class FXSpawner : PatternSpawner<FX> {

    protected override FX SpawnAndConfigureShotIndex(int index)
    {
        return WorldObject.Spawn2D<FX>(this.Ammo[index], this.Root.TopDownPosition);
    }
}
