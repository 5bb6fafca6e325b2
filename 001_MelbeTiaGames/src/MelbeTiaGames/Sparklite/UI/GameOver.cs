/*
 * Drives the game-over dialog: initialization pauses time, turns off camera lightness and starts
 * one of two sequences, chosen by scene name. When that sequence reports a result, a white
 * foreground fades opaque and then to black, after which time is unpaused, lightness restored and
 * a scene loaded. The scene depends on the production-level flag, a per-scene override and, for
 * the founders sequence, whether the player quit to town.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using System.Collections;
    using System.Collections.Generic;
    using DG.Tweening;
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using UnityEngine.UI;

    public class GameOver : UIDialog
    {
        [Header("GameOver UI")]
        [SerializeField]
        [Tooltip("")]
        private Image blackBackground;

        [SerializeField, NotNull]
        [Tooltip("")]
        private GameOverSequence craneSequence;

        [SerializeField, NotNull]
        [Tooltip("")]
        private GameOverSequence foundersSequence;

        [SerializeField]
        [Tooltip("")]
        private Image whiteForeground;

        [SerializeField]
        [Tooltip("")]
        private Selectable firstSelectable;

        private GameOverSequence activeSequence;

        /// <summary>
        /// Empty means no override; OnFadeToDarkComplete then picks Town or the current scene.
        /// </summary>
        private string overrideLoadScene = string.Empty;

        protected override void Initialize()
        {
            base.Initialize();
            // Both sequences receive callbacks and are deactivated, though only one is later
            // prepared and started.
            this.craneSequence.Initialize(this.OnCraneSequenceComplete);
            this.foundersSequence.Initialize(this.OnFounderSequenceComplete);

            // Optionally activate the FoundersSequence instead of craneSequence
            bool useFoundersSequence = false;
            // Digsite scenes return to DigsiteMountains at checkpoint 1 with a quit button,
            // Tutorial reloads itself without one, and any other scene keeps the crane sequence
            // with no override.
            switch (this.gameObject.scene.name)
            {
                case "DigsiteMountains":
                case "DigsiteBaron":
                    useFoundersSequence = true;
                    Singleton<ApplicationManager>.Instance.DesiredCheckpointIndex = 1;
                    this.overrideLoadScene = "DigsiteMountains";
                    ((GameOverSequenceFounders)this.foundersSequence).UseQuitButton = true;
                    break;
                case "Tutorial":
                    useFoundersSequence = true;
                    this.overrideLoadScene = this.gameObject.scene.name;
                    ((GameOverSequenceFounders)this.foundersSequence).UseQuitButton = false;
                    break;
            }

            // The black background shows only for the founders sequence.
            this.blackBackground.gameObject.SetActive(useFoundersSequence);
            this.activeSequence = useFoundersSequence ? this.foundersSequence : this.craneSequence;

            this.BeginGameOverSequence();
        }

        protected override Selectable GetFirstSelectedObject()
        {
            // The founders sequence takes focus on its own selectable; the crane sequence keeps
            // the dialog's default.
            if (this.activeSequence == this.foundersSequence)
            {
                return this.firstSelectable;
            }

            return base.GetFirstSelectedObject();
        }

        private void BeginGameOverSequence()
        {
            Singleton<TimeManager>.Instance.RequestPause();
            this.PrepareSpecifiedSequence();
        }

        private void PrepareSpecifiedSequence()
        {
            Singleton<CameraManager>.Instance.SetLightnessEnabled(false);
            this.activeSequence.Prepare();
            this.StartSpecifiedSequence();
        }

        private void StartSpecifiedSequence()
        {
            this.activeSequence.StartSequence();
        }

        private void OnCraneSequenceComplete(GameOverSequence.GameOverInput result)
        {
            this.StartCoroutine(this.FadeToFinalBlack());
        }

        private void OnFounderSequenceComplete(GameOverSequence.GameOverInput result)
        {
            // Saved health resets for either founders result; QuitToTown alone replaces the
            // override with Town at checkpoint 0, while Retry keeps the scene chosen in
            // Initialize.
            Singleton<ApplicationManager>.Instance.CurrentSaveGameData.ResetSavedHealthPoints();
            if (result == GameOverSequence.GameOverInput.QuitToTown)
            {
                Singleton<ApplicationManager>.Instance.DesiredCheckpointIndex = 0;
                this.overrideLoadScene = "Town";
            }

            this.StartCoroutine(this.FadeToFinalBlack());
        }

        private IEnumerator FadeToFinalBlack()
        {
            // Keeps the foreground's tint but targets full alpha, fading over 0.5s on unscaled
            // time because the game is paused; the realtime wait lets that finish before the fade
            // to black.
            var finalWhite = new Color(
                this.whiteForeground.color.r, this.whiteForeground.color.g, this.whiteForeground.color.b, 1f);
            this.whiteForeground.DOColor(finalWhite, 0.5f).SetUpdate(true);

            yield return new WaitForSecondsRealtime(0.5f);

            this.whiteForeground.DOColor(Color.black, 0.5f).SetUpdate(true).OnComplete(this.OnFadeToDarkComplete);
        }

        private void OnFadeToDarkComplete()
        {
            // Undoes the pause and the lightness change made when the sequence began.
            Singleton<TimeManager>.Instance.RequestUnpause();
            Singleton<CameraManager>.Instance.SetLightnessEnabled(true);

            // Example: a crane game over loads Town in a production level and reloads the active
            // scene otherwise, while a founders game over in DigsiteBaron loads DigsiteMountains.
            var loadScene = Singleton<LevelManager>.Instance.IsProductionGameLevel ? "Town" : UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            if (!string.IsNullOrEmpty(this.overrideLoadScene))
            {
                loadScene = this.overrideLoadScene;
            }

            if (!Singleton<LevelManager>.Instance.IsProductionGameLevel)
            {
                Singleton<ApplicationManager>.Instance.CurrentSaveGameData.ResetSavedHealthPoints();
            }

            SceneLoader.LoadScene(loadScene, null, false);
        }
    }
}
