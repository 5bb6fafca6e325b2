/*
 * Wraps a dialogue response button, exposing its Button and the response text shown on its
 * TextMeshPro label so callers can fill in each choice.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using DG.Tweening;
    using MelbeTiaGames.Tools;
    using MelbeTiaGames.Tools.TextTyper;
    using Rewired;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [RequireComponent(typeof(Button))]
    public class DialogueButton : UIWidget
    {
        [SerializeField, NotNull]
        [Tooltip("The button component controlled by this instance.")]
        private Button buttonComponent;

        [SerializeField, NotNull]
        [Tooltip("The text component that displays the response text.")]
        private TextMeshProUGUI responseTextComponent;

        public Button ButtonComponent
        {
            get
            {
                return this.buttonComponent;
            }
        }

        /// <summary>
        /// Reads and writes pass straight through to the label's text; this class keeps no copy of
        /// its own.
        /// </summary>
        public string ResponseText
        {
            get
            {
                return this.responseTextComponent.text;
            }

            set
            {
                this.responseTextComponent.text = value;
            }
        }

        /// <summary>
        /// Reset runs in the editor when the component is added or reset; it wires the Button on
        /// this object and the first TextMeshProUGUI found on it or its children.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            this.buttonComponent = this.GetComponent<Button>();
            this.responseTextComponent = this.GetComponentInChildren<TextMeshProUGUI>();
        }
    }
}
