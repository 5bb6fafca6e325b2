// Replaces DOTween's DOTweenAnimation (DG.Tweening): a behaviour that builds a tween from its fields.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// A tween set up by fields: it is built on Start (playing if <see cref="autoPlay"/>), and controlled with
    /// <see cref="DOPlay"/> and <see cref="DOPause"/>. It is killed with the behaviour.
    /// </summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        /// <summary>What the tween animates.</summary>
        public AnimationType animationType;

        /// <summary>Length of one loop in seconds.</summary>
        public float duration = 1f;

        /// <summary>Seconds before the tween starts.</summary>
        public float delay;

        /// <summary>Easing curve.</summary>
        public Ease easeType = Ease.OutQuad;

        /// <summary>How loops after the first play.</summary>
        public LoopType loopType;

        /// <summary>Number of loops (-1 forever).</summary>
        public int loops = 1;

        /// <summary>Plays the tween as soon as it is built.</summary>
        public bool autoPlay = true;

        /// <summary>End value of float animations (Fade: the alpha).</summary>
        public float endValueFloat;

        /// <summary>End value of vector animations (ShakePosition: the strength on each axis).</summary>
        public Vector3 endValueV3;

        private Tween tween;

        /// <summary>
        /// The kinds of animation.
        /// </summary>
        public enum AnimationType
        {
            /// <summary>Animates nothing.</summary>
            None,
            /// <summary>Fades the alpha of the Graphic, SpriteRenderer or CanvasGroup on this object.</summary>
            Fade,
            /// <summary>Shakes the local position, the swings shrinking to nothing at the end.</summary>
            ShakePosition,
        }

        /// <summary>
        /// Plays the tween, building it first if needed.
        /// </summary>
        public void DOPlay()
        {
            if (this.tween == null || !this.tween.IsActive())
            {
                this.CreateTween();
            }

            this.tween?.Play();
        }

        /// <summary>
        /// Pauses the tween.
        /// </summary>
        public void DOPause()
        {
            this.tween?.Pause();
        }

        private void Start()
        {
            if (this.tween == null)
            {
                this.CreateTween();
                if (!this.autoPlay)
                {
                    this.tween?.Pause();
                }
            }
        }

        private void OnDestroy()
        {
            this.tween?.Kill();
        }

        private void CreateTween()
        {
            Tweener created = null;
            switch (this.animationType)
            {
                case AnimationType.Fade:
                    created = this.CreateFade();
                    break;
                case AnimationType.ShakePosition:
                    Transform t = this.transform;
                    created = DOTween.To<Vector3>(
                        () => t.localPosition,
                        v => t.localPosition = v,
                        this.endValueV3,
                        this.duration,
                        (start, strength, f) =>
                        {
                            float angle = f * MathF.PI * 20f;
                            return start + Vector3.Scale(strength, new Vector3(MathF.Sin(angle), MathF.Sin(angle * 1.3f + 1f), 0f)) * (1f - f);
                        }).SetTarget(t);
                    break;
            }

            this.tween = created?.SetEase(this.easeType).SetLoops(this.loops, this.loopType).SetDelay(this.delay);
        }

        private Tweener CreateFade()
        {
            Graphic graphic = this.GetComponent<Graphic>();
            if (graphic != null)
            {
                return graphic.DOFade(this.endValueFloat, this.duration);
            }

            SpriteRenderer sprite = this.GetComponent<SpriteRenderer>();
            if (sprite != null)
            {
                return sprite.DOFade(this.endValueFloat, this.duration);
            }

            CanvasGroup group = this.GetComponent<CanvasGroup>();
            return group != null ? group.DOFade(this.endValueFloat, this.duration) : null;
        }
    }
}
