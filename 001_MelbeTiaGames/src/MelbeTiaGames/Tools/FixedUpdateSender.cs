namespace MelbeTiaGames.Tools
{
    using System;
    using UnityEngine;

    /// <summary>
    /// A component that calls back on every physics step, for objects that want one fixed-step
    /// hook without a FixedUpdate of their own.
    /// </summary>
    public class FixedUpdateSender : MonoBehaviour
    {
        private Action callback;

        /// <summary>
        /// Adds a sender to <paramref name="gameObject"/> that calls <paramref name="callback"/>
        /// on each FixedUpdate while it is enabled.
        /// </summary>
        public static FixedUpdateSender CreateInstance(GameObject gameObject, Action callback)
        {
            FixedUpdateSender sender = gameObject.AddComponent<FixedUpdateSender>();
            sender.callback = callback;
            return sender;
        }

        private void FixedUpdate()
        {
            if (this.callback != null)
            {
                this.callback();
            }
        }
    }
}
