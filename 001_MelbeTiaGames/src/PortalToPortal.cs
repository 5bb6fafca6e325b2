/*
 * A portal that leads to another portal. Its destination is the serialized reference when set,
 * otherwise a lookup of DesiredPortalID in its PortalDirectory. Porting hands the user to the
 * destination's PortInUser.
 */
using BitStrap;
using MelbeTiaGames.Tools;
using UnityEngine;

public class PortalToPortal : Portal
{
    [SerializeField, Tooltip("The portal this portal leads to.")]
    private Portal destinationPortal;

    /// <summary>
    /// A serialized reference takes precedence over the ID lookup; with neither available the
    /// result is null.
    /// </summary>
    public override Portal DestinationPortal
    {
        get
        {
            if (this.destinationPortal != null)
            {
                return this.destinationPortal;
            }

            if (this.PortalDirectory != null)
            {
                return this.PortalDirectory.GetPortalByID(this.DesiredPortalID);
            }

            return null;
        }

        set
        {
            this.destinationPortal = value;
        }
    }

    public Room DestinationRoom
    {
        get
        {
            return this.DestinationPortal.SourceRoom;
        }
    }

    public override Portal.ConnectionDirection Connectedness
    {
        get
        {
            if (this.DestinationPortal == null)
            {
                return Portal.ConnectionDirection.None;
            }

            // TwoWay requires the destination's own destination to be this exact portal: A to B
            // with B to A is TwoWay, while A to B with B to C is OneWay.
            return this.DestinationPortal.DestinationPortal == this
                 ? Portal.ConnectionDirection.TwoWay
                 : Portal.ConnectionDirection.OneWay;
        }
    }

    /// <summary>
    /// Port the user to the destination of this portal.
    /// </summary>
    /// <returns><c>true</c>, if user to destination was ported, <c>false</c> otherwise.</returns>
    /// <param name="baseController">Base controller.</param>
    public override bool PortUserToDestination(BaseController2D baseController)
    {
        // Only None blocks porting; OneWay and TwoWay destinations both port.
        if (this.Connectedness == ConnectionDirection.None)
        {
            string.Format(
                "Portal [{0}] is trying to port object [{1}], but portal doesn't have a destination portal.",
                this.name,
                baseController.gameObject.name);
            return false;
        }

        this.DestinationPortal.PortInUser(baseController);

        return true;
    }

    public void ConnectToPortal(PortalToPortal portalToConnect)
    {
        this.DestinationPortal = portalToConnect;
    }

    /// <summary>
    /// Inspector button that points the destination back at this portal, which turns OneWay into
    /// TwoWay and overwrites whatever the destination pointed to before.
    /// </summary>
    [Button]
    private void WireUpDestination()
    {
        if (this.DestinationPortal != null)
        {
            this.DestinationPortal.DestinationPortal = this;
        }
    }
}
