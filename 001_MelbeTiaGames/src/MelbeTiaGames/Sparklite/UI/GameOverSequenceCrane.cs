/*
 * Plays a scripted game-over scene on unscaled time. The camera detaches to a free target above
 * the hero and a spotlight appears. A UI crane then lowers, closes on the hero and rises while the
 * camera pans up, the sky fades in, clouds scroll past and the hero's widgets fall away. Each
 * stage starts the next through tween OnComplete callbacks and coroutines, not through one shared
 * timeline. Prepare saves the sky color, and the first coroutine creates followTarget; later
 * stages read both. The scene ends by stopping the cinematic camera and reporting QuitToTown
 * through OnFinishedCallback.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// Game over sequence in which a spotlight and a crane
    /// retrieve the hero from the underworld
    /// </summary>
    public class GameOverSequenceCrane : GameOverSequence
    {
        /// <summary>
        /// Local Y where the crane is placed before it lowers, and where it returns at the end of
        /// the scene.
        /// </summary>
        private const float CraneOffsetY = 200f;

        [SerializeField, Tooltip("")]
        private GameObject gameOverSpotlightPrefab;
   
        [SerializeField, Tooltip("")]
        private Image skyBackground = null;

        [SerializeField, Tooltip("")]
        private Image heroCorpse = null;

        [SerializeField, Tooltip("")]
        private Image crane = null;

        [SerializeField, Tooltip("")]
        private RectTransform clouds = null;

        [SerializeField, Tooltip("")]
        private Sprite closedCraneSprite = null;

        [SerializeField, Tooltip("")]
        private Sprite heroGrabbedSprite = null;

        [NotNull, SerializeField, Tooltip("")]
        private SoundEffect spotlightOnSFX = null;
        [NotNull, SerializeField, Tooltip("")]
        private SoundEffect craneLowerSFX = null;
        [NotNull, SerializeField, Tooltip("")]
        private SoundEffect craneCloseSFX = null;
        [NotNull, SerializeField, Tooltip("")]
        private SoundEffect craneRiseSFX = null;
        [SerializeField, Tooltip("")]
        private SoundEffect deathStingerEnd = null;
        [SerializeField, Tooltip("")]
        private SoundEffect widgetDropSound = null;
        // Privates
        private GameObject spotlight;
        /// <summary>
        /// Empty object the cinematic camera follows. StartSequenceCoroutine creates it and
        /// DoCraneExit raises it, so DoCraneExit depends on that coroutine having run first.
        /// </summary>
        private GameObject followTarget;
        /// <summary>
        /// Sky color as set up in the scene, saved by Prepare before its alpha is zeroed.
        /// WaitAndChangeSkyColor fades back to it; if Prepare never ran it stays at the default,
        /// transparent black.
        /// </summary>
        private Color skyColor;

        protected override void InitializeDerived()
        {
            // Every visual piece starts hidden and is enabled by the stage that needs it.
            this.skyBackground.gameObject.SetActive(false);
            this.heroCorpse.gameObject.SetActive(false);
            this.crane.gameObject.SetActive(false);
            this.clouds.gameObject.SetActive(false);
        }

        public override void Prepare()
        {
            this.gameObject.SetActive(true);
            this.skyBackground.gameObject.SetActive(true);
            this.skyColor = this.skyBackground.color;
            // Same RGB with alpha 0, so the sky is active but invisible until the later fade.
            this.skyBackground.color = new Color(this.skyColor.r, this.skyColor.g, this.skyColor.b, 0f);
        }

        public override void StartSequence()
        {
            this.StartCoroutine(this.StartSequenceCoroutine());
        }

        private IEnumerator StartSequenceCoroutine()
        {
            float cameraMoveTime = 1.5f;

            // Clear the camera's room boundaries
            Singleton<CameraManager>.Instance.ClearAllRoomBoundaries();

            // Remove all current follow targets
            Singleton<CameraManager>.Instance.RemoveAllFollowTargets();

            // Move camera to a virtual target so we can do whatever we want with the camera
            this.followTarget = new GameObject("Camera_GameOverFollowTarget");
            Hero hero = Player.Primary.PlayerObject.GetComponent<Hero>();
            this.followTarget.transform.position = hero.transform.position + new Vector3(0, 66f);
            // The camera travels to the target over cameraMoveTime. The wait below adds 0.5 s, so
            // the spotlight appears 2 s in, after the camera has settled.
            Singleton<CameraManager>.Instance.StartCinematicCamera(this.followTarget.transform, -1f, cameraMoveTime, true);

            yield return new WaitForSecondsRealtime(cameraMoveTime + 0.5f);

            Singleton<SoundManager>.Instance.PlaySound2D(this.spotlightOnSFX);

            // Bring in the spotlight
            this.spotlight = (GameObject)Instantiate(this.gameOverSpotlightPrefab,
                hero.transform.position + new Vector3(0, 4f, 0f), Quaternion.identity);

            // The companion may be absent, so it is hidden only when present.
            if (hero.Companion != null)
            {
                hero.Companion.gameObject.SetActive(false);
            }

            yield return new WaitForSecondsRealtime(0.5f);

            // After the 0.5 s spotlight pause the crane stage begins, and from here control passes
            // through tween callbacks.
            this.DoCraneLowering();
        }

        private void DoCraneLowering()
        {
            Singleton<SoundManager>.Instance.PlaySound2D(this.craneLowerSFX);

            this.crane.gameObject.SetActive(true);
            this.crane.transform.localPosition = new Vector3(0f, GameOverSequenceCrane.CraneOffsetY, 0f);
            Vector3 pos = new Vector3(0f, -55f, 0f);
            // Lowers the crane from y 200 to y -55 over 1.5 s. SetUpdate(true) makes DOTween use
            // unscaled time, like the WaitForSecondsRealtime waits, so the scene keeps playing
            // even when timeScale is 0.
            this.crane.transform.DOLocalMove(pos, 1.5f).SetEase(Ease.OutCubic).SetUpdate(true).OnComplete(() =>
            {
                // Grabbing starts only once the crane has finished descending.
                this.StartCoroutine(this.GrabAndWait());
            });

            // play death music anticipation
            this.StartCoroutine(WaitAndPlayDeathEndStinger());
        }

        private IEnumerator GrabAndWait()
        {
            // Hide the hero
            Player.Primary.PlayerObject.gameObject.SetActive(false);

            // Change the crane's sprite
            this.crane.GetComponent<Image>().sprite = this.closedCraneSprite;

            // Show the hero's corpse
            this.heroCorpse.gameObject.SetActive(true);
            this.heroCorpse.sprite = this.heroGrabbedSprite;
            this.heroCorpse.SetNativeSize();
            // Reparenting keeps the world position, so the corpse stays where it appeared on
            // screen but now moves with the crane in the exit tweens.
            this.heroCorpse.transform.SetParent(this.crane.transform, true);

            Singleton<SoundManager>.Instance.PlaySound2D(this.craneCloseSFX);

            // Short hold with the crane closed before it rises.
            yield return new WaitForSecondsRealtime(0.5f);
            this.DoCraneExit();
        }

        private void DoCraneExit()
        {
            Singleton<SoundManager>.Instance.PlaySound2D(this.craneRiseSFX);

            // The crane rises from y -55 to local y 0 while the follow target climbs 600 units
            // over the same 1.5 s, so the camera pans up with the lift.
            Tween craneTween = this.crane.transform.DOLocalMove(Vector3.zero, 1.5f).SetEase(Ease.InOutCubic).SetUpdate(true);
            this.followTarget.transform.DOMoveY(this.followTarget.transform.position.y + 600f, 1.5f).SetEase(Ease.InCubic).SetUpdate(true);

            // These coroutines all start now and are timed from the start of the rise: widgets
            // from 1 s, sky fade from 1 s, clouds moving from 1.25 s and the finish at 3 s.
            this.StartCoroutine(this.DropWidgetsCoroutine());

            this.StartCoroutine(this.WaitAndChangeSkyColor());
            this.StartCoroutine(this.WaitAndScrollClouds());

            this.StartCoroutine(this.WaitAndFinish());
        }

        private IEnumerator DropWidgetsCoroutine()
        {
            yield return new WaitForSecondsRealtime(1f);
            Hero hero = Player.Primary.PlayerObject.GetComponent<Hero>();

            // Drops one widget per inventory entry, 0.3 s apart. For example, three widgets drop
            // at 1.0, 1.3 and 1.6 s after the rise starts. An empty inventory drops nothing.
            foreach (Widget widget in hero.Inventory.Widgets)
            {
                this.DropWidget(widget);
                yield return new WaitForSecondsRealtime(0.3f);
            }
        }

        private IEnumerator WaitAndPlayDeathEndStinger()
        {
            yield return new WaitForSecondsRealtime(0.5f);
            // The stinger is optional and skipped when unassigned, unlike the NotNull crane
            // sounds.
            if (this.deathStingerEnd != null)
            {
                Singleton<SoundManager>.Instance.PlaySound2D(this.deathStingerEnd);
            }
        }

        private IEnumerator WaitAndChangeSkyColor()
        {
            yield return new WaitForSecondsRealtime(1f);
            // Fades alpha from 0 back to the saved sky color over 1.5 s.
            this.skyBackground.DOColor(this.skyColor, 1.5f).SetEase(Ease.Linear).SetUpdate(true);
        }

        private IEnumerator WaitAndScrollClouds()
        {
            this.clouds.gameObject.SetActive(true);
            // Clouds are shown at once at local y 600. After 1.25 s they move linearly down to y
            // -100 over 2.5 s.
            this.clouds.transform.localPosition = new Vector3(0, 600f, 0f);
            yield return new WaitForSecondsRealtime(1.25f);
            this.clouds.transform.DOLocalMove(new Vector3(0f, -100f, 0f), 2.5f).SetEase(Ease.Linear).SetUpdate(true);
        }

        private IEnumerator WaitAndFinish()
        {
            yield return new WaitForSecondsRealtime(2f);

            // At 2 s the crane, still carrying the corpse, returns to CraneOffsetY over 1 s. The
            // next 1 s wait lets it arrive before the camera is released and the result is
            // reported.
            this.crane.transform.DOLocalMove(new Vector3(0f, GameOverSequenceCrane.CraneOffsetY, 0f),
                1f).SetEase(Ease.InCubic).SetUpdate(true);
        
            // Delay before ending
            yield return new WaitForSecondsRealtime(1f);

            Singleton<CameraManager>.Instance.StopCinematicCamera();

            this.OnFinishedCallback.Invoke(GameOverInput.QuitToTown);
        }

        private void DropWidget(Widget widget)
        {
            // Builds a bare UI image for the widget and parents it to this object's parent with
            // local values kept, so it lives in the same canvas space as the sequence.
            GameObject gameObject = new GameObject("Widget", typeof(RectTransform), typeof(Image));
            RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
            rectTransform.SetParent(this.transform.parent, false);
            System.Random rng = RandomUtilities.RNGSingleton;
            float offsetX = rng.GetFloatInRange(-50f, 50f);
            // offsetX is a random horizontal drift between -50 and 50. offsetY is a 6 to 12 unit
            // shift on the same side; for example, offsetX -30 with a draw of 8 gives offsetY -8.
            float offsetY = rng.GetFloatInRange(6f, 12f) * Mathf.Sign(offsetX);
            // The widget starts beside the corpse, shifted horizontally by offsetY.
            rectTransform.position = this.heroCorpse.rectTransform.position + new Vector3(offsetY, 0f, 0f);
            // Y and X are tweened separately over 1 s. InBack makes the widget dip up slightly
            // before falling to local y -200, while X goes to offsetY + offsetX, for example -8 +
            // -30 = -38.
            rectTransform.DOLocalMoveY(-200, 1f).SetEase(Ease.InBack).SetUpdate(true);
            rectTransform.DOLocalMoveX(offsetY + offsetX, 1f).SetUpdate(true);

            Image image = gameObject.GetComponent<Image>();
            image.sprite = widget.Data.RewardSprite;
            image.SetNativeSize();

            // Optional sound, played once per dropped widget.
            if (this.widgetDropSound != null)
            {
                Singleton<SoundManager>.Instance.PlaySound2D(this.widgetDropSound);
            }
        }
    }
}
