namespace MelbeTiaGames.Tools
{
    using System.Collections.Generic;
    using UnityEngine;

    public static class TransformExtensions
    {
        /// <summary>
        /// Gets the direct children, in order, as a list that stays valid while they are moved.
        /// </summary>
        public static List<Transform> GetImmediateChildren(this Transform transform)
        {
            List<Transform> children = new List<Transform>(transform.childCount);
            for (int i = 0; i < transform.childCount; i++)
            {
                children.Add(transform.GetChild(i));
            }

            return children;
        }

        /// <summary>
        /// Adds the transform and all its descendants to <paramref name="results"/>, each parent
        /// before its children.
        /// </summary>
        public static void GetAllChildrenDepthFirstNoAlloc(this Transform transform, List<Transform> results)
        {
            results.Add(transform);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).GetAllChildrenDepthFirstNoAlloc(results);
            }
        }

        /// <summary>
        /// Gets the transform and all its descendants, each parent before its children.
        /// </summary>
        public static List<Transform> GetAllChildrenDepthFirst(this Transform transform)
        {
            List<Transform> results = new List<Transform>();
            transform.GetAllChildrenDepthFirstNoAlloc(results);
            return results;
        }

        /// <summary>
        /// Gets the direct child named <paramref name="childName"/>, making an empty one if there
        /// is none.
        /// </summary>
        public static Transform FindOrCreateChild(this Transform transform, string childName)
        {
            Transform child = transform.Find(childName);
            if (child == null)
            {
                child = new GameObject(childName).transform;
                child.SetParent(transform, false);
            }

            return child;
        }

        /// <summary>
        /// Destroys every child at once.
        /// </summary>
        public static void DestroyChildrenImmediate(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Object.DestroyImmediate(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Gets the names from the root down to this transform, joined by '/'.
        /// </summary>
        public static string GetFullPath(this Transform transform)
        {
            return transform.parent == null ? transform.name : transform.parent.GetFullPath() + "/" + transform.name;
        }

        public static void SetPositionX(this Transform transform, float x)
        {
            Vector3 position = transform.position;
            position.x = x;
            transform.position = position;
        }

        public static void SetPositionY(this Transform transform, float y)
        {
            Vector3 position = transform.position;
            position.y = y;
            transform.position = position;
        }
    }
}
