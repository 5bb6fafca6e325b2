using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A directory of Portals in a Room, so a Portal can know all of the Portals it might want to connected to.
/// NOTE: Don't be tempted to serialize this. Use the PortalID and a PortalDirectory instance if you want to find a Portal to talk to.
/// </summary>
public class PortalDirectory
{
    /// <summary>
    /// Created lazily on the first AddPortal, so until then it is null and every lookup returns
    /// null.
    /// </summary>
    private Dictionary<int, Portal> portals;

    public void AddPortal(Portal portal)
    {
        if (this.portals == null)
        {
            this.portals = new Dictionary<int, Portal>();
        }
        try
        {
            // PortalID is the key, so two portals with the same ID cannot both be stored, and the
            // first one added is kept.
            this.portals.Add(portal.PortalID, portal);
        }
        catch (System.ArgumentException exception)
        {
            // Eh this might crash but at least it sais something about why
            string.Format(
                "Trying to Add Portal [{0}] to PortalDirectory but a portal with that ID [{1}] already exists in the directory. Exception: {2}",
                portal,
                portal.PortalID,
                exception.Message);
        }
    }

    /// <summary>
    /// Gets a portal by it's PortalID, which is a generated integer unique within this Room
    /// </summary>
    /// <returns>The portal by I.</returns>
    /// <param name="portalID">Portal ID.</param>
    public Portal GetPortalByID(int portalID)
    {
        if (this.portals == null)
        {
            // HACK (sloppy fix): Shouldn't hit this, or you're porting a room without a PortalDirectory instance assigned.
            return null;
        }

        try
        {
            // Indexing the dictionary throws on a missing ID, and the catch below turns that into
            // a null result.
            return this.portals[portalID];
        }
        catch (KeyNotFoundException)
        {
            // Eh this might crash but at least it says something about why
            string.Format(
                "Portal Directory asked for a PortalID [{0}] it does not have. Did a door get created without being added to the directory? Returning null portal.",
                portalID);
            // Callers must handle null, and PortalToPortal reads it as no connection.
            return null;
        }
    }
}
