/*
 * Button whose visual states are drawn by a PatternedText on the same GameObject. Each
 * selection-state change maps Unity's SelectionState onto the matching PatternedText state.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    [RequireComponent(typeof(PatternedText))]
    public class ButtonPatternedText : ButtonWithSelectCallbacks
    {
        private PatternedText patternedText;
        /// <summary>
        /// The component is fetched on first use and then cached in patternedText.
        /// </summary>
        private PatternedText PatternedText
        {
            get
            {
                if (this.patternedText == null)
                {
                    this.patternedText = this.GetExpectedComponent<PatternedText>();
                }
                
                return this.patternedText;
            }
        }

        /// <summary>
        /// The base method is not called, so Button's own colour or sprite transition never runs.
        /// Any state without a case falls to default and leaves the text in its previous state.
        /// </summary>
        protected override void DoStateTransition(Selectable.SelectionState state, bool instant)
        {
            switch (state)
            {
                case SelectionState.Normal:
                    this.PatternedText.State = PatternedText.SelectionState.Normal;
                    break;
                case SelectionState.Highlighted:
                    this.PatternedText.State = PatternedText.SelectionState.Highlighted;
                    break;
                case SelectionState.Pressed:
                    this.PatternedText.State = PatternedText.SelectionState.Pressed;
                    break;
                case SelectionState.Disabled:
                    this.PatternedText.State = PatternedText.SelectionState.Disabled;
                    break;
                default:
                    break;
            }
        }
    }
}
