using UnityEngine;

/// <summary>
/// A kind of widget: a consumable the hero carries with a number of charges and uses from the
/// toybelt for its benefit.
/// </summary>
public class WidgetData : Reward
{
    [Header("Widget")]
    [SerializeField]
    [Tooltip("What using the widget does.")]
    private WidgetBenefit benefit;

    [SerializeField]
    [Tooltip("Charges a newly acquired widget has, and charges added when another is acquired.")]
    private int initialNumUses = 1;

    [SerializeField]
    [Tooltip("Super widgets are rarer and stocked apart in the shop.")]
    private bool isSuperWidget;

    [SerializeField]
    [Tooltip("Health or energy restored by Heal and RestoreEnergy.")]
    private int amount;

    [SerializeField]
    [Tooltip("The item used once by UsePrototypeItem.")]
    private ItemData prototypeItem;

    /// <summary>
    /// What using a widget does.
    /// </summary>
    public enum WidgetBenefit
    {
        Heal,
        RestoreEnergy,
        Revive,
        UsePrototypeItem
    }

    /// <summary>
    /// Gets what using the widget does.
    /// </summary>
    public WidgetBenefit Benefit
    {
        get { return this.benefit; }
    }

    /// <summary>
    /// Gets the charges a newly acquired widget has.
    /// </summary>
    public int InitialNumUses
    {
        get { return this.initialNumUses; }
    }

    /// <summary>
    /// Gets whether this is a super widget.
    /// </summary>
    public bool IsSuperWidget
    {
        get { return this.isSuperWidget; }
    }

    /// <summary>
    /// Gets the health or energy restored by Heal and RestoreEnergy.
    /// </summary>
    public int Amount
    {
        get { return this.amount; }
    }

    /// <summary>
    /// Gets the item used once by UsePrototypeItem.
    /// </summary>
    public ItemData PrototypeItem
    {
        get { return this.prototypeItem; }
    }
}
