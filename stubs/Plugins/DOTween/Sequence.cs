// Replaces DOTween's Sequence (DG.Tweening): a timeline of tweens and callbacks played as one tween.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>
    /// A tween made of other tweens and callbacks placed on a timeline. Tweens added to it stop advancing on their
    /// own; killing the sequence kills them.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Entry> entries = new List<Entry>();
        private float lastInsertTime;
        private int currentLoop;

        internal Sequence()
        {
            this.easeType = Ease.Linear;
        }

        /// <summary>
        /// Adds <paramref name="t"/> at the end of the timeline.
        /// </summary>
        public Sequence Append(Tween t) => this.Insert(this.duration, t);

        /// <summary>
        /// Adds <paramref name="t"/> at the same time as the previously added tween.
        /// </summary>
        public Sequence Join(Tween t) => this.Insert(this.lastInsertTime, t);

        /// <summary>
        /// Adds <paramref name="t"/> at <paramref name="atPosition"/> seconds into the timeline.
        /// </summary>
        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || !t.active || t.sequenceParent != null || t == this)
            {
                return this;
            }

            TweenManager.Remove(t);
            t.sequenceParent = this;
            this.entries.Add(new Entry { Time = atPosition, Tween = t });
            this.lastInsertTime = atPosition;
            this.duration = Math.Max(this.duration, atPosition + t.FullDuration);
            return this;
        }

        /// <summary>
        /// Adds <paramref name="interval"/> seconds of nothing at the end of the timeline.
        /// </summary>
        public Sequence AppendInterval(float interval)
        {
            this.duration += interval;
            return this;
        }

        /// <summary>
        /// Moves everything already added <paramref name="interval"/> seconds later.
        /// </summary>
        public Sequence PrependInterval(float interval)
        {
            foreach (Entry entry in this.entries)
            {
                entry.Time += interval;
            }

            this.lastInsertTime += interval;
            this.duration += interval;
            return this;
        }

        /// <summary>
        /// Adds a callback at the end of the timeline.
        /// </summary>
        public Sequence AppendCallback(TweenCallback callback) => this.InsertCallback(this.duration, callback);

        /// <summary>
        /// Adds a callback at <paramref name="atPosition"/> seconds into the timeline.
        /// </summary>
        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            this.entries.Add(new Entry { Time = atPosition, Callback = callback });
            this.duration = Math.Max(this.duration, atPosition);
            return this;
        }

        internal override bool Startup()
        {
            foreach (Entry entry in this.entries)
            {
                if (entry.Tween != null)
                {
                    this.duration = Math.Max(this.duration, entry.Time + entry.Tween.FullDuration);
                }
            }

            return true;
        }

        internal override void Render(int loop, float loopPosition)
        {
            if (loop != this.currentLoop && this.loopType != LoopType.Yoyo)
            {
                this.RenderEntries(this.duration);
                this.ResetEntries();
            }

            this.currentLoop = loop;
            this.RenderEntries(this.EasedFraction(loop, loopPosition) * this.duration);
        }

        internal override void ResetForLoop()
        {
            base.ResetForLoop();
            this.currentLoop = 0;
            this.ResetEntries();
        }

        internal override void OnKilled()
        {
            foreach (Entry entry in this.entries)
            {
                entry.Tween?.Kill();
            }
        }

        /// <summary>
        /// Rewinds the entries for a new loop, the last first so earlier tweens of a shared property win.
        /// </summary>
        private void ResetEntries()
        {
            for (int i = this.entries.Count - 1; i >= 0; i--)
            {
                this.entries[i].Fired = false;
                this.entries[i].Tween?.ResetForLoop();
            }
        }

        private void RenderEntries(float time)
        {
            for (int i = 0; i < this.entries.Count && this.active; i++)
            {
                Entry entry = this.entries[i];
                if (entry.Tween != null)
                {
                    bool finished = entry.Tween.completed && time - entry.Time >= entry.Tween.FullDuration;
                    if (!finished && (time >= entry.Time || entry.Tween.started))
                    {
                        entry.Tween.GoTo(time - entry.Time);
                    }
                }
                else if (!entry.Fired && time >= entry.Time)
                {
                    entry.Fired = true;
                    entry.Callback?.Invoke();
                }
            }
        }

        private sealed class Entry
        {
            public float Time;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Fired;
        }
    }
}
