/*
 * Lets the player pick one part from their inventory and submit it. ShowOnCamera fills the grid
 * from the controlling player's inventory, focuses the first slot and shows the dialog. Each
 * frame, Update reads cancel and submit input and mirrors the grid's current selection into the
 * description text and the submit button. Submitting raises OnSubmitClicked with the last selected
 * part, cancelling raises OnCancelClicked, and both hide the dialog.
 */
namespace MelbeTiaGames.Sparklite.UI
{
	using DG.Tweening;
	using MelbeTiaGames.Tools;
	using System;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;

	public class PartsDialog : UIDialog
	{
		[Serializable]
		public class SubmitFormEvent : UnityEvent<Part>
		{
		}

		[SerializeField, Tooltip("Reference to the Cancel Button"), NotNull]
		private Button cancelButton;

		[SerializeField, Tooltip("Reference to the Parts Grid"), NotNull]
		private ItemGridView partsGrid;

		[SerializeField, Tooltip("Reference to the text that displays the part description"), NotNull]
		private Text partDescriptionText;

		[SerializeField, Tooltip("Reference to the Contribute to Invention Button"), NotNull]
		private Button submitButton;

		[SerializeField]
		private UnityEvent onCancelClicked;

		[SerializeField]
		private SubmitFormEvent onSubmitClicked;

		private Inventory playerInventory;

		private Part lastSelectedPart;

		public UnityEvent OnCancelClicked
		{
			get
			{
				return this.onCancelClicked;
			}
		}

		public SubmitFormEvent OnSubmitClicked
		{
			get
			{
				return this.onSubmitClicked;
			}
		}

		public override UIDialog ShowOnCamera(Camera renderCamera, Player controllingPlayer, Action<UIDialog> onPreShow = null)
		{
			// The setup below acts on the dialog returned by the base call, not on this instance.
			PartsDialog partsDialog = (PartsDialog)base.ShowOnCamera(renderCamera, controllingPlayer, onPreShow);
			var playerInventory = controllingPlayer.PlayerObject.GetExpectedComponent<InventoryUser>().Inventory;
			partsDialog.partsGrid.PopulateWithInventory(playerInventory);

			// Select the first button
			var firstPartSlotTransform = partsDialog.GetExpectedComponentInChildren<GridLayoutGroup>(false).transform.GetChild(0);
			// The first child of the first GridLayoutGroup found in the children is treated as the
			// first slot and given focus, so controller navigation has a starting point.
			if (firstPartSlotTransform != null)
			{
				Button firstPartSlotButton = firstPartSlotTransform.GetComponent<Button>();
				if (firstPartSlotButton != null)
				{
					firstPartSlotButton.Select();
				}
			}

			partsDialog.partsGrid.ItemClicked += partsDialog.OnPartClicked;
			partsDialog.Show();

			return partsDialog;
		}

		protected override void Initialize()
		{
			base.Initialize();

			// The submit button stays hidden and the description empty until a part is selected.
			this.submitButton.gameObject.SetActive(false);
			this.partDescriptionText.text = string.Empty;

			this.cancelButton.onClick.AddListener(this.Cancel);
			this.submitButton.onClick.AddListener(this.Submit);
		}

		private void OnPartClicked(int index)
		{
			Part clickedItem = this.partsGrid.GetItemAtSlot(index) as Part;
			// Slot items that are not a Part become null here, and Submit then skips them.
			this.lastSelectedPart = clickedItem;
		}

		private void Cancel()
		{
			this.OnCancelClicked.Invoke();
			this.Hide();
		}

		private void Submit()
		{
			// Without a remembered part, no event is raised, but the dialog still hides.
			if (this.lastSelectedPart != null)
			{
				this.OnSubmitClicked.Invoke(this.lastSelectedPart);
			}

			this.Hide();
		}

		private void Update()
		{
			if (this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.UI_Cancel))
			{
				this.Cancel();
			}
			// Submit input only counts while the grid has a current selection. Cancel is checked
			// first and does not stop the submit check.
			if (this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.UI_Submit) && this.partsGrid.CurrentlySelectedReward != null)
			{
				this.Submit();
			}

			this.UpdateGUIForPartSelection();
		}

		private void UpdateGUIForPartSelection()
		{
			var hasGridSelection = this.partsGrid.CurrentlySelectedReward != null;
			// When the grid loses its selection but a part was picked before, neither branch runs.
			// The old description and submit button stay in place, so the last choice can still be
			// submitted.
			if (hasGridSelection)
			{
				this.lastSelectedPart = this.partsGrid.CurrentlySelectedReward as Part;
				this.SetDescriptionText(this.lastSelectedPart.DescriptionText.GetFormattedString());
				this.submitButton.gameObject.SetActive(true);
			}
			else if(this.lastSelectedPart == null)
			{
				this.SetDescriptionText(string.Empty);
				this.submitButton.gameObject.SetActive(false);
			}
		}

		private void SetDescriptionText(string newText)
		{
			this.partDescriptionText.text = newText;
		}
	}
}
