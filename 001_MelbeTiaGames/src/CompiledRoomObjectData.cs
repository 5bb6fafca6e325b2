/*
 * Serializable value type pairing a world position and a prefab with the room exits it is
 * conditioned on; when applied, CompiledRoomObjectUser copies only the exits part.
 */
using UnityEngine;

[System.Serializable]
public struct CompiledRoomObjectData
{
    [SerializeField]
    private Vector3 position;
    public Vector3 Position
    {
        get { return this.position; }
        set { this.position = value; }
    }

    [SerializeField]
    private GameObject prefab;
    public GameObject Prefab
    {
        get { return this.prefab; }
        set { this.prefab = value; }
    }

    [SerializeField]
    private RoomExits conditionalExits;
    public RoomExits ConditionalExits
    {
        get { return this.conditionalExits; }
        set { conditionalExits = value; }
    }
}
