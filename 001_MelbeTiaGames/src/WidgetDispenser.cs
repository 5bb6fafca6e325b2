/*
 * Every physics step, checks whether player 0's hero holds the widget. If the hero does not and no
 * drop is pending, it shakes the doodad and drops loot from its Attach0 node. It then waits until
 * HasReward reports the widget before it will drop again.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Attach to a doodad to dispense a widget object to the player.
/// </summary>
[RequireComponent(typeof(LootDropper))]
[RequireComponent(typeof(Doodad))]
public class WidgetDispenser : RBMonoBehaviour
{
    [SerializeField]
    [BackingFieldTooltip]
    private WidgetData widgetToDispense;

    private bool recentlyDispensedAward;

    public WidgetData WidgetToDispense 
    { 
        get { return widgetToDispense; } 
    }

    private void FixedUpdate()
    {
        Hero hero = Player.FromIndex(0).PlayerObject.GetComponent<Hero>();

        if (hero == null)
        {
            return;
        }

        // recentlyDispensedAward blocks a fresh drop on every step between a drop and the hero
        // holding the widget.
        if (!hero.Inventory.HasReward(widgetToDispense) && !recentlyDispensedAward)
        {
            this.DispsenseWidget(this.widgetToDispense);
        }

        if (hero.Inventory.HasReward(widgetToDispense) && recentlyDispensedAward)
        {
            this.recentlyDispensedAward = false;
        }
    }

    private void DispsenseWidget(WidgetData widget)
    {
        LootDropper dispenser = this.GetExpectedComponent<LootDropper>();
        Doodad doodad = this.GetExpectedComponent<Doodad>();
        doodad.SendMsg(new Doodad.Messages.Shake());
        dispenser.DropLoot(
            doodad.FindNodeByID(NodeID.Attach0),
            new FloatBounds(30, 35),
            new FloatBounds(20, 40));

        this.recentlyDispensedAward = true;
    }
}
