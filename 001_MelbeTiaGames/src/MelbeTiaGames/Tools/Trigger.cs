/*
 * Relays 2D trigger contacts to three serializable UnityEvents (enter, stay and exit), each
 * receiving the other collider. Every physics callback first checks the other collider's tag
 * against filterTags and drops the contact if it doesn't match. When disableOnTouch is set, the
 * first accepted enter turns off both the collider and this component and sets isComplete, so
 * later enters are ignored. CreateComponent adds the component from code and fills the tag array
 * and events itself.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Events;

namespace MelbeTiaGames.Tools
{
    [RequireComponent(typeof(Collider2D))]
    public class Trigger : MonoBehaviour
    {
        [Tooltip("Tag strings of valid objects to activate Trigger.")]
        [SerializeField]
        private string[] filterTags;

        [Tooltip("Disable the collider and Trigger when Touched.")]
        [SerializeField]
        private bool disableOnTouch;

        [SerializeField]
        [FormerlySerializedAs("touchEvent")]
        private TriggerEvent enterEvent;

        [SerializeField]
        private TriggerEvent stayEvent;

        [SerializeField]
        [FormerlySerializedAs("leftEvent")]
        private TriggerEvent exitEvent;

        private bool isComplete;

        public TriggerEvent EnterEvent
        {
            get { return this.enterEvent; }
        }

        public TriggerEvent StayEvent
        {
            get { return this.stayEvent; }
        }

        public TriggerEvent ExitEvent
        {
            get { return this.exitEvent; }
        }

        /// <summary>
        /// Looks up the required Collider2D on first use and caches it for later calls.
        /// </summary>
        private Collider2D TriggerCollider
        {
            get
            {
                if (this.triggerCollider == null)
                {
                    this.triggerCollider = this.GetComponent<Collider2D>();
                }

                return this.triggerCollider;
            }
        }

        private Collider2D triggerCollider;

        public static Trigger CreateComponent(GameObject owner)
        {
            var newTrigger = owner.AddComponent<Trigger>();
            // An empty tag array makes the filter accept every collider, and the new events give
            // Invoke and AddListener real objects to work on.
            newTrigger.filterTags = new string[0];
            newTrigger.enterEvent = new TriggerEvent();
            newTrigger.stayEvent = new TriggerEvent();
            newTrigger.exitEvent = new TriggerEvent();
            return newTrigger;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (this.DoesColliderMatchFilterTags(other))
            {
                this.OnEnter(other);
            }
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (this.DoesColliderMatchFilterTags(other))
            {
                this.OnStay(other);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (this.DoesColliderMatchFilterTags(other))
            {
                this.OnExit(other);
            }
        }

        private bool DoesColliderMatchFilterTags(Collider2D activator)
        {
            // A null or empty filter lets every collider pass, so a Trigger made by
            // CreateComponent reacts to all tags.
            if (this.filterTags == null || this.filterTags.Length == 0)
            {
                return true;
            }

            // Check if the activator matches any of the filtered tags.
            for (int i = 0; i < this.filterTags.Length; i++)
            {
                // One matching tag is enough. CompareTag checks it against the tag of the
                // collider's GameObject.
                if (activator.CompareTag(this.filterTags[i]))
                {
                    return true;
                }
            }

            return false;
        }

        private void OnEnter(Collider2D toucher)
        {
            // Only the enter path checks this flag. OnStay and OnExit have no such check and still
            // invoke their events whenever their callbacks run.
            if (this.isComplete)
            {
                return;
            }

            this.EnterEvent.Invoke(toucher);

            if (this.disableOnTouch)
            {
                this.TriggerCollider.enabled = false;
                this.enabled = false;
                // Set after the event has run, so the touch that disables the trigger is still
                // reported once.
                this.isComplete = true;
            }
        }

        private void OnStay(Collider2D other)
        {
            this.stayEvent.Invoke(other);
        }

        private void OnExit(Collider2D leaver)
        {
            this.exitEvent.Invoke(leaver);
        }

        [System.Serializable]
        public class TriggerEvent : UnityEvent<Collider2D> { }
    }
}
