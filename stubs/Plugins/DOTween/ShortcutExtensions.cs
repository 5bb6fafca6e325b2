// Replaces DOTween's shortcut extensions (DG.Tweening): DOMove, DOFade, DOColor... on the engine's components.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens of engine components' properties. Each tween has the component as its target, so
    /// <see cref="DOKill"/> finds it, and a destroyed component stops it quietly.
    /// </summary>
    public static class ShortcutExtensions
    {
        /// <summary>
        /// Kills the tweens whose target is <paramref name="target"/>; returns how many.
        /// </summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillTarget(target, complete);
        }

        /// <summary>
        /// Moves the world position to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.position, v => target.position = Snap(v, snapping), endValue, duration).SetTarget(target);
        }

        /// <summary>
        /// Moves the world position's y to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(
                () => target.position.y,
                y =>
                {
                    Vector3 p = target.position;
                    p.y = Snap(y, snapping);
                    target.position = p;
                },
                endValue,
                duration).SetTarget(target);
        }

        /// <summary>
        /// Moves the local position to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, duration).SetTarget(target);
        }

        /// <summary>
        /// Moves the local position's x to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(
                () => target.localPosition.x,
                x =>
                {
                    Vector3 p = target.localPosition;
                    p.x = Snap(x, snapping);
                    target.localPosition = p;
                },
                endValue,
                duration).SetTarget(target);
        }

        /// <summary>
        /// Moves the local position's y to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(
                () => target.localPosition.y,
                y =>
                {
                    Vector3 p = target.localPosition;
                    p.y = Snap(y, snapping);
                    target.localPosition = p;
                },
                endValue,
                duration).SetTarget(target);
        }

        /// <summary>
        /// Scales the local scale to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration).SetTarget(target);
        }

        /// <summary>
        /// Punches the local scale towards <paramref name="punch"/> and back, swinging <paramref name="vibrato"/>
        /// times with shrinking swings; <paramref name="elasticity"/> (0..1) sets how far it swings past the start
        /// the other way. Ends on the start scale.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return DOTween.To<Vector3>(
                () => target.localScale,
                v => target.localScale = v,
                punch,
                duration,
                (start, p, f) =>
                {
                    float wave = MathF.Sin(f * MathF.PI * vibrato);
                    if (wave < 0f)
                    {
                        wave *= elasticity;
                    }

                    return start + p * ((1f - f) * wave);
                }).SetEase(Ease.Linear).SetTarget(target);
        }

        /// <summary>
        /// Moves the anchored position's x to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(
                () => target.anchoredPosition.x,
                x =>
                {
                    Vector2 p = target.anchoredPosition;
                    p.x = Snap(x, snapping);
                    target.anchoredPosition = p;
                },
                endValue,
                duration).SetTarget(target);
        }

        /// <summary>
        /// Moves the anchored position's y to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(
                () => target.anchoredPosition.y,
                y =>
                {
                    Vector2 p = target.anchoredPosition;
                    p.y = Snap(y, snapping);
                    target.anchoredPosition = p;
                },
                endValue,
                duration).SetTarget(target);
        }

        /// <summary>
        /// Resizes the size delta to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(
                () => target.sizeDelta,
                v => target.sizeDelta = snapping ? new Vector2(MathF.Round(v.x), MathF.Round(v.y)) : v,
                endValue,
                duration).SetTarget(target);
        }

        /// <summary>
        /// Fades the graphic's alpha to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }

        /// <summary>
        /// Changes the graphic's colour to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.To(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }

        /// <summary>
        /// Fades the sprite's alpha to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }

        /// <summary>
        /// Changes the sprite's colour to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return DOTween.To(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }

        /// <summary>
        /// Fades the group's alpha to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration).SetTarget(target);
        }

        /// <summary>
        /// Fades the material colour's alpha to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }

        private static float Snap(float value, bool snapping) => snapping ? MathF.Round(value) : value;

        private static Vector3 Snap(Vector3 value, bool snapping)
        {
            return snapping ? new Vector3(MathF.Round(value.x), MathF.Round(value.y), MathF.Round(value.z)) : value;
        }
    }
}
