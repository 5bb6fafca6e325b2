using System;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Data asset for one attack of a Fighter: how it plays, its timed windows, the collision it
/// spawns, the damage it deals and the effects of its hits.
/// </summary>
[CreateAssetMenu(menuName = "Attack")]
public class Attack : ScriptableObject
{
    /// <summary>
    /// What a timed attack window allows while it is open. The values index the attack's windows.
    /// </summary>
    public enum WindowAction
    {
        QueueAttackMidCurrAnimation,
        QueueAttackAfterHit,
        AllowMove,
        AllowDirectControl,
        EnableAttackCollision,
    }

    /// <summary>
    /// Which of the wanted directions drives movement during the attack.
    /// </summary>
    public enum MovementMode
    {
        MoveInFaceDir,
        MoveInMoveDir,
    }

    [SerializeField]
    private AttackBehavior attackBehavior;

    [SerializeField]
    [Tooltip("The animation played by the attack.")]
    private EnumerationEntry animationEnum;

    [SerializeField]
    [Tooltip("The animation played while moving, for charged attacks.")]
    private EnumerationEntry animationEnumMove;

    [SerializeField]
    [Tooltip("The attack that follows this one in a chain, e.g. charge loop after charge start.")]
    private Attack chainedAttack;

    [SerializeField]
    [Tooltip("A partial attack plays nothing itself and only changes how others play.")]
    private bool isPartial;

    [SerializeField]
    [Tooltip("Seconds the attack lasts, for attacks with a timed loop.")]
    private float attackDuration;

    [SerializeField]
    [Tooltip("How often the repeated part of a repeating attack plays.")]
    private IntBounds numAttackRepeats = new IntBounds(1, 1);

    [SerializeField]
    [Tooltip("Windows of time from the start of the attack, one per WindowAction, in its order.")]
    private AttackWindow[] attackEventWindows = new AttackWindow[0];

    [SerializeField]
    [Tooltip("The collision object spawned while the EnableAttackCollision window is open.")]
    private GameObject attackCollisionPrefab;

    [SerializeField]
    [Tooltip("The node the attack collision is attached to.")]
    private NodeID attackCollisionNodeID;

    [SerializeField]
    private AttackDirection attackDirection;

    [SerializeField]
    private DamageInfo damageInfo;

    [SerializeField]
    private MovementMode moveMode;

    [SerializeField]
    [Tooltip("If set, movement during the attack follows the wanted throttle; otherwise it is full speed.")]
    private bool isMoveThrottled;

    [SerializeField]
    [Tooltip("Spawned at every solid hit.")]
    private FX hitFX;

    [SerializeField]
    [Tooltip("Spawned at a solid hit that was taken.")]
    private FX hitFXEffective;

    [SerializeField]
    [Tooltip("Spawned at a solid hit that was denied or hit something without health.")]
    private FX hitFXNonEffective;

    [SerializeField]
    private AIConfig aiAttackInfo = new AIConfig();

    public AttackBehavior AttackBehavior { get { return this.attackBehavior; } }

    /// <summary>
    /// Gets the animation of the attack, or null when none is set.
    /// </summary>
    public Enum AnimationEnum { get { return Attack.ToEnum(this.animationEnum); } }

    /// <summary>
    /// Gets the moving animation of the attack, or null when none is set.
    /// </summary>
    public Enum AnimationEnumMove { get { return Attack.ToEnum(this.animationEnumMove); } }

    public Attack ChainedAttack { get { return this.chainedAttack; } }

    public bool IsPartial { get { return this.isPartial; } }

    public float AttackDuration { get { return this.attackDuration; } }

    public IntBounds NumAttackRepeats { get { return this.numAttackRepeats; } }

    public AttackWindow[] AttackEventWindows { get { return this.attackEventWindows; } }

    public GameObject AttackCollisionPrefab { get { return this.attackCollisionPrefab; } }

    public NodeID AttackCollisionNodeID { get { return this.attackCollisionNodeID; } }

    public AttackDirection AttackDirection { get { return this.attackDirection; } }

    public DamageInfo DamageInfo { get { return this.damageInfo; } }

    public MovementMode MoveMode { get { return this.moveMode; } }

    public bool IsMoveThrottled { get { return this.isMoveThrottled; } }

    public FX HitFX { get { return this.hitFX; } }

    public FX HitFXEffective { get { return this.hitFXEffective; } }

    public FX HitFXNonEffective { get { return this.hitFXNonEffective; } }

    /// <summary>
    /// Gets how the AI uses the attack.
    /// </summary>
    public AIConfig AIAttackInfo { get { return this.aiAttackInfo; } }

    private static Enum ToEnum(EnumerationEntry entry)
    {
        return entry.Equals(default(EnumerationEntry)) ? null : (Enum)entry;
    }

    /// <summary>
    /// How the AI uses an attack.
    /// </summary>
    [Serializable]
    public class AIConfig
    {
        [SerializeField]
        [Tooltip("Distance within which the AI uses the attack; zero or less is any distance.")]
        private float maxRange;

        [SerializeField]
        [Tooltip("Seconds before the AI uses the attack again.")]
        private float coolDown;

        public float MaxRange { get { return this.maxRange; } }

        public float CoolDown { get { return this.coolDown; } }
    }

    /// <summary>
    /// Attacks keyed by an attack type enum.
    /// </summary>
    [Serializable]
    public class EnumKeyedListAttack : EnumKeyedList<Attack>
    {
    }
}
