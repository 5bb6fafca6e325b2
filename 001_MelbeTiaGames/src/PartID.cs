/// <summary>
/// The parts the item library can look up by name.
/// </summary>
public enum PartID
{
    RutNut,
    Fizzy,
    Greasy,
    Shiny,
    Sturdy,
    Wobbly
}
