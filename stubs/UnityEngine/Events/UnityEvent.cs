// Stand-in for the Unity engine's UnityEvent: a list of listeners invoked in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// An event without arguments.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        /// <summary>Adds a listener.</summary>
        public void AddListener(UnityAction call)
        {
            this.listeners.Add(call);
        }

        /// <summary>Removes a listener (each added copy of it).</summary>
        public void RemoveListener(UnityAction call)
        {
            this.listeners.RemoveAll(listener => listener == call);
        }

        /// <summary>Removes every listener.</summary>
        public void RemoveAllListeners()
        {
            this.listeners.Clear();
        }

        /// <summary>Calls the listeners.</summary>
        public void Invoke()
        {
            foreach (UnityAction listener in this.listeners.ToArray())
            {
                listener();
            }
        }
    }

    /// <summary>
    /// An event with one argument.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        /// <summary>Adds a listener.</summary>
        public void AddListener(UnityAction<T0> call)
        {
            this.listeners.Add(call);
        }

        /// <summary>Removes a listener (each added copy of it).</summary>
        public void RemoveListener(UnityAction<T0> call)
        {
            this.listeners.RemoveAll(listener => listener == call);
        }

        /// <summary>Removes every listener.</summary>
        public void RemoveAllListeners()
        {
            this.listeners.Clear();
        }

        /// <summary>Calls the listeners with <paramref name="arg0"/>.</summary>
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in this.listeners.ToArray())
            {
                listener(arg0);
            }
        }
    }
}
