// Stand-in for the Unity engine's Object: names, ids, null-if-destroyed comparison, Destroy, Instantiate and lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base class of everything the engine owns: GameObjects, components and assets.
    /// </summary>
    public class Object
    {
        private static int nextInstanceId;

        private readonly int instanceId;

        private string objectName = string.Empty;

        /// <summary>Creates the object with a fresh instance id.</summary>
        public Object()
        {
            this.instanceId = ++Object.nextInstanceId;
        }

        /// <summary>The name of the object (for a component, its GameObject's name).</summary>
        public string name
        {
            get { return this.GetObjectName(); }
            set { this.SetObjectName(value); }
        }

        /// <summary>True once the engine has destroyed the object.</summary>
        internal bool IsDestroyed { get; set; }

        /// <summary>Returns the object's unique id.</summary>
        public int GetInstanceID()
        {
            return this.instanceId;
        }

        /// <summary>True when the object exists and has not been destroyed.</summary>
        public static implicit operator bool(Object exists)
        {
            return !Object.IsNull(exists);
        }

        /// <summary>Compares two objects, a destroyed object being equal to null.</summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = Object.IsNull(x);
            bool yNull = Object.IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }

            return ReferenceEquals(x, y);
        }

        /// <summary>Negation of ==.</summary>
        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        /// <inheritdoc/>
        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }

            return this == (Object)other;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return this.instanceId;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.name + " (" + this.GetType().FullName + ")";
        }

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Object.Destroy(obj, 0f);
        }

        /// <summary>Destroys the object at the end of the frame once <paramref name="t"/> seconds (scaled) have passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (!Object.IsNull(obj))
            {
                EngineLoop.ScheduleDestroy(obj, t);
            }
        }

        /// <summary>Destroys the object at once.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (!Object.IsNull(obj))
            {
                EngineLoop.DestroyNow(obj);
            }
        }

        /// <summary>Keeps the root GameObject (of a component too) alive when scenes change.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (Object.IsNull(gameObject))
            {
                return;
            }

            if (gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }

            gameObject.SceneData = SceneManagement.SceneManager.DontDestroyOnLoadScene;
        }

        /// <summary>Clones an object: a GameObject with its components and children, or the GameObject of a component.</summary>
        public static Object Instantiate(Object original)
        {
            return ObjectCloner.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        /// <summary>Clones an object under <paramref name="parent"/>, keeping its local placement.</summary>
        public static Object Instantiate(Object original, Transform parent)
        {
            return ObjectCloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        /// <summary>Clones an object at a world position and rotation.</summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCloner.Clone(original, null, true, position, rotation);
        }

        /// <summary>Clones an object.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Object.Instantiate((Object)original);
        }

        /// <summary>Clones an object under <paramref name="parent"/>, keeping its local placement.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Object.Instantiate((Object)original, parent);
        }

        /// <summary>Clones an object at a world position and rotation.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Object.Instantiate((Object)original, position, rotation);
        }

        /// <summary>Finds the first component of type T on an active GameObject of a loaded scene.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T found in Object.FindAll<T>())
            {
                return found;
            }

            return null;
        }

        /// <summary>Finds every component of type T on active GameObjects of the loaded scenes.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return new List<T>(Object.FindAll<T>()).ToArray();
        }

        internal static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.IsDestroyed;
        }

        internal virtual string GetObjectName()
        {
            return this.objectName;
        }

        internal virtual void SetObjectName(string value)
        {
            this.objectName = value;
        }

        private static IEnumerable<T> FindAll<T>() where T : Object
        {
            foreach (GameObject gameObject in EngineLoop.LiveGameObjects())
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (gameObject is T asT)
                {
                    yield return asT;
                }

                foreach (Component component in gameObject.ComponentList.ToArray())
                {
                    if (component is T found && !Object.IsNull(component))
                    {
                        yield return found;
                    }
                }
            }
        }
    }
}
