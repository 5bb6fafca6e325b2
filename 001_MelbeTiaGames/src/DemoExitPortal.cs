/// <summary>
/// Demo exit portal.
/// </summary>
using UnityEngine;
using MelbeTiaGames.Tools;
using System;

/// <summary>
/// A sign outside the demo level that portals the player to the EndDemo scene when the demo ends.
/// </summary>
public class DemoExitPortal : RBMonoBehaviour
{
    [Tooltip("Flags whether or not to perform the Portal swap regardless of Demo Mode.")]
    [SerializeField]
    private bool forceDemoExit;

    protected override void Initialize()
    {
        bool forceExit = this.forceDemoExit;

        if (ApplicationManager.IsInDemoMode || forceExit)
        {
            this.SetPortalToExitDemo();
        }
    }

    /// <summary>
    /// Sets this portal to change to the EndDemo scene rather than the current room
    /// </summary>
    private void SetPortalToExitDemo()
    {
        // The portal-to-portal link is destroyed so that it cannot compete with the scene portal
        // added below.
        PortalToPortal portal = this.GetComponent<PortalToPortal>();
        if (portal != null)
        {
            UnityEngine.Object.Destroy(portal);
        }

        PortalToScene p2s = this.GetOrAddComponent<PortalToScene>();
        // Requires a Node on this object with a Snap child; the player is snapped there before the
        // scene loads.
        p2s.EntrySnapPoint = this.GetComponent<Node>().FindNodeByID(NodeID.Snap);
        p2s.SceneToLoad = "EndDemo";
    }
}
