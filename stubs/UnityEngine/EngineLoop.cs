// Stand-in for the Unity engine's player loop: the host calls RunFrame once a frame; it sends the script messages,
// runs Invoke and coroutines, advances Time and destroys what Destroy marked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop driven by the host (not part of the engine's scripting API).
    /// </summary>
    public static class EngineLoop
    {
        private const BindingFlags MethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        private static readonly List<GameObject> GameObjects = new List<GameObject>();

        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        private static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();

        private static readonly List<KeyValuePair<Object, double>> Destroys = new List<KeyValuePair<Object, double>>();

        private static readonly List<GameObject> DeferredActivations = new List<GameObject>();

        private static readonly HashSet<GameObject> DeferredSet = new HashSet<GameObject>();

        private static readonly List<Exception> LoggedExceptions = new List<Exception>();

        private static int deferDepth;

        private static int passNumber;

        private static int assetDepth;

        private static List<GameObject> createdWhileBuilding;

        /// <summary>The length of a frame in seconds (unscaled); 1/60 by default.</summary>
        public static float FrameDeltaTime { get; set; } = 1f / 60f;

        /// <summary>The exceptions thrown by scripts (engine messages, Invoke, coroutines, callbacks) and logged since the last Reset.</summary>
        public static IReadOnlyList<Exception> Exceptions
        {
            get { return EngineLoop.LoggedExceptions; }
        }

        internal static bool ActivationDeferred
        {
            get { return EngineLoop.deferDepth > 0; }
        }

        internal static bool BuildingAssets
        {
            get { return EngineLoop.assetDepth > 0; }
        }

        /// <summary>
        /// Runs one frame: pending scene loads, Start, FixedUpdate steps, Update, Invoke, coroutines, LateUpdate,
        /// end-of-frame coroutines, then the destruction of what Destroy marked.
        /// </summary>
        public static void RunFrame()
        {
            Time.BeginFrame(EngineLoop.FrameDeltaTime);
            SceneManager.ProcessOperations();
            EngineLoop.RunStarts();
            while (Time.BeginFixedStep())
            {
                EngineLoop.RunStarts();
                EngineLoop.Broadcast("FixedUpdate");
                EngineLoop.ResumeCoroutines(WaitKind.FixedUpdate);
            }

            Time.EndFixedSteps();
            EngineLoop.RunStarts();
            EngineLoop.Broadcast("Update");
            EngineLoop.RunInvokes();
            EngineLoop.ResumeCoroutines(WaitKind.NextFrame);
            EngineLoop.Broadcast("LateUpdate");
            EngineLoop.ResumeCoroutines(WaitKind.EndOfFrame);
            EngineLoop.RunDestroys();
            EngineLoop.Compact();
        }

        /// <summary>Runs <paramref name="count"/> frames.</summary>
        public static void RunFrames(int count)
        {
            for (int frame = 0; frame < count; frame++)
            {
                EngineLoop.RunFrame();
            }
        }

        /// <summary>
        /// Starts clean: sends OnApplicationQuit, destroys every object (prefab assets too), unloads all scenes,
        /// clears Invokes, coroutines, logged exceptions, Time (back to zero, scale 1) and PlayerPrefs' memory.
        /// Scene builders and the persistent data path stay.
        /// </summary>
        public static void Reset()
        {
            foreach (MonoBehaviour behaviour in EngineLoop.Behaviours.ToArray())
            {
                if (behaviour.IsAwake && !behaviour.IsDestroyed)
                {
                    EngineLoop.SendMessage(behaviour, "OnApplicationQuit");
                }
            }

            foreach (GameObject gameObject in EngineLoop.GameObjects.ToArray())
            {
                if (!gameObject.IsDestroyed && gameObject.transform.parent == null)
                {
                    EngineLoop.DestroyNow(gameObject);
                }
            }

            EngineLoop.GameObjects.Clear();
            EngineLoop.Behaviours.Clear();
            EngineLoop.Coroutines.Clear();
            EngineLoop.Invokes.Clear();
            EngineLoop.Destroys.Clear();
            EngineLoop.DeferredActivations.Clear();
            EngineLoop.DeferredSet.Clear();
            EngineLoop.LoggedExceptions.Clear();
            EngineLoop.deferDepth = 0;
            EngineLoop.assetDepth = 0;
            EngineLoop.createdWhileBuilding = null;
            EngineLoop.FrameDeltaTime = 1f / 60f;
            SceneManager.ResetScenes();
            Time.ResetTime();
            PlayerPrefs.ClearMemory();
        }

        /// <summary>
        /// Creates a prefab asset named <paramref name="name"/>: <paramref name="build"/> adds its components and
        /// children (GameObjects created meanwhile are assets too) and sets their serialized fields. An asset is in
        /// no scene, never active in the hierarchy and gets no messages; Instantiate makes live copies of it.
        /// </summary>
        public static GameObject CreatePrefab(string name, Action<GameObject> build)
        {
            GameObject prefab = null;
            EngineLoop.Build(
                () =>
                {
                    prefab = new GameObject(name);
                    build?.Invoke(prefab);
                },
                true);
            return prefab;
        }

        /// <summary>Runs <paramref name="build"/> as the loading of a scene or prefab: Awake/OnEnable wait until it ends, after OnAfterDeserialize.</summary>
        internal static void Build(Action build, bool asAssets)
        {
            List<GameObject> outerCreated = EngineLoop.createdWhileBuilding;
            List<GameObject> created = new List<GameObject>();
            EngineLoop.createdWhileBuilding = created;
            EngineLoop.deferDepth++;
            if (asAssets)
            {
                EngineLoop.assetDepth++;
            }

            try
            {
                EngineLoop.Guard(build);
            }
            finally
            {
                EngineLoop.deferDepth--;
                if (asAssets)
                {
                    EngineLoop.assetDepth--;
                }

                EngineLoop.createdWhileBuilding = outerCreated;
            }

            foreach (GameObject gameObject in created)
            {
                if (!gameObject.IsDestroyed)
                {
                    ObjectCloner.AfterDeserialize(gameObject);
                }
            }

            if (EngineLoop.deferDepth == 0)
            {
                GameObject[] deferred = EngineLoop.DeferredActivations.ToArray();
                EngineLoop.DeferredActivations.Clear();
                EngineLoop.DeferredSet.Clear();
                foreach (GameObject gameObject in deferred)
                {
                    if (gameObject.activeInHierarchy)
                    {
                        gameObject.Activate();
                    }
                }
            }
        }

        /// <summary>Tracks a new GameObject; one <paramref name="deserialized"/> gets OnAfterDeserialize when a build ends (clones get it from Instantiate).</summary>
        internal static void Register(GameObject gameObject, bool deserialized)
        {
            EngineLoop.GameObjects.Add(gameObject);
            if (deserialized)
            {
                EngineLoop.createdWhileBuilding?.Add(gameObject);
            }
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            EngineLoop.Behaviours.Add(behaviour);
        }

        internal static void DeferActivation(GameObject gameObject)
        {
            if (EngineLoop.DeferredSet.Add(gameObject))
            {
                EngineLoop.DeferredActivations.Add(gameObject);
            }
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject gameObject in EngineLoop.GameObjects.ToArray())
            {
                if (!gameObject.IsDestroyed)
                {
                    yield return gameObject;
                }
            }
        }

        /// <summary>Logs an exception thrown by a script and keeps it in <see cref="Exceptions"/>.</summary>
        internal static void Report(Exception exception)
        {
            if (exception is TargetInvocationException invocation && invocation.InnerException != null)
            {
                exception = invocation.InnerException;
            }

            EngineLoop.LoggedExceptions.Add(exception);
            Debug.LogException(exception);
        }

        /// <summary>Runs script code, logging what it throws as the engine does.</summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                EngineLoop.Report(exception);
            }
        }

        /// <summary>Sends the message <paramref name="name"/> (a method without parameters, any access, the most derived one).</summary>
        internal static void SendMessage(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = EngineLoop.FindMessage(behaviour.GetType(), name);
            if (method == null)
            {
                return;
            }

            object result = null;
            try
            {
                result = method.Invoke(behaviour, null);
            }
            catch (Exception exception)
            {
                EngineLoop.Report(exception);
            }

            if (result is IEnumerator routine && !behaviour.IsDestroyed)
            {
                EngineLoop.StartCoroutine(behaviour, routine, null);
            }
        }

        /// <summary>Calls the method <paramref name="name"/> with no argument or with <paramref name="argument"/>.</summary>
        internal static object CallByName(MonoBehaviour behaviour, string name, object argument)
        {
            for (Type type = behaviour.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(EngineLoop.MethodFlags))
                {
                    int parameterCount = method.GetParameters().Length;
                    if (method.Name == name && (parameterCount == 0 || (parameterCount == 1 && argument != null)))
                    {
                        try
                        {
                            return method.Invoke(behaviour, parameterCount == 0 ? null : new[] { argument });
                        }
                        catch (Exception exception)
                        {
                            EngineLoop.Report(exception);
                            return null;
                        }
                    }
                }
            }

            Debug.LogError("Trying to call method " + behaviour.GetType().Name + "." + name + ", which does not exist.");
            return null;
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            EngineLoop.Destroys.Add(new KeyValuePair<Object, double>(target, Time.TimeValue + delay));
        }

        /// <summary>Destroys an object now: OnDisable then OnDestroy on the behaviours concerned (a GameObject's children too).</summary>
        internal static void DestroyNow(Object target)
        {
            if (Object.IsNull(target))
            {
                return;
            }

            if (target is GameObject gameObject)
            {
                EngineLoop.DestroyGameObject(gameObject);
            }
            else if (target is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (target is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.Deactivate();
                    if (behaviour.IsAwake)
                    {
                        EngineLoop.SendMessage(behaviour, "OnDestroy");
                    }

                    EngineLoop.Forget(behaviour);
                }

                component.gameObject.ComponentList.Remove(component);
                component.IsDestroyed = true;
            }
            else
            {
                target.IsDestroyed = true;
            }
        }

        internal static void AddInvoke(MonoBehaviour behaviour, string methodName, float delay)
        {
            EngineLoop.Invokes.Add(new PendingInvoke { Behaviour = behaviour, MethodName = methodName, Due = Time.TimeValue + delay });
        }

        internal static void CancelInvokes(MonoBehaviour behaviour, string methodName)
        {
            EngineLoop.Invokes.RemoveAll(pending => ReferenceEquals(pending.Behaviour, behaviour) && (methodName == null || pending.MethodName == methodName));
        }

        internal static Coroutine StartCoroutine(MonoBehaviour behaviour, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }

            if (!behaviour.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + behaviour.name + "' is inactive!");
                return null;
            }

            Coroutine coroutine = new Coroutine(behaviour, routine, methodName);
            EngineLoop.Coroutines.Add(coroutine);
            EngineLoop.Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(MonoBehaviour behaviour, object routineOrName)
        {
            foreach (Coroutine coroutine in EngineLoop.Coroutines)
            {
                if (ReferenceEquals(coroutine.Owner, behaviour)
                    && (ReferenceEquals(coroutine, routineOrName) || ReferenceEquals(coroutine.Routine, routineOrName) || (routineOrName is string name && coroutine.MethodName == name)))
                {
                    coroutine.IsDone = true;
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour behaviour)
        {
            foreach (Coroutine coroutine in EngineLoop.Coroutines)
            {
                if (ReferenceEquals(coroutine.Owner, behaviour))
                {
                    coroutine.IsDone = true;
                }
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> hierarchy = new List<GameObject>();
            EngineLoop.CollectHierarchy(root, hierarchy);
            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject.ComponentList.ToArray())
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        behaviour.Deactivate();
                    }
                }
            }

            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject.ComponentList.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour.IsAwake && !behaviour.IsDestroyed)
                    {
                        EngineLoop.SendMessage(behaviour, "OnDestroy");
                    }
                }
            }

            root.transform.DetachFromParent();
            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject.ComponentList)
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        EngineLoop.Forget(behaviour);
                    }

                    component.IsDestroyed = true;
                }

                gameObject.IsDestroyed = true;
            }
        }

        private static void CollectHierarchy(GameObject gameObject, List<GameObject> hierarchy)
        {
            hierarchy.Add(gameObject);
            foreach (Transform child in gameObject.transform.Children)
            {
                EngineLoop.CollectHierarchy(child.gameObject, hierarchy);
            }
        }

        private static void Forget(MonoBehaviour behaviour)
        {
            EngineLoop.StopCoroutines(behaviour);
            EngineLoop.CancelInvokes(behaviour, null);
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (EngineLoop.Messages.TryGetValue((type, name), out MethodInfo cached))
            {
                return cached;
            }

            MethodInfo found = null;
            for (Type current = type; current != null && current != typeof(MonoBehaviour) && found == null; current = current.BaseType)
            {
                found = current.GetMethod(name, EngineLoop.MethodFlags, null, Type.EmptyTypes, null);
            }

            EngineLoop.Messages[(type, name)] = found;
            return found;
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in EngineLoop.Behaviours.ToArray())
            {
                if (!behaviour.IsStarted && behaviour.IsEnabledSent && !behaviour.IsDestroyed)
                {
                    behaviour.IsStarted = true;
                    EngineLoop.SendMessage(behaviour, "Start");
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in EngineLoop.Behaviours.ToArray())
            {
                if (behaviour.IsStarted && behaviour.IsEnabledSent && !behaviour.IsDestroyed && EngineLoop.FindMessage(behaviour.GetType(), message) != null)
                {
                    EngineLoop.SendMessage(behaviour, message);
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke pending in EngineLoop.Invokes.ToArray())
            {
                if (pending.Due <= Time.TimeValue + Time.Epsilon && EngineLoop.Invokes.Remove(pending) && !pending.Behaviour.IsDestroyed)
                {
                    EngineLoop.CallByName(pending.Behaviour, pending.MethodName, null);
                }
            }
        }

        private static void ResumeCoroutines(WaitKind phase)
        {
            EngineLoop.passNumber++;
            foreach (Coroutine coroutine in EngineLoop.Coroutines.ToArray())
            {
                if (coroutine.IsDone || coroutine.WaitPass >= EngineLoop.passNumber)
                {
                    continue;
                }

                bool resume;
                switch (coroutine.Wait)
                {
                    case WaitKind.NextFrame:
                        resume = phase == WaitKind.NextFrame && coroutine.WaitFrame < Time.frameCount;
                        break;
                    case WaitKind.Seconds:
                        resume = phase == WaitKind.NextFrame && coroutine.WaitFrame < Time.frameCount && Time.TimeValue + Time.Epsilon >= coroutine.ResumeAt;
                        break;
                    case WaitKind.Operation:
                        resume = phase == WaitKind.NextFrame && coroutine.Operation.isDone;
                        break;
                    case WaitKind.Coroutine:
                        resume = coroutine.Awaited.IsDone;
                        break;
                    default:
                        resume = coroutine.Wait == phase;
                        break;
                }

                if (resume)
                {
                    EngineLoop.Step(coroutine);
                }
            }
        }

        /// <summary>Runs a coroutine up to its next yield and records what it waits for.</summary>
        private static void Step(Coroutine coroutine)
        {
            coroutine.Wait = WaitKind.None;
            while (!coroutine.IsDone)
            {
                IEnumerator top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception exception)
                {
                    EngineLoop.Report(exception);
                    coroutine.IsDone = true;
                    return;
                }

                if (coroutine.IsDone)
                {
                    return;
                }

                if (!moved)
                {
                    coroutine.Stack.Pop();
                    if (coroutine.Stack.Count == 0)
                    {
                        EngineLoop.Finish(coroutine);
                        return;
                    }

                    continue;
                }

                object yielded = top.Current;
                coroutine.WaitFrame = Time.frameCount;
                coroutine.WaitPass = EngineLoop.passNumber;
                switch (yielded)
                {
                    case IEnumerator nested:
                        coroutine.Stack.Push(nested);
                        continue;
                    case WaitForSeconds seconds:
                        coroutine.Wait = WaitKind.Seconds;
                        coroutine.ResumeAt = Time.TimeValue + seconds.Seconds;
                        return;
                    case WaitForFixedUpdate _:
                        coroutine.Wait = WaitKind.FixedUpdate;
                        return;
                    case WaitForEndOfFrame _:
                        coroutine.Wait = WaitKind.EndOfFrame;
                        return;
                    case Coroutine awaited when !awaited.IsDone:
                        coroutine.Wait = WaitKind.Coroutine;
                        coroutine.Awaited = awaited;
                        awaited.Waiters.Add(coroutine);
                        return;
                    case Coroutine _:
                        continue;
                    case AsyncOperation operation when !operation.isDone:
                        coroutine.Wait = WaitKind.Operation;
                        coroutine.Operation = operation;
                        return;
                    case AsyncOperation _:
                        continue;
                    default:
                        coroutine.Wait = WaitKind.NextFrame;
                        return;
                }
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.IsDone = true;
            foreach (Coroutine waiter in coroutine.Waiters.ToArray())
            {
                if (!waiter.IsDone && waiter.Wait == WaitKind.Coroutine && waiter.Awaited == coroutine)
                {
                    EngineLoop.Step(waiter);
                }
            }

            coroutine.Waiters.Clear();
        }

        private static void RunDestroys()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                List<Object> due = new List<Object>();
                EngineLoop.Destroys.RemoveAll(
                    pending =>
                    {
                        bool isDue = pending.Value <= Time.TimeValue + Time.Epsilon;
                        if (isDue)
                        {
                            due.Add(pending.Key);
                        }

                        return isDue;
                    });
                if (due.Count == 0)
                {
                    return;
                }

                foreach (Object target in due)
                {
                    EngineLoop.DestroyNow(target);
                }
            }
        }

        private static void Compact()
        {
            EngineLoop.GameObjects.RemoveAll(gameObject => gameObject.IsDestroyed);
            EngineLoop.Behaviours.RemoveAll(behaviour => behaviour.IsDestroyed);
            EngineLoop.Coroutines.RemoveAll(coroutine => coroutine.IsDone);
        }

        private sealed class PendingInvoke
        {
            public MonoBehaviour Behaviour;

            public string MethodName;

            public double Due;
        }
    }
}
