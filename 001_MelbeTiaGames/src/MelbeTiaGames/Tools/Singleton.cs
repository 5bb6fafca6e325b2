namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Singleton design pattern for a <see cref="MonoBehaviour"/>.
    /// Provides a globally accessible Instance of a MonoBehaviour.
    /// </summary>
    /// <typeparam name="T">The class type of the singleton. This should be the most-derived type.</typeparam>
    public class Singleton<T> : RBMonoBehaviour where T : RBMonoBehaviour
    {
        /// <summary>
        /// Statics are per closed generic type, so each T has its own flag and instance.
        /// </summary>
        private static bool applicationIsQuitting;

        /// <summary>
        /// Gets the instance of the singleton. Should be non-<c>null</c> any point in the app
        /// after it has been initted.
        /// </summary>
        /// <value>The instance of the singleton.</value>
        public static T Instance
        {
            get
            {
                return Singleton<T>.instance;
            }
        }

        private static T instance;

        /// <summary>
        /// The first component to initialize becomes the instance. Later ones destroy only this
        /// component, not their GameObject.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            if (Singleton<T>.Instance != null)
            {
                Debug.LogError(
                    string.Format("Singleton [{0}] trying to assign itself as the Instance,"
                    + "but an Instance [{1}] is already assigned. Destroying new singleton", this.name, Singleton<T>.Instance.name),
                    this);
                UnityEngine.Object.Destroy(this);
                return;
            }

            // Stores the T on this GameObject, which is why T should be the most-derived type.
            Singleton<T>.instance = this.GetComponent<T>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Once quitting has begun, nothing is logged and the instance is left set.
            if (!Singleton<T>.applicationIsQuitting)
            {
                if (this.gameObject.IsDontDestroyOnLoad())
                {
                    Debug.LogError(
                        string.Format(
                            "Singleton [{0}] is being destroyed, but the game is not quitting. Singletons should never be destroyed during regular app flow.",
                            this.name),
                        this);
                }

                // Only the registered instance clears the slot, so destroying a rejected duplicate
                // keeps the real one.
                if (Singleton<T>.instance == this.GetComponent<T>())
                {
                    Singleton<T>.instance = default(T);
                }
            }
        }

        protected virtual void OnApplicationQuit()
        {
            Singleton<T>.applicationIsQuitting = true;
        }
    }
}
