using UnityEngine;
using MelbeTiaGames.Tools;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// Applies the chosen state to the MultistateSprite on its object whenever it is edited.
    /// </summary>
    [RequireComponent(typeof(MultistateSprite))]
    public class MultistateSpriteTester : RBMonoBehaviour
    {
        [SerializeField]
        private int currentState = 0;

        private MultistateSprite MultistateSprite
        {
            get { return this.GetComponent<MultistateSprite>(); }
        }

        /// <summary>
        /// Runs in the editor on every edit. An index outside the sprite array throws here.
        /// </summary>
        private void OnValidate()
        {
            this.MultistateSprite.GoToState(this.currentState);

        }
    }
}
