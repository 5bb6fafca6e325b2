/*
 * Shows a fixed-size grid of reward slots filled from an inventory or a reward array, filtering by
 * allowed reward and part types. Initialize builds the slot objects once, and changing NumSlots
 * rebuilds them. Filling always clears every slot first, adds each accepted reward to the first
 * empty slot, then refreshes slot visibility and the selection. Update rescans the slots every
 * frame, so CurrentlySelectedReward and CurrentlySelectedIndex follow whichever slot has focus.
 * Slot clicks come out through ItemClicked with the slot's index, and slot selection plays the
 * highlight sound.
 */
using MelbeTiaGames.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// View for a grid of items, usually used for displaying an Inventory.
    /// </summary>
    public class ItemGridView : RBMonoBehaviour
    {
        /// <summary>
        /// Each grid slot is a new instance of this prefab, created in GenerateGrid.
        /// </summary>
        [Header("Item Grid View")]

        [NotNull]
        [SerializeField]
        [Tooltip("Reference to the Item Button Prefab")]
        private RewardSlot itemSlotPrefab;

        /// <summary>
        /// Parent for every generated slot; its layout group arranges them.
        /// </summary>
        [NotNull(IgnorePrefab = true)]
        [SerializeField]
        [Tooltip("")]
        private GridLayoutGroup itemGridComponent;

        /// <summary>
        /// Number of slots created, which is also the item capacity AddItem enforces; set it
        /// through NumSlots at runtime so the grid is rebuilt.
        /// </summary>
        [SerializeField]
        [Tooltip("")]
        private int numSlots = 15;

        /// <summary>
        /// When true, empty slots are hidden each time the contents change; when false,
        /// UpdateSlotVisibility leaves slot visibility as it is.
        /// </summary>
        [SerializeField]
        [Tooltip("")]
        private bool hideEmptySlots;

        /// <summary>
        /// Used both as the filter in IsRewardAllowedInGrid and as the order in which
        /// PopulateWithInventory gathers categories, so the listed order decides slot order.
        /// </summary>
        [SerializeField]
        [Tooltip("All of the reward types that are allowed in the grid.")]
        private List<Inventory.RewardType> typesOfRewardsAllowed;

        /// <summary>
        /// Checked only for Part rewards, and only if Part is also in typesOfRewardsAllowed.
        /// </summary>
        [SerializeField]
        [Tooltip("All of the Part types that are allowed in the grid (requires Parts to be listed in Reward types allowed).")]
        private List<Part.PartTypes> typesOfPartsAllowed;

        /// <summary>
        /// Copied onto each slot when the grid is generated, so changing it later has no effect
        /// until the grid is rebuilt.
        /// </summary>
        [SerializeField]
        [Tooltip("If true, will set RewardSlot.IsEquipped to true on all RewardSlots")]
        private bool isEquipped = false;

        /// <summary>
        /// When true, Gear with an empty invent currency cost is rejected by IsRewardAllowedInGrid.
        /// </summary>
        [SerializeField]
        [Tooltip("GDC HACK: Filters out non-inventable Rewards from appearing in InventMenu.")]
        private bool onlyAllowInventableGear;

        /// <summary>
        /// Copied onto each slot at generation; GetFirstFocusableSlot only returns slots with this
        /// set.
        /// </summary>
        [SerializeField]
        [Tooltip("")]
        private bool isSelectable = true;

        [SerializeField]
        [Tooltip("")]
        private SoundEffect slotHighlightSFX;
        /// <summary>
        /// Raised with the zero-based index of the clicked slot.
        /// </summary>
        public event UnityAction<int> ItemClicked;
        /// <summary>
        /// Null until Initialize runs GenerateGrid, so members that loop over it need
        /// initialization first.
        /// </summary>
        public RewardSlot[] Slots { get; private set; }
        public int NumSlots
        {
            get
            {
                return this.numSlots;
            }

            set
            {
                // Rebuilding only on a real change avoids destroying and recreating every slot for
                // the same count; the rebuild drops the current contents.
                if (this.numSlots != value)
                {
                    this.numSlots = value;
                    this.GenerateGrid();
                }
            }
        }

        /// <summary>
        /// Counts the slots whose IsEmpty is false, found by a full scan each time it is read.
        /// </summary>
        public int NumberOfItemsInSlots
        {
            get
            {
                int numItems = 0;
                foreach (RewardSlot slot in this.Slots)
                {
                    if (!slot.IsEmpty)
                    {
                        numItems++;
                    }
                }

                return numItems;
            }
        }

        public Reward CurrentlySelectedReward { get; private set; }

        /// <summary>
        /// Set to -1 by ClearSelection when no slot is selected.
        /// </summary>
        public int CurrentlySelectedIndex { get; private set; }

        public GridLayoutGroup GridLayoutGroup
        {
            get
            {
                return this.itemGridComponent;
            }
        }

        /// <summary>
        /// Source array for SetRewards; it is not touched by the populate methods.
        /// </summary>
        public Reward[] rewards;

        /// <summary>
        /// Gets all the specific rewards of type T in the grid.
        /// </summary>
        public List<T> GetRewardsInGridOfType<T>() where T : Reward
        {
            List<T> rewardsInGrid = new List<T>();
            foreach (RewardSlot slot in this.Slots)
            {
                T slotReward = slot.Reward as T;
                if (slotReward != null)
                {
                    rewardsInGrid.Add(slotReward);
                }
            }

            return rewardsInGrid;
        }
        /// <summary>
        /// Fills the grid from the rewards field, keeping only the ones the given inventory reports
        /// it holds.
        /// </summary>
        public void SetRewards(Inventory inventoryToDisplay)
        {
            this.PopulateWithRewards(rewards, inventoryToDisplay);
        }

        /// <param name="inventoryToDisplay">Inventory to populate with.</param>
        public void PopulateWithInventory(Inventory inventoryToDisplay)
        {
            List<Reward> rewardsToDisplay = new List<Reward>();
            // Builds the list one category at a time in the order of typesOfRewardsAllowed; types
            // not handled by the switch add nothing.
            foreach (Inventory.RewardType type in this.typesOfRewardsAllowed)
            {
                switch (type)
                {
                    case Inventory.RewardType.Gun:
                        rewardsToDisplay.AddRange(inventoryToDisplay.GunDatas);
                        break;
                    case Inventory.RewardType.Gadget:
                        rewardsToDisplay.AddRange(inventoryToDisplay.GadgetDatas);
                        break;
                    case Inventory.RewardType.Gear:
                        // Copies the gear so hidden gear can be removed without changing the
                        // inventory's own collection.
                        List<Gear> gearInInventory = new List<Gear>(inventoryToDisplay.Gear);
                        gearInInventory.RemoveAll((Gear g) => { return g.HideInInventory; });
                        rewardsToDisplay.AddRange(gearInInventory.ToArray());
                        break;
                    case Inventory.RewardType.Part:
                        rewardsToDisplay.AddRange(inventoryToDisplay.Parts);
                        break;
                    case Inventory.RewardType.DungeonKey:
                        rewardsToDisplay.AddRange(inventoryToDisplay.DungeonKeys);
                        break;
                    case Inventory.RewardType.Widget:
                        // Widgets are stored as wrappers, so their Data objects are what go into
                        // the grid.
                        rewardsToDisplay.AddRange(inventoryToDisplay.Widgets.Select(w => w.Data).ToArray());
                        break;
                    case Inventory.RewardType.Schematic:
                        rewardsToDisplay.AddRange(inventoryToDisplay.Schematics);
                        break;
                    case Inventory.RewardType.Patch:
                        rewardsToDisplay.AddRange(inventoryToDisplay.Patches);
                        break;
                }
            }

            // Passing the inventory means each reward still goes through HasReward, and widget
            // charge counts can be looked up.
            this.PopulateWithRewards(rewardsToDisplay.ToArray(), inventoryToDisplay);
        }

        /// <summary>
        /// With no inventory, every reward in the array is tried; with one, rewards it doesn't hold
        /// are skipped.
        /// </summary>
        public void PopulateWithRewards(Reward[] rewardsToDisplay, Inventory inventory = null)
        {
            // Clearing first means the result reflects only this call; e.g. 15 slots and 3
            // accepted rewards fill slots 0 to 2 and leave 12 empty.
            this.ClearAllSlots();

            foreach (Reward reward in rewardsToDisplay)
            {
                // AddItem throws when the grid is full or the type is not allowed; catching here
                // skips that reward and carries on with the rest.
                try
                {
                    if (inventory == null || inventory.HasReward(reward))
                    {
                        this.AddItem(reward, inventory);
                    }
                }
                catch
                {
                    // Do nothing, this is an unknown reward
                }
            }

            // Visibility and selection are refreshed once after all adds rather than per item.
            this.UpdateSlotVisibility();
            this.SetCurrentlySelectedReward();
        }

        /// <param name="slotIndex">Slot to get item at.</param>
        public Reward GetItemAtSlot(int slotIndex)
        {
            // Valid indices run from 0 to Slots.Length - 1.
            if (slotIndex >= this.Slots.Length || slotIndex < 0)
            {
                throw new IndexOutOfRangeException(
                    string.Format(
                    "Index {0} is out of range of ItemGrid Slots array ({1} available).",
                    slotIndex,
                    this.Slots.Length));
            }

            return this.Slots[slotIndex].Reward;
        }

        /// <param name="slotIndex">Slot to remove item from.</param>
        public void RemoveItemAtSlot(int slotIndex)
        {
            // Clearing uses a null reward with an amount of 1, the same state GenerateGrid gives a
            // new slot.
            this.Slots[slotIndex].SetReward(null, 1);
        }

        /// <summary>
        /// Checks capacity, then reward type, then part type, throwing on the first failure; if all
        /// pass, the reward goes into the first empty slot.
        /// </summary>
        public void AddItem(Reward rewardToAdd, Inventory inventory = null)
        {
            // Capacity is numSlots, compared with the count of filled slots; e.g. 15 filled of 15
            // throws.
            if (this.NumberOfItemsInSlots >= this.numSlots)
            {
                throw new IndexOutOfRangeException(
                    string.Format(
                    "Not enough slots available to add item {0}.",
                    rewardToAdd.name));
            }

            if (!this.IsRewardAllowedInGrid(rewardToAdd))
            {
                throw new ArgumentException(
                    string.Format(
                    "Attempted to add invalid item {0} type to grid {1}.",
                    rewardToAdd.name.ToString(),
                    this.gameObject.name));
            }

            // Parts need a second check against typesOfPartsAllowed.
            Part rewardAsPart = rewardToAdd as Part;
            if (rewardAsPart != null && !this.IsPartTypeAllowedInGrid(rewardAsPart.PartType))
            {
                throw new ArgumentException(
                    string.Format(
                    "Attempted to add invalid item {0} type to grid {1}.",
                    rewardAsPart.PartType.ToString(),
                    this.gameObject.name));
            }

            for (int i = 0; i < this.Slots.Length; i++)
            {
                // Find an available slot
                if (this.Slots[i].IsEmpty)
                {
                    int amountToAdd = 1;
                    // Widgets show their charge count; any other reward takes an amount of 1.
                    if( rewardToAdd is WidgetData)
                    {
                        // Needs an inventory holding exactly one widget with this data, since
                        // Single throws on zero or several matches.
                        amountToAdd = inventory.Widgets.Single(w => w.Data == rewardToAdd).NumCharges;
                    }
                    this.Slots[i].SetReward(rewardToAdd, amountToAdd);
                    break;
                }
            }
        }

        /// <summary>
        /// Maps the reward's runtime type to a reward type, then requires it to be visible and in
        /// typesOfRewardsAllowed; unrecognised types return false.
        /// </summary>
        public bool IsRewardAllowedInGrid(Reward reward)
        {
            Inventory.RewardType rewardType;
            var hideInInventory = false;
            if (reward is GunData)
            {
                rewardType = Inventory.RewardType.Gun;
            }
            else if (reward is GadgetData)
            {
                rewardType = Inventory.RewardType.Gadget;
            }
            else if (reward is Gear)
            {
                rewardType = Inventory.RewardType.Gear;
                hideInInventory = ((Gear)reward).HideInInventory;
                // Returns false before the type-list check when the inventable filter is on and
                // the gear has no invent cost.
                if (this.onlyAllowInventableGear && ((Gear)reward).InventCurrencyCost.IsNullOrEmpty())
                { 
                    return false;
                }
            }
            else if (reward is Part)
            {
                rewardType = Inventory.RewardType.Part;
            }
            else if (reward is DungeonKey)
            {
                rewardType = Inventory.RewardType.DungeonKey;
            }
            else if (reward is WidgetData)
            {
                rewardType = Inventory.RewardType.Widget;
            }
            else if (reward is Schematic)
            {
                rewardType = Inventory.RewardType.Schematic;
            }
            else if (reward is Patch)
            {
                rewardType = Inventory.RewardType.Patch;
            }
            else
            {
                return false;
            }

            return !hideInInventory && this.IsRewardTypeAllowedInGrid(rewardType);
        }

        public bool IsRewardTypeAllowedInGrid(Inventory.RewardType rewardType)
        {
            return this.typesOfRewardsAllowed.Contains(rewardType);
        }

        /// <summary>
        /// A Part type passes only if Part itself is an allowed reward type too.
        /// </summary>
        public bool IsPartTypeAllowedInGrid(Part.PartTypes type)
        {
            return this.IsRewardTypeAllowedInGrid(Inventory.RewardType.Part) &&
                this.typesOfPartsAllowed.Contains(type);
        }

        /// <summary>
        /// Returns the Button on the first selectable slot in array order, or null when none are
        /// selectable.
        /// </summary>
        public Selectable GetFirstFocusableSlot()
        {
            foreach (RewardSlot slot in this.Slots)
            {
                if (slot.IsSelectable)
                {
                    return slot.GetComponent<Button>();
                }
            }

            return null;
        }

        public void ClearSelection()
        {
            this.CurrentlySelectedReward = null;
            this.CurrentlySelectedIndex = -1;
        }

        /// <summary>
        /// Clears every slot, not just the filled ones, then reapplies visibility.
        /// </summary>
        public void ClearAllSlots()
        {
            for (int i = 0; i < this.Slots.Length; i++)
            {
                this.RemoveItemAtSlot(i);
            }

            this.UpdateSlotVisibility();
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.GenerateGrid();
            this.UpdateSlotVisibility();    // Start invisible, will be made visible when populated
        }

        /// <summary>
        /// Destroys any existing slots and builds numSlots new empty ones under the grid, wiring
        /// each one's click and select events.
        /// </summary>
        private void GenerateGrid()
        {
            if (this.Slots != null)
            {
                foreach (RewardSlot slot in this.Slots)
                {
                    Destroy(slot.gameObject);
                }
            }

            this.Slots = new RewardSlot[this.numSlots];

            for (int i = 0; i < this.Slots.Length; i++)
            {
                // Each instance gets its index appended to its name, so slots can be told apart in
                // the hierarchy.
                RewardSlot rewardSlotInstance = Instantiate(this.itemSlotPrefab);
                rewardSlotInstance.name = rewardSlotInstance.name + i;
                
                rewardSlotInstance.transform.SetParent(this.itemGridComponent.transform);

                rewardSlotInstance.SetReward(null, 1);

                rewardSlotInstance.IsSelectable = this.isSelectable;
                rewardSlotInstance.IsEquipped = this.isEquipped;
                // A copy of the loop index is captured so each slot's click handler reports its
                // own index; capturing i directly would make every handler read the loop's final
                // value.
                int tempIndex = i;
                rewardSlotInstance.Button.onClick.AddListener(() => { this.ItemClicked?.Invoke(tempIndex); });
                rewardSlotInstance.Button.OnSelected.AddListener(OnSlotSelected);

                this.Slots[i] = rewardSlotInstance;
            }
        }

        private void SetRewardInSlot(Reward rewardToInsert, RewardSlot slot, int slotIndex)
        {
        }

        /// <summary>
        /// Polling each frame keeps the selection properties in step with UI focus changes that
        /// come from outside this class.
        /// </summary>
        private void Update()
        {
            this.SetCurrentlySelectedReward();
        }

        /// <summary>
        /// The first selected slot in array order wins; when no slot is selected, the selection is
        /// cleared.
        /// </summary>
        private void SetCurrentlySelectedReward()
        {
            for (int i = 0; i < this.Slots.Length; i++)
            {
                RewardSlot slot = this.Slots[i];
                if (slot.IsSelected)
                {
                    this.CurrentlySelectedReward = slot.Reward;
                    this.CurrentlySelectedIndex = i;
                    return;
                }
            }

            this.ClearSelection();
        }

        private void UpdateSlotVisibility()
        {
            // Only update visibility if we're supposed to (all should be invisible on setup)
            if (this.hideEmptySlots)
            {
                foreach (RewardSlot slot in this.Slots)
                {
                    slot.SetVisible(!slot.IsEmpty);
                }
            }
        }

        /// <summary>
        /// Plays the highlight sound only when one is assigned.
        /// </summary>
        private void OnSlotSelected(Selectable selectedWidget)
        {
            if (this.slotHighlightSFX != null)
            {
                SoundManager.Instance.PlaySound2D(this.slotHighlightSFX);
            }
        }
    }
}
