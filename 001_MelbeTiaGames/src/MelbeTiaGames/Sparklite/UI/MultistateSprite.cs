/*
 * Shows one of several sprites on the Image of its object, chosen by a state index. GoToState
 * checks that the index is within the sprite array and swaps the sprite, and the Image is looked
 * up once and cached on first use.
 */
using System;
using UnityEngine;
using MelbeTiaGames.Tools;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// Swaps the sprite on its Image to one of a set of sprites, one per state.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class MultistateSprite : RBMonoBehaviour
    {
        [SerializeField]
        private Sprite[] spritePerState;

        private int currentState = 0;
        private Image cachedImage;

        public int NumStates { get { return this.spritePerState.Length; } }

        private Image Image
        {
            get
            {
                // Lazy lookup avoids repeating the component search on each state change.
                if (this.cachedImage == null)
                {
                    this.cachedImage = this.GetExpectedComponent<Image>();
                }

                return this.cachedImage;
            }
        }

        public void GoToState(int stateIndex)
        {
            // Valid states are 0 to NumStates - 1; e.g. with 3 sprites, index 3 throws an
            // ArgumentException.
            if (stateIndex < 0 || stateIndex >= this.spritePerState.Length)
            {
                throw new System.ArgumentException(
                    "Trying to change state on Multistate sprite to a state index that's out of bounds of the state sprites." +
                    string.Format("Index: {0}. Bounds: [{1}, {2}).", stateIndex, 0, this.spritePerState.Length));
            }

            this.currentState = stateIndex;
            this.Image.sprite = this.spritePerState[this.currentState];
        }
    }
}
