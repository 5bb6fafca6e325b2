namespace MelbeTiaGames.Sparklite.UI
{
    using System.Collections.Generic;
    using DG.Tweening;
    using UnityEngine;

    /// <summary>
    /// A widget that shows a series of texts, each for its own time (a countdown such as "3, 2, 1,
    /// GO"), and hides when the last one's time is up.
    /// </summary>
    public class UITextCountdown : UIWidget
    {
        [SerializeField]
        [Tooltip("The text that shows each entry.")]
        private PatternedText text;

        private readonly List<TextOverTime> textOverTimes = new List<TextOverTime>();

        private Sequence countdown;

        /// <summary>
        /// Replaces the texts to show with <paramref name="texts"/>, in order.
        /// </summary>
        public void SetTextOverTime(ICollection<TextOverTime> texts)
        {
            this.textOverTimes.Clear();
            this.textOverTimes.AddRange(texts);
        }

        /// <summary>
        /// Shows the texts from the first, restarting a countdown in progress.
        /// </summary>
        public void BeginTweening()
        {
            if (this.countdown != null)
            {
                this.countdown.Kill();
            }

            this.countdown = DOTween.Sequence();
            float time = 0.0f;
            foreach (TextOverTime entry in this.textOverTimes)
            {
                this.countdown.InsertCallback(time, () => this.ShowEntry(entry));
                time += entry.Time;
            }

            this.countdown.InsertCallback(time, () => this.Hide());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (this.countdown != null)
            {
                this.countdown.Kill();
            }
        }

        private void ShowEntry(TextOverTime entry)
        {
            this.text.GameString = entry.GameString;
            this.text.StringParams = entry.Parameters;
            if (!this.IsShown)
            {
                this.Show();
            }
        }

        /// <summary>
        /// One text of a countdown and how long it stays.
        /// </summary>
        public class TextOverTime
        {
            /// <summary>
            /// Gets or sets the text shown.
            /// </summary>
            public GameStringInfo GameString { get; set; }

            /// <summary>
            /// Gets or sets the seconds the text stays before the next.
            /// </summary>
            public float Time { get; set; }

            /// <summary>
            /// Gets or sets the values formatted into the text, or null.
            /// </summary>
            public string[] Parameters { get; set; }
        }
    }
}
