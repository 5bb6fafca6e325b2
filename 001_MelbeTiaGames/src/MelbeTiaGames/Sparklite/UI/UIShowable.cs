namespace MelbeTiaGames.Sparklite.UI
{
    using DG.Tweening;
    using UnityEngine;

    /// <summary>
    /// A piece of interface that fades in when shown and out when hidden. Show activates its
    /// GameObject; Hide deactivates it once the fade ends, so a hidden piece no longer updates. Both return the sequence playing the fade, on
    /// unscaled time, so callers can chain tweens and callbacks on it.
    /// </summary>
    public abstract class UIShowable : RBMonoBehaviour
    {
        [SerializeField]
        [Tooltip("Seconds a show or hide fade takes.")]
        private float transitionTime = 0.2f;

        /// <summary>
        /// Null until the first Show or Hide; until then the shown state is read from the object.
        /// </summary>
        private bool? isShown;

        private Sequence currentTransition;

        /// <summary>
        /// Gets the seconds a show or hide fade takes; menus use it for their own transitions too.
        /// </summary>
        public float TransitionTime
        {
            get { return this.transitionTime; }
        }

        /// <summary>
        /// Gets whether this was last shown rather than hidden (before either, whether it is
        /// active and visible).
        /// </summary>
        public bool IsShown
        {
            get { return this.isShown ?? (this.gameObject.activeSelf && this.Alpha > 0.0f); }
        }

        /// <summary>
        /// Gets whether a show or hide fade is still playing.
        /// </summary>
        public bool IsTweening
        {
            get { return this.currentTransition != null; }
        }

        /// <summary>
        /// Gets the RectTransform of this object, or null when it has a plain Transform.
        /// </summary>
        public RectTransform RectTransform
        {
            get { return this.transform as RectTransform; }
        }

        /// <summary>
        /// Gets or sets the opacity the fades animate, 0 to 1.
        /// </summary>
        public abstract float Alpha { get; set; }

        /// <summary>
        /// Gets or sets whether pointer clicks can land on this.
        /// </summary>
        public abstract bool Raycastable { get; set; }

        /// <summary>
        /// Activates the object and fades it in, cancelling a fade in progress.
        /// </summary>
        /// <returns>The playing fade sequence.</returns>
        public virtual Sequence Show()
        {
            return this.PlayTransition(true);
        }

        /// <summary>
        /// Fades the object out, cancelling a fade in progress.
        /// </summary>
        /// <returns>The playing fade sequence.</returns>
        public virtual Sequence Hide()
        {
            return this.PlayTransition(false);
        }

        /// <summary>
        /// Hides at once, skipping the fade.
        /// </summary>
        /// <returns>The finished hide sequence (no longer active, so joining it adds nothing).</returns>
        public Sequence HideImmediately()
        {
            Sequence sequence = this.PlayTransition(false);
            sequence.Complete(true);
            return sequence;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (this.currentTransition != null)
            {
                this.currentTransition.Kill();
            }
        }

        private Sequence PlayTransition(bool show)
        {
            if (this.currentTransition != null)
            {
                this.currentTransition.Kill();
            }

            this.isShown = show;
            if (show && !this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }

            Sequence sequence = DOTween.Sequence().SetUpdate(true);
            sequence.Append(DOTween.To(() => this.Alpha, a => this.Alpha = a, show ? 1.0f : 0.0f, this.transitionTime));
            sequence.onComplete += () => this.EndTransition(sequence);
            if (!show)
            {
                sequence.onComplete += () => this.gameObject.SetActive(false);
            }

            sequence.OnKill(() => this.EndTransition(sequence));
            this.currentTransition = sequence;
            return sequence;
        }

        private void EndTransition(Sequence sequence)
        {
            if (this.currentTransition == sequence)
            {
                this.currentTransition = null;
            }
        }
    }
}
