using UnityEngine;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using MelbeTiaGames.StateMachine;
using System.Diagnostics;
using Rewired;

public class TitleLevelManager : LevelManager
{
    [Header("Title Level Manager")]
    [NotNull]
    [SerializeField]
    [Tooltip("The Title Screen to show on launch.")]
    private UIDialog titleScreenDialog = null;

    private TitleScreenDialog spawnedDialog;

    [SerializeField]
    GameObject titleBackgroundObjects;

    [SerializeField]
    GameObject gryocopterBackgroundObjects;

    [SerializeField]
    private MusicTrack titleMusic;

    [SerializeField]
    private SoundEffect skyAmbience;

    public override bool IsProductionGameLevel
    {
        get
        {
            return true;
        }
    }

    public TitleLevelManager()
    {
        // the Title screen doesn't have a primary player at first,
        // it uses the NoPlayer player to drive changes in player or 
        // input
        this.autoCreatePrimaryPlayer = false;
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void LateInitializeDerived()
    {
        base.LateInitializeDerived();

        // Fade from the white in Logos -> Title
        if (Player.Primary == null)
        {
            FadeFromWhiteLogosScene();
        }
    }

    private void FadeFromWhiteLogosScene()
    {
        ApplicationManager.Instance.OverlayFadeDialogPrefab.ShowAsOverlay(
            Player.Primary,
            (UIDialog d) =>
            {
                var overlayFade = (OverlayFadeDialog)d;
                overlayFade.Color = Color.white;
                overlayFade.FadeInDuration = 0.0f;
                overlayFade.HoldDuration = 0.0f;
                overlayFade.FadeOutDuration= 0.5f;
            });
    }

    [Conditional("DEBUG_HACKS")] 
    private void ProcessDebugHacks()
    {
    }

    // We override the ugly idiom for passing messages down because generic methods may not be overridden.
    public override void SendMsg<T>(T msg)
    {
        // Handlers declared on this class run first; anything they don't handle goes to the state
        // machine.
        if(!dispatcher.Dispatch(this, msg))
        {
            base.SendMsg(msg);
        }
    }

    // Handlers
    void Handle(TitleScreenDialog.Notify.NewGamePressed newGame)
    {
        // Expose for other listeners
        base.SendMsg(newGame);

        // Set which DesiredCheckpointIndex to save the game.
        ApplicationManager.Instance.DesiredCheckpointIndex = 0;

        SaveGameManager saveGameManager = Singleton<SaveGameManager>.Instance;
        MusicManager.Instance.StopMusic(1.0f);
        // The slot is selected before reading it back, so GetCurrentSaveGame returns the chosen
        // slot.
        Singleton<SaveGameManager>.Instance.SetCurrentGameIndex(newGame.SelectedIndex);

        SaveGameData currentSave = Singleton<SaveGameManager>.Instance.GetCurrentSaveGame();
        if (currentSave != null)
        {
            var progress = currentSave.TutorialProgress;
            // Checks run from furthest progress to least, so the most advanced flag decides the
            // start scene.
            if (progress.GetBool(Singleton<SaveGameKeyLibrary>.Instance.HasCompletedTutorial, false))
            {
                // Skip tutorial
                SceneLoader.LoadScene("Town");
            }
            else if (progress.GetBool(Singleton<SaveGameKeyLibrary>.Instance.HasEnteredDigsiteInTutorial, false))
            {
                // Skip Cutscenes
                SceneLoader.LoadScene("DigsiteFoothills");
            }
            else if (progress.GetBool(Singleton<SaveGameKeyLibrary>.Instance.HasCrashLandedInTutorial, false) || progress.GetBool(Singleton<SaveGameKeyLibrary>.Instance.HasLeftVaultInTutorial, false))
            {
                // Skip first cutscene
                SceneLoader.LoadScene("Tutorial");
            }
            else
            {
                // Normal start
                SceneLoader.LoadScene("TutorialGyro");
            }
        }
        else
        {
            // An empty slot gets a new save file and always starts at the first tutorial scene.
            saveGameManager.CreateNewSaveFile(newGame.SelectedIndex);
            SceneLoader.LoadScene("TutorialGyro");
        }
    }

    protected override void OnWaitForLevelSetupComplete()
    {
        base.OnWaitForLevelSetupComplete();

        // Set follow target of cameraManager to background object, so the Camera will be in the right position.
        CameraManager.Instance.SetFollowTarget(this.transform, true);
    }

    protected override void OnEnterRunning()
    {
        base.OnEnterRunning();

        this.spawnedDialog = (TitleScreenDialog)this.titleScreenDialog.ShowOnCamera(Camera.main, null, null);

        // Title manager gets Notifications about the title screen
        this.spawnedDialog.NotificationListeners.AddListener(this);

        // Start title music
        MusicManager.Instance.PlayMusic(this.titleMusic);
        if (this.skyAmbience != null)
        {
            SoundManager.Instance.PlaySound2D(this.skyAmbience);
        }
    }

    private static readonly MessageDispatcher<TitleLevelManager> dispatcher = new MessageDispatcher<TitleLevelManager>();
}
