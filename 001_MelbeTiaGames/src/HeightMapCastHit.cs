/// <summary>
/// A struct representing the results of casting a ray into a HeightMap.
/// </summary>
public struct HeightMapCastHit
{
    /// <summary>
    /// A static Empty instance of HeightMapCastHit used for its IsHit flag (so it returns false).
    /// </summary>
    public static readonly HeightMapCastHit Empty = default(HeightMapCastHit);

    /// <summary>
    /// Gets or sets whether the ray hit the height map.
    /// </summary>
    public bool IsHit { get; set; }

    /// <summary>
    /// Gets where the ray hit the height map.
    /// </summary>
    /// <value>The position where the hit took place. If it didn't hit, it is (0,0,0).</value>
    public TopDown2DVector Position2D { get; set; }

    /// <summary>
    /// Not documented, and not read by the code shown.
    /// </summary>
    public float Fraction { get; set; }
}
