using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the display of button prompts in the game's UIManager.
/// </summary>
public class ButtonPrompt : RBMonoBehaviour
{
    /// <summary>
    /// The text component that displays the label.
    /// </summary>
    [NotNull]
    [SerializeField]
    [Tooltip("The text component that displays the label.")]
    private Text labelTextComponent;

    /// <summary>
    /// The Icon widget that displays the button sprite.
    /// </summary>
    [NotNull]
    [SerializeField]
    [Tooltip("The Icon widget that displays the button sprite.")]
    private Image buttonIcon;

    public string LabelText
    {
        get
        {
            return this.labelTextComponent.text;
        }

        // The label is only set through SetText, so it always comes from a formatted game string.
        private set
        {
            this.labelTextComponent.text = value;
        }
    }

    /// <summary>
    /// Updates the icon with a button glyph sprite.
    /// </summary>
    /// <param name="sprite">Sprite of the icon to display.</param>
    public void SetButtonSprite(Sprite sprite)
    {
        this.buttonIcon.sprite = sprite;
        // The icon is resized to each new glyph, because glyph sprites can differ in size.
        this.buttonIcon.SetNativeSize();
    }

    /// <summary>
    /// Update the GameText on this button prompt.
    /// </summary>
    /// <param name="gamestringInfo">Gamestring info.</param>
    public void SetText(GameStringInfo gamestringInfo)
    {
        // gamestringInfo must not be null; it is dereferenced without a check.
        this.LabelText = gamestringInfo.GetFormattedString();
    }

    protected override void Reset()
    {
        base.Reset();
        // This runs when the component is added or reset in the editor, and it takes the first
        // matching child components as defaults.
        this.buttonIcon = this.GetComponentInChildren<Image>();
        this.labelTextComponent = this.GetComponentInChildren<Text>();
    }
}
