/*
 * Sizes a RectTransform to its PatternedText while capping its width at maxWidth. Each OnGUI pass
 * compares the current width, shown state and string with the previous frame's values. It then
 * either lets the ContentSizeFitter grow the rect, or, once the width passes the cap, clamps the
 * rect and switches the text to auto-sizing. The last-frame fields are the only state carried
 * between calls, and they are refreshed at the end of every pass.
 */
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Set the size of a RectTransform (automatically by a ContentSizeFitter) to match
/// that of a PatternedText with the same pattern.
/// </summary>
[RequireComponent(typeof(ContentSizeFitter))]
public class PatternedTextFitter : RBMonoBehaviour
{
    [NotNull]
    [SerializeField]
    private PatternedText patternedText;

    /// <summary>
    /// A negative value means unset; OnValidate replaces it with the current width.
    /// </summary>
    [SerializeField]
    private float maxWidth = -1;

    [SerializeField]
    [Tooltip("Used for sharing autosizing properties. Max is implicily the vanilla size (anything bigger makes no sense with the fitter).")]
    private float minAutoFontSize;

    private float lastFrameWidth;
    private bool lastFrameIsShown;
    private string lastFrameString;

    private float Width
    {
        get
        {
            return this.GetExpectedComponent<RectTransform>().rect.width;
        }
    }

    private bool IsShown
    {
        get
        {
            var showable = this.GetComponentInParent<UIShowable>();
            // Without a UIShowable parent the object counts as hidden, so shownTurnedOn never
            // becomes true.
            return showable == null ? false : showable.IsShown;
        }
    }

    private string String
    {
        get
        {
            return this.patternedText.CurrString;
        }
    }

    private void OnGUI()
    {
        bool widthChanged = this.Width != this.lastFrameWidth;
        bool shownTurnedOn = !this.lastFrameIsShown && this.IsShown;
        bool stringChanged = this.lastFrameString != this.String;

        if (widthChanged)
        {
            // For example, with maxWidth 300 and the fitter growing the rect to 340, the rect is
            // set back to 300 and auto-sizing takes over. The fitter then stays off until the
            // string changes or the parent is shown again.
            if (this.Width > this.maxWidth)
            {
                // Width exceeded, allow resize set autoscaling
                this.GetExpectedComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.maxWidth);
                this.AutoScaleContent(true);
            }
            else
            {
                this.AutoScaleContent(false);
            }
        }
        else if (shownTurnedOn || stringChanged)
        {
            this.GetExpectedComponent<ContentSizeFitter>().enabled = true;
        }

        this.lastFrameWidth = this.Width;
        this.lastFrameIsShown = this.IsShown;
        this.lastFrameString = this.String;
    }

    private void AutoScaleContent(bool doAutoScale)
    {
        this.GetExpectedComponent<ContentSizeFitter>().enabled = !doAutoScale;

        if (doAutoScale)
        {
            this.patternedText.EnableAutoSizing(this.minAutoFontSize);
        }
        else
        {
            this.patternedText.DisableAutoSizing();
        }
    }

    private void OnValidate()
    {
        if (this.maxWidth < 0)
        {
            this.maxWidth = this.Width;
        }

        if (this.patternedText == null)
        {
            this.patternedText = this.GetComponentInChildren<PatternedText>();
        }
    }
}
