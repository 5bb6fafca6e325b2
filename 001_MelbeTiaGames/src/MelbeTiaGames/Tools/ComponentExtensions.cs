using System.Collections.Generic;
using UnityEngine;

namespace MelbeTiaGames.Tools
{
    public static class ComponentExtensions
    {
        /// <summary>
        /// Gets the expected component and fails if it can't find it.
        /// The failure means you'll break on a line of code so you can
        /// quickly find NULL components that you need.
        /// </summary>
        /// <returns>The required component.</returns>
        /// <param name="component">Component.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T GetExpectedComponent<T>(this Component component) where T : Component
        {
            // Both helpers forward to the GameObject versions, so component and GameObject callers
            // see the same failure behaviour.
            return component.gameObject.GetExpectedComponent<T>();
        }

        /// <summary>
        /// Gets the expected component in child and fails if it can't find it.
        /// The failure means you'll break on a line of code so you can
        /// quickly find NULL components that you need.
        /// </summary>
        /// <returns>The expected component in children.</returns>
        /// <param name="component">Component.</param>
        /// <param name="includeInactive">If set to <c>true</c> include inactive.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T GetExpectedComponentInChildren<T>(this Component component, bool includeInactive = false) where T : Component
        {
            return component.gameObject.GetExpectedComponentInChildren<T>(includeInactive);
        }

        /// <summary>
        /// Determines if the object has a component.
        /// </summary>
        /// <returns><c>true</c>, if component was gotten, <c>false</c> otherwise.</returns>
        /// <param name="component">Component.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static bool HasComponent<T>(this Component component) where T : Component
        {
            // Checks the whole GameObject, not just this component.
            return component.gameObject.HasComponent<T>();
        }

        /// <summary>
        /// Gets the component if it exists, or adds it if it doesn't
        /// </summary>
        /// <typeparam name="T">The component type.</typeparam>
        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.GetOrAddComponent<T>();
        }

        /// <summary>
        /// Gets the components, pooling the resulting list.
        /// List capacities will grow to fit the include components
        /// but will not shrink below that capacity - so be mindful
        /// when pooling lists in cases where memory usage is really important.
        /// </summary>
        /// <returns>A pooled list of components. List<T>.</returns>
        /// <param name="component">Component.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static List<T> GetComponentsPooled<T>(this Component component) where T : Component
        {
            // Pool the list of Components instead of doing a GetComponents without params
            // That allocates a new List and thus kills memory needlessly
            List<T> list = ListPool.Allocate<T>();
            // The list comes from ListPool. The caller owns it and should return it to the pool
            // when done, or the pool gains nothing. It holds only this call's results and must not
            // be kept after it is returned.
            component.GetComponents<T>(list);

            return list;
        }

        /// <summary>
        /// Gets the components in children, pooling the resulting list.
        /// List capacities will grow to fit the include components
        /// but will not shrink below that capacity - so be mindful
        /// when pooling lists in cases where memory usage is really important.
        /// </summary>
        /// <returns>A pooled list of components. List<T>.</returns>
        /// <param name="component">Component.</param>
        /// <param name="includeInactive">If set to <c>true</c> include inactive.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static List<T> GetComponentsInChildrenPooled<T>(this Component component, bool includeInactive = false) where T : Component
        {
            // Pool the list of Components instead of doing a GetComponentsInChildren without params
            // That allocates a new List and thus kills memory needlessly
            List<T> list = ListPool.Allocate<T>();
            // Same ownership rule as GetComponentsPooled. Inactive children are skipped unless
            // includeInactive is true.
            component.GetComponentsInChildren<T>(includeInactive, list);

            return list;
        }
    }
}
