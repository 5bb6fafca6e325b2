/// <summary>
/// The gadgets the item library can look up by name.
/// </summary>
public enum GadgetID
{
    MineDispenser,
    RCBlimpDispenser,
    Miniaturizer
}
