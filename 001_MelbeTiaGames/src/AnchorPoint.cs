/// <summary>
/// The corner of a room that its position refers to.
/// </summary>
public enum AnchorPoint
{
    BottomLeft = 0,
    TopLeft,
}
