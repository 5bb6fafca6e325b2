// Stand-in for the Unity engine's MonoBehaviour: scripts, with Invoke and coroutines run by the frame loop.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Base class of scripts: the frame loop sends them Awake, OnEnable, Start, Update and the other messages by name.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>True once Awake has been sent.</summary>
        internal bool IsAwake { get; set; }

        /// <summary>True once Start has been sent.</summary>
        internal bool IsStarted { get; set; }

        /// <summary>True between OnEnable and OnDisable.</summary>
        internal bool IsEnabledSent { get; set; }

        /// <summary>Logs <paramref name="message"/> to the console.</summary>
        public static void print(object message)
        {
            Debug.Log(message);
        }

        /// <summary>Calls the method <paramref name="methodName"/> in <paramref name="time"/> seconds (scaled).</summary>
        public void Invoke(string methodName, float time)
        {
            EngineLoop.AddInvoke(this, methodName, time);
        }

        /// <summary>Cancels every pending Invoke of this behaviour.</summary>
        public void CancelInvoke()
        {
            EngineLoop.CancelInvokes(this, null);
        }

        /// <summary>Cancels the pending Invokes of <paramref name="methodName"/>.</summary>
        public void CancelInvoke(string methodName)
        {
            EngineLoop.CancelInvokes(this, methodName);
        }

        /// <summary>Starts a coroutine: it runs at once up to its first yield, then on the frames its yields ask for.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        /// <summary>Starts the coroutine method named <paramref name="methodName"/>.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            return this.StartCoroutine(methodName, null);
        }

        /// <summary>Starts the coroutine method named <paramref name="methodName"/> with one argument.</summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = EngineLoop.CallByName(this, methodName, value) as IEnumerator;
            return routine == null ? null : EngineLoop.StartCoroutine(this, routine, methodName);
        }

        /// <summary>Stops a coroutine started with this enumerator.</summary>
        public void StopCoroutine(IEnumerator routine)
        {
            EngineLoop.StopCoroutine(this, routine);
        }

        /// <summary>Stops a coroutine.</summary>
        public void StopCoroutine(Coroutine routine)
        {
            EngineLoop.StopCoroutine(this, routine);
        }

        /// <summary>Stops the coroutines started by the method name <paramref name="methodName"/>.</summary>
        public void StopCoroutine(string methodName)
        {
            EngineLoop.StopCoroutine(this, methodName);
        }

        /// <summary>Stops every coroutine of this behaviour.</summary>
        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutines(this);
        }

        /// <summary>Sends Awake (once) and OnEnable (when enabled) now that the GameObject is active.</summary>
        internal void Activate()
        {
            if (EngineLoop.ActivationDeferred)
            {
                EngineLoop.DeferActivation(this.gameObject);
                return;
            }

            if (!this.IsAwake)
            {
                this.IsAwake = true;
                EngineLoop.SendMessage(this, "Awake");
            }

            if (this.enabled && !this.IsEnabledSent && !this.IsDestroyed && this.gameObject.activeInHierarchy)
            {
                this.IsEnabledSent = true;
                EngineLoop.SendMessage(this, "OnEnable");
            }
        }

        /// <summary>Sends OnDisable if OnEnable was sent.</summary>
        internal void Deactivate()
        {
            if (this.IsEnabledSent)
            {
                this.IsEnabledSent = false;
                EngineLoop.SendMessage(this, "OnDisable");
            }
        }
    }
}
