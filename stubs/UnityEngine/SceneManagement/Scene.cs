// Stand-in for the Unity engine's Scene: a handle on a named set of root GameObjects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A loaded (or loading) scene; the default value is an invalid scene.
    /// </summary>
    public struct Scene
    {
        private readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        /// <summary>The scene's name.</summary>
        public string name
        {
            get { return this.data?.Name; }
        }

        /// <summary>True once the scene has finished loading (and until it is unloaded).</summary>
        public bool isLoaded
        {
            get { return this.data != null && this.data.IsLoaded; }
        }

        internal SceneData Data
        {
            get { return this.data; }
        }

        /// <summary>Compares two scene handles.</summary>
        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return ReferenceEquals(lhs.data, rhs.data);
        }

        /// <summary>Negation of ==.</summary>
        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>True for a scene that is loaded or loading.</summary>
        public bool IsValid()
        {
            return this.data != null && this.data.IsValid;
        }

        /// <summary>Returns the scene's root GameObjects.</summary>
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            this.GetRootGameObjects(roots);
            return roots.ToArray();
        }

        /// <summary>Fills <paramref name="rootGameObjects"/> with the scene's root GameObjects.</summary>
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (this.data == null)
            {
                return;
            }

            foreach (GameObject gameObject in EngineLoop.LiveGameObjects())
            {
                if (gameObject.transform.parent == null && gameObject.SceneData == this.data && !gameObject.IsAsset)
                {
                    rootGameObjects.Add(gameObject);
                }
            }
        }

        /// <inheritdoc/>
        public override bool Equals(object other)
        {
            return other is Scene scene && scene == this;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return this.data == null ? 0 : this.data.Handle;
        }
    }

    /// <summary>The state behind a <see cref="Scene"/> handle.</summary>
    internal sealed class SceneData
    {
        private static int nextHandle;

        internal SceneData(string name)
        {
            this.Name = name;
            this.Handle = ++SceneData.nextHandle;
        }

        internal string Name { get; }

        internal int Handle { get; }

        internal bool IsLoaded { get; set; }

        /// <summary>True while the scene is listed by the SceneManager (loading or loaded).</summary>
        internal bool IsValid { get; set; }
    }
}
