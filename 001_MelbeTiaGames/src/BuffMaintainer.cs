using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component that keeps buffs on a list of targets: it applies them at once and again at every
/// interval while it exists, and can cancel them when it is destroyed.
/// </summary>
public class BuffMaintainer : MonoBehaviour
{
    private Config config;
    private float timeUntilNextApplication;

    /// <summary>
    /// Gets the targets. They may be added and removed at any time.
    /// </summary>
    public List<BuffUser> Targets { get; private set; }

    /// <summary>
    /// Adds a maintainer to the game object; the buffs are first applied on its next update.
    /// </summary>
    public static BuffMaintainer CreateInstance(GameObject gameObject, Config config, List<BuffUser> targets)
    {
        BuffMaintainer maintainer = gameObject.AddComponent<BuffMaintainer>();
        maintainer.config = config;
        maintainer.Targets = targets;
        return maintainer;
    }

    private void Update()
    {
        this.timeUntilNextApplication -= Time.deltaTime;
        if (this.timeUntilNextApplication > 0f)
        {
            return;
        }

        this.timeUntilNextApplication = this.config.ApplicationInterval;
        foreach (BuffUser target in this.Targets)
        {
            if (target == null)
            {
                continue;
            }

            foreach (BuffTemplate buff in this.config.BuffsToApply)
            {
                target.ApplyBuff(buff);
            }
        }
    }

    private void OnDestroy()
    {
        if (this.config == null || !this.config.RemoveBuffsWhenFinished)
        {
            return;
        }

        foreach (BuffUser target in this.Targets)
        {
            if (target == null)
            {
                continue;
            }

            foreach (BuffTemplate buff in this.config.BuffsToApply)
            {
                target.CancelBuffsOfTemplate(buff);
            }
        }
    }

    /// <summary>
    /// What a BuffMaintainer applies and how often.
    /// </summary>
    [Serializable]
    public class Config
    {
        /// <summary>
        /// Seconds between applications.
        /// </summary>
        public float ApplicationInterval;

        /// <summary>
        /// Templates of the buffs applied to every target.
        /// </summary>
        public BuffTemplate[] BuffsToApply;

        /// <summary>
        /// Cancels the buffs on the targets when the maintainer is destroyed.
        /// </summary>
        public bool RemoveBuffsWhenFinished;
    }
}
