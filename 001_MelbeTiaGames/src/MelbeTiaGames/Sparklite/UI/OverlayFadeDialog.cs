/*
 * Flashes a full-screen color. Show sets the overlay image's color, fades its CanvasGroup in,
 * holds, fades out and then destroys the dialog's GameObject. Color and the three durations must
 * be set before Show is called, since PerformFlash reads them right away.
 */
namespace MelbeTiaGames.Sparklite.UI
{
	using DG.Tweening;
	using System;
	using MelbeTiaGames.Tools;
	using UnityEngine;
	using UnityEngine.UI;

	public class OverlayFadeDialog : UIDialog, INotificationSender
	{
		[SerializeField, NotNull, Header("Overlay Fade Dialog"), Tooltip("Reference to the CanvasGroup on the fullscreen color Image.")]
		private CanvasGroup colorFadeCanvasGroup;

		public Color Color { get; set; }

		public float FadeInDuration { get; set; }

		public float HoldDuration { get; set; }

		public float FadeOutDuration { get; set; }

		/// <summary>
		/// No-op, since this uses as a screenspace overlay.
		/// </summary>
		/// <returns>Always null.</returns>
		/// <param name="renderCamera">Render camera.</param>
		public override UIDialog ShowOnCamera(Camera renderCamera, Player controllingPlayer = null, Action<UIDialog> onPreShow = null)
		{
			return null;
		}

		public override Sequence Show()
		{
			var sequence = base.Show();
			this.PerformFlash();
			return sequence;
		}

		#region Private Methods
		private void PerformFlash()
		{
			this.colorFadeCanvasGroup.GetExpectedComponent<Image>().color = this.Color;
			var tween = this.colorFadeCanvasGroup.DOFade(1.0f, this.FadeInDuration)
				.SetEase(Ease.InCubic);
			
			// Alpha is forced to 1 first so the fade-out starts from fully opaque, even when the
			// fade-in was completed early. The hold runs as the fade-out's delay.
			TweenCallback fadeOut = () =>
			{
				this.colorFadeCanvasGroup.alpha = 1;
				var fadeOutTween = this.colorFadeCanvasGroup.DOFade(0.0f, this.FadeOutDuration)
					.SetEase(Ease.InCubic)
					.SetDelay(this.HoldDuration);
				fadeOutTween.onComplete += this.HandleFadeComplete;
			};
			tween.onComplete = fadeOut;

			// A non-positive fade-in is completed at once with its callbacks, so the hold and
			// fade-out begin immediately.
			if (this.FadeInDuration <= 0)
			{
				tween.Complete(true);
			}
		}

		private void HandleFadeComplete()
		{
			Destroy(this.gameObject);
		}
		#endregion
	}
}
