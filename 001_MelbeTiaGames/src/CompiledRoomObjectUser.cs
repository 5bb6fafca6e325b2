/*
 * Component holding the exit layout its object is conditioned on, Any by default, which
 * ApplyCompiledData overwrites from compiled data.
 */
using UnityEngine;

public class CompiledRoomObjectUser : RBMonoBehaviour
{
    [SerializeField]
    private RoomExits conditionalExits = RoomExits.Layouts.Any;
    public RoomExits ConditionalExits
    {
        get { return this.conditionalExits; }
        set { this.conditionalExits = value; }
    }

    public void ApplyCompiledData(CompiledRoomObjectData compiledRoomObjectData)
    {
        this.ConditionalExits = compiledRoomObjectData.ConditionalExits;
    }
}
