// Stand-in for the Unity engine's Component: a part of a GameObject, forwarding lookups to it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base class of everything attached to a GameObject.
    /// </summary>
    public class Component : Object
    {
        /// <summary>The GameObject this component is attached to.</summary>
        public GameObject gameObject { get; internal set; }

        /// <summary>The Transform of the GameObject.</summary>
        public Transform transform
        {
            get { return this.gameObject.transform; }
        }

        /// <summary>The tag of the GameObject.</summary>
        public string tag
        {
            get { return this.gameObject.tag; }
            set { this.gameObject.tag = value; }
        }

        /// <summary>True when the GameObject's tag equals <paramref name="tag"/>.</summary>
        public bool CompareTag(string tag)
        {
            return this.gameObject.CompareTag(tag);
        }

        /// <summary>Returns the first component assignable to T on the GameObject, or null.</summary>
        public T GetComponent<T>()
        {
            return this.gameObject.GetComponent<T>();
        }

        /// <summary>Returns the first component assignable to <paramref name="type"/> on the GameObject, or null.</summary>
        public Component GetComponent(Type type)
        {
            return this.gameObject.GetComponent(type);
        }

        /// <summary>Returns every component assignable to T on the GameObject.</summary>
        public T[] GetComponents<T>()
        {
            return this.gameObject.GetComponents<T>();
        }

        /// <summary>Fills <paramref name="results"/> with every component assignable to T on the GameObject.</summary>
        public void GetComponents<T>(List<T> results)
        {
            this.gameObject.GetComponents(results);
        }

        /// <summary>Returns the first T on the GameObject or its active children.</summary>
        public T GetComponentInChildren<T>()
        {
            return this.gameObject.GetComponentInChildren<T>();
        }

        /// <summary>Returns the first T on the GameObject or its children.</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return this.gameObject.GetComponentInChildren<T>(includeInactive);
        }

        /// <summary>Returns every T on the GameObject and its active children.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            return this.gameObject.GetComponentsInChildren<T>();
        }

        /// <summary>Returns every T on the GameObject and its children.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return this.gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        /// <summary>Fills <paramref name="results"/> with every T on the GameObject and its children.</summary>
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            this.gameObject.GetComponentsInChildren(includeInactive, results);
        }

        /// <summary>Returns the first T on the GameObject or its parents.</summary>
        public T GetComponentInParent<T>()
        {
            return this.gameObject.GetComponentInParent<T>();
        }

        /// <summary>Returns every T on the GameObject and its parents.</summary>
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            return this.gameObject.GetComponentsInParent<T>(includeInactive);
        }

        internal override string GetObjectName()
        {
            return this.gameObject != null ? this.gameObject.name : base.GetObjectName();
        }

        internal override void SetObjectName(string value)
        {
            if (this.gameObject != null)
            {
                this.gameObject.name = value;
            }
            else
            {
                base.SetObjectName(value);
            }
        }
    }
}
