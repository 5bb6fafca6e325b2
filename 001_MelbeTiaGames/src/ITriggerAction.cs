using UnityEngine;

/// <summary>
/// A component that a trigger's event runs when something touches it.
/// </summary>
public interface ITriggerAction
{
    void HandleTriggerEvent(Collider2D touchingCollider);
}
