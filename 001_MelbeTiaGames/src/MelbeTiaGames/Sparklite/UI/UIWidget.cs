namespace MelbeTiaGames.Sparklite.UI
{
    using UnityEngine;

    /// <summary>
    /// A showable piece of interface whose whole subtree fades through a CanvasGroup (added if
    /// missing), and which answers to the player controlling it or the dialog it sits in.
    /// </summary>
    public class UIWidget : UIShowable
    {
        /// <summary>
        /// The player set for this widget itself; null defers to the enclosing widget.
        /// </summary>
        protected Player controllingPlayer;

        private CanvasGroup canvasGroup;

        /// <summary>
        /// Gets the CanvasGroup that carries this widget's alpha and interactability.
        /// </summary>
        public CanvasGroup CanvasGroup
        {
            get
            {
                if (this.canvasGroup == null)
                {
                    this.canvasGroup = this.GetComponent<CanvasGroup>();
                    if (this.canvasGroup == null)
                    {
                        this.canvasGroup = this.gameObject.AddComponent<CanvasGroup>();
                    }
                }

                return this.canvasGroup;
            }
        }

        /// <summary>
        /// Gets or sets the opacity of the whole widget.
        /// </summary>
        public override float Alpha
        {
            get { return this.CanvasGroup.alpha; }
            set { this.CanvasGroup.alpha = value; }
        }

        /// <summary>
        /// Gets or sets whether the selectables of the widget can be used.
        /// </summary>
        public bool Interactable
        {
            get { return this.CanvasGroup.interactable; }
            set { this.CanvasGroup.interactable = value; }
        }

        /// <summary>
        /// Gets or sets whether the widget takes pointer clicks.
        /// </summary>
        public override bool Raycastable
        {
            get { return this.CanvasGroup.blocksRaycasts; }
            set { this.CanvasGroup.blocksRaycasts = value; }
        }

        /// <summary>
        /// Gets the player this widget answers to: its own, else that of the nearest enclosing
        /// widget (the dialog it was shown with), else the primary player.
        /// </summary>
        public Player ControllingPlayer
        {
            get
            {
                if (this.controllingPlayer != null)
                {
                    return this.controllingPlayer;
                }

                for (Transform parent = this.transform.parent; parent != null; parent = parent.parent)
                {
                    UIWidget owner = parent.GetComponent<UIWidget>();
                    if (owner != null)
                    {
                        return owner.ControllingPlayer;
                    }
                }

                return Player.Primary;
            }
        }
    }
}
