using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// Widget for UI text that conditionally toggles rendering multiple TMP_Text components to display the Text.
    /// For pixel-fonts, this is used to create a pattern of multiple-colored outlines around a core image.
    /// </summary>
    public class PatternedText : RBMonoBehaviour
    {
        /// <summary>
        /// Colour state applied to every layer; each layer takes the matching colour from its entry
        /// in the pattern's current layer set.
        /// </summary>
        public enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled
        }

        [SerializeField]
        private bool use3DText;

        [SerializeField]
        [Tooltip("The GameString to bind to all the Text layers.")]
        private GameStringInfo gameString;

        [NotNull]
        [SerializeField]
        [Tooltip("The FontPattern to use to render the text.")]
        private FontPattern pattern;

        [SerializeField]
        [Tooltip("The initial SelectionState for this text widget.")]
        private SelectionState initialState;

        [SerializeField]
        [HideInInspector]
        protected List<TMP_Text> layers = new List<TMP_Text>();

        private float initialFontSize;
        private string currString = string.Empty;
        private string[] stringParams;
        private TMP_Text textWidget;
        private SelectionState state;

        public string CurrString
        {
            get
            {
                return this.currString;
            }
        }

        public SelectionState State
        {
            get
            {
                return this.state;
            }

            set
            {
                // Layers beyond the length of the current layer set fall back to white rather than
                // indexing out of range.
                for (var i = 0; i < this.layers.Count; i++)
                {
                    var color = Color.white;
                    if (i >= 0 && i < this.pattern.CurrentLayerSet.Length)
                    {
                        switch (value)
                        {
                            case SelectionState.Normal:
                                color = this.pattern.CurrentLayerSet[i].Colors.normalColor;
                                break;
                            case SelectionState.Highlighted:
                                color = this.pattern.CurrentLayerSet[i].Colors.highlightedColor;
                                break;
                            case SelectionState.Pressed:
                                color = this.pattern.CurrentLayerSet[i].Colors.pressedColor;
                                break;
                            case SelectionState.Disabled:
                                color = this.pattern.CurrentLayerSet[i].Colors.disabledColor;
                                break;
                        }
                    }

                    this.layers[i].color = color;
                }

                // Stored after the colours are applied, so reading State reflects the last colours
                // written.
                this.state = value;
            }
        }

        /// <summary>
        /// Gets or sets the game string. 
        /// </summary>
        /// <value>The game string.</value>
        public GameStringInfo GameString
        {
            get
            {
                return this.gameString;
            }

            set
            {
                this.gameString = value;
                // Setting the string re-renders every layer immediately, using the current
                // StringParams.
                this.RefreshStrings();
            }
        }

        /// <summary>
        /// Gets or sets the string parameters.
        /// </summary>
        /// <value>The string parameters.</value>
        public string[] StringParams
        {
            get
            {
                return this.stringParams;
            }

            set
            {
                this.stringParams = value;
                // Changing parameters re-formats the same GameString; set the GameString first if
                // both change.
                this.RefreshStrings();
            }
        }

        /// <summary>
        /// Gets the text widget.
        /// </summary>
        /// <value>The text widget.</value>
        protected TMP_Text TextWidget
        {
            get
            {
                // Resolved lazily once and cached, so use3DText must be set before first access;
                // switching it later keeps the old component.
                if (this.textWidget == null)
                {
                    if (this.use3DText)
                    {
                        this.textWidget = this.GetExpectedComponent<TextMeshPro>() as TMP_Text;
                    }
                    else
                    {
                        this.textWidget = this.GetExpectedComponent<TextMeshProUGUI>() as TMP_Text;
                    }
                }

                return this.textWidget;
            }
        }

        /// <summary>
        /// Gets all of the TMPro elements that contain this text. Debug / testing use.
        /// </summary>
        /// <returns>The TM pro layers.</returns>
        public TMP_Text[] GetTMPLayers()
        {
            return this.layers.ToArray();
        }

        /// <summary>
        /// Sets the text using the correct pattern. Doesn't use Localization.
        /// </summary>
        /// <param name="text">Text.</param>
        public void SetText(string text)
        {
            // Replaces the bound GameString with a fresh instance holding the same text for every
            // language, so a later language change keeps this literal text.
            this.gameString = ScriptableObject.CreateInstance<GameStringInfo>();
            this.gameString.SetAllStringsTo(text);
            // RefreshAll rebuilds the layers before writing the new text to each of them.
            this.RefreshAll();
        }

        /// <summary>
        /// Starts to automatically size this text based on the rect size,
        /// starting with the initial font size,
        /// and shrinking to the provided min size if necessary to fit within the bounds.
        /// </summary>
        /// <param name="minSize">The smallest size allowed when sizing to the rect container.</param>
        public void EnableAutoSizing(float minSize)
        {
            // The maximum is the size captured at initialization, so auto-sizing only shrinks,
            // never grows past the authored size.
            this.TextWidget.fontSizeMin = minSize;
            this.TextWidget.fontSizeMax = this.initialFontSize;
            this.TextWidget.enableAutoSizing = true;
            // Layers are rebuilt so the copies pick up the new auto-size settings from the base
            // widget.
            this.RefreshLayers();
        }

        /// <summary>
        /// Restores the text to the initial size and disables auto-sizing.
        /// </summary>
        public void DisableAutoSizing()
        {
            this.TextWidget.enableAutoSizing = false;
            this.TextWidget.fontSize = this.initialFontSize;
            this.RefreshLayers();
        }

        /// <summary>
        /// Init this instance, setting up the components of the pattern.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // Layers are built before the font size is read; the base widget's size is unaffected
            // by the rebuild, so the order only matters for the copies.
            this.RefreshAll();
            this.initialFontSize = this.TextWidget.fontSize;
            // Re-renders on language change; the matching removal in OnDestroy keeps the manager
            // from calling into a destroyed object.
            Singleton<LocalizationManager>.Instance.LanguageChanged.AddListener(this.RefreshAll);
        }

        protected override void LateInitialize()
        {
            base.LateInitialize();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Singleton<LocalizationManager>.Instance.LanguageChanged.RemoveListener(this.RefreshAll);
        }

        /// <summary>
        /// This is called when an attribute in the Editor is modified, to always refresh.
        /// It also ensures that we have a reference to the original TMPro which is used for styling.
        /// </summary>
        protected void OnValidate()
        {
            // Guarantees layer 0 is always the base TMP_Text, which RefreshLayers relies on when
            // it skips index 0.
            if (this.layers.Count == 0)
            {
                this.layers.Add(this.TextWidget);
            }

            // The comparison works between GameStringInfo and string, so the refresh runs only
            // when the resolved text differs from what was last shown.
            if (this.gameString != null && this.gameString != this.currString)
            {
                this.RefreshStrings();
            }

            // Re-captured on every inspector edit so EnableAutoSizing and DisableAutoSizing use
            // the latest authored size.
            this.initialFontSize = this.TextWidget.fontSize;
        }

        [ContextMenu("Refresh Patterned Text")]
        private void RefreshAll()
        {
            this.RefreshLayers();
            if (this.gameString != null && this.gameString != this.currString)
            {
                this.RefreshStrings();
            }
        }

        /// <summary>
        /// Refreshs which layers are active, according to the layer sets of our pattern.
        /// </summary>
        protected virtual void RefreshLayers()
        {
            // Starts at 1 so the base widget at index 0 is kept; only generated copies are
            // destroyed.
            for (var i = 1; i < this.layers.Count; i++)
            {
                if (this.layers[i] != null)
                {
                    this.DestroyEditOrPlay(this.layers[i].gameObject);
                }
            }

            this.layers.Clear();
            // The base widget is re-added first, so index 0 always maps to the first entry of the
            // layer set.
            this.layers.Add(this.TextWidget);

            // One extra object per additional layer-set entry; a set of length 3 yields the base
            // plus two copies.
            for (var i = 1; i < this.pattern.CurrentLayerSet.Length; i++)
            {
                GameObject newObj;

                if (this.use3DText)
                {
                    newObj = new GameObject("FontLayer " + i, typeof(TextMeshPro));
                }
                else
                {
                    newObj = new GameObject("FontLayer " + i, typeof(RectTransform), typeof(TextMeshProUGUI));
                }

                // For 3D text the cast yields null, since a TextMeshPro object created here has no
                // RectTransform.
                var recTransform = newObj.transform as RectTransform;
                recTransform.SetParent(this.transform, false);

                // Stretches each copy to fill the parent so all layers line up exactly over the
                // base text.
                recTransform.anchorMin = Vector2.zero;
                recTransform.anchorMax = Vector2.one;
                recTransform.anchoredPosition = Vector2.zero;
                recTransform.sizeDelta = Vector2.zero;

                TMP_Text textMesh;
                if (this.use3DText)
                {
                    textMesh = newObj.GetComponent<TextMeshPro>() as TMP_Text;
                }
                else
                {
                    textMesh = newObj.GetComponent<TextMeshProUGUI>() as TMP_Text;
                }

                textMesh.fontSize = this.TextWidget.fontSize;
                textMesh.enableAutoSizing = this.TextWidget.enableAutoSizing;
                textMesh.fontSizeMax = this.TextWidget.fontSizeMax;
                textMesh.fontSizeMin = this.TextWidget.fontSizeMin;
                textMesh.fontStyle = this.TextWidget.fontStyle;
                textMesh.alignment = this.TextWidget.alignment;
                textMesh.text = this.TextWidget.text;
                textMesh.raycastTarget = false; // Only the base layer should receive raycasts.

                this.layers.Add(textMesh);
            }

            // Indexes the layer set by layer count; the loop above made both lengths equal, or one
            // when the set has at most one entry.
            for (var i = 0; i < this.layers.Count; i++)
            {
                this.layers[i].font = this.pattern.CurrentLayerSet[i].Font;
                this.layers[i].fontStyle = this.pattern.CurrentLayerSet[i].Style;
                if (this.pattern.CurrentLayerSet[i].FontMaterial)
                {
                    this.layers[i].fontMaterial = this.pattern.CurrentLayerSet[i].FontMaterial;
                }
            }

            // Reapplies colours to the new layers, resetting any state set earlier back to
            // initialState.
            this.State = this.initialState;
        }

        protected virtual void RefreshStrings()
        {
            foreach (var textMesh in this.layers)
            {
                // With no GameString every layer is cleared to an empty string.
                textMesh.text = this.gameString == null ? "" : this.gameString.GetFormattedString(this.StringParams);
            }

            // Records the resolved text so RefreshAll and OnValidate can skip redundant refreshes.
            this.currString = this.gameString != null ? this.gameString : string.Empty;
        }

        private void DestroyEditOrPlay(UnityEngine.Object obj)
        {
            if (Application.isPlaying)
            {
                // Destroy is deferred in play mode; DestroyImmediate is needed in edit mode, where
                // deferred destruction does not happen.
                Destroy(obj);
            }
            else
            {
                DestroyImmediate(obj);
            }
        }
    }
}
