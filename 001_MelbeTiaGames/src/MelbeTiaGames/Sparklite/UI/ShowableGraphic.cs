namespace MelbeTiaGames.Sparklite.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// A single Graphic on the same object (image, text) that is shown and hidden by fading the
    /// alpha of its colour.
    /// </summary>
    public class ShowableGraphic : UIShowable
    {
        private Graphic graphic;

        /// <summary>
        /// Gets or sets the alpha of the graphic's colour.
        /// </summary>
        public override float Alpha
        {
            get
            {
                return this.Graphic.color.a;
            }

            set
            {
                Color color = this.Graphic.color;
                color.a = value;
                this.Graphic.color = color;
            }
        }

        /// <summary>
        /// Gets or sets whether the graphic is a raycast target.
        /// </summary>
        public override bool Raycastable
        {
            get { return this.Graphic.raycastTarget; }
            set { this.Graphic.raycastTarget = value; }
        }

        private Graphic Graphic
        {
            get
            {
                if (this.graphic == null)
                {
                    this.graphic = this.GetComponent<Graphic>();
                }

                return this.graphic;
            }
        }
    }
}
