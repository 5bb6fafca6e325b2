/*
 * Instant-use interactable that is always usable and invokes the OnTurnaround event every time it
 * is used.
 */
using UnityEngine;
using UnityEngine.Events;

public class TurnAroundInteractable : Interactable
{
    public UnityEvent OnTurnaround;
    protected override bool IsInstantUse
    {
        get
        {
            return true;
        }
    }

    public override bool IsUsable()
    {
        // This is really just for empty rooms.
        return true;
    }

    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();
        if (this.OnTurnaround != null)
        {
            this.OnTurnaround.Invoke();
        }
    }
}
