// Stand-in for the Unity engine's UIBehaviour: base of the UI components, whose enable and disable
// messages the subclasses override.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base of the UI components.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Whether the component is enabled on an active object.
        /// </summary>
        public virtual bool IsActive()
        {
            return this.isActiveAndEnabled;
        }

        /// <summary>
        /// Sent when the component becomes enabled and active.
        /// </summary>
        protected virtual void OnEnable()
        {
        }

        /// <summary>
        /// Sent when the component becomes disabled or inactive.
        /// </summary>
        protected virtual void OnDisable()
        {
        }
    }
}
