/*
 * Keeps a child TextMeshPro label and this object's name in step with the input action or glyph
 * shown by a child glyph view, looking both up again every frame.
 */
using BitStrap;
using Rewired;
using MelbeTiaGames.Sparklite.UI;
using TMPro;
using UnityEngine;

public class GlyphViewLabelPair : RBMonoBehaviour
{
    public RewiredActionGlyphView glyphView;
    public TextMeshProUGUI glyphViewLabel;

    protected void Update()
    {
        SetText();
    }

    [Button]
    public void SetText()
    {
        glyphView = GetComponentInChildren<RewiredActionGlyphView>();
        glyphViewLabel = GetComponentInChildren<TextMeshProUGUI>();

        RewiredActionGlyphViewBinder actionBinder = GetComponentInChildren<RewiredActionGlyphViewBinder>();

        string labelString = "";

        // Prefers the input action's name when a binder exists and the Rewired input system is
        // ready; otherwise it falls back to the glyph's own name.
        if (actionBinder != null && ReInput.isReady)
        {
            var action = ReInput.mapping.GetAction(actionBinder.ActionID);
            labelString = action != null ? action.name : "ACTION NOT FOUND";
        }
        else
        {
            labelString = glyphView.GlyphToView != null ? glyphView.GlyphToView.name : "NO GLYPH";
        }

        glyphViewLabel.text = labelString;
        name = "GlyphViewLabelPair_" + labelString;
    }
}
