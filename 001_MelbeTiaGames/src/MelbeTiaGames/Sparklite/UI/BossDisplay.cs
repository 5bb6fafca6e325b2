using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace MelbeTiaGames.Sparklite.UI
{
	/// <summary>
	/// Boss health bar that fades its own alpha instead of using the base show sequence. Show and
	/// Hide return null.
	/// </summary>
	public class BossDisplay : UIWidget
	{
		private const float ShowAlpha = 1.0f;
		private const float HideAlpha = 0.0f;
		private const float ShowHideDuration = 0.5f;
		private Boss boss = null;
		private Slider bossHealthSlider = null;
		private Tween showHideTween = null;

		public override Sequence Show()
		{
			this.showHideTween?.Kill();
			// Duration scales with the distance left: from alpha 0.5 a show takes 0.25 s, and from
			// alpha 1 it takes 0 s.
			float showHideDuration = Mathf.Lerp(0.0f, ShowHideDuration, Mathf.InverseLerp(ShowAlpha, HideAlpha, this.Alpha));
			this.showHideTween = DOTween.To(() => this.Alpha, a => this.Alpha = a, ShowAlpha, showHideDuration);
			this.showHideTween.OnKill(() =>
			{
				this.showHideTween = null;
			});

			return null;
		}

		public override Sequence Hide()
		{
			this.showHideTween?.Kill();
			float showHideDuration = Mathf.Lerp(0.0f, ShowHideDuration, Mathf.InverseLerp(HideAlpha, ShowAlpha, this.Alpha));
			this.showHideTween = DOTween.To(() => this.Alpha, a => this.Alpha = a, HideAlpha, showHideDuration);
			this.showHideTween.OnComplete(() =>
			{
				// Runs only when the fade ends; a later Show that kills it skips this. The base
				// hide and the clearing of the boss happen only then.
				base.Hide();

				// Give a little bit before removing boss reference so that same boss can show again
				this.showHideTween = null;
				this.boss = null;
			});

			return null;
		}

		public void Update()
		{
			this.UpdateUI();
		}

		public void SetBoss(Boss boss)
		{
			this.boss = boss;
		}

		protected override void Initialize()
		{
			base.Initialize();
			this.bossHealthSlider = this.GetExpectedComponentInChildren<Slider>(false);
		}

		private void UpdateUI()
		{
			if (this.boss == null)
			{
				return;
			}

			// Follows the boss's health percentage every frame; nothing updates until SetBoss is
			// called.
			this.bossHealthSlider.value = this.boss.CurrentHealthPercentage;
		}
	}
}
