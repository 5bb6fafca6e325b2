/*
 * Lets the primary player drive an enemy fighter. Binding assigns Player.Primary as its
 * controller, and an added normal check turns the melee button into an attack want.
 */
using UnityEngine;

public class BrainHumanEnemy : BrainHumanFighter
{
    public override void BindToObject(WorldObject controlledObject)
    {
        base.BindToObject(controlledObject);
        this.SetControllingPlayer(Player.Primary);
    }

    protected override void AddInputChecks()
    {
        base.AddInputChecks();
        this.NormalActions.Add(this.CheckEnemyAttacks);
    }

    private void CheckEnemyAttacks(Player player, WorldObject controlledObject)
    {
        Fighter enemy = this.ControlledObject as Fighter;
        Rewired.Player inputPlayer = player.Input;
        // Runs after the fighter's CheckAttacks and clears the wants again. They become true only
        // while Attack_Melee is held, giving Ranged1 for a BombThrower or Melee1 for a Grunt.
        enemy.WantsTo.Attack = false;
        enemy.WantsTo.AttackType = null;
        if (inputPlayer.GetButton(RewiredConsts.Action.Attack_Melee))
        {
            // Throw bombs
            if (enemy is BombThrower)
            {
                enemy.WantsTo.Attack = true;
                enemy.WantsTo.AttackType = Fighter.AttackType.Ranged1;
            }

            // Attack
            if (enemy is Grunt)
            {
                enemy.WantsTo.Attack = true;
                enemy.WantsTo.AttackType = Fighter.AttackType.Melee1;
            }
        }
    }
}
