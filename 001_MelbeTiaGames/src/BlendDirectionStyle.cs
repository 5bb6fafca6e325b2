/// <summary>
/// The number of facing directions a WorldObject's animations are drawn in.
/// </summary>
public enum BlendDirectionStyle
{
    One,
    Two,
    Four,
    Eight,

    /// <summary>Facing is driven by the object itself.</summary>
    Custom,
}
