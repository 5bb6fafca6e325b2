/// <summary>
/// The physics layers that objects are moved between at run time. The numbers match
/// <see cref="Constants.Layers"/>.
/// </summary>
public enum Layer
{
    Character = 8,
    Environment = 9,
    Item = 13,
    UnClimbable = 14,
    Trigger = 15,
    Corpse = 16,
}
