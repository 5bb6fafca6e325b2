/*
 * Plays a sequence of logo images one after another with fade-in and fade-out, then reveals a
 * loading icon by fading out an image that covers it. Show starts two coroutines together: one
 * steps through the logos and sets IsDoneShowingLogos at the end, and the other watches that flag
 * before uncovering the icon.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using DG.Tweening;
using MelbeTiaGames.Tools;
using System.Collections;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// Simple Logos Fade.
    /// </summary>
    public class LogosDialogSimple : RBMonoBehaviour
    {
        [SerializeField]
        [Tooltip("The Logos to run through.")]
        private LogoToShow[] logos;

        [NotNull]
        [SerializeField]
        [Tooltip("Hider hides the loading icon, because it's using ColorizeSprite so it can't be faded.")]
        private Image loadingIconHider;

        public bool IsDoneShowingLogos { get; private set; }

        public void Show()
        {
            this.IsDoneShowingLogos = false;

            this.StartCoroutine(this.ShowLogos());
            this.StartCoroutine(this.WaitThenFadeInLoading());
        }

        /// <summary>
        /// Each logo takes 0.5 s + ShowTime + 0.5 s; e.g. ShowTime 2 gives 3 s, with the 0.5 s
        /// fade-in running during the first part of ShowTime.
        /// </summary>
        private IEnumerator ShowLogos()
        {
            // Hide all of them
            foreach (LogoToShow logo in this.logos)
            {
                logo.Logo.gameObject.SetActive(false);
            }

            // Show each of them
            foreach (LogoToShow logo in this.logos)
            {
                yield return new WaitForSeconds(0.5f);
                // Alpha is zeroed before activation so the logo doesn't appear fully opaque for a
                // frame before the fade starts.
                logo.Logo.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                logo.Logo.DOFade(1.0f, 0.5f);
                logo.Logo.gameObject.SetActive(true);

                yield return new WaitForSeconds(logo.ShowTime);
                logo.Logo.DOFade(0.0f, 0.5f);

                // Waits out the 0.5 s fade-out before deactivating, so the fade is visible.
                yield return new WaitForSeconds(0.5f);
                logo.Logo.gameObject.SetActive(false);
            }

            this.IsDoneShowingLogos = true;
            yield return null;
        }

        private IEnumerator WaitThenFadeInLoading()
        {
            // Show loading icon because it fades out first
            this.loadingIconHider.color = Color.white;

            // Polls the flag every 0.5 s, so the reveal can start up to half a second after the
            // last logo.
            while (!this.IsDoneShowingLogos)
            {
                yield return new WaitForSeconds(0.5f);
            }

            // After the logos, one more second passes, then the cover fades over 0.5 s.
            yield return new WaitForSeconds(1.0f);
            this.loadingIconHider.DOFade(0.0f, 0.5f);
        }

        [System.Serializable]
        private class LogoToShow
        {
            /// <summary>
            /// Inspector-set pair of the image to fade and how long it stays fully shown, in
            /// seconds.
            /// </summary>
            public Image Logo;
            public float ShowTime;
        }
    }
}
