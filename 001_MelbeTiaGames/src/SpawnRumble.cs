/*
 * Trigger action that starts the serialized rumble through the RumbleManager singleton; all three
 * entry points end in ExecuteEvent with a collider.
 */
using UnityEngine;
using MelbeTiaGames.Tools;

[AddComponentMenu("TriggerActions/SpawnRumble")]
public class SpawnRumble : RBMonoBehaviour, ITriggerAction {
    [SerializeField]
    private RumbleInfo rumble;

    public void HandleTriggerEvent(Collider2D touchingCollider) {
        this.ExecuteEvent(touchingCollider);
    }
    public void ExecuteEvent(Collider2D touchingCollider) {
        // With no collider, as from the parameterless overload, the rumble is placed at this
        // object's position.
        if (touchingCollider != null) {
            Singleton<RumbleManager>.Instance.StartRumble(touchingCollider.transform.position, this.rumble);
        } else {
            Singleton<RumbleManager>.Instance.StartRumble(this.transform.position, this.rumble);
        }
    }
    public void ExecuteEvent() { this.ExecuteEvent(null); }
}
