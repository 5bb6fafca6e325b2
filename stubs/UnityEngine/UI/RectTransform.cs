// Stand-in for the Unity engine's RectTransform: a Transform with a rectangle laid out from anchors in
// its parent's rectangle. AddComponent<RectTransform>() puts it in place of the GameObject's Transform.
namespace UnityEngine
{
    /// <summary>
    /// Position, size, anchors and pivot of a rectangle for UI layout.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// An axis of the rectangle.
        /// </summary>
        public enum Axis
        {
            /// <summary>Width.</summary>
            Horizontal = 0,

            /// <summary>Height.</summary>
            Vertical = 1,
        }

        /// <summary>
        /// Lower left anchor, as a share of the parent's rectangle.
        /// </summary>
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Upper right anchor, as a share of the parent's rectangle.
        /// </summary>
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Point the rectangle turns around, as a share of its size.
        /// </summary>
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Size beyond the distance between the anchors.
        /// </summary>
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// Position of the pivot from the anchors' reference point.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 local = this.localPosition;
                return new Vector2(local.x, local.y) - this.AnchorReference;
            }

            set
            {
                Vector2 reference = this.AnchorReference;
                this.localPosition = new Vector3(reference.x + value.x, reference.y + value.y, this.localPosition.z);
            }
        }

        /// <summary>
        /// The rectangle in local space.
        /// </summary>
        public Rect rect
        {
            get
            {
                Vector2 size = this.sizeDelta + Vector2.Scale(this.anchorMax - this.anchorMin, this.ParentRect.size);
                return new Rect(-this.pivot.x * size.x, -this.pivot.y * size.y, size.x, size.y);
            }
        }

        private Rect ParentRect
        {
            get
            {
                RectTransform parentRect = this.parent as RectTransform;
                return parentRect != null ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                Rect parentRect = this.ParentRect;
                Vector2 anchor = this.anchorMin + Vector2.Scale(this.anchorMax - this.anchorMin, this.pivot);
                return parentRect.position + Vector2.Scale(anchor, parentRect.size);
            }
        }

        /// <summary>
        /// Sets the width or height, keeping the anchors.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 anchored = Vector2.Scale(this.anchorMax - this.anchorMin, this.ParentRect.size);
            Vector2 delta = this.sizeDelta;
            if (axis == Axis.Horizontal)
            {
                delta.x = size - anchored.x;
            }
            else
            {
                delta.y = size - anchored.y;
            }

            this.sizeDelta = delta;
        }
    }
}
