/*
 * Scrolls the credits from top to bottom over a configurable duration, then shows a thank-you
 * message and returns to the title scene. Show resets the scroll position and starts the
 * PlayCredits coroutine, and SetTimeScale can change the scroll speed while it runs. When a player
 * object exists, the exit fades the screen and stops the music. It also pauses the fade so the
 * hero can cheer before the fade resumes. Otherwise the coroutine waits 2 s and loads the title
 * directly.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MelbeTiaGames.Tools;

namespace MelbeTiaGames.Sparklite.UI
{
	public class CreditsDialog : UIWidget
	{
		[Header("Credits")]
		[SerializeField]
		private float totalTimeForCredits;

		[SerializeField]
		private ScrollRect creditsScrollPanel = null;

		[SerializeField]
		private UIWidget thanksForPlayingShowable = null;

		private float TimeScale { set; get; }

		private const float DefaultTimeForCredits = 30.0f;

		public override Sequence Show()
		{
			var sequence = base.Show();

			this.TimeScale = 1;
			this.creditsScrollPanel.verticalNormalizedPosition = 1.0f;
			this.thanksForPlayingShowable.gameObject.SetActive(false);
			this.StartCoroutine(this.PlayCredits());

			return sequence;
		}

		public void SetTimeScale(float scale)
		{
			this.TimeScale = scale;
		}

		private IEnumerator PlayCredits()
		{
			yield return this.ScrollCredits();

			const float TimeUntilThanksText = 0.5f;
			yield return new WaitForSeconds(TimeUntilThanksText);

			this.thanksForPlayingShowable.gameObject.SetActive(true);
			this.thanksForPlayingShowable.Show();

			const float TimeDisplayingThanks = 3.0f;
			yield return new WaitForSeconds(TimeDisplayingThanks);

			this.thanksForPlayingShowable.Hide();

			const float TimeUntilTitle = 0.5f;
			yield return new WaitForSeconds(TimeUntilTitle);
			if (Player.Primary.PlayerObject != null)
			{
				const float FadeDuration = 2.0f;
				const float MusicFadeDuration = 3.0f;
				// GearFade calls GoToTitle when the fade completes. Pausing it 1.75 s in holds the
				// screen until the cheer emote has had 1 s to play.
				GearFade.Instance.FadeIn(FadeDuration, 0, this.GoToTitle, false);
				Singleton<MusicManager>.Instance.StopMusic(MusicFadeDuration);
				const float TimeBeforePausingFade = 1.75f;
				yield return new WaitForSeconds(TimeBeforePausingFade);

				// Pause the fade so it doesn't finish before we load the next scene
				GearFade.Instance.SetPaused(true);

				var hero = Player.Primary.PlayerObject.GetComponent<Hero>();
				hero.WantsToHero.UseCompanion = false;
				hero.WantsToHero.EnqueueCheerEmote(null);
				const float AnimationEndTime = 1.0f;
				yield return new WaitForSeconds(AnimationEndTime);
				GearFade.Instance.SetPaused(false);
			}
			else
			{
				const float DelayBeforeGameEnds = 2.0f;
				yield return new WaitForSeconds(DelayBeforeGameEnds);
				this.GoToTitle();
			}
		}

		private void GoToTitle()
		{
			SceneLoader.LoadScene("Title", null, true /* isSticky */);
		}

		private IEnumerator ScrollCredits()
		{
			const float ScrollToStartDelay = 0.5f;
			yield return new WaitForSeconds(ScrollToStartDelay);

			this.creditsScrollPanel.verticalNormalizedPosition = 1.0f;
			while (this.creditsScrollPanel.verticalNormalizedPosition > 0)
			{
				float totalCreditTime = Mathf.Approximately(this.totalTimeForCredits, 0) ? DefaultTimeForCredits : this.totalTimeForCredits;
				// Fraction of the scroll to move this frame. Example: with 30 s, TimeScale 1 and a
				// 0.016 s frame, 1/30 × 0.016 ≈ 0.00053. A TimeScale of 2 halves the total scroll
				// time.
				var scrollPercent = (1.0f / totalCreditTime) * Time.deltaTime * this.TimeScale;
				this.creditsScrollPanel.verticalNormalizedPosition -= scrollPercent;
				yield return null;
			}
		}
	}
}
