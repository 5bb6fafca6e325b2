/*
 * Runs an in-game menu where the player moves patches between a list of owned, unequipped patches
 * and the hero's square patch board, and fuses matching pairs for scrap. Clicks in either grid
 * pick a patch up into a floating widget, or drop, equip or fuse the held one. HandleCancelPressed
 * puts a held patch back where it came from. While the page is interactable, each frame reads
 * quick-equip input and recomputes an interaction state from the selected slot and the held patch;
 * that state drives the prompt, the tint of the held patch and the purchase dialog.
 * PopulateMenuGrids rebuilds both grids from the library, inventory and board, so it follows every
 * change.
 */
namespace MelbeTiaGames.Sparklite.UI
{
	using System.Collections.Generic;
	using System.Linq;
	using MelbeTiaGames.Tools;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.EventSystems;
	using UnityEngine.Serialization;
	using UnityEngine.UI;
	using DG.Tweening;
    using System;

    public class PatchMenu : InGameMenuPage
	{
		/// <summary>
		/// Selects which sound DropPatch plays: none, the plain drop sound, or the equip drop
		/// sound.
		/// </summary>
		private enum DropSound
		{
			None,
			DropNoEquip,
			DropEquip,
		}

		/// <summary>
		/// Combines whether a patch is held with what the selected slot holds.
		/// GetCurrentInteractionState computes it, and the prompt, the tint and the dialog all read
		/// it.
		/// </summary>
		private enum InteractionState
		{
			HoveringNothing,
			HoveringPatch,
			PickedUpPatchOverNothing, // Equip
			PickedUpPatchBlocked,
			PickedUpPatchFusable,
		}
		
		[Header("Patch Menu")]
		[NotNull] [SerializeField] [Tooltip("Reference to the Patches ItemGridView.")]
		private ItemGridView patchesGrid;
		[NotNull] [SerializeField] [Tooltip("Reference to the PatchBoard ItemGridView.")] [FormerlySerializedAs("patchbayGrid")]
		private ItemGridView patchBoardGrid;
		[NotNull] [SerializeField] [Tooltip("Reference to the resizable background image for the patchboard.")]
		private Image patchBoardImage;
		[NotNull] [SerializeField] [Tooltip("Reference to the root of the Grid for patchboard frame Images.")]
		private GridLayoutGroup patchBoardFramesGrid;
		[NotNull] [SerializeField] [Tooltip("Reference to the prefab used to populate the Grid for patchboard frame Images.")]
		private GameObject patchBoardFramePrefab;
		[NotNull] [SerializeField] [Tooltip("Name Patterned Text component for selected item")]
		private PatternedText nameText;
		[NotNull] [SerializeField] [Tooltip("Description Patterned Text component for selected item")]
		private PatternedText descriptionText;
		[NotNull] [SerializeField] [Tooltip("Reference to the picked up patch display widget.")]
		private UIWidget pickupWidget;
		[NotNull] [SerializeField] [Tooltip("Reference to the picked up patch display Image.")]
		private Image pickupImage;
		[SerializeField] [Tooltip("")] private SoundEffect patchUpSFX;
		[SerializeField] [Tooltip("")] private SoundEffect patchDownSFX;
		[SerializeField] [Tooltip("")] private SoundEffect patchDownEquipSFX;
		[NotNull] [SerializeField] private InteractView interactView;
		[NotNull] [SerializeField] private PurchaseDialogItemless purchaseDialog;

		[SerializeField] private GameStringInfo dropPatchPrompt;
		[SerializeField] private GameStringInfo pickUpPatchPrompt;

		[SerializeField] private GameStringInfo fusingLockedTitle;
		[SerializeField] private GameStringInfo fusingLockedDescription;
		[SerializeField] private GameStringInfo fusePrompt;
		[SerializeField] private GameStringInfo blockedPrompt;

		[SerializeField] private GameStringInfo fuseTitle;
		[SerializeField] private GameStringInfo fuseDescription;

		private Hero hero;
		private Inventory playerInventory;
		/// <summary>
		/// Where the held patch came from and its slot index there. HandleCancelPressed uses both
		/// to put a patch lifted off the board back in its cell.
		/// </summary>
		private bool pickedUpPatchOriginatedFromAvailablePatches = true;
		private int pickedUpPatchOriginIndex = -1;
		/// <summary>
		/// Set after any board equip or unequip. On destroy it makes the hero queue a cheer emote.
		/// </summary>
		private bool patchesAdjusted;
		/// <summary>
		/// The held patch, or null when nothing is held. Most handlers branch on this first.
		/// </summary>
		private Patch pickedUpPatch;
		/// <summary>
		/// Records whether SetDescriptionText last showed the interact view, so the held-patch
		/// states know to clear it.
		/// </summary>
		private bool isInteractViewShown;

		public bool CanChangePatches { get; set; }
		/// <summary>
		/// True when the board grid, rather than the patch list, has a selected slot.
		/// </summary>
		private bool PatchBoardIsSelected { get { return this.patchBoardGrid.CurrentlySelectedReward != null; } }
		private Patch SelectedPatch
		{
			get
			{
				// The list grid takes priority if both report a selection. The result is null when
				// neither does, or when the reward is not a Patch.
				var selectedPatch = this.patchesGrid.CurrentlySelectedReward ?? this.patchBoardGrid.CurrentlySelectedReward;
				return selectedPatch as Patch;
			}
		}

		public override void FocusInitialElement()
		{
			this.FocusFirstSlotInGrid(this.patchesGrid);
		}

		public override void UnfocusAllElements()
		{
			this.patchesGrid.ClearSelection();
			this.patchBoardGrid.ClearSelection();
		}
        
        /// <summary>
        /// Cancel is consumed only while a patch is held. A patch from the list just drops, because
        /// the list is rebuilt from the inventory. A board patch is re-equipped at the index it was
        /// lifted from, which UnequipPatch freed. Otherwise it returns false so other handling can
        /// take the press.
        /// </summary>
        public override bool HandleCancelPressed()
		{
			if (this.pickedUpPatch != null)
			{
				if (this.pickedUpPatchOriginatedFromAvailablePatches)
				{
					this.DropPatch(DropSound.DropNoEquip);
				}
				else
				{
					this.hero.PatchBoard.EquipPatch(this.pickedUpPatch, this.pickedUpPatchOriginIndex);
					this.DropPatch(DropSound.DropEquip);
				}

				this.PopulateMenuGrids();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Resolves the hero and inventory from the controlling player's object, clears any held
		/// patch and fills the grids before hooking the click events, then sizes the board artwork.
		/// </summary>
		protected override void LateInitialize()
		{
			base.LateInitialize();

			this.hero = this.ControllingPlayer.PlayerObject.GetExpectedComponent<Hero>();
			var inventoryUser = this.ControllingPlayer.PlayerObject.GetExpectedComponent<InventoryUser>();
			this.playerInventory = inventoryUser.Inventory;

			this.DropPatch(DropSound.None);
			this.PopulateMenuGrids();

			this.patchesGrid.ItemClicked += this.OnAvailablePatchClicked;
			this.patchBoardGrid.ItemClicked += this.OnPatchBoardClicked;
			
			// Size the Patch Board Grid
			int patchDimensions = this.hero.PatchBoard.Size;
			// Example: a board of Size 3 with 32x32 cells gives 96x96 of frames, so the background
			// becomes 242x284 with the fixed 146x188 added.
			var framesDimensions = this.patchBoardFramesGrid.cellSize * patchDimensions;
			this.patchBoardImage.rectTransform.sizeDelta = new Vector2(146.0f, 188.0f) + framesDimensions;
			this.patchBoardFramesGrid.constraintCount = patchDimensions;
			// Creates Area frame images, laid out Size per row by the constraint set above.
			for (int i = 0; i < this.hero.PatchBoard.Area; ++i)
			{
				GameObject.Instantiate(this.patchBoardFramePrefab, this.patchBoardFramesGrid.transform);
			}

			this.UpdateGUI();
			this.PopulateMenuGrids();
		}

		protected override void OnDestroy()
		{
			// hero is still null if the page is destroyed before LateInitialize ran.
			if (this.patchesAdjusted && this.hero != null)
			{
				this.hero.WantsToHero.EnqueueCheerEmote(null);
			}

			base.OnDestroy();
		}

		private void Update()
		{
			if (this.Interactable)
			{
				this.UpdateActions();
				this.UpdateGUI();
			}
		}

		/// <summary>
		/// Empty-patch placeholders count as no selection. HoveringNothing needs empty hands as
		/// well. A held patch over nothing gives PickedUpPatchOverNothing. Over a real patch it
		/// gives Fusable when CanPatchesBeFused passes, and Blocked otherwise.
		/// </summary>
		private InteractionState GetCurrentInteractionState()
		{
			if (this.SelectedPatch == null || this.SelectedPatch == ItemLibrary.Instance.EmptyPatch)
			{
				// Current patch could still be null here
				if (this.pickedUpPatch == null)
				{
					return InteractionState.HoveringNothing;
				}
			}

			// Selected patch can now be considered not null
			if (this.pickedUpPatch != null)
			{
				if (this.SelectedPatch != null && this.SelectedPatch != ItemLibrary.Instance.EmptyPatch)
				{
					if (this.CanPatchesBeFused(this.pickedUpPatch, this.SelectedPatch))
					{
						return InteractionState.PickedUpPatchFusable;
					}

					return InteractionState.PickedUpPatchBlocked;
				}
				
				return InteractionState.PickedUpPatchOverNothing;
			}
			else
			{
				return InteractionState.HoveringPatch;
			}
		}

		private void UpdateActions()
		{
			// Every action here, including the debug keys, needs CanChangePatches.
			if (this.CanChangePatches)
			{
				// Quick Equip / Unequip
				if (ControllingPlayer.Input.GetButtonDown((int)SparkliteInputAction.MenuAlternate))
				{
					// Quick equip and unequip need empty hands and a real patch under selection.
					if (this.pickedUpPatch != null)
					{
						return;
					}

					if (this.SelectedPatch == null || this.SelectedPatch == ItemLibrary.Instance.EmptyPatch)
					{
						return;
					}

					// A patch selected on the board is unequipped. A patch selected in the list is
					// equipped into the first cell where it fits.
					if (this.PatchBoardIsSelected)
					{
						this.QuickUnequip();
					}
					else
					{
						this.QuickEquip();
					}
				}
				else if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.Equals))
				{
					print("Patches Awarded");
					this.playerInventory.AddReward(ItemLibrary.Instance.AllPatches[5]);
					this.playerInventory.AddReward(ItemLibrary.Instance.AllPatches[6]);
					this.playerInventory.AddReward(ItemLibrary.Instance.AllPatches[7]);
					this.playerInventory.AddReward(ItemLibrary.Instance.AllPatches[8]);
					this.playerInventory.AddReward(ItemLibrary.Instance.AllPatches[9]);
				}

				// Debug builds only: keypad plus grows the board. The grids pick up the new Area
				// at their next rebuild.
				if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.KeypadPlus))
				{
					print("Patchboard Upgraded");
					this.hero.PatchBoard.UpgradePatchBoardSize();
				}
			}
		}

		private void UpdateGUI()
		{
			if (this.pickedUpPatch != null)
			{
				// The floating widget follows whichever UI object has focus.
				if (EventSystem.current.currentSelectedGameObject != null)
				{
					this.pickupWidget.RectTransform.position = EventSystem.current.currentSelectedGameObject.transform.position;
				}

                // The held icon is one cell square over the list. Over the board it scales by the
                // patch size in cells: with 32-pixel cells, a 2x1 patch becomes 64x32.
                this.pickupImage.rectTransform.sizeDelta = this.patchBoardFramesGrid.cellSize.x * Vector2.one;
				if (this.PatchBoardIsSelected)
				{
					this.pickupImage.rectTransform.sizeDelta *= this.pickedUpPatch.PatchSize;
				}
			}

			this.RefreshViewForInteractState();
		}

		/// <summary>
		/// Tints the held patch first, then sets the panels. With nothing selected the info is
		/// cleared. Hovering a patch shows its info with the pick-up prompt. Both states hide the
		/// dialog. In any held state the purchase dialog shows the held patch, and the interact
		/// view is cleared if it was up.
		/// </summary>
		private void RefreshViewForInteractState()
		{
			this.UpdatePickedUpPatchColor();
			var interactState = this.GetCurrentInteractionState();
			if (interactState == InteractionState.HoveringNothing)
			{
				this.SetDescriptionText(null, null, null, null);
				if (this.purchaseDialog.IsShown)
				{
					this.purchaseDialog.Hide();
				}
			}
			else if (interactState == InteractionState.HoveringPatch)
			{
				var prompt = this.GetPromptForInteractState(interactState);
				this.SetDescriptionTextForPatch(this.SelectedPatch, prompt);
				if (this.purchaseDialog.IsShown)
				{
					this.purchaseDialog.Hide();
				}
			}
			else if (interactState == InteractionState.PickedUpPatchOverNothing ||
				interactState == InteractionState.PickedUpPatchBlocked ||
				interactState == InteractionState.PickedUpPatchFusable)
			{
				if (this.isInteractViewShown)
				{
					this.SetDescriptionText(null, null, null, null);
				}

				if (!this.purchaseDialog.IsShown)
				{
					this.SetPurchaseTextForPatch(this.pickedUpPatch);
				}
				else
				{
					this.SetPurchaseTextForPatch(this.pickedUpPatch);
				}
			}
		}

		private void UpdatePickedUpPatchColor()
		{
			if (this.pickedUpPatch == null)
			{
				return;
			}

			// Color
			var interactState = this.GetCurrentInteractionState();
			// Cyan when fusable, red when blocked, white otherwise.
			Color pickupColor = Color.white;
			if (interactState == InteractionState.PickedUpPatchFusable)
			{
				pickupColor = Color.cyan;
			}
			else if (interactState == InteractionState.PickedUpPatchBlocked)
			{
				pickupColor = Color.red;
			}
			else
			{
				pickupColor = Color.white;
			}
			this.pickupImage.color = pickupColor;
        }

		private GameStringInfo GetPromptForInteractState(InteractionState interactState)
		{
			// When patches can't be changed, every state gets an empty prompt.
			if (!this.CanChangePatches)
			{
				return GameStringInfo.Empty;
			}

			switch (interactState)
			{
				case InteractionState.HoveringNothing:
					return GameStringInfo.Empty;
				case InteractionState.HoveringPatch:
					return this.pickUpPatchPrompt;
				case InteractionState.PickedUpPatchOverNothing:
					return this.dropPatchPrompt;
				case InteractionState.PickedUpPatchFusable:
					return this.fusePrompt;
				case InteractionState.PickedUpPatchBlocked:
					return this.blockedPrompt;
				default:
					return GameStringInfo.Empty;
			}
		}

		private void Cancel()
		{
			this.Hide();
		}

		/// <summary>
		/// The name and description come from SelectedPatch. A flat 50 scrap cost is attached only
		/// in the Fusable state.
		/// </summary>
		private void SetDescriptionTextForPatch(Patch patch, GameStringInfo prompt)
		{
			var interactState = this.GetCurrentInteractionState();

			CurrencyAmount cost = null;
			if (interactState == InteractionState.PickedUpPatchFusable)
			{
				cost = new CurrencyAmount(ItemLibrary.Instance.Currencies.Scrap, 50);
			}

			this.SetDescriptionText(this.SelectedPatch?.DisplayName, this.SelectedPatch?.DescriptionText, prompt, cost);
		}

		/// <summary>
		/// In the Fusable state the dialog shows the fuse cost and passes
		/// PayFuseCostForCurrentPatch as its callback. It swaps in the locked title and description
		/// while fusing is locked. The other held states show the held patch's own name and
		/// description with no cost, passing whether the state is Blocked as the same flag
		/// argument.
		/// </summary>
		private void SetPurchaseTextForPatch(Patch patch)
		{
			var interactState = this.GetCurrentInteractionState();
			var prompt = this.GetPromptForInteractState(interactState);

			if (interactState == InteractionState.PickedUpPatchFusable)
			{
				var cost = this.GetFuseCostForCurrentPatch();
				bool hasValidTransaction = !(this.CanUserPayCost(cost) && !this.IsFusingFunctionLocked());
				var purchaseTitle = this.fuseTitle;
				var purchaseDescription = this.fuseDescription;
				if (this.IsFusingFunctionLocked())
				{
					purchaseTitle = this.fusingLockedTitle;
					purchaseDescription = this.fusingLockedDescription;
				}
				this.purchaseDialog.ShowPurchaseable(purchaseTitle, prompt, purchaseDescription, cost, hasValidTransaction, Player.FromIndex(0), this.PayFuseCostForCurrentPatch);
			}
			else
			{
				bool blocked = interactState == InteractionState.PickedUpPatchBlocked;
				this.purchaseDialog.ShowPurchaseable(this.pickedUpPatch.DisplayName, prompt, this.pickedUpPatch.DescriptionText, null, blocked, Player.FromIndex(0), null);
			}
		}

		private void SetDescriptionText(GameStringInfo name, GameStringInfo description, GameStringInfo prompt, CurrencyAmount currencyAmount)
		{
			this.nameText.GameString = name;
			this.descriptionText.GameString = description;
			if (name != null)
			{
				this.interactView.ShowInteractable(name, prompt, currencyAmount);
				this.isInteractViewShown = true;
			}
			else
			{
				this.isInteractViewShown = false;
				this.interactView.Hide();
			}
		}

		private bool CanUserPayCost(CurrencyAmount cost)
		{
			// The hero lacking an InventoryUser counts as unable to pay. An amount equal to the
			// cost is enough.
			var inventoryUser = this.hero.GetComponent<InventoryUser>();
			if (inventoryUser == null)
			{
				return false;
			}

			var amount = inventoryUser.Inventory.GetAmountOfCurrency(cost.Currency);
			return amount >= cost.Amount;
		}

		/// <summary>
		/// The cost is the held patch's CostToFuse in scrap, or null when nothing is held.
		/// </summary>
		private CurrencyAmount GetFuseCostForCurrentPatch()
		{
			if (this.pickedUpPatch == null)
			{
				return null;
			}

			var patchCost = this.pickedUpPatch.CostToFuse;
			return new CurrencyAmount(ItemLibrary.Instance.Currencies.Scrap, patchCost);
		}

		private void PayFuseCostForCurrentPatch()
		{
			// Pay cost if it's valid now
			var cost = this.GetFuseCostForCurrentPatch();
			this.ChargeUserCost(cost);
		}

		private void ChargeUserCost(CurrencyAmount currencyAmount)
		{
			// Assumes the hero has an InventoryUser. CanUserPayCost is checked before every call
			// here.
			var inventoryUser = this.hero.GetComponent<InventoryUser>();
			inventoryUser.Inventory.RemoveCurrencyAmount(currencyAmount);
		}
		
		private bool IsFusingFunctionLocked()
		{
			// Patch fusing is locked behind the medical upgrade
			int medicalLevel = ApplicationManager.Instance.CurrentSaveGameData.TownUpgradeLevels[TownUpgrade.ID.MedicalBay];
			// Medical bay levels 0 and 1 keep fusing locked. Level 2 or higher unlocks it.
			bool fusingUpgradeIsNotPurchased = medicalLevel < 2;
			return fusingUpgradeIsNotPurchased;
		}

		/// <summary>
		/// Handles clicks in the list. With a patch held, an empty slot drops it among the
		/// unequipped patches. A matching fusable patch fuses with it when the cost can be paid and
		/// fusing is unlocked. Any other patch leaves it held. With empty hands, a patch is picked
		/// up if changes are allowed. The grids are rebuilt on every path.
		/// </summary>
		private void OnAvailablePatchClicked(int index)
		{
			var patch = (Patch)this.patchesGrid.GetItemAtSlot(index);
			if (this.pickedUpPatch != null)
			{
				// Check for equip, fuse, etc
				if (patch == null)
				{
					// EQUIP SOUNDS
					this.DropPatch(DropSound.DropNoEquip);
				}
				else if (this.CanPatchesBeFused(this.pickedUpPatch, patch))
				{
					var cost = this.GetFuseCostForCurrentPatch();
					// Payment and fusion both read pickedUpPatch, so DropPatch, which clears it,
					// has to come last.
					if (this.CanUserPayCost(cost) && !this.IsFusingFunctionLocked())
					{
						this.PayFuseCostForCurrentPatch();
						this.FusePatchAtIndex(false, index);
						this.DropPatch(DropSound.DropEquip);
					}
				}
			}
			else
			{
				if (patch == null)
				{
					// Nothing selected, do nothing
				}
				else
				{
					if (this.CanChangePatches)
					{
						// Pick it up
						this.PickupPatch(patch, index);
						
						if (this.patchUpSFX != null)
						{
							SoundManager.Instance.PlaySound2D(this.patchUpSFX);
						}
					}
				}
			}

			this.PopulateMenuGrids();
		}

		/// <summary>
		/// Handles clicks on the board and ignores them unless changes are allowed. With empty
		/// hands the patch at the index is unequipped and lifted. A held patch is equipped when it
		/// fits at the index. Failing that, it is fused with a matching patch there when the cost
		/// can be paid and fusing is unlocked.
		/// </summary>
		private void OnPatchBoardClicked(int index)
		{
			if (this.CanChangePatches)
			{
				var patch = this.hero.PatchBoard.EquippedPatches[index];
				
				if (this.pickedUpPatch == null)
				{
					// PICK IT UP
					if (patch.PatchSize.x == 0)
					{
						return;
					}

					this.hero.PatchBoard.UnequipPatch(index);
					this.patchesAdjusted = true;
					this.PickupPatch(patch, index);
					this.PopulateMenuGrids();

					if (this.patchUpSFX != null)
					{
						SoundManager.Instance.PlaySound2D(this.patchUpSFX);
					}
				}
				else
				{
					// PUT IT DOWN
					if (this.hero.PatchBoard.CanFitPatch(this.pickedUpPatch.PatchSize, index))
					{
						this.hero.PatchBoard.EquipPatch(this.pickedUpPatch, index);
						this.patchesAdjusted = true;
						this.DropPatch(DropSound.DropEquip);
						this.PopulateMenuGrids();
					}
					else
					{
						// FUSE!
						if (this.CanPatchesBeFused(this.pickedUpPatch, patch))
						{
							var cost = this.GetFuseCostForCurrentPatch();
							// The same order as in the list: pay, fuse, then drop, because
							// dropping clears pickedUpPatch.
							if (this.CanUserPayCost(cost) && !this.IsFusingFunctionLocked())
							{
								this.PayFuseCostForCurrentPatch();
								this.FusePatchAtIndex(true, index);
								this.DropPatch(DropSound.DropEquip);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Scans cells in index order and equips the selected patch into the first one where it
		/// fits. It logs a warning if no cell fits. Nothing is held here, so DropPatch only plays
		/// the equip sound and hides the widgets.
		/// </summary>
		private void QuickEquip()
		{
			for (int i = 0; i < this.hero.PatchBoard.Area; ++i)
			{
				if (this.hero.PatchBoard.CanFitPatch(this.SelectedPatch.PatchSize, i))
				{
					this.hero.PatchBoard.EquipPatch(this.SelectedPatch, i);
					this.patchesAdjusted = true;
					this.DropPatch(DropSound.DropEquip);
					this.PopulateMenuGrids();
					return;
				}
			}
			Debug.LogWarning("Quick Equip: No space found for Patch in PatchBoard");
		}

		private void QuickUnequip()
		{
			// Unequips the board cell that currently has selection.
			int index = this.patchBoardGrid.CurrentlySelectedIndex;
			this.hero.PatchBoard.UnequipPatch(index);
			this.patchesAdjusted = true;
			this.DropPatch(DropSound.DropNoEquip);
			this.PopulateMenuGrids();
		}

		/// <summary>
		/// Records the source grid from the selection at click time and shows the floating icon. It
		/// limits the board to cells where the patch stays in bounds, sizing each highlight to the
		/// patch. When the patch came from the list, focus jumps to the first selectable board
		/// cell.
		/// </summary>
		private void PickupPatch(Patch patch, int sourceIndex)
		{
			this.pickedUpPatch = patch;
			this.pickedUpPatchOriginIndex = sourceIndex;
			this.pickedUpPatchOriginatedFromAvailablePatches = !this.PatchBoardIsSelected;

			this.pickupWidget.Show();
			this.pickupImage.sprite = patch.RewardSprite;

			// Disable any spots in the PatchBoard where it can't fit
			for (int i = 0; i < this.hero.PatchBoard.Area; ++i)
			{
				// Assumes every board slot is a PatchSlot; the as cast gives null otherwise.
				var patchSlot = this.patchBoardGrid.Slots[i] as PatchSlot;
				bool canFitPatch = this.hero.PatchBoard.IsPatchInBounds(patch.PatchSize, i);
				patchSlot.IsSelectable = canFitPatch;
				patchSlot.SelectionFrameSize = patch.PatchSize;
			}

			// Select first valid slot
			if (!this.PatchBoardIsSelected)
			{
				this.FocusFirstSlotInGrid(this.patchBoardGrid);
			}

			this.SetPurchaseTextForPatch(this.pickedUpPatch);
		}

		// This will hide the patch from picking up
		private void DropPatch(DropSound sound)
		{
			this.pickedUpPatch = null;
			this.pickupWidget.Hide();
			this.purchaseDialog.Hide();

			if (sound == DropSound.DropNoEquip
				&& this.patchDownSFX != null)
			{
				SoundManager.Instance.PlaySound2D(this.patchDownSFX);
			}
			else if (sound == DropSound.DropEquip
					&& this.patchDownEquipSFX != null)
			{
				SoundManager.Instance.PlaySound2D(this.patchDownEquipSFX);
			}
		}

		private void PopulateMenuGrids()
		{
			// Create a list of all patches and remove the equipped ones.
			// This is easier than remove individually because of items with the same GUID
			var availablePatches = new List<Patch>();
			var equippedPatches = hero.PatchBoard.EquippedPatches;
			var allPatches = ItemLibrary.Instance.AllPatches;
            foreach (var patch in allPatches)
            {
                // The empty placeholder is never listed.
                if (patch == ItemLibrary.Instance.EmptyPatch)
				{
					continue;
				}

                int numberOfEquippedPatches = equippedPatches.Count((p) => p.SaveableGUID == patch.SaveableGUID);

                int numberOfAcquiredPatches = playerInventory.Patches.Count((p) => p.SaveableGUID == patch.SaveableGUID);
                // Example: 3 owned copies with the same GUID and 1 on the board leave 2
                // unequipped. If one of these copies is held, the list shows 1.
                int numberOfUnequippedPatches = numberOfAcquiredPatches - numberOfEquippedPatches;

				// Pulling a patch shouldn't lower the number of available patches.
				// Compensate by one if we are dragging one around
				if (patch == this.pickedUpPatch)
				{
					--numberOfUnequippedPatches;
				}

                if (numberOfUnequippedPatches > 0)
                {
                    availablePatches.AddRange(Enumerable.Repeat(patch, numberOfUnequippedPatches));
                }

            }

            var patches = availablePatches.ToArray();
			this.patchesGrid.PopulateWithRewards(patches, this.playerInventory);
			// NumSlots is set before populating so the board grid matches the current Area, which
			// grows after an upgrade.
			this.patchBoardGrid.NumSlots = this.hero.PatchBoard.Area;
			this.patchBoardGrid.PopulateWithRewards(equippedPatches, null);
			this.patchBoardGrid.GridLayoutGroup.constraintCount = this.hero.PatchBoard.Size;
			// Forces the layout pass now so slot positions are current right away, not at the next
			// layout pass.
			LayoutRebuilder.ForceRebuildLayoutImmediate(this.patchBoardGrid.GridLayoutGroup.transform as RectTransform);

			// Set all slots in Board->IsSelectable
			for (int i = 0; i < this.hero.PatchBoard.Area; ++i)
			{
				var patchSlot = this.patchBoardGrid.Slots[i] as PatchSlot;
				if (this.pickedUpPatch != null)
				{
					// While a patch is held, selectability follows whether its size stays in
					// bounds from each cell.
					patchSlot.IsSelectable = this.hero.PatchBoard.IsPatchInBounds(this.pickedUpPatch.PatchSize, i);
					patchSlot.SelectionFrameSize = this.pickedUpPatch.PatchSize;
					continue;
				}

				// With empty hands, occupied cells are always selectable, and empty cells only
				// where a 1x1 patch fits.
				bool isAvailableSlot = !patchSlot.IsEmptyPatch || this.hero.PatchBoard.CanFitPatch(Vector2Int.one, i);
				patchSlot.IsSelectable = isAvailableSlot;
				patchSlot.SelectionFrameSize = patchSlot.IsEmptyPatch ? Vector2Int.one : patchSlot.Patch.PatchSize;
			}
        }

		private void FocusFirstSlotInGrid(ItemGridView grid)
		{
			var firstSlot = grid.GetFirstFocusableSlot();
			if (firstSlot != null)
			{
				firstSlot.Select();
			}
		}

		// Can Fusings
		private bool CanPatchesBeFused(Patch patchA, Patch patchB)
		{
			// Needs matching GUIDs, and only the first patch's CanBeFused flag is checked.
			return patchA.SaveableGUID == patchB.SaveableGUID && patchA.CanBeFused;
		}

		/// <summary>
		/// Removes both source patches from the inventory and adds the fused result. On the board,
		/// the cell is unequipped and the result equipped at the same index. Returns the fused
		/// patch.
		/// </summary>
		private Patch FusePatchAtIndex(bool isInEquippedBoard, int index)
		{
			Patch selectedPatch = null;
			if (isInEquippedBoard)
			{
				selectedPatch = this.hero.PatchBoard.EquippedPatches[index];
			}
			else
			{
				// Reads the list slot before the rebuild below, while the index still points at
				// the clicked patch.
				selectedPatch = (Patch)this.patchesGrid.GetItemAtSlot(index);
			}

			this.hero.Inventory.RemoveReward(this.pickedUpPatch);
			this.hero.Inventory.RemoveReward(selectedPatch);
			this.hero.Inventory.AddReward(this.pickedUpPatch.PatchWhenFused);
			if (this.pickedUpPatch.AlwaysShowAcquireText)
			{
				this.hero.WantsToHero.DequeueEmote();
			}

			if (isInEquippedBoard)
			{
				this.hero.PatchBoard.UnequipPatch(index);
				this.hero.PatchBoard.EquipPatch(this.pickedUpPatch.PatchWhenFused, index);
			}

			this.PopulateMenuGrids();
			return this.pickedUpPatch.PatchWhenFused;
		}

        /// <summary>
        /// Serializable so a field of this type can be edited in the Unity inspector; it carries a
        /// list of parts.
        /// </summary>
        [System.Serializable]
		public class InventionEvent : UnityEvent<List<Part>>
		{
		}
	}
}
