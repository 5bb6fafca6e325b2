/*
 * Runs a scene change through an intermediate additive "Loading" scene. A static LoadScene or
 * CreateAndLoadScene call spawns a persistent SceneLoader object, which claims the static instance
 * in Initialize and starts the transition in LateInitialize. Unless the fade is skipped, the
 * camera exit transition comes first. A coroutine then loads Loading, unloads the previous scene,
 * loads the required and target scenes, pads to a minimum time, raises LoadCompleted and clears
 * the instance. Loading stays loaded until UnloadSceneLoader plays another exit transition,
 * unloads it, runs the callback and destroys the loader.
 */
using System.Collections;
using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.StateMachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using System;

public class SceneLoader : RBMonoBehaviour
{
    /// <summary>
    /// Minimum seconds counted from the start of LoadNextScene. A load that finishes in 0.4 s waits
    /// about 1.1 s more.
    /// </summary>
    private const float MinLoadingTime = 1.5f;
    /// <summary>
    /// Set in Initialize and cleared in EndLoad, so it is non-null only while a load is running.
    /// </summary>
    private static SceneLoader instance;

    private string nextSceneName;
    /// <summary>
    /// Supplied to UnloadSceneLoader and run after the Loading scene has finished unloading.
    /// </summary>
    private UnityAction unloadLoadingSceneComplete;

    /// <summary>
    /// Static, so listeners can subscribe before any loader exists. Both events receive the
    /// outgoing scene, before and after its unload.
    /// </summary>
    public static event Action<Scene> PreUnloadPreviousScene;
    public static event Action<Scene> PostUnloadPreviousScene;
    public event EventHandler<LoadCompletedEventArgs> LoadCompleted;

    public static SceneLoader CurrentSceneLoader
    {
        get { return SceneLoader.instance; }
    }

    /// <summary>
    /// True from Initialize until EndLoad. The entry points return early while it holds, so
    /// requests made during a load are dropped, not queued.
    /// </summary>
    private static bool IsLoading
    {
        get
        {
            return SceneLoader.instance != null && !SceneLoader.instance.IsLoadComplete;
        }
    }

    private bool IsLoadComplete
    {
        get;
        set;
    }

    private bool SkipFadeOut
    {
        get;
        set;
    }

    /// <summary>
    /// Scenes loaded additively, in list order, before the target scene. A null or empty list skips
    /// that step.
    /// </summary>
    public List<string> RequiredScenes { get; set; }

    /// <summary>
    /// When non-null, the target scene is generated by this creator instead of being loaded from a
    /// scene asset named nextSceneName.
    /// </summary>
    private SceneCreator SceneCreator
    {
        get;
        set;
    }

    public static void CreateAndLoadScene(SceneCreator sceneCreator, string sceneName, List<string> requiredScenes = null, bool skipFadeOut = false)
    {
        if (IsLoading)
        {
            return;
        }

        // These assignments come after AddComponent and must be in place before LateInitialize
        // calls BeginTransition, which reads SkipFadeOut.
        SceneLoader sceneLoader = CreateSceneLoader(sceneName);
        sceneLoader.SkipFadeOut = skipFadeOut;
        sceneLoader.SceneCreator = sceneCreator;
        sceneLoader.RequiredScenes = requiredScenes;
    }

    public static void LoadScene(string sceneName, List<string> requiredScenes = null, bool skipFadeOut = false)
    {
        if (IsLoading)
        {
            return;
        }

        SceneLoader sceneLoader = CreateSceneLoader(sceneName);
        sceneLoader.SkipFadeOut = skipFadeOut;
        sceneLoader.SceneCreator = null;
        sceneLoader.RequiredScenes = requiredScenes;
    }

    /// <summary>
    /// CurrentSceneLoader is null once EndLoad has run, so this is reached through a reference kept
    /// earlier, such as the LoadCompleted sender.
    /// </summary>
    public void UnloadSceneLoader(UnityAction callback = null)
    {
        if (IsLoading)
        {
            return;
        }

        this.unloadLoadingSceneComplete = callback;
        ProCamera2DTransitionsFX.Instance.TransitionExit();
        // Assigned with = rather than +=, so it replaces whatever OnTransitionExitEnded held. The
        // handler removes itself again when it runs.
        ProCamera2DTransitionsFX.Instance.OnTransitionExitEnded = this.HandleUnloadTransitionComplete;
    }

    protected override void Initialize()
    {
        base.Initialize();

        // If another loader already holds the instance, this one destroys its own GameObject and
        // does nothing further.
        if (SceneLoader.instance != null)
        {
            GameObject.Destroy(this.gameObject);
            return;
        }

        SceneLoader.instance = this;
        SceneLoader.instance.IsLoadComplete = false;
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.BeginTransition();
    }

    private static SceneLoader CreateSceneLoader(string sceneToLoad)
    {
        GameObject container = new GameObject("_SceneLoader");
        // Keeps the loader and its coroutines alive while the scenes around it are unloaded.
        GameObject.DontDestroyOnLoad(container);
        SceneLoader sceneLoader = container.AddComponent<SceneLoader>();
        sceneLoader.nextSceneName = sceneToLoad;

        return sceneLoader;
    }

    private void BeginTransition()
    {
        if (this.SkipFadeOut)
        {
            this.StartCoroutine(this.LoadToNextScene());
            return;
        }
        else
        {
            ProCamera2DTransitionsFX.Instance.TransitionExit();
            ProCamera2DTransitionsFX.Instance.OnTransitionExitEnded = this.HandleTransitionToShowLoadingComplete;
        }
    }

    private void HandleTransitionToShowLoadingComplete()
    {
        // Unsubscribes first so that later exit transitions do not restart the load.
        ProCamera2DTransitionsFX.Instance.OnTransitionExitEnded -= this.HandleTransitionToShowLoadingComplete;
        this.StartCoroutine(this.LoadToNextScene());
    }

    private IEnumerator LoadToNextScene()
    {
        yield return this.LoadLoadingScene();

        // Cache all the objects that are children of the loading scene.
        Scene loadingScene = SceneManager.GetSceneByName("Loading");
        // Any root object found in Loading later but missing from this snapshot was created there
        // while Loading was active. Such objects are moved to the new scene at the end.
        List<GameObject> objectsThatBelongInLoadingScene = new List<GameObject>();
        objectsThatBelongInLoadingScene.AddRange(loadingScene.GetRootGameObjects());

        Scene previousScene = SceneManager.GetActiveScene();
        // Making Loading active before the unload means some scene stays active throughout, and
        // objects instantiated in the meantime land in Loading.
        SceneManager.SetActiveScene(loadingScene);
        ProCamera2DTransitionsFX.Instance.TransitionEnter();
        PreUnloadPreviousScene?.Invoke(previousScene);

        // previousScene was captured before the active scene was switched, so this unloads the
        // scene the player came from.
        AsyncOperation operation = SceneManager.UnloadSceneAsync(previousScene.name);
        while (!operation.isDone)
        {
            yield return null;
        }

        PostUnloadPreviousScene?.Invoke(previousScene);
        // Calls RequestUnpause as many times as needed until IsPaused is false, so the next scene
        // starts unpaused.
        while (TimeManager.Instance.IsPaused)
        {
            TimeManager.Instance.RequestUnpause();
        }

        yield return this.LoadNextScene();

        Scene activeScene = SceneManager.GetActiveScene();
        // Moves the root objects that appeared in Loading during the load into the newly active
        // target scene.
        foreach (GameObject loadingSceneObject in loadingScene.GetRootGameObjects())
        {
            if (!objectsThatBelongInLoadingScene.Contains(loadingSceneObject))
            {
                SceneManager.MoveGameObjectToScene(loadingSceneObject, activeScene);
            }
        }

        this.EndLoad();
    }

    private IEnumerator LoadLoadingScene()
    {
        AsyncOperation loadOp = SceneManager.LoadSceneAsync("Loading", LoadSceneMode.Additive);
        while (!loadOp.isDone)
        {
            yield return null;
        }
    }

    private IEnumerator LoadNextScene()
    {
        // The minimum loading time is measured from here, after the previous scene has already
        // been unloaded.
        float endTime = Time.time + SceneLoader.MinLoadingTime;

        Scene loadedScene;

        // Load required scenes
        if (this.RequiredScenes != null && this.RequiredScenes.Count > 0)
        {
            yield return null;

            for (int max = 0; max < this.RequiredScenes.Count; max++)
            {
                // SceneManager.LoadScene finishes on the following frame, which is why a frame is
                // yielded after each call.
                SceneManager.LoadScene(this.RequiredScenes[max], LoadSceneMode.Additive);
                yield return null;
            }
        }

        if (this.SceneCreator != null)
        {
            yield return null;
            loadedScene = this.SceneCreator.CreateScene(this.nextSceneName);
        }
        else
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(this.nextSceneName, LoadSceneMode.Additive);
            while (!operation.isDone)
            {
                yield return null;
            }

            // The scene is looked up by name only after the async load reports done.
            loadedScene = SceneManager.GetSceneByName(this.nextSceneName);
        }

        // The target becomes active so that objects moved in by LoadToNextScene, and later
        // instantiations, belong to it.
        SceneManager.SetActiveScene(loadedScene);

        if (Time.time < endTime)
        {
            // For example, if Time.time is 11.0 and endTime is 11.5, the coroutine waits another
            // 0.5 s.
            float timeToWait = endTime - Time.time;
            yield return new WaitForSeconds(timeToWait);
        }
    }

    private void EndLoad()
    {
        // IsLoadComplete is set before the event is raised and the instance is cleared afterward,
        // so handlers already see IsLoading as false.
        this.IsLoadComplete = true;
        this.OnLoadCompleted(new LoadCompletedEventArgs());
        SceneLoader.instance = null;
    }

    private void OnLoadCompleted(LoadCompletedEventArgs args)
    {
        if (this.LoadCompleted != null)
        {
            this.LoadCompleted(this, args);
        }
    }

    private void HandleUnloadTransitionComplete()
    {
        ProCamera2DTransitionsFX.Instance.OnTransitionExitEnded -= this.HandleUnloadTransitionComplete;
        this.StartCoroutine(this.UnloadLoadingScene());
    }

    private IEnumerator UnloadLoadingScene()
    {
        // The Loading scene stays loaded after EndLoad and is removed only here.
        AsyncOperation unloadOperation = SceneManager.UnloadSceneAsync("Loading");
        while (!unloadOperation.isDone)
        {
            yield return null;
        }

        if (this.unloadLoadingSceneComplete != null)
        {
            this.unloadLoadingSceneComplete();
        }

        // Ends this loader. The static instance was already cleared in EndLoad.
        GameObject.Destroy(this.gameObject);
    }

    public class LoadCompletedEventArgs : System.EventArgs
    {
    }
}
