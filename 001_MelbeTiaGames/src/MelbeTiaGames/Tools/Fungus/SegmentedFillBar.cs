namespace MelbeTiaGames.Tools.Fungus
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// A bar divided into equal segments (one per health or energy point) filled to a fraction.
    /// </summary>
    public class SegmentedFillBar : RBMonoBehaviour
    {
        [SerializeField]
        [Tooltip("The filled Image that draws the filled part of the bar.")]
        private Image fillImage;

        [SerializeField]
        [Tooltip("The number of segments.")]
        private int totalSubdivisions = 1;

        [SerializeField]
        [Range(0.0f, 1.0f)]
        [Tooltip("The filled fraction, 0 to 1.")]
        private float fillPercentage = 1.0f;

        /// <summary>
        /// Gets or sets the number of segments (at least one).
        /// </summary>
        public int TotalSubdivisions
        {
            get { return this.totalSubdivisions; }
            set { this.totalSubdivisions = Mathf.Max(1, value); }
        }

        /// <summary>
        /// Gets or sets the filled fraction, clamped to 0..1.
        /// </summary>
        public float FillPercentage
        {
            get
            {
                return this.fillPercentage;
            }

            set
            {
                this.fillPercentage = Mathf.Clamp01(value);
                if (this.fillImage != null)
                {
                    this.fillImage.fillAmount = this.fillPercentage;
                }
            }
        }
    }
}
