using UnityEngine;
using UnityEngine.Events;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// This component is at the root of the UI canvas.
    /// It's purpose is to call a Unity event when the submit button is pressed
    /// by the polled player
    /// </summary>
    public sealed class GlobalSubmitHandler : RBMonoBehaviour
    {
        /// <summary>
        /// Null disables polling, so Update does nothing until a player is assigned.
        /// </summary>
        Player playerToPoll = null;
        /// <summary>
        /// Only Create assigns this; an instance added any other way has a null Submit, which
        /// Update would invoke.
        /// </summary>
        UnityEvent submit = null;

        public UnityEvent Submit
        {
            get { return this.submit; }
        }

        public Player PlayerToPoll
        {
            get { return this.playerToPoll; }
            set { this.playerToPoll = value; }
        }

        public static GlobalSubmitHandler Create(RectTransform parent)
        {
            GameObject go = new GameObject("GlobalSubmitHandler", typeof(RectTransform));
            // No worldPositionStays argument is given, so Unity's default of true applies and the
            // world position is kept rather than the local one.
            go.transform.SetParent(parent);

            GlobalSubmitHandler global = go.AddComponent<GlobalSubmitHandler>();
            global.submit = new UnityEvent();

            return global;
        }

        private void Update()
        {
            if (this.PlayerToPoll == null)
            {
                return;
            }

            // GetButtonDown fires only on the frame of the press, so holding submit invokes the
            // event once.
            if (this.PlayerToPoll.Input.GetButtonDown(RBAction.Submit))
            {
                this.Submit.Invoke();
            }
        }
    }
}
