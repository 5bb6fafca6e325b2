/*
 * Spawns doodad ammo at the root's position. If the doodad has a BaseController2D it gets a random
 * vertical speed, and if that controller is a BipedController2D it also gets a random ground speed
 * and a move direction built from the pattern heading plus the root's facing.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

public class DoodadSpawner : PatternSpawner<Doodad> {

    protected override Doodad SpawnAndConfigureShotIndex(int index)
    {
        var doodad = WorldObject.Spawn2D<Doodad>(this.Ammo[index], this.Root.TopDownPosition);
        BaseController2D doodadController = doodad.GetComponent<BaseController2D>();

        // Apply Settings
        if(doodadController)
        {
            
            // Z Velocity (Vertical Speed)
            float speedZ = this.SpeedZMinMax != FloatBounds.NaN ?
                this.SpeedZMinMax.GetRandomValueWithinBounds() :
                0f;
            // A bound left at FloatBounds.NaN counts as unset and gives a vertical speed of 0.
            doodadController.SetVerticalSpeed(speedZ);

            // Biped XY Speed
            BipedController2D doodadBiped = doodadController as BipedController2D;
            if (doodadBiped)
            {
                // An unset XY bound likewise gives a ground speed of 0.
                float speedXY = this.SpeedXYMinMax != FloatBounds.NaN ?
                    this.SpeedXYMinMax.GetRandomValueWithinBounds() :
                    0f;
                
                doodadBiped.ConfigBiped2d.MoveSpeed = speedXY;
                doodadBiped.DesiredBiped2d.MoveScale = 1f;

                // Apply throw heading
                Vector2 heading = Vector2Utilities.GetDirectionFromHeading(
                    this.ShotPattern.Get(index) + this.Root.LocalFaceHeading);
                // The heading for this index comes from the shot pattern, is offset by the root's
                // facing and is turned into a unit direction.
                doodadBiped.DesiredBiped2d.MoveDirection = heading;
            }
        }

        return doodad;
    }
}
