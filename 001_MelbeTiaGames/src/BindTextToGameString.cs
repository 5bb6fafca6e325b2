/*
 * Keeps one sibling text component showing the formatted text of a GameStringInfo. The two flags
 * pick which component is used, and lazy properties find and cache it on first use. RefreshString
 * is the only method that writes the text. It runs on Initialize, on SetGameString, in the editor
 * on OnValidate, and on every language change while the listener registered in LateInitialize
 * stays attached.
 */
using System;
using MelbeTiaGames.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A class that sets the text of a Text widget based on a GameStringInfo
/// </summary>
public class BindTextToGameString : RBMonoBehaviour
{
    [SerializeField]
    [Tooltip("The GameString to bind to the sibling Text widget.")]
    private GameStringInfo gameString;

    [SerializeField]
    [Tooltip("Does this GameObject use TextMeshPro for text display?")]
    private bool usesTMPro = false;

    [SerializeField]
    [Tooltip("Does this GameObject use the 3D mesh TextMeshPro")]
    private bool usesTMProMesh = false;

    private TextMeshPro textWidget3D;
    private TextMeshProUGUI textWidget;
    private Text oldTextWidget;
    private TextMeshProUGUI TextWidget
    {
        get
        {
            // A null cache triggers the lookup, so only the component type chosen by the flags is
            // ever looked up. The lookup runs again on each access while the cache is still null.
            if (this.textWidget == null)
            {
                this.textWidget = this.GetExpectedComponent<TextMeshProUGUI>();
            }
            return this.textWidget;
        }
    }

    private TextMeshPro TextWidget3D
    {
        get
        {
            if (this.textWidget3D == null)
            {
                this.textWidget3D = this.GetExpectedComponent<TextMeshPro>();
            }
            return this.textWidget3D;
        }
    }

    private Text OldTextWidget
    {
        get
        {
            if (this.oldTextWidget == null)
            {
                this.oldTextWidget = this.GetExpectedComponent<Text>();
            }
            return this.oldTextWidget;
        }
    }

    /// <summary>
    /// Sets the game string to the provided value.
    /// </summary>
    /// <param name="gameString">Game string.</param>
    public void SetGameString(GameStringInfo gameString)
    {
        this.gameString = gameString;
        this.RefreshString();
    }

    protected override void Initialize()
    {
        base.Initialize();
        this.RefreshString();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        // Registered here and removed in OnDestroy with the same method group, so a destroyed
        // object stops receiving language updates.
        Singleton<LocalizationManager>.Instance.LanguageChanged.AddListener(this.RefreshString);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Singleton<LocalizationManager>.Instance.LanguageChanged.RemoveListener(this.RefreshString);
    }

    protected void OnValidate()
    {
        this.RefreshString();
    }

    [ContextMenu("Refresh")]
    private void RefreshString()
    {
        // A null gameString gives an empty string, which blanks the widget instead of leaving old
        // text showing.
        string currentString = this.gameString != null ? this.gameString.GetFormattedString() : string.Empty;
        // usesTMPro is checked first, so with both flags set the UGUI TextMeshPro component wins;
        // with neither flag set, legacy Text is used.
        if (this.usesTMPro)
        {
            if (!string.Equals(this.TextWidget.text, currentString))
            {
                this.TextWidget.text = currentString;
            }
        }
        else if (this.usesTMProMesh)
        {
            if (!string.Equals(this.TextWidget3D.text, currentString))
            {
                this.TextWidget3D.text = currentString;
            }
        }
        else if (!string.Equals(this.OldTextWidget.text, currentString))
        {
            this.OldTextWidget.text = currentString;
        }
    }
}
