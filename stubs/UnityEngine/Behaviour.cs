// Stand-in for the Unity engine's Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
    /// <summary>
    /// A component with an enabled flag.
    /// </summary>
    public class Behaviour : Component
    {
        private bool isEnabled = true;

        /// <summary>Enabled behaviours are updated (OnEnable/OnDisable are sent when this changes on an active GameObject).</summary>
        public bool enabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                if (value == this.isEnabled)
                {
                    return;
                }

                this.isEnabled = value;
                if (this is MonoBehaviour behaviour && this.gameObject != null)
                {
                    if (value && this.gameObject.activeInHierarchy)
                    {
                        behaviour.Activate();
                    }
                    else if (!value)
                    {
                        behaviour.Deactivate();
                    }
                }
            }
        }

        /// <summary>Sets the flag without sending messages (for a clone not yet in the world).</summary>
        internal void SetEnabledState(bool value)
        {
            this.isEnabled = value;
        }

        /// <summary>True when enabled and the GameObject is active in the hierarchy.</summary>
        public bool isActiveAndEnabled
        {
            get { return this.isEnabled && this.gameObject != null && this.gameObject.activeInHierarchy; }
        }
    }
}
