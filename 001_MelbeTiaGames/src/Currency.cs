using UnityEngine;

/// <summary>
/// A kind of money the player carries amounts of (scrap, sparklite, part pieces). Given as a
/// reward on its own, it counts as one unit.
/// </summary>
public class Currency : Reward
{
    [Header("Currency")]
    [SerializeField]
    [Tooltip("The icon shown beside the amount held on the HUD.")]
    private Sprite hudIcon;

    /// <summary>
    /// Gets the icon shown beside the amount held on the HUD.
    /// </summary>
    public Sprite HUDIcon
    {
        get { return this.hudIcon; }
    }
}
