using BitStrap;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// A utility for spawning Doors/Portals in additional locations
/// </summary>
public class DoorSpawner : RBMonoBehaviour
{
    [SerializeField, Tooltip("Node to spawn the door on")]
    private Node spawnNode;

    [SerializeField, Tooltip("Links to a door prefab to spawn when dying.")]
    private Door doorToSpawn;

    [SerializeField, Tooltip("Flag to start the door open when it spawns.")]
    private bool doorStartsOpen;

    [Tooltip("Binding to apply to the door when spawned.")]
    private DoorBinding doorBinding;

    public DoorBinding DoorBinding
    {
        get
        {
            return this.doorBinding;
        }

        set
        {
            this.doorBinding = value;
        }
    }

    public PortalDirectory PortalDirectory { get; set; }

    public bool IsOwnedByAWorldObject()
    {
        return this.gameObject.GetRootWorldObject() != null;
    }

    [Button]
    public void PreviewSpawnDoor()
    {
        Door spawnedDoor = this.SpawnDoor();

        // Add the door to the room explicitly since we are using Instantiate.
        if (spawnedDoor != null)
        {
            // Used only for the editor preview, and it needs an object named RoomDecorator in the
            // scene or the parenting fails.
            GameObject editorRoom = GameObject.Find("RoomDecorator");

            spawnedDoor.transform.SetParent(editorRoom.transform);
        }
    }

    public Door SpawnDoor()
    {
        // Spawn door
        Door door = WorldObject.Spawn2D(this.doorToSpawn, this.spawnNode.TopDownPosition, -90);
        // The door is parented beside the spawner, under the same parent rather than under the
        // spawner itself.
        door.transform.SetParent(this.transform.parent);

        Portal portal = door.GetComponent<Portal>();
        // A bound portal door needs a directory; without one, null is returned even though the
        // door has already been spawned.
        if ((portal != null) && (this.doorBinding != null))
        {
            if (this.PortalDirectory == null)
            {
                return null;
            }

            // IDs are copied before AddPortal because the directory uses PortalID as its key.
            portal.PortalID = this.doorBinding.PortalID;
            portal.DesiredPortalID = this.doorBinding.DestinationPortalID;

            // Tell the portal the directory so it can figure out it's connected destination
            portal.PortalDirectory = this.PortalDirectory;
            // Registering here lets other portals in the directory find this door by ID.
            this.PortalDirectory.AddPortal(portal);

            // Only bound portal doors can start open; a door without a portal or a binding ignores
            // doorStartsOpen.
            if (this.doorStartsOpen)
            {
                door.SendMsg(new Door.Messages.OpenImmediately());
            }

            // Door.IsLocked will automatically get serialized: if the player opened this door before, then add the portal info.
        }

        return door;
    }
}
