using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Tools;
using UnityEngine;


/// <summary>
/// Subclasses decide where a portal leads, while PortInUser here always handles arriving at this
/// portal's snap point.
/// </summary>
public abstract class Portal : RBMonoBehaviour
{
    /// <summary>
    /// Defines if a portal leads to nowhere, something one way, or something two way.
    /// </summary>
    public enum ConnectionDirection
    {
        /// <summary>
        /// None is what subclasses report when they cannot port, and PortUserToDestination then
        /// returns false.
        /// </summary>
        None,   // Portal not wire at all
        TwoWay, // Portal A lead to Portal B and Portal B leads back to Portal A
        OneWay, // Portal A leads to Portal B but Portal B does not lead back to Portal A
    }

    [NotNull, SerializeField, Tooltip("The node to snap the player to when porting in")]
    private Node entrySnapPoint;

    [SerializeField, Tooltip("The desired biome to transition to - note only needs to be set on PortalToZones, since other doors should already be linked")] 
    private BiomeID desiredBiomeID = BiomeID.Foothills;

    [ReadOnly, SerializeField, Tooltip("Identifier for the portal within a scene. This is no longer needed. Use Portal reference within scenes, otherwise use desired Biome / Category.")]
    private int portalID;

    [ReadOnly, SerializeField, Tooltip("The desired portal to transition to - Note this no longer needs to be set. Zero it out if it's not.Eventually we won't serialize it.")]
    private int desiredPortalID;

    [SerializeField, Tooltip("The desired starting room category to transition to - note only needs to be set on PortalToZones, since other doors should already be linked.")]
    private RoomInfo.Category desiredRoomCategory;

    public abstract Portal DestinationPortal { get; set; }

    public abstract ConnectionDirection Connectedness { get; }

    public abstract bool PortUserToDestination(BaseController2D baseController);

    public int PortalID
    {
        get
        {
            return this.portalID;
        }

        set
        {
            this.portalID = value;
        }
    }

    public int DesiredPortalID
    {
        get
        {
            return this.desiredPortalID;
        }

        set
        {
            this.desiredPortalID = value;
        }
    }

    public BiomeID DesiredBiomedID
    {
        get
        {
            return this.desiredBiomeID;
        }

        set
        {
            this.desiredBiomeID = value;
        }
    }

    public RoomInfo.Category DestinationRoomCategory
    {
        get
        {
            return this.desiredRoomCategory;
        }

        set
        {
            this.desiredRoomCategory = value;
        }
    }

    public int DestinationCategoryVariant { get; set; }

    public PortalDirectory PortalDirectory { get; set; }

    public Room SourceRoom
    {
        get
        {
            // The first parent Room is returned, which is the nearest one in the hierarchy, and
            // inactive rooms count too.
            Room[] parentRooms = this.GetComponentsInParent<Room>(includeInactive: true);
            if (parentRooms == null || parentRooms.Length == 0)
            {
                // No room, so return.
                return null;
            }

            return parentRooms[0];
        }
    }

    public Node EntrySnapPoint
    {
        get
        {
            return this.entrySnapPoint;
        }

        set
        {
            this.entrySnapPoint = value;
        }
    }

	/// <summary>
	/// Ports the user to this portal, aka moves them to the snap point and snaps the cameras to be following them.
	/// </summary>
	/// <param name="baseController">Base controller.</param>
    public void PortInUser(BaseController2D baseController)
    {
        // This only looks at this portal's own DestinationPortal, so for the arrival side of a
        // two-way pair it checks whether the link points back into the same room.
        bool portingToSameRoom = this.DestinationPortal != null
            && this.SourceRoom == this.DestinationPortal.SourceRoom;

        if (!portingToSameRoom)
        {
            // turn off room bounds temporarily...
            // otherwise, player affected by bounds on porting to avoid bugs. We can remove this if we need camera stuff in the first frame since it will be updated in the next frame. This speeds up porting tremendously.
            var cameraBoundaries = ProCamera2D.Instance.GetExpectedComponent<ProCamera2DNumericBoundaries>();
            // Numeric boundaries are switched off here and not switched back on in this method, so
            // room-change code must restore them.
            cameraBoundaries.UseNumericBoundaries = false;
        }

        TopDown2DVector newSpawnPoint = this.EntrySnapPoint.TopDownPosition;
        // The position snap happens before the height fix-up so that the snap cannot overwrite the
        // height offset again.
        baseController.SnapToPosition(newSpawnPoint);

		// HACC: Ports to the entry snap point, which will appear in the middle of the floor for small sprites.
		// Putting this here hack-fixes porting so that they start in the middle (through zero-ing out the height offet), which we call post-port to make sure the behavior never messes with it.
		baseController.HackZeroSetHeightOffGroundToZero(this.EntrySnapPoint.TopDownPosition.GameHeight);

        Vector2 spawnPosition = newSpawnPoint.WorldSpaceVector;
        // The camera jumps straight to the arrival point instead of easing over, which would sweep
        // across the space between rooms.
        ProCamera2D.Instance.MoveCameraInstantlyToPosition(spawnPosition);

        // Parallax only needs recalibrating when the room changes, so moving within one room skips
        // the scene-wide search.
        if (!portingToSameRoom)
        {
            // Only re-callibrate parallax on foorground step 1 if we are switching rooms
            foreach (ParallaxObject parallaxObject in base.gameObject.scene.FindComponentsOfType<ParallaxObject>())
            {
                parallaxObject.Recallibrate();
            }
        }
    }

    protected override void Reset()
    {
        base.Reset();
        // In the editor, a portal placed on a Node uses that node as its snap point by default.
        this.entrySnapPoint = this.GetComponent<Node>();
    }
}
