/// <summary>
/// Names the Nodes of a WorldObject. The first value is given to a parentless node and the
/// second to a child, so their order must not change.
/// </summary>
public enum NodeID
{
    CharacterRoot,
    Root,
    CenterOfMass,
    Character,
    Snap,
    Pivot45,
    FX0,
    FX1,
    FX2,
    Attach0,
    Attach1,
    Attach2,
    Attach3,
    Attach4,
    Attach5,
    Attach6,
    Attach7,
    Proj0,
    Proj1,
    Proj2,
    Proj3,
    Attack0,
    Attack1,
    Attack2,
}
