using System;
using MelbeTiaGames.StateMachine;
using UnityEngine;

public class BrainAICaterspitter : BrainAICater
{
    /// <summary>
    /// The initial attack direction that the Caterspitter is using.
    /// </summary>
    private Vector2 initialAttackDirection;

    protected override void ConfigureFighterForAttack(Enum attackType)
    {
        base.ConfigureFighterForAttack(attackType);

        // The face direction is captured once per attack, so later turns are measured against
        // where the attack began.
        this.initialAttackDirection = this.ControlledObject.Root.FaceDirection;
    }

    protected override void UpdateDirectionForCurrentAttack()
    {
        base.UpdateDirectionForCurrentAttack();

        // The Caterspitter's ranged attack should never turn back against its initial direction.
        Fighter fighter = (Fighter)this.ControlledObject;
        // A negative dot product means the wanted facing has turned more than 90 degrees away from
        // the initial direction.
        if (fighter.CurrentAttackType != null
            && fighter.CurrentAttackType.Equals(Fighter.AttackType.Ranged1)
            && Vector2.Dot(this.initialAttackDirection, fighter.WantsTo.FaceDirection) < 0)
        {
            // The direction is opposite our initial direction, so we need to pick a new direction.
            int sign = Vector3.Cross(this.initialAttackDirection, fighter.WantsTo.FaceDirection).z < 0 ? 1 : -1;
            Vector2 newDirection = sign >= 0
                ? new Vector2(this.initialAttackDirection.y, -this.initialAttackDirection.x)
                : new Vector2(-this.initialAttackDirection.y, this.initialAttackDirection.x);

            fighter.WantsTo.MoveDirection = newDirection;
            fighter.WantsTo.FaceDirection = newDirection;
        }
    }

    /// <summary>
    /// State machine for driving the brain of the Caterspitter.
    /// </summary>
    protected class BrainAICaterspitterStateMachine : BrainAICater.BrainAICaterStateMachine
    {
        /// <summary>
        /// State for handling damage and allowing the player to counter-attack.
        /// </summary>
        protected class Normal : BrainAICater.BrainAICaterStateMachine.Normal
        {
        }
    }
}
