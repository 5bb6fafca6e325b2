/*
 * A Doodad whose Idle state ignores Shake messages and whose loot drop can instead reveal a hidden
 * object. When dug up, it can reveal an attached TreasureChest, reveal an OnOffSwitch, or fall
 * back to the base loot drop, in that order of preference.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

public class GroundSparkles : Doodad
{
	protected class GroundSparklesStateMachine : DoodadStateMachine
	{
		/// <summary>
		/// Active state, is visible and does nothing, waiting to be hit
		/// </summary>
		protected class Active : DoodadStateMachine.Active
		{
			/// <summary>
			/// Sparkles are dead to the world until they're shaken. 
			/// Then they're dug up!
			/// </summary>
			protected class Idle : DoodadStateMachine.Active.Idle
			{
				// Don't shake anything, prevent the bubbles from going up and down
				private static void Handle(StateMachine.Instance instance, Messages.Shake msg)
				{

				}
			}
		}
	}

    [HeaderAttribute("GroundSparkles")]
	[SerializeField]
	[Tooltip("Reference to the attached Chest to activate when this GroundSparkle should yield better loot than usual.")]
	private TreasureChest chestToActivate;

    [SerializeField]
    [Tooltip("Reference to the attached Switch to activate.")]
    private OnOffSwitch switchToActivate;

    public bool HasSwitchToActivate => switchToActivate != null;

    [NotNull]
	[SerializeField]
	[Tooltip("Reference to the FX to play during digup.")]
	private FX digUpFX;
    
    [SerializeField]
    [Tooltip("Event to trigger on dig up")]
    private UnityEvent onDigUp;

    protected override void DropLoot()
    {
        // Fires on every dig-up before any loot branch runs, including when base.DropLoot is the
        // one that ends up running.
        this.onDigUp?.Invoke();

		if (this.chestToActivate != null)
        {
			var lootDropper = this.GetComponent<LootDropper>();
			// The chest is revealed only when this object's LootDropper uses the SmallChest key.
			// Otherwise the chest reference is ignored and the switch or base loot path runs.
			if (lootDropper != null && lootDropper.LootKey == LootDropper.DynamicLootKey.SmallChest && chestToActivate != null)
            {
                // Reparenting with worldPositionStays true keeps the chest where it is while
                // moving it out from under this object. The upward speed then pops it out of the
                // ground.
                this.chestToActivate.transform.SetParent(this.transform.parent, true);
                this.chestToActivate.gameObject.SetActive(true);
                this.chestToActivate.GetExpectedComponent<BaseController2D>().SetVerticalSpeed(140f);

				var droppedLoot = chestToActivate.GetComponent<LootDropper>();
				if (droppedLoot != null)
                {
					// The chest takes over this object's loot settings, and the early return below
					// keeps base.DropLoot from running.
					droppedLoot.CopyFrom(lootDropper);
                }

                WorldObject.Spawn2D<FX>(this.digUpFX, chestToActivate.Root.TopDownPosition, -90f);
				return;
			}
		}

        if (switchToActivate != null)
        {
            switchToActivate.transform.SetParent(this.transform.parent, true);
            switchToActivate.gameObject.SetActive(true);
            switchToActivate.GetExpectedComponent<BaseController2D>().SetVerticalSpeed(140f);

            WorldObject.Spawn2D<FX>(this.digUpFX, switchToActivate.Root.TopDownPosition, -90f);
            return;
        }

        base.DropLoot();
    }

    /// <summary>
    /// A public parameterless wrapper around the protected DropLoot, the shape a UnityEvent can
    /// target from the inspector.
    /// </summary>
    public void DropLootUnityAction()
    {
        DropLoot();
    }
}
