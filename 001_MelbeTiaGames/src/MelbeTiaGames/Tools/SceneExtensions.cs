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
        public static List<T> FindComponentsOfType<T>(this Scene scene, bool includeInactive)
        {
            List<T> results = new List<T>();
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                results.AddRange(root.GetComponentsInChildren<T>(includeInactive));
            }

            return results;
        }
    }
}
