namespace MelbeTiaGames.Tools
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public static class SceneExtensions
    {
        /// <summary>
        /// Gets the components of type T on the objects of <paramref name="scene"/>, inactive ones
        /// included when <paramref name="includeInactive"/>.
        /// </summary>
        public static T[] FindComponentsOfType<T>(this Scene scene, bool includeInactive = false)
        {
            List<T> found = scene.FindComponentsOfTypePooled<T>(includeInactive);
            T[] results = found.ToArray();
            found.Free();
            return results;
        }

        /// <summary>
        /// Gets the components of type T on the objects of <paramref name="scene"/> in a list from
        /// ListPool, which the caller frees.
        /// </summary>
        public static List<T> FindComponentsOfTypePooled<T>(this Scene scene, bool inactiveObjects = false)
        {
            List<T> results = ListPool.Allocate<T>();
            List<GameObject> roots = scene.GetRootGameObjectsPooled();
            foreach (GameObject root in roots)
            {
                results.AddRange(root.GetComponentsInChildren<T>(inactiveObjects));
            }

            roots.Free();
            return results;
        }

        /// <summary>
        /// Gets the scene's root objects in a list from ListPool, which the caller frees.
        /// </summary>
        public static List<GameObject> GetRootGameObjectsPooled(this Scene scene)
        {
            List<GameObject> roots = ListPool.Allocate<GameObject>();
            scene.GetRootGameObjects(roots);
            return roots;
        }
    }
}
