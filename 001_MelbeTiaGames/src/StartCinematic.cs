using UnityEngine;

/// <summary>
/// A component which will start a cinematic upon execution.</summary>
[AddComponentMenu("TriggerActions/StartCinematic")]
public class StartCinematic : RBMonoBehaviour, ITriggerAction {
    /// <summary>
    /// The CinematicManager</summary>
    [SerializeField]
    private CinematicManager cinematic;

    /// <summary>
    /// Handles the trigger event by executing the action.</summary>
    /// <param name="touchingCollider">Touching collider.</param>
    public void HandleTriggerEvent(Collider2D touchingCollider) {
        // Any collider that enters starts the cinematic; no filtering by collider happens here.
        this.ExecuteEvent(touchingCollider);
    }
    /// <summary>
    /// Executes the event action with one collider.</summary>
    /// <param name="touchingCollider">Touching collider.</param>
    public void ExecuteEvent(Collider2D touchingCollider) {
        // The collider is ignored, so triggering with or without a collider starts the same
        // cinematic.
        this.cinematic.StartCinematic();
    }
    /// <summary>
    /// Executes the event action without any data.</summary>
    public void ExecuteEvent() { this.ExecuteEvent(null); }
}
