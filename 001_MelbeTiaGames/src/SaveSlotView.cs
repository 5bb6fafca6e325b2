using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One slot of the save game select menu, a button showing whether the slot holds a save, with a
/// delete button when it does.
/// </summary>
[RequireComponent(typeof(Button))]
public class SaveSlotView : RBMonoBehaviour
{
    [NotNull]
    [SerializeField]
    [Tooltip("Shown when the slot is empty.")]
    private GameObject emptySlotView;

    [NotNull]
    [SerializeField]
    [Tooltip("Shown when the slot holds a save.")]
    private GameObject savedGameView;

    [NotNull]
    [SerializeField]
    [Tooltip("Deletes the slot's save; shown only when there is one.")]
    private Button deleteButton;

    /// <summary>
    /// The slot was clicked.
    /// </summary>
    public event Action SaveSlotClicked;

    /// <summary>
    /// The slot's delete button was clicked.
    /// </summary>
    public event Action DeleteClicked;

    /// <summary>
    /// Shows the slot.
    /// </summary>
    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the slot.
    /// </summary>
    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows <paramref name="saveGame"/>, or an empty slot when it is null.
    /// </summary>
    public void SetSave(SaveGameData saveGame)
    {
        this.emptySlotView.SetActive(saveGame == null);
        this.savedGameView.SetActive(saveGame != null);
        this.deleteButton.gameObject.SetActive(saveGame != null);
    }

    protected override void Initialize()
    {
        base.Initialize();

        this.GetComponent<Button>().onClick.AddListener(() => this.SaveSlotClicked?.Invoke());
        this.deleteButton.onClick.AddListener(() => this.DeleteClicked?.Invoke());
    }
}
