/*
 * Drives the save-slot screen. On Show it fills each slot view with the SaveGameManager data at
 * that slot's index and focuses the first slot; on Hide it drops focus and hides the slots. Slot
 * clicks are forwarded as an index through OnSaveSlotClicked. Delete clicks open a Yes/No overlay,
 * and its answer is handled once the dialog hides. The index being deleted is held in a field
 * between opening the prompt and reading the response.
 */
using System;
using DG.Tweening;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main game select menu. It lets the user select an existing save game
/// or start a new one.
/// </summary>
public class SaveGameSelectMenu : UIWidget
{
	#region Inspector Variables

	/// <summary>
	/// Position i in this array shows save i.
	/// </summary>
	[SerializeField]
	[Tooltip("")]
	private SaveSlotView[] saveSlots;

	[NotNull]
	[SerializeField]
	[Tooltip("The Yes/No GameString to show that asks the user if they're sure they want to delete a save game.")]
	private GameStringInfo confirmationPromptString;

	#endregion

	/// <summary>
	/// Set when the delete prompt opens and read back in HandleSaveGameDeleteResponse, because the
	/// dialog's OnHidden callback passes only the widget.
	/// </summary>
	private int saveIndexPendingDeletion;

	#region Menu Lifecycle

	public System.Action<UIWidget> OnShown { get; set; }

	public System.Action<UIWidget> OnHidden { get; set; }

	public System.Action<int> OnSaveSlotClicked { get; set; }

	public override DG.Tweening.Sequence Show()
	{
		this.OnShown?.Invoke(this);
		this.Interactable = true;
		for (int i = 0; i < this.saveSlots.Length; i++)
		{
			this.saveSlots[i].Show();
			this.saveSlots[i].SetSave(MelbeTiaGames.Tools.Singleton<MelbeTiaGames.Tools.SaveGame.SaveGameManager>.Instance.GetSaveGameDataAtIndex(i));
		}

		this.saveSlots[0].GetComponent<Selectable>().Select();

		return base.Show();
	}

	public override DG.Tweening.Sequence Hide()
	{
		// Clearing the EventSystem selection leaves no slot of the hidden menu selected.
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		this.Interactable = false;
		this.OnHidden?.Invoke(this);

		for (int i = 0; i < this.saveSlots.Length; i++)
		{
			this.saveSlots[i].Hide();
		}

		return base.Hide();
	}

	#endregion

	/// <summary>
	/// Called when this object is created.
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();

		this.SetupSaveGameButtonListeners();

		for (int i = 0; i < this.saveSlots.Length; i++)
		{
			this.saveSlots[i].Hide();
		}
	}

	private void SetupSaveGameButtonListeners()
	{
		for (int i = 0; i < this.saveSlots.Length; i++)
		{
			// Copy the index per iteration; otherwise every lambda would capture the single loop
			// variable and see its final value, saveSlots.Length.
			int saveIndex = i;
			this.saveSlots[saveIndex].SaveSlotClicked += () => this.HandleSaveSlotButtonClicked(saveIndex);
			this.saveSlots[saveIndex].DeleteClicked += () => this.HandleSaveGameDeleteButtonClicked(saveIndex);
		}
	}

	private void HandleSaveSlotButtonClicked(int saveIndex)
	{
		this.OnSaveSlotClicked?.Invoke(saveIndex);
	}

	private void HandleSaveGameDeleteButtonClicked(int saveIndex)
	{
		this.saveIndexPendingDeletion = saveIndex;
		ApplicationManager.Instance.SystemMessageMenuPrefab.ShowAsOverlay(Player.Primary, d =>
		{
			((SystemMessageDialog)d).Config = new SystemMessageDialog.Configuration
			{
				TitleString = this.confirmationPromptString,
				DescriptionString = null,
				UserActionPrompt = SystemMessageDialog.UserActionPrompt.YesNo,
				InitiallySelectedResponse = SystemMessageDialog.UserActionResponse.No,
				IsBackgroundHidden = false,
				OnHidden = this.HandleSaveGameDeleteResponse
			};
		});
	}

	private void HandleSaveGameDeleteResponse(UIWidget promptDialog)
	{
		SystemMessageDialog dialog = promptDialog as SystemMessageDialog;
		if (dialog != null)
		{
			// Only Yes deletes, and the prompt starts on No; any other response, or a widget that
			// is not a SystemMessageDialog, leaves the save untouched.
			if (dialog.UserResponse == SystemMessageDialog.UserActionResponse.Yes)
			{
				int saveIndex = this.saveIndexPendingDeletion;
				SaveGameManager.Instance.DeleteSaveFile(saveIndex);
				SaveGameManager.Instance.UnloadGame(saveIndex);
				SaveGameManager.Instance.SetCurrentGameIndex(saveIndex);
				// After the file is deleted and unloaded, the slot is shown as empty and refocused
				// so selection stays on it.
				this.saveSlots[saveIndex].SetSave(null);
				this.saveSlots[saveIndex].GetExpectedComponent<Selectable>().Select();
			}
		}
	}

	private void Update()
	{
		// Cancel closes the menu only while it is shown and interactable, so it stops acting once
		// Hide has cleared Interactable.
		if (this.IsShown && this.Interactable)
		{
			if (Player.Primary.Input.GetButtonDown(RewiredConsts.Action.UI_Cancel))
			{
				this.Hide();
			}
		}
	}
}
