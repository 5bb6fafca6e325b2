using System;

/// <summary>
/// Task to perform one attack. It lasts until the attack completes and is not interrupted by a
/// new goal.
/// </summary>
public class TaskAttack : Task
{
    public TaskAttack(Enum attackEnum)
    {
        this.AttackEnum = attackEnum;
    }

    /// <summary>
    /// Gets the attack type to perform.
    /// </summary>
    public Enum AttackEnum { get; private set; }

    public override bool IsInterruptable
    {
        get { return false; }
    }
}
