using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// A portal that leads to a random zone in the world. These are typically only used in 'hub' rooms, though you could make them
/// to play a randomly generated zone and then port back to the hub.
/// </summary>
public class PortalToZone : Portal
{
	[SerializeField, Tooltip("The zone to load when entering this portal")]
	private string zoneToLoad;

    [SerializeField, Tooltip("Flag the portal to just go back to wherever the user entered from. Used in scenes like Monty's Haul.")]
    private bool connectToPreviouslyUsedPortal;

    /// <summary>
    /// The destination is resolved at load time by ApplicationManager, so there is no Portal
    /// reference and the setter ignores assignments.
    /// </summary>
    public override Portal DestinationPortal
    {
        get
        {
            return null;
        }
        set
        {
            // Empty
        }
    }

    public override Portal.ConnectionDirection Connectedness
    {
        get
        {
            // Counts as connected when either a zone name or a positive biome is set, but
            // PortUserToDestination only checks the biome.
            return string.IsNullOrEmpty(this.zoneToLoad) && this.DesiredBiomedID <= 0
                 ? Portal.ConnectionDirection.None
                 : Portal.ConnectionDirection.OneWay;
        }
    }

	private bool ConnectToPreviouslyUsedPortal
	{
        get
        {
            return this.connectToPreviouslyUsedPortal;
        }
    }

    /// <summary>
    /// Port the user to the destination of this portal.
    /// </summary>
    /// <returns><c>true</c>, if user to destination was ported, <c>false</c> otherwise.</returns>
    /// <param name="baseController">Base controller.</param>
    public override bool PortUserToDestination(BaseController2D baseController)
    {
        // A biome of zero refuses to port even when zoneToLoad is set.
        if (this.DesiredBiomedID == 0)
        {
            string.Format(
                "Portal on [{0}] is trying to port object [{1}], but portal has no specified zone.",
                this.gameObject.name,
                baseController.gameObject.name);
			return false;
        }

		// The branches go in order of priority: explicit portal ID, then room category, then back
		// to the previous portal, then the biome default with category 0.
		if (this.DesiredPortalID != 0)
		{
            ApplicationManager.Instance.LoadIntoGeneratedScene(this.DesiredBiomedID, this.DesiredPortalID, this.PortalID);
        }
        else if (this.DestinationRoomCategory != 0 && this.DestinationRoomCategory != RoomInfo.Category.Null)
        {
            ApplicationManager.Instance.LoadIntoGeneratedScene(this.DesiredBiomedID, this.DestinationRoomCategory, this.PortalID);
        }
		else if (this.ConnectToPreviouslyUsedPortal)
        {
            ApplicationManager.Instance.LoadIntoPreviouslyUsedPortal(this.PortalID);
        }
        else
        {
            ApplicationManager.Instance.LoadIntoGeneratedScene(this.DesiredBiomedID, 0, this.PortalID);
        }

        return true;
    }
}
