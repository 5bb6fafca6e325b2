/*
 * Plays a timed thank-you sequence when the dialog initializes. The black background fades in
 * first, then after a delay the text, its canvas group and the hero sprite appear together and the
 * text is typed out with a sound on each character. When typing finishes, the PrintCompleted event
 * starts a cheer animation, a particle burst and a chime, and then the Title scene loads.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using DG.Tweening;
    using MelbeTiaGames.Tools;
    using MelbeTiaGames.Tools.TextTyper;
    using System.Collections;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class ThanksForPlayingDialog : UIDialog
    {
        private const float WidgetsFadeInDuration = 0.5f;
        private const float BlackBackgroundFadeDuration = 1.0f;
        /// <summary>
        /// This one delay is shared by the typing coroutine, the text fade and the hero fade, so
        /// all three start 1.5s in, after the 1.0s background fade has finished.
        /// </summary>
        private const float WidgetsFadeDelay = 1.5f;

        [Header("Thanks For Playing Dialog")]

        [SerializeField]
        private GameObject particlesBlast;

        [SerializeField]
        private SoundEffect textCharSFX;

        [SerializeField]
        private SoundEffect chimeSFX;

        [SerializeField]
        private CanvasGroup backgroundAlphaGroup;

        [SerializeField]
        private CanvasGroup textAlphaGroup;

        [SerializeField]
        private SpriteRenderer heroSpriteRenderer;

        protected override void LateInitialize()
        {
            base.LateInitialize();
            this.StartCoroutine(this.DelayThenPrintText(WidgetsFadeDelay));

            // Alphas and the sprite color are zeroed before each tween so everything starts
            // invisible whatever the prefab's saved state.
            this.backgroundAlphaGroup.alpha = 0.0f;
            this.backgroundAlphaGroup.DOFade(1.0f, BlackBackgroundFadeDuration);

            this.textAlphaGroup.alpha = 0.0f;
            this.textAlphaGroup.DOFade(1.0f, 0.25f).SetDelay(WidgetsFadeDelay);

            this.heroSpriteRenderer.color = Color.clear;
            this.heroSpriteRenderer.DOColor(Color.white, 0.5f).SetDelay(WidgetsFadeDelay);
        }

        private void OnCharacterDisplayed(string character)
        {
            Singleton<SoundManager>.Instance.PlaySound2D(this.textCharSFX);
        }

        private void OnPrintCompleted()
        {
            this.StartCoroutine(this.HeroAnimSequence());
        }

        private IEnumerator DelayThenPrintText(float delay)
        {
            yield return new WaitForSeconds(delay);

            // Passing true also finds the text when its object is inactive; it is then shown
            // through its UIShowable before typing begins.
            var text = this.GetComponentInChildren<TextMeshProUGUI>(true);
            text.GetComponent<UIShowable>().Show();

            TextTyper typer = this.GetComponentInChildren<TextTyper>();
            const float DelayBetweenChars = 0.08f;
            // At 0.08s per character, a 50-character message takes about 4s to type.
            typer.TypeText(text.text, DelayBetweenChars);
            typer.CharacterPrinted.AddListener(this.OnCharacterDisplayed);
            typer.PrintCompleted.AddListener(this.OnPrintCompleted);
        }

        private IEnumerator HeroAnimSequence()
        {
            var loadingSprite = this.GetComponentInChildren<LoadingIcon>();
            loadingSprite.PlayAnimation(Hero.AnimID.EmoteCheerStart);

            const float HeroHoldDuration = 0.48f;
            yield return new WaitForSeconds(HeroHoldDuration);

            loadingSprite.PlayAnimation(Hero.AnimID.EmoteCheerLoop);

            this.particlesBlast.GetComponent<ParticleSystem>().Play();

            Singleton<SoundManager>.Instance.PlaySound2D(this.chimeSFX);

            const float ThanksDurationInSeconds = 5.0f;
            yield return new WaitForSeconds(ThanksDurationInSeconds);

            // The load runs 0.48s + 5s after typing completes, with no player input needed.
            SceneLoader.LoadScene("Title", null, false);
        }
    }
}
