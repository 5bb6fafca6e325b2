/*
 * Shows the logos dialog while the Singletons scene loads additively in the background, then
 * switches to the Title scene once both are finished. Setting LevelManager.IsSingletonSceneLoaded
 * first keeps the Title level manager from loading Singletons a second time.
 */
using MelbeTiaGames.Tools;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LogosManager : RBMonoBehaviour
{
    [NotNull]
    [SerializeField]
    private LogosDialogSimple logosDialog = null;

    private RBStopwatch stopwatch;

    private AsyncOperation singletonsLoadOp;
    private bool singletonsLoaded;

    public LogosManager()
    {
        this.stopwatch = new RBStopwatch("Logos");
    }

    protected override void Initialize()
    {
        base.Initialize();

        this.logosDialog.gameObject.SetActive(true);
        this.logosDialog.Show();

        this.singletonsLoaded = false;
        this.singletonsLoadOp = SceneManager.LoadSceneAsync("Singletons", LoadSceneMode.Additive);
    }

    private void Update()
    {
        // The flag makes the lap log only once, when the load finishes.
        if (this.singletonsLoadOp != null && this.singletonsLoadOp.isDone && !this.singletonsLoaded)
        {
            this.stopwatch.LogLap("Singletons Loaded");
            this.singletonsLoaded = true;
        }

        if (this.singletonsLoaded && this.logosDialog.IsDoneShowingLogos)
        {
            LevelManager.IsSingletonSceneLoaded = true;
            SceneManager.LoadScene("Title");
        }
    }
}
