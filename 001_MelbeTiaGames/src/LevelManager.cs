/*
 * Drives every level through a fixed startup sequence and then tracks which rooms are live.
 * Initialize makes sure the shared Singletons scene is present, hooks the scene loader's
 * completion event and builds the state machine; Update pushes an Update message into that machine
 * every frame. The machine moves from Initialize through WaitForSceneLoad, WaitForLevelSetup,
 * UnloadingSceneLoader and SpawnPlayers into Running, each step gated by a message or a per-frame
 * check, and derived managers plug in through the virtual hooks called along the way. During play,
 * EnterRoom and EnableRoom keep a short list of enabled rooms and point the camera and HUD at the
 * current one.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Rewired;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using MelbeTiaGames.Sparklite;
using MelbeTiaGames.Sparklite.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public abstract partial class LevelManager : Singleton<LevelManager>, IStateMachineUser, IMessageReceiver
{
    /// <summary>
    /// Static, so it survives scene changes: once any manager has loaded Singletons, or the logos
    /// scene has set it, later levels skip loading it again.
    /// </summary>
    public static bool IsSingletonSceneLoaded;

    protected const float CameraRoomTransitionTime = 0.25f;

    [Header("Level Manager")]
    [SerializeField]
    [Tooltip("The UIDialog to use as a HUD in this level.")]
    UIDialog hudPrefab;

    [SerializeField]
    [Tooltip("Flag to disable the pausing functions. Used for Credits where there's a hero running around.")]
    bool disablePausing;

    /// <summary>
    /// Set by WaitForSceneLoad's Enter and by the SceneLoaded message; the machine leaves
    /// WaitForSceneLoad on the first Update after it becomes true.
    /// </summary>
    bool isSceneLoaded;

    TimeSinceSet timeSinces;

    SceneLoader loader;

    /// <summary>
    /// Remembers that this manager issued the additive Singletons load, so LateInitialize merges
    /// that scene into the level.
    /// </summary>
    bool mergeSingletonSceneOnStart;

    /// <summary>
    /// Rooms currently enabled, oldest first; EnableRoom caps the list at five.
    /// </summary>
    List<Room> enabledRooms;

    protected bool autoCreatePrimaryPlayer = true;

    public abstract bool IsProductionGameLevel { get; }

    public StateMachine.Instance StateMachineInstance { get; set; }

    public bool DisablePauseMenus
    {
        get
        {
            return this.disablePausing;
        }
    }

    public UIDialog SpawnedHUD
    {
        get;
        private set;
    }

    public Transform SpawnedObjectContainer
    {
        get;
        private set;
    }

    public Room CurrentRoom
    {
        get;
        protected set;
    }

    public bool HasStartedRunning
    {
        get;
        private set;
    }

    protected bool IsInitialScene
    {
        get;
        private set;
    }

    /// <summary>
    /// Every message, including the per-frame Update, reaches the state machine through here;
    /// derived classes can intercept messages by overriding it.
    /// </summary>
    public virtual void SendMsg<T>(T msg) where T : struct
    {
        this.StateMachineInstance.SendMsg(msg);
    }

    // Notify the current Room that the user has left, allows for cleanup.
    // Add user to entered Room,
    public virtual void EnterRoom(Room room, WorldObject user, DoorInteractable doorToEnter, bool lerpCamera)
    {
        // Entering the room that is already current does not exit it; only a different previous
        // room gets ExitRoom.
        if (this.CurrentRoom != null && (this.CurrentRoom != room))
        {
            this.ExitRoom(this.CurrentRoom);
        }

        // Adjust active rooms
        EnableRoom(room);
        room.EnterUser(user, doorToEnter);

        // Adjust CameraManager
        CameraManager.Instance.SetCameraToRoom(room, lerpCamera);

        // Assigned only after EnableRoom, whose StopRunning call relies on CurrentRoom still
        // naming the room being left.
        this.CurrentRoom = room;

        // The HUD exists only once the Running state has spawned it, so room entries before that
        // leave the room text unset.
        if (this.SpawnedHUD != null)
        {
            ((HUD)this.SpawnedHUD).SetRoomText(this.CurrentRoom.name);
        }
    }

    // Call this method to track which rooms are active, in the case of multiple rooms being interacted with at once.
    public void EnableRoom(Room room)
    {
        if (room == null)
        {
            return;
        }

        // Re-enabling a tracked room moves it to the end, so it is the last to be evicted; for
        // example [A, B, C] enabling B gives [A, C, B].
        if (this.enabledRooms.Contains(room))
        {
            // Just bring this room to the back of the list so it will not get trampled as easily.
            this.enabledRooms.Remove(room);
        }
        else
        {
            var roomListString = string.Format("Level Manager trying to enable room but too many rooms are enabled. EnabledRooms: [{0}]", this.enabledRooms.Print());
            QuickLog.Log(roomListString);

            // Don't track more than 5 rooms - we could get an infinite list of them.
            if (this.enabledRooms.Count == 5)
            {
                var roomToDisable = this.enabledRooms.First();
                this.enabledRooms.Remove(roomToDisable);
                roomToDisable.SetEnabled(false);
            }
        }

        // Only a room whose children have started is added and started; otherwise it is not put in
        // the list, and a room that was already tracked stays removed.
        if (room.ChildrenHaveStarted)
        {
            if (this.CurrentRoom != null)
            {
                // The current room stops running before the new one starts; it stays in the list
                // and enabled.
                this.CurrentRoom.StopRunning();
            }

            this.enabledRooms.Add(room);
            room.SetEnabled(true);
            room.StartRunning();
        }
    }

    public void PlayCurrentRoomSetMusic()
    {
        // Music is handled by a Zone component on the same GameObject; levels without one play
        // nothing here.
        var zone = this.GetComponent<Zone>();
        if (zone != null)
        {
            zone.PlayCurrentRoomSetMusic();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The event is static, so it must be removed here or it would keep calling into this
        // destroyed manager.
        SceneLoader.PreUnloadPreviousScene -= this.HandleScenePreUnloaded;

        if (this.loader != null)
        {
            this.loader.LoadCompleted -= this.HandleSceneLoaded;
        }
    }

    protected sealed override void Initialize()
    {
        base.Initialize();

        SceneLoader.PreUnloadPreviousScene += this.HandleScenePreUnloaded;
        this.timeSinces = new TimeSinceSet();

        this.enabledRooms = new List<Room>();

        // Builds the state machine, which starts in its Initialize state and waits for
        // InitializationCompleted from LateInitialize.
        StateMachine.Instantiate(this);

        // Create SpawnedObject container
        var spawnedObjectContainer = new GameObject("SpawnedObjects");
        // Objects spawned at runtime are gathered under this one child of the manager.
        this.SpawnedObjectContainer = spawnedObjectContainer.transform;
        this.SpawnedObjectContainer.SetParent(this.transform, true);

        // A camera placed in the level would duplicate the one the Singletons scene supplies; the
        // check only runs when Singletons has not been loaded yet.
        if (!IsSingletonSceneLoaded)
        {
            var camera = FindObjectOfType<Camera>();
            if (camera != null)
            {
                QuickLog.LogWarningFormat("Scene has a placed Camera [{0}]. This is incorrect now that the Singletons scene contains a camera.", camera);
            }
        }

        if (!IsSingletonSceneLoaded)
        {
            // Game-level singletons need to be loaded before anything else
            SceneManager.LoadScene("Singletons", LoadSceneMode.Additive);

            // Set immediately so that no other level manager loads a second copy.
            IsSingletonSceneLoaded = true;
            this.mergeSingletonSceneOnStart = true;
        }

        // No current loader means the scene was opened directly rather than through SceneLoader,
        // so it counts as the initial scene and WaitForSceneLoad will not wait.
        this.loader = SceneLoader.CurrentSceneLoader;

        if (this.loader != null)
        {
            this.loader.LoadCompleted += this.HandleSceneLoaded;
        }
        else
        {
            this.IsInitialScene = true;
        }
    }

    protected sealed override void LateInitialize()
    {
        base.LateInitialize();

        // Unity applies an additive LoadScene only on the next frame, so the merge into the active
        // scene waits until LateInitialize.
        if (this.mergeSingletonSceneOnStart)
        {
            // Give Singletons time to init, since we're in Additive Mode
            SceneManager.MergeScenes(SceneManager.GetSceneByName("Singletons"), SceneManager.GetActiveScene());
        }

        // Derived setup runs before InitializationCompleted is sent, so it finishes before the
        // machine leaves its Initialize state.
        this.LateInitializeDerived();

        this.SendMsg(default(CommonMessages.InitializationCompleted));
    }

    protected virtual void LateInitializeDerived()
    {
    }

    protected virtual void OnScenePreUnloaded()
    {
        // Clears the world height maps before this level's scene unloads; overrides should call
        // base to keep that.
        WorldPhysics.ClearHeightMaps();
    }

    protected virtual void Update()
    {
        // Timers advance before the Update message is handled, so handlers see this frame's
        // elapsed times.
        this.timeSinces.Update(Time.deltaTime);
        this.SendMsg(new CommonMessages.Update { DeltaTime = Time.deltaTime });
    }

    protected virtual void SpawnPlayers()
    {
    }

    protected virtual void OnEnterWaitForLevelSetup()
    {
    }

    /// <summary>
    /// Polled every frame in WaitForLevelSetup; returning false holds the level there, while this
    /// default lets it pass on the first Update.
    /// </summary>
    protected virtual bool IsLevelSetupComplete()
    {
        return true;
    }

    protected virtual void OnWaitForLevelSetupComplete()
    {
    }

    protected virtual void OnEnterRunning()
    {
    }

    protected virtual void FadeToScene()
    {
        // The initial scene gets no entry fade; other scenes fade out the GearFade overlay when
        // one exists, clearing any ProCamera2D transition, and otherwise play the ProCamera2D
        // enter transition.
        CameraManager.Instance.SetRoomTransitionDuration(LevelManager.CameraRoomTransitionTime);

        if (!this.IsInitialScene)
        {
            var overlayFade = GearFade.Instance;
            if (overlayFade != null)
            {
                ProCamera2DTransitionsFX.Instance.Clear();
                overlayFade.FadeOut(null);
                return;
            }

            ProCamera2DTransitionsFX.Instance.TransitionEnter();
        }
    }

    protected virtual void OnUpdateRunning()
    {
    }

    private void ExitRoom(Room room)
    {
        room.ExitRoom();
    }

    private void HandleScenePreUnloaded(Scene scene)
    {
        // PreUnloadPreviousScene is static and fires for any scene, so only this manager's own
        // scene triggers the hook.
        if (this.gameObject.scene == scene)
        {
            this.OnScenePreUnloaded();
        }
    }

    private void HandleSceneLoaded(object sender, SceneLoader.LoadCompletedEventArgs e)
    {
        // Wraps the loader's event into a state-machine message, which WaitForSceneLoad handles.
        this.SendMsg(new Messages.SceneLoaded() { Args = e });
    }

    private void BeginUnloadingSceneLoader()
    {
        // Either way the machine receives SceneLoaderUnloaded; with no loader it is sent at once,
        // from inside UnloadingSceneLoader's Enter.
        if (this.loader != null)
        {
            // Must attach the delegate to the loader's HandleLoadingSceneUnloaded
            this.loader.UnloadSceneLoader(this.HandleLoadingSceneUnloaded);
        }
        else
        {
            this.HandleLoadingSceneUnloaded();
        }
    }

    private void HandleLoadingSceneUnloaded()
    {
        this.SendMsg(new Messages.SceneLoaderUnloaded());
    }

    public static partial class Messages
    {
        public struct SceneLoaded
        {
            public SceneLoader.LoadCompletedEventArgs Args { get; set; }
        }
    }

    protected static class TimeSince
    {
        public const string SceneSetupHasBegun = "SceneSetupHasBegun";
    }

    protected class LevelManagerStateMachine : StateMachine
    {
        [StateMachine.State.InitialState]
        protected class Initialize : State
        {
            /// <summary>
            /// Sent from LateInitialize; moves the machine on to wait for the scene load.
            /// </summary>
            static void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg)
            {
                StateNextHandler(instance, ref msg);

                ChangeState<LevelManagerStateMachine.WaitForSceneLoad>(instance);
            }
        }

        protected class WaitForSceneLoad : State
        {
            static void Enter(StateMachine.Instance instance)
            {
                var levelManager = (LevelManager)instance.User;
                // If we don't have a loader, then we're ready to start since this is the initial loaded scene
                levelManager.isSceneLoaded = (levelManager.loader == null);
            }

            static void Handle(StateMachine.Instance instance, Messages.SceneLoaded msg)
            {
                var levelManager = (LevelManager)instance.User;
                levelManager.isSceneLoaded = true;
            }

            static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                StateNextHandler(instance, ref msg);

                var levelManager = (LevelManager)instance.User;
                // Polled per frame, so the move to WaitForLevelSetup happens on the Update after
                // SceneLoaded arrives, or on the first Update for an initial scene.
                if (levelManager.isSceneLoaded)
                {
                    ChangeState<LevelManagerStateMachine.WaitForLevelSetup>(instance);
                }
            }
        }

        protected class WaitForLevelSetup : State
        {
            static void Enter(StateMachine.Instance instance)
            {
                var levelManager = (LevelManager)instance.User;
                levelManager.OnEnterWaitForLevelSetup();
            }

            static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                StateNextHandler(instance, ref msg);

                var levelManager = (LevelManager)instance.User;
                if (levelManager.IsLevelSetupComplete())
                {
                    levelManager.OnWaitForLevelSetupComplete();
                    ChangeState<LevelManagerStateMachine.UnloadingSceneLoader>(instance);
                }
            }
        }

        protected class UnloadingSceneLoader : State
        {
            static void Enter(StateMachine.Instance instance)
            {
                var levelManager = (LevelManager)instance.User;
                levelManager.BeginUnloadingSceneLoader();
            }

            /// <summary>
            /// Arrives from the loader callback or directly from BeginUnloadingSceneLoader.
            /// </summary>
            static void Handle(StateMachine.Instance instance, Messages.SceneLoaderUnloaded msg)
            {
                StateNextHandler(instance, ref msg);
                ChangeState<LevelManagerStateMachine.SpawnPlayers>(instance);
            }
        }

        protected class SpawnPlayers : State
        {
            static void Enter(StateMachine.Instance instance)
            {
                var levelManager = (LevelManager)instance.User;
                levelManager.SpawnPlayers();
            }

            static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                StateNextHandler(instance, ref msg);

                // Wait until all the Players have started up.
                var numActivePlayers = Player.NumActivePlayers;
                // Any player component that has not started ends this frame's check early and it
                // repeats on the next Update; null players or player objects count as ready, and
                // with no active players the state advances at once.
                for (int i = 0; i < numActivePlayers; ++i)
                {
                    var player = Player.FromIndex(i);
                    if (player != null)
                    {
                        var playerObject = player.PlayerObject;
                        if (playerObject != null)
                        {
                            var playerComponents = playerObject.GetComponentsInChildrenPooled<RBMonoBehaviour>();
                            foreach (var component in playerComponents)
                            {
                                if (!component.HasStarted)
                                {
                                    // The pooled list has to go back to the pool on both the early
                                    // return and the normal path.
                                    ListPool.Free(playerComponents);
                                    return;
                                }
                            }

                            ListPool.Free(playerComponents);
                        }
                    }
                }

                ChangeState<LevelManagerStateMachine.Running>(instance);
            }
        }

        protected class Running : State
        {
            static void Enter(StateMachine.Instance instance)
            {
                var levelManager = (LevelManager)instance.User;

                // Without a HUD prefab SpawnedHUD stays null, and EnterRoom then skips the room
                // text.
                if (levelManager.hudPrefab != null)
                {
                    levelManager.SpawnedHUD = levelManager.hudPrefab.ShowOnCamera(
                        ProCamera2D.Instance.GameCamera,
                        null,
                        null);
                }

                // Set before FadeToScene and OnEnterRunning so their code already sees the level
                // as running.
                levelManager.HasStartedRunning = true;

                levelManager.FadeToScene();
                levelManager.OnEnterRunning();
            }

            static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                StateNextHandler(instance, ref msg);
                var levelManager = (LevelManager)instance.User;
                levelManager.OnUpdateRunning();
            }
        }
    }
}
