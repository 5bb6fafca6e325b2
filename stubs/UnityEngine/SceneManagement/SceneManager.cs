// Stand-in for the Unity engine's SceneManager: scenes are named sets of root GameObjects, filled by builders the host registers.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Loads, unloads and tracks scenes. No scene files exist: loading a name makes an empty scene, unless the
    /// host registered a builder for that name with <see cref="RegisterSceneBuilder"/>.
    /// </summary>
    public static class SceneManager
    {
        /// <summary>The name of the scene holding the DontDestroyOnLoad objects.</summary>
        internal const string DontDestroyOnLoadSceneName = "DontDestroyOnLoad";

        private static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();

        private static readonly List<SceneData> Scenes = new List<SceneData>();

        private static readonly List<SceneOperation> Operations = new List<SceneOperation>();

        private static SceneData activeScene;

        private static SceneData buildingScene;

        private static SceneData dontDestroyOnLoadScene;

        private static int loading;

        /// <summary>Sent after a scene has loaded (after Awake/OnEnable of its objects).</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Sent after a scene has been unloaded.</summary>
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>Sent when the active scene changes (previous, new).</summary>
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneData DontDestroyOnLoadScene
        {
            get
            {
                if (SceneManager.dontDestroyOnLoadScene == null)
                {
                    SceneManager.dontDestroyOnLoadScene = new SceneData(SceneManager.DontDestroyOnLoadSceneName) { IsLoaded = true, IsValid = true };
                }

                return SceneManager.dontDestroyOnLoadScene;
            }
        }

        /// <summary>
        /// Host-facing: registers the stand-in for a scene file. <paramref name="builder"/> runs while the scene
        /// named <paramref name="sceneName"/> loads; the GameObjects it creates land in that scene, and their
        /// Awake/OnEnable run once it returns, as after a scene file is read.
        /// </summary>
        public static void RegisterSceneBuilder(string sceneName, Action builder)
        {
            SceneManager.Builders[sceneName] = builder;
        }

        /// <summary>Returns the active scene (where new GameObjects go).</summary>
        public static Scene GetActiveScene()
        {
            return new Scene(SceneManager.ActiveScene());
        }

        /// <summary>Makes a loaded scene the active one.</summary>
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.Data == SceneManager.dontDestroyOnLoadScene)
            {
                return false;
            }

            Scene previous = new Scene(SceneManager.activeScene);
            SceneManager.activeScene = scene.Data;
            if (previous != scene)
            {
                SceneManager.activeSceneChanged?.Invoke(previous, scene);
            }

            return true;
        }

        /// <summary>Returns the loaded (or loading) scene with this name, or an invalid scene.</summary>
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData scene in SceneManager.Scenes)
            {
                if (scene.Name == name)
                {
                    return new Scene(scene);
                }
            }

            return default(Scene);
        }

        /// <summary>Loads a scene in single mode at the start of the next frame.</summary>
        public static void LoadScene(string sceneName)
        {
            SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
        }

        /// <summary>Loads a scene at the start of the next frame (right after the current load when requested by Awake/OnEnable during one).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            SceneManager.Request(true, SceneManager.AddScene(sceneName), mode, null);
        }

        /// <summary>Loads a scene on a later frame; the operation is done then.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation operation = new AsyncOperation();
            SceneManager.Request(true, SceneManager.AddScene(sceneName), mode, operation);
            return operation;
        }

        /// <summary>Unloads the scene with this name on a later frame, destroying its objects; null when no such scene is loaded.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = SceneManager.GetSceneByName(sceneName);
            if (!scene.isLoaded)
            {
                return null;
            }

            AsyncOperation operation = new AsyncOperation();
            SceneManager.Request(false, scene.Data, LoadSceneMode.Additive, operation);
            return operation;
        }

        /// <summary>Creates an empty loaded scene (the name must not be in use).</summary>
        public static Scene CreateScene(string sceneName)
        {
            if (SceneManager.GetSceneByName(sceneName).IsValid())
            {
                throw new ArgumentException("A scene named '" + sceneName + "' already exists.");
            }

            SceneData scene = SceneManager.AddScene(sceneName);
            scene.IsLoaded = true;
            return new Scene(scene);
        }

        /// <summary>Moves the root GameObjects of <paramref name="sourceScene"/> into <paramref name="destinationScene"/>, then drops the source scene.</summary>
        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            if (!sourceScene.isLoaded || !destinationScene.isLoaded || sourceScene == destinationScene)
            {
                throw new ArgumentException("MergeScenes needs two different loaded scenes.");
            }

            foreach (GameObject root in sourceScene.GetRootGameObjects())
            {
                root.SceneData = destinationScene.Data;
            }

            SceneManager.RemoveScene(sourceScene.Data, destinationScene.Data);
        }

        /// <summary>Moves a root GameObject into another loaded scene.</summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null || !scene.IsValid())
            {
                throw new ArgumentException("MoveGameObjectToScene needs a root GameObject and a valid scene.");
            }

            go.SceneData = scene.Data;
        }

        /// <summary>The scene new GameObjects go into: the one being built, else the active one.</summary>
        internal static SceneData SceneForNewObjects()
        {
            return SceneManager.buildingScene ?? SceneManager.ActiveScene();
        }

        /// <summary>Runs, at a frame's start, the scene operations requested on earlier frames and those requested by the loads it runs.</summary>
        internal static void ProcessOperations()
        {
            for (int index = 0; index < SceneManager.Operations.Count;)
            {
                SceneOperation operation = SceneManager.Operations[index];
                if (operation.RequestFrame >= Time.frameCount && (operation.Async != null || !operation.DuringLoad))
                {
                    index++;
                    continue;
                }

                SceneManager.Operations.RemoveAt(index);
                SceneManager.loading++;
                if (operation.IsLoad)
                {
                    SceneManager.Load(operation.Scene, operation.Mode);
                }
                else
                {
                    SceneManager.Unload(operation.Scene);
                }

                SceneManager.loading--;
                if (operation.Async != null)
                {
                    operation.Async.isDone = true;
                }
            }
        }

        /// <summary>Forgets every scene (their objects are destroyed by the caller) and pending operation.</summary>
        internal static void ResetScenes()
        {
            SceneManager.Scenes.Clear();
            SceneManager.Operations.Clear();
            SceneManager.activeScene = null;
            SceneManager.buildingScene = null;
            SceneManager.dontDestroyOnLoadScene = null;
            SceneManager.loading = 0;
        }

        private static SceneData ActiveScene()
        {
            if (SceneManager.activeScene == null)
            {
                SceneData untitled = SceneManager.AddScene("Untitled");
                untitled.IsLoaded = true;
                SceneManager.activeScene = untitled;
            }

            return SceneManager.activeScene;
        }

        private static SceneData AddScene(string sceneName)
        {
            SceneData scene = new SceneData(sceneName) { IsValid = true };
            SceneManager.Scenes.Add(scene);
            return scene;
        }

        private static void Request(bool isLoad, SceneData scene, LoadSceneMode mode, AsyncOperation async)
        {
            SceneManager.Operations.Add(
                new SceneOperation { IsLoad = isLoad, Scene = scene, Mode = mode, Async = async, RequestFrame = Time.frameCount, DuringLoad = SceneManager.loading > 0 });
        }

        private static void Load(SceneData scene, LoadSceneMode mode)
        {
            if (!scene.IsValid)
            {
                return;
            }

            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData other in SceneManager.Scenes.ToArray())
                {
                    if (other != scene && other.IsLoaded)
                    {
                        SceneManager.Unload(other);
                    }
                }

                Time.MarkLevelLoaded();
            }

            scene.IsLoaded = true;
            if (mode == LoadSceneMode.Single || SceneManager.activeScene == null)
            {
                SceneManager.SetActiveScene(new Scene(scene));
            }

            SceneManager.Builders.TryGetValue(scene.Name, out Action builder);
            EngineLoop.Build(
                () =>
                {
                    SceneData outer = SceneManager.buildingScene;
                    SceneManager.buildingScene = scene;
                    try
                    {
                        builder?.Invoke();
                    }
                    finally
                    {
                        SceneManager.buildingScene = outer;
                    }
                },
                false);
            SceneManager.sceneLoaded?.Invoke(new Scene(scene), mode);
        }

        private static void Unload(SceneData scene)
        {
            if (!scene.IsLoaded)
            {
                return;
            }

            foreach (GameObject root in new Scene(scene).GetRootGameObjects())
            {
                EngineLoop.DestroyNow(root);
            }

            SceneManager.RemoveScene(scene, null);
            SceneManager.sceneUnloaded?.Invoke(new Scene(scene));
        }

        private static void RemoveScene(SceneData scene, SceneData newActive)
        {
            scene.IsLoaded = false;
            scene.IsValid = false;
            SceneManager.Scenes.Remove(scene);
            if (SceneManager.activeScene == scene)
            {
                SceneManager.activeScene = null;
                newActive = newActive ?? SceneManager.Scenes.Find(other => other.IsLoaded);
                if (newActive != null)
                {
                    SceneManager.SetActiveScene(new Scene(newActive));
                }
            }
        }

        private sealed class SceneOperation
        {
            public bool IsLoad;

            public SceneData Scene;

            public LoadSceneMode Mode;

            public AsyncOperation Async;

            public int RequestFrame;

            public bool DuringLoad;
        }
    }
}
