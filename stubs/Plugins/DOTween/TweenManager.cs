// Replaces DOTween's update machinery (DG.Tweening): keeps the playing tweens and advances them every frame from a
// hidden behaviour it creates for itself.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// The list of top-level tweens and the runner that advances them.
    /// </summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();
        private static TweenRunner runner;

        /// <summary>
        /// Starts advancing <paramref name="tween"/>, creating the runner if there is none (tweens left from a
        /// runner that was destroyed are dropped).
        /// </summary>
        internal static void Add(Tween tween)
        {
            if (runner == null)
            {
                Tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<TweenRunner>();
            }

            Tweens.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            Tweens.Remove(tween);
        }

        /// <summary>
        /// Kills the top-level tweens whose target or id is <paramref name="target"/>; returns how many.
        /// </summary>
        internal static int KillTarget(object target, bool complete)
        {
            int count = 0;
            foreach (Tween tween in Tweens.ToArray())
            {
                if (tween.active && (ReferenceEquals(tween.target, target) || Equals(tween.id, target)))
                {
                    tween.Kill(complete);
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Advances each playing top-level tween by the scaled or the unscaled frame time.
        /// </summary>
        internal static void Update()
        {
            float deltaTime = Time.deltaTime;
            float unscaledDeltaTime = Time.unscaledDeltaTime;
            foreach (Tween tween in Tweens.ToArray())
            {
                if (!tween.active || !tween.isPlaying)
                {
                    continue;
                }

                try
                {
                    tween.GoTo(tween.position + (tween.isIndependentUpdate ? unscaledDeltaTime : deltaTime));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// The hidden behaviour on a DontDestroyOnLoad object that drives all tweens.
    /// </summary>
    internal sealed class TweenRunner : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update();
        }
    }
}
