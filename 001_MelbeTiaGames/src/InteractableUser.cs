using System.Collections.Generic;
using DG.Tweening;
using Rewired;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Users that can interact with Interactables
/// Depends on the Collider2D to determine Interactable collisions
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public sealed class InteractableUser : RBMonoBehaviour
{
    /// <summary>
    /// True only while an interactable holds control through TakeControl; cleared in
    /// ReleaseControl.
    /// </summary>
    public bool IsInteracting
    {
        get { return inUseInteractable != null; }
    }

    public Fighter Fighter
    {
        // Looked up lazily so callers before Initialize still get the Fighter; cached after the
        // first lookup.
        get
        {
            if (fighter == null)
            {
                fighter = this.GetExpectedComponent<Fighter>();
            }

            return fighter;
        }
    }
    #region Fields

    /// <summary>
    /// Hits past this count are dropped by the non-alloc cast, so a crowded line of sight may go
    /// unchecked beyond 25 blockers.
    /// </summary>
    private const int MaxNumLOSContactsToReport = 25;
    private const int LOSHitLayers = 69889;

    private Fighter fighter;
    private bool isApplicationQuitting;
    private List<Interactable> queuedInteractables;
    private Interactable inUseInteractable;
    private Interactable lastBestInteractable;
    private List<Interactable> interactablesInRangeLastFrame;
    private List<Interactable> usableInteractables;
    private RaycastHit2D[] losCastHitResults;
    #endregion

    /// <summary>
    /// Adds the usable interactable to list of interactables in range.
    /// </summary>
    /// <param name="interactable">Interactable.</param>
    public void AddUsableInteractable(Interactable interactable)
    {
        if (!this.enabled)
        {
            return;
        }

        // While interacting, nothing new becomes usable, so the prompt and best pick stay frozen
        // until release.
        if (this.IsInteracting)
        {
            return;
        }

        // Duplicates are ignored so one interactable cannot be counted twice when two colliders
        // report it in a frame.
        if (this.usableInteractables.Contains(interactable))
        {
            string.Format(
                "Trying to add an interactable ({0}) to the list of usableInteractables" +
                "on InteractableUser ({1}), but it already exists in the list. Are they not getting "+
                "cleared every frame?",
                interactable,
                this.gameObject.ToString());
            return;
        }

        this.usableInteractables.Add(interactable);
        // UseOnTouch interactables start as soon as they are found, or are queued if the user is
        // busy.
        if (interactable.UseOnTouch)
        {
            this.StartUsingInteractableWhenAble(interactable);
        }

        return;
    }

    /// <summary>
    /// Gets the best interactable of those in range
    /// Only works if SetUsableInteractablesInRange has been called this frame
    /// </summary>
    /// <returns>The best interactable at this time, accounting for facing etc.</returns>
    public Interactable GetBestInteractable()
    {
        // Works on a pooled copy so the removal pass below does not change usableInteractables.
        List<Interactable> possibleInteractables = ListPool.Allocate<Interactable>(this.usableInteractables);

        // Filter out interactables that are not the max priority
        int maxPriority = int.MinValue;
        // With an empty list maxPriority stays int.MinValue and no entries survive, so the method
        // returns null.
        for (int i = 0; i < possibleInteractables.Count; i++)
        {
            if (possibleInteractables[i].Priority > maxPriority)
            {
                maxPriority = possibleInteractables[i].Priority;
            }
        }

        for (int i = 0; i < possibleInteractables.Count; i++)
        {
            if (possibleInteractables[i].Priority != maxPriority)
            {
                // Stepping i back keeps the next element from being skipped after the removal
                // shifts the list.
                possibleInteractables.RemoveAt(i);
                i--;
            }
        }

        // Determine best interactable by nearness to facedirection
        var result = (Interactable: (Interactable)null, ClosestAngle: float.MaxValue);
        for (int i = 0; i < possibleInteractables.Count; i++)
        {
            Interactable interactable = possibleInteractables[i];
            Vector2 directionToInteractable = 
                (Vector2)(interactable.transform.position - this.Fighter.Root.TopDownPosition.WorldSpaceVector);
            // Ties keep the earlier entry because only a strictly smaller angle replaces the
            // current pick; for example 30 and 30 degrees keep the first.
            float angle = Vector2.Angle(this.Fighter.Root.FaceDirection, directionToInteractable);
            if (angle < result.ClosestAngle)
            {
                result.Interactable = interactable;
                result.ClosestAngle = angle;
            }
        }

        ListPool.Free(possibleInteractables);

        return result.Interactable;
    }

    /// <summary>
    /// Request the user to use a specific interactable instance by passing in a 
    /// reference. If this user currently using another interactable, the next interactable
    /// is queued and started once the current interactable has released the user.
    /// </summary>
    /// <param name="interactableToUse">Interactable.</param>
    public void StartUsingInteractableWhenAble(Interactable interactableToUse)
    {
        // Unavailable interactables are neither started nor queued.
        if (!interactableToUse.IsAvailable)
        {
            return;
        }

        if (!this.IsInteracting)
        {
            interactableToUse.SendMsg(new Interactable.Messages.StartUsing(){RequestingUser = this});
        }
        else
        {
            // Queued entries are started one at a time in ReleaseControl, first in first out.
            this.queuedInteractables.Add(interactableToUse);
        }
    }

    /// <summary>
    /// Gives the user over to an interactable's control.
    /// Sends a message to the brain that will stop player input.
    /// Sets the inUseInteractable variable
    /// </summary>
    /// <param name="controllingInteractable">Controlling interactable.</param>
    public void TakeControl(Interactable controllingInteractable)
    {
        // A second controller is refused; the first must call ReleaseControl before another can
        // take over.
        if (this.IsInteracting)
        {
            string errorMessage =
                "Interactable [{0}] trying to TakeControl of user [{1}]" +
                " that is currently using an interacable [{2}]. The first " +
                "interactable has to release the user before the second should" +
                " take control.";
            errorMessage.FormatWith(controllingInteractable, this.gameObject.name, this.inUseInteractable);
            return;
        }

        Brain brain = this.Fighter.Brain;
        // Control is still taken here even when the brain is already externally controlled.
        if (brain.IsInExternalControl)
        {
            string errorMessage =
                "Interactable [{0}] is trying to take control of a brain for user [{1}]" +
                " that is already in External Control by object [{2}]";
            errorMessage.FormatWith(controllingInteractable.name, this.name, brain.ExternallyControllingObject.name);
        }

        // Set before pausing the brain so IsInteracting is already true for any handler reacting
        // to PauseControl.
        this.inUseInteractable = controllingInteractable;
        brain.SendMsg(new Brain.Messages.PauseControl { ExternallyControllingObject = controllingInteractable } );
    }

    /// <summary>
    /// Releases the control from an Interactable. Called from an Interactable
    /// so that the Interactable may clean up and let go, for example it might
    /// make a character a beggar. If this is called and an Interactable does not
    /// want control to be released, it will need to restart the use.
    /// 
    /// Notably, Battles do not associate themselves as the inUseInteractable,
    /// so that when a battle ends they do not accidentally release control
    /// of the user.
    /// </summary>
    public void StopUsingCurrentInteractable()
    {
        if (this.IsInteracting)
        {
            // The interactable is asked to stop; control returns only when it calls ReleaseControl
            // back.
            this.inUseInteractable.SendMsg(new Interactable.Messages.StopUsing(this));
        }
        else
        {
            string warning = "InteractableUser ({0}) Received StopUsingCurrentInteractable request" +
                " but is not currently using an interactable.";
            warning.FormatWith(this.gameObject.name);
        }
    }

    /// <summary>
    /// Releases the user's interactable and resumes user control.
    /// 
    /// Notably, Battles do not associate themselves as the inUseInteractable,
    /// so that when a battle ends they do not accidentally release control
    /// of the user.
    /// </summary>
    /// <param name="releasingInteractable">The interactable that is releasing the user.</param>
    public void ReleaseControl(Interactable releasingInteractable)
    {
        if (!this.IsInteracting)
        {
            string warning = "InteractableUser ({0}) Received ReleaseUser request from an interactable ({1})," +
                " but user is not currently using an interactable.";
            warning.FormatWith(this.name, releasingInteractable.name);
            return;
        }

        // Only the interactable that took control may release it, so a stale release cannot resume
        // input early.
        if (this.inUseInteractable != releasingInteractable)
        {
            string warning = "InteractableUser ({0}) Received ReleaseUser request from" +
                " an interactable ({1}) that they are not using. Current Interactable: {2}";
            warning.FormatWith(this.name, releasingInteractable.name, this.inUseInteractable.name);
            return;
        }

        Brain brain = this.Fighter.Brain;
        brain.SendMsg(new Brain.Messages.ResumeControl { ExternallyControllingObject = this.inUseInteractable } );
        // Cleared before starting the queued interactable, because StartUsing leads to
        // TakeControl, which refuses while IsInteracting.
        this.inUseInteractable = null;

        if (this.queuedInteractables.Count > 0)
        {
            Interactable nextInteractable = this.queuedInteractables[0];
            this.queuedInteractables.Remove(nextInteractable);
            nextInteractable.SendMsg(new Interactable.Messages.StartUsing(){RequestingUser = this});
        }
    }

    // -------------------------------
    // Semi-Private
    // -------------------------------
    protected override void Initialize()
    {
        base.Initialize();

        // Lists and the hit buffer are created once and reused every frame to avoid per-frame
        // allocation.
        this.queuedInteractables = new List<Interactable>();
        this.usableInteractables = new List<Interactable>();
        this.interactablesInRangeLastFrame = new List<Interactable>();
        this.losCastHitResults = new RaycastHit2D[MaxNumLOSContactsToReport];
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // During application quit the HUD or LevelManager may already be torn down, so the prompt
        // is not touched.
        if (!this.isApplicationQuitting)
        {
            (Singleton<LevelManager>.Instance?.SpawnedHUD as HUD)?.HideInteractPrompt();
        }
        
        this.usableInteractables.Clear();
    }

    void OnApplicationQuit()
    {
        this.isApplicationQuitting = true;
    }

    void Update()
    {
        this.FindNearbyValidInteractables();
    }

    // Important that LateUpdate is used here, to refresh the usable interactables
    // after they have been added during Update.
    void LateUpdate()
    {
        // Entries whose objects were destroyed since Update are removed before picking the best.
        this.usableInteractables.RemoveNullEntries();

        Interactable interactable = this.GetBestInteractable();
        if (interactable != null)
        {
            interactable.SetOutlineVisible(true);
        }

        // While interacting the prompt is left as is and the list is not cleared here;
        // AddUsableInteractable adds nothing in that state.
        if (this.IsInteracting)
        {
            return;
        }

        this.UpdateInteractPrompt(interactable);

        // Cleared each frame so next frame's Update rebuilds it from scratch; otherwise the
        // duplicate check in AddUsableInteractable would reject everything.
        this.usableInteractables.Clear();
    }

    private void FindNearbyValidInteractables()
    {
        // Get all interactables within range
        List<Collider2D> contacts = this.Fighter.GetContacts(true);

        List<Interactable> interactablesInRangeThisFrame = ListPool.Allocate<Interactable>();
        foreach (Collider2D collider in contacts)
        {
            // Only trigger colliders count, since an interactable's range is its InteractTrigger.
            if (!collider.isTrigger)
            {
                continue;
            }

            WorldObject otherWorldObject = collider.GetMasterWorldObject();
            if (otherWorldObject == null)
            {
                continue;
            }

            List<Interactable> interactables = otherWorldObject.GetComponentsPooled<Interactable>();
            foreach (Interactable interactable in interactables)
            {
                // An object may own several interactables; each is matched only through its own
                // trigger.
                if (interactable.InteractTrigger != collider)
                {
                    continue;
                }

                // Recorded as in range before the usability checks, so in-range tracking includes
                // unusable interactables.
                interactablesInRangeThisFrame.Add(interactable);

                if (!interactable.IsUsable())
                {
                    continue;
                }

                if (!interactable.IsUserEligible(this))
                {
                    continue;
                }

                if (interactable.RequiresLOS &&
                    !this.HasLOSToInteractable(interactable))
                {
                    continue;
                }

                this.AddUsableInteractable(interactable);
            }

            ListPool.Free(interactables);
        }

        ListPool.Free(contacts);

        // Check any newly-noted interactables
        List<Interactable> newInteractables = ListPool.Allocate(interactablesInRangeLastFrame);
        foreach (var interactable in interactablesInRangeThisFrame)
        {
            if (interactablesInRangeLastFrame.Contains(interactable))
            {
                newInteractables.Remove(interactable);
            }
        }

        // Capture these guys for next frame
        ListPool.Free(newInteractables);
        this.interactablesInRangeLastFrame.Clear();
        this.interactablesInRangeLastFrame.AddRange(interactablesInRangeThisFrame);
        ListPool.Free(interactablesInRangeThisFrame);
    }

    private bool HasLOSToInteractable(Interactable interactable)
    {
        Vector3 difference = (interactable.transform.position - this.Fighter.transform.position);

        // Casts a circle of radius 6 rather than a ray, so narrow gaps that a thin ray would pass
        // through still count as blocked.
        int numHits = RBPhysics2D.CircleCastNonAlloc(
            this.Fighter.transform.position,
            6f,
            difference.normalized,
            this.losCastHitResults,
            difference.magnitude,
            LOSHitLayers,
            true,
            float.NegativeInfinity,
            float.PositiveInfinity);

        for (int i = 0; i < numHits; i++)
        {
            RaycastHit2D result = this.losCastHitResults[i];
            if (result.collider.isTrigger)
            {
                continue; // shouldn't happen, but to be safe
            }

            // If LOS passes through an object not owned by the Interactable, then
            // the LOS is blocked.
            WorldObject hitObject = result.collider.GetMasterWorldObject();
            if (hitObject == null)
            {
                // This shouldn't normally happen, but has to do with
                // any object we hit (other than the Interactable object)
                // needing to have a WorldObject up the Owner hierarchy
                return false;
            }
            // A hit counts as blocking unless it belongs to the interactable's own object.
            if (hitObject.gameObject != interactable.gameObject)
            {
                return false;
            }
        }

        return true;
    }

    private void UpdateInteractPrompt(Interactable bestInteractable)
    {
        // Unchanged best means no HUD calls, so the prompt is refreshed only on transitions.
        if (bestInteractable == this.lastBestInteractable)
        {
            // When the best interactable changes (or from null to non-null and back),
            // refresh the prompt. This should cover all changes in interact/wallet state.
            return;
        }


        this.lastBestInteractable = bestInteractable;

        if (Singleton<LevelManager>.Instance.SpawnedHUD is HUD hud)
        {
            // When the HUD is hidden the prompt stays hidden, but lastBestInteractable is already
            // updated, so it will not reappear until the best changes.
            if (hud.IsHidden)
            {
                hud.HideInteractPrompt();
            }
            else if (bestInteractable == null || bestInteractable.UseOnTouch)
            {
                // UseOnTouch should only display prompts when there is a dialog to read
                hud.HideInteractPrompt();
            }
            else
            {
                hud.ShowInteractPrompt(bestInteractable);
                // The currency view is shown only for interactables with a cost and is not hidden
                // here when the best changes.
                if (bestInteractable.HasCost)
                {
                    hud.ShowCurrencyView(bestInteractable.InteractCost.Currency);
                }
            }
        }
    }
}
