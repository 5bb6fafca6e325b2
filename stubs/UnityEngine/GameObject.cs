// Stand-in for the Unity engine's GameObject: active state, components, tag, layer, scene and lookups.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// An object in a scene: holds a Transform and the other components.
    /// </summary>
    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        private readonly List<Type> typesBeingAdded = new List<Type>();

        private bool isActiveSelf = true;

        private SceneData sceneData;

        /// <summary>Creates an empty GameObject named "New Game Object" in the active scene.</summary>
        public GameObject()
            : this("New Game Object")
        {
        }

        /// <summary>Creates an empty GameObject in the active scene.</summary>
        public GameObject(string name)
            : this(name, typeof(Transform), true)
        {
        }

        /// <summary>Creates a GameObject in the active scene with the given components.</summary>
        public GameObject(string name, params Type[] components)
            : this(name, typeof(Transform), true)
        {
            foreach (Type componentType in components)
            {
                this.AddComponent(componentType);
            }
        }

        /// <summary>Creates a GameObject; a clone (<paramref name="enterWorld"/> false) is woken by Instantiate once its fields are copied.</summary>
        internal GameObject(string name, Type transformType, bool enterWorld)
        {
            this.name = name;
            this.IsAsset = EngineLoop.BuildingAssets;
            this.sceneData = this.IsAsset ? null : SceneManager.SceneForNewObjects();
            this.AttachComponent((Component)Activator.CreateInstance(transformType, true));
            EngineLoop.Register(this, enterWorld);
            if (enterWorld)
            {
                this.OnEnteredWorld();
            }
        }

        /// <summary>The Transform of this GameObject.</summary>
        public Transform transform { get; private set; }

        /// <summary>This GameObject.</summary>
        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>The local active state set by SetActive.</summary>
        public bool activeSelf
        {
            get { return this.isActiveSelf; }
        }

        /// <summary>True when this GameObject and all its parents are active (and it is not a prefab asset).</summary>
        public bool activeInHierarchy
        {
            get
            {
                for (Transform current = this.transform; current != null; current = current.ParentTransform)
                {
                    GameObject owner = current.gameObject;
                    if (!owner.isActiveSelf || owner.IsDestroyed || (current.ParentTransform == null && owner.IsAsset))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>The tag ("Untagged" by default).</summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>The layer index (0 to 31).</summary>
        public int layer { get; set; }

        /// <summary>The scene holding this GameObject (that of its root).</summary>
        public Scene scene
        {
            get { return new Scene(this.SceneData); }
        }

        internal List<Component> ComponentList
        {
            get { return this.components; }
        }

        /// <summary>A prefab asset made by the host: never active in the hierarchy, only cloned.</summary>
        internal bool IsAsset { get; set; }

        /// <summary>The scene of a root GameObject.</summary>
        internal SceneData SceneData
        {
            get { return this.transform.root.gameObject.sceneData; }
            set { this.sceneData = value; }
        }

        /// <summary>Finds an active GameObject by name.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject candidate in EngineLoop.LiveGameObjects())
            {
                if (candidate.name == name && candidate.activeInHierarchy)
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>Activates or deactivates this GameObject, sending OnEnable/OnDisable as the hierarchy changes.</summary>
        public void SetActive(bool value)
        {
            if (value == this.isActiveSelf)
            {
                return;
            }

            bool wasActive = this.activeInHierarchy;
            this.isActiveSelf = value;
            if (wasActive && !this.activeInHierarchy)
            {
                this.Deactivate();
            }
            else if (!wasActive && this.activeInHierarchy)
            {
                this.Activate();
            }
        }

        /// <summary>True when the tag equals <paramref name="tag"/>.</summary>
        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        /// <summary>Adds a component of type T (Awake and OnEnable run at once when the GameObject is active).</summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)this.AddComponent(typeof(T));
        }

        /// <summary>Adds a component of the given type, after the missing ones its [RequireComponent] names (not abstract ones, nor those being added already: two components may require each other).</summary>
        public Component AddComponent(Type componentType)
        {
            this.typesBeingAdded.Add(componentType);
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type requiredType in required.Types)
                {
                    if (!requiredType.IsAbstract && this.GetComponent(requiredType) == null && !this.typesBeingAdded.Contains(requiredType))
                    {
                        this.AddComponent(requiredType);
                    }
                }
            }

            this.typesBeingAdded.Remove(componentType);

            Component component = (Component)Activator.CreateInstance(componentType, true);
            if (component is Transform newTransform)
            {
                this.transform.ReplaceWith(newTransform);
                this.components[0] = newTransform;
                this.transform = newTransform;
                newTransform.gameObject = this;
                return newTransform;
            }

            this.AttachComponent(component);
            if (component is MonoBehaviour behaviour && this.activeInHierarchy)
            {
                if (EngineLoop.ActivationDeferred)
                {
                    EngineLoop.DeferActivation(this);
                }
                else
                {
                    behaviour.Activate();
                }
            }

            return component;
        }

        /// <summary>Returns the first component assignable to T, or null.</summary>
        public T GetComponent<T>()
        {
            foreach (Component component in this.components)
            {
                if (component is T found)
                {
                    return found;
                }
            }

            return default(T);
        }

        /// <summary>Returns the first component assignable to <paramref name="type"/>, or null.</summary>
        public Component GetComponent(Type type)
        {
            foreach (Component component in this.components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }

            return null;
        }

        /// <summary>Returns every component assignable to T.</summary>
        public T[] GetComponents<T>()
        {
            List<T> results = new List<T>();
            this.GetComponents(results);
            return results.ToArray();
        }

        /// <summary>Fills <paramref name="results"/> with every component assignable to T.</summary>
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            this.CollectComponents(results);
        }

        /// <summary>Returns the first T on this GameObject or its active children, depth first.</summary>
        public T GetComponentInChildren<T>()
        {
            return this.GetComponentInChildren<T>(false);
        }

        /// <summary>Returns the first T on this GameObject or its children, depth first.</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (includeInactive || this.activeInHierarchy)
            {
                T found = this.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            foreach (Transform child in this.transform.Children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }

            return default(T);
        }

        /// <summary>Returns every T on this GameObject and its active children, depth first.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            return this.GetComponentsInChildren<T>(false);
        }

        /// <summary>Returns every T on this GameObject and its children, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> results = new List<T>();
            this.GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        /// <summary>Fills <paramref name="results"/> with every T on this GameObject and its children, depth first.</summary>
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            this.CollectInChildren(includeInactive, results);
        }

        /// <summary>Returns the first T on this GameObject or its parents, on active GameObjects only.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform current = this.transform; current != null; current = current.ParentTransform)
            {
                if (current.gameObject.activeInHierarchy)
                {
                    T found = current.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return default(T);
        }

        /// <summary>Returns every T on this GameObject and its parents.</summary>
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> results = new List<T>();
            for (Transform current = this.transform; current != null; current = current.ParentTransform)
            {
                if (includeInactive || current.gameObject.activeInHierarchy)
                {
                    current.gameObject.CollectComponents(results);
                }
            }

            return results.ToArray();
        }

        /// <summary>Sets activeSelf without sending messages (for a clone not yet in the world).</summary>
        internal void SetActiveState(bool value)
        {
            this.isActiveSelf = value;
        }

        internal void AttachComponent(Component component)
        {
            component.gameObject = this;
            this.components.Add(component);
            if (component is Transform asTransform)
            {
                this.transform = asTransform;
            }
            else if (component is MonoBehaviour behaviour)
            {
                EngineLoop.Register(behaviour);
            }
        }

        /// <summary>Runs Awake/OnEnable on the hierarchy once it has become active (deferred while a scene or prefab is built).</summary>
        internal void OnEnteredWorld()
        {
            if (this.activeInHierarchy)
            {
                this.Activate();
            }
        }

        internal void Activate()
        {
            if (EngineLoop.ActivationDeferred)
            {
                EngineLoop.DeferActivation(this);
                return;
            }

            foreach (Component component in this.components.ToArray())
            {
                if (!this.activeInHierarchy)
                {
                    return;
                }

                if (component is MonoBehaviour behaviour && !behaviour.IsDestroyed)
                {
                    behaviour.Activate();
                }
            }

            foreach (Transform child in this.transform.Children.ToArray())
            {
                if (child.gameObject.activeInHierarchy && child.ParentTransform == this.transform)
                {
                    child.gameObject.Activate();
                }
            }
        }

        internal void Deactivate()
        {
            foreach (Component component in this.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    EngineLoop.StopCoroutines(behaviour);
                    behaviour.Deactivate();
                }
            }

            foreach (Transform child in this.transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.Deactivate();
                }
            }
        }

        private void CollectComponents<T>(List<T> results)
        {
            foreach (Component component in this.components)
            {
                if (component is T found)
                {
                    results.Add(found);
                }
            }
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (includeInactive || this.activeInHierarchy)
            {
                this.CollectComponents(results);
            }

            foreach (Transform child in this.transform.Children)
            {
                child.gameObject.CollectInChildren(includeInactive, results);
            }
        }
    }
}
