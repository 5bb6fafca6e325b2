/*
 * Drives minigame text through two UITextCountdown widgets: a numeric countdown ending in a "go"
 * message, and a timed fail or success message. Each public entry first stops every running
 * coroutine, which cancels a pending hide from an earlier fail or success. Fail and success then
 * start a coroutine that hides the dialog one second after their message time ends.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using MelbeTiaGames.Tools;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// A popup that displays minigame stats like points, countdown, and game over message.
    /// </summary>
    public class MinigameHUD : UIDialog
    {
        [SerializeField]
        private UITextCountdown countdownWidget;

        [SerializeField]
        private GameStringInfo countdownCountText;

        [SerializeField]
        private UITextCountdown failTextWidget;

        [SerializeField]
        private GameStringInfo countdownGoText;

        [SerializeField]
        private GameStringInfo failText;

        [SerializeField]
        private GameStringInfo successText;

        /// <summary>
        /// Builds one 1-second entry per second, counting down, then a 1-second go entry; e.g.
        /// numSeconds 3 gives entries 3, 2, 1 and go, 4 s in total, and 0 or less gives only go.
        /// </summary>
        public void BeginCountdown(int numSeconds)
        {
            this.StopAllCoroutines();
            List<UITextCountdown.TextOverTime> textOverTimes = new List<UITextCountdown.TextOverTime>();

            // Insert number countdown
            for (int i = numSeconds; i > 0; i--)
            {
                UITextCountdown.TextOverTime countdownNum = new UITextCountdown.TextOverTime()
                {
                    GameString = this.countdownCountText,
                    Time = 1.0f,
                    Parameters = new string[] { i.ToString() }
                };
                textOverTimes.Add(countdownNum);
            }

            // GO
            UITextCountdown.TextOverTime countdownGo = new UITextCountdown.TextOverTime()
            {
                GameString = this.countdownGoText,
                Time = 1.0f,
            };
            textOverTimes.Add(countdownGo);
            PushTextOverTimeToWidget(countdownWidget, textOverTimes);
        }

        public void ShowFail()
        {
            this.StopAllCoroutines();
            UITextCountdown.TextOverTime fail = new UITextCountdown.TextOverTime()
            {
                GameString = this.failText,
                Time = 2.0f
            };
            PushTextOverTimeToWidget(this.failTextWidget, new UITextCountdown.TextOverTime[] { fail});
            // The hide comes 1 s after the 2 s message, so 3 s after the call.
            this.StartCoroutine(this.HideAfterDelay(fail.Time + 1.0f));
        }

        public void ShowSuccess()
        {
            this.StopAllCoroutines();
            UITextCountdown.TextOverTime success = new UITextCountdown.TextOverTime()
            {
                GameString = this.successText,
                Time = 2.0f
            };
            // The success message goes through the same widget as the fail message.
            PushTextOverTimeToWidget(this.failTextWidget, new UITextCountdown.TextOverTime[] { success });

            this.StartCoroutine(this.HideAfterDelay(success.Time + 1.0f));
        }


        /// <summary>
        /// Sets the entries before starting the tween so the widget plays the new list.
        /// </summary>
        private static void PushTextOverTimeToWidget(UITextCountdown widget, ICollection<UITextCountdown.TextOverTime> textOverTimes)
        {
            widget.SetTextOverTime(textOverTimes);
            widget.BeginTweening();
        }

        private IEnumerator HideAfterDelay(float hideDelay)
        {
            yield return new WaitForSeconds(hideDelay);
            this.Hide();

        }
    }
}
