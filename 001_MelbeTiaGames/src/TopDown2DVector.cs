using System;
using UnityEngine;

/// <summary>
/// A point or direction of the top-down world, in game space: X and Y on the ground plane and
/// a height above it. The screen draws height as a shift up the Y axis, so the world-space
/// (transform) vector of a game point is
/// (x, y + height * <see cref="HeightToWorldY"/>, -height): world z keeps the height so that a
/// world position converts back without loss. The constructors take world-space values;
/// <see cref="FromGameSpace(Vector3)"/> takes game-space ones.
/// </summary>
[Serializable]
public struct TopDown2DVector : IEquatable<TopDown2DVector>
{
    /// <summary>
    /// World Y units that one unit of height is drawn as.
    /// </summary>
    public const float HeightToWorldY = 0.91845f;

    /// <summary>No offset.</summary>
    public static readonly TopDown2DVector Zero = new TopDown2DVector();

    /// <summary>Every component infinite: the marker for "no position".</summary>
    public static readonly TopDown2DVector Infinity = TopDown2DVector.FromGameSpace(new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity));

    /// <summary>One unit of height.</summary>
    public static readonly TopDown2DVector Up = TopDown2DVector.FromGameSpace(new Vector3(0f, 0f, 1f));

    /// <summary>One unit up the ground plane's Y axis.</summary>
    public static readonly TopDown2DVector North = TopDown2DVector.FromGameSpace(new Vector3(0f, 1f, 0f));

    /// <summary>One unit down the ground plane's Y axis.</summary>
    public static readonly TopDown2DVector South = TopDown2DVector.FromGameSpace(new Vector3(0f, -1f, 0f));

    /// <summary>One unit along the ground plane's X axis.</summary>
    public static readonly TopDown2DVector East = TopDown2DVector.FromGameSpace(new Vector3(1f, 0f, 0f));

    /// <summary>One unit against the ground plane's X axis.</summary>
    public static readonly TopDown2DVector West = TopDown2DVector.FromGameSpace(new Vector3(-1f, 0f, 0f));

    [SerializeField]
    private Vector3 gameSpace;

    /// <summary>
    /// From a world-space vector (a transform position): its z holds the negated height.
    /// A Vector2 argument is a vector on the ground plane with no height.
    /// </summary>
    public TopDown2DVector(Vector3 worldSpaceVector)
        : this(new Vector2(worldSpaceVector.x, worldSpaceVector.y), -worldSpaceVector.z)
    {
    }

    /// <summary>
    /// From a world-space X and Y and the height that Y is drawn with.
    /// </summary>
    public TopDown2DVector(Vector2 worldSpaceXY, float gameHeight)
    {
        this.gameSpace = new Vector3(worldSpaceXY.x, worldSpaceXY.y - (gameHeight * HeightToWorldY), gameHeight);
    }

    /// <summary>
    /// Gets the world-space vector: where a transform stands to show this point.
    /// </summary>
    public Vector3 WorldSpaceVector
    {
        get
        {
            return new Vector3(this.gameSpace.x, this.gameSpace.y + (this.gameSpace.z * HeightToWorldY), -this.gameSpace.z);
        }
    }

    /// <summary>
    /// Gets the game-space vector: X, Y on the ground plane and the height as Z.
    /// </summary>
    public Vector3 GameSpaceVector
    {
        get { return this.gameSpace; }
    }

    /// <summary>
    /// Gets the position on the ground plane.
    /// </summary>
    public Vector2 GameSpaceXY
    {
        get { return new Vector2(this.gameSpace.x, this.gameSpace.y); }
    }

    /// <summary>
    /// Gets or sets the height above the ground plane.
    /// </summary>
    public float GameHeight
    {
        get { return this.gameSpace.z; }
        set { this.gameSpace.z = value; }
    }

    /// <summary>
    /// Gets the game-space length.
    /// </summary>
    public float Magnitude
    {
        get { return this.gameSpace.magnitude; }
    }

    /// <summary>
    /// Gets the squared game-space length.
    /// </summary>
    public float SqrMagnitude
    {
        get { return this.gameSpace.sqrMagnitude; }
    }

    /// <summary>
    /// Gets the angle in degrees between this direction and the ground plane: 90 straight up,
    /// -90 straight down.
    /// </summary>
    public float Pitch
    {
        get { return Mathf.Atan2(this.gameSpace.z, this.GameSpaceXY.magnitude) * Mathf.Rad2Deg; }
    }

    public static TopDown2DVector FromGameSpace(Vector3 gameSpaceVector)
    {
        TopDown2DVector vector = default(TopDown2DVector);
        vector.gameSpace = gameSpaceVector;
        return vector;
    }

    public static TopDown2DVector FromGameSpace(Vector2 gameSpaceXY, float gameHeight)
    {
        return TopDown2DVector.FromGameSpace(new Vector3(gameSpaceXY.x, gameSpaceXY.y, gameHeight));
    }

    /// <summary>
    /// Interpolates in game space, with <paramref name="t"/> clamped to [0, 1].
    /// </summary>
    public static TopDown2DVector Lerp(TopDown2DVector a, TopDown2DVector b, float t)
    {
        return TopDown2DVector.FromGameSpace(Vector3.Lerp(a.gameSpace, b.gameSpace, t));
    }

    /// <summary>
    /// A Vector3 converts as a game-space vector (x, y, height).
    /// </summary>
    public static implicit operator TopDown2DVector(Vector3 gameSpaceVector)
    {
        return TopDown2DVector.FromGameSpace(gameSpaceVector);
    }

    /// <summary>
    /// Converts to the position (or direction) on the ground plane.
    /// </summary>
    public static explicit operator Vector2(TopDown2DVector vector)
    {
        return vector.GameSpaceXY;
    }

    public static TopDown2DVector operator +(TopDown2DVector a, TopDown2DVector b)
    {
        return TopDown2DVector.FromGameSpace(a.gameSpace + b.gameSpace);
    }

    public static TopDown2DVector operator -(TopDown2DVector a, TopDown2DVector b)
    {
        return TopDown2DVector.FromGameSpace(a.gameSpace - b.gameSpace);
    }

    public static TopDown2DVector operator -(TopDown2DVector a)
    {
        return TopDown2DVector.FromGameSpace(-a.gameSpace);
    }

    public static TopDown2DVector operator *(TopDown2DVector a, float scale)
    {
        return TopDown2DVector.FromGameSpace(a.gameSpace * scale);
    }

    public static TopDown2DVector operator /(TopDown2DVector a, float divisor)
    {
        return TopDown2DVector.FromGameSpace(a.gameSpace / divisor);
    }

    public static bool operator ==(TopDown2DVector a, TopDown2DVector b)
    {
        return a.gameSpace == b.gameSpace;
    }

    public static bool operator !=(TopDown2DVector a, TopDown2DVector b)
    {
        return a.gameSpace != b.gameSpace;
    }

    /// <summary>
    /// Scales this vector to a game-space length of 1 (a zero vector stays zero).
    /// </summary>
    public void Normalize()
    {
        this.gameSpace = this.gameSpace.normalized;
    }

    /// <summary>
    /// Returns this vector scaled to a game-space length of 1.
    /// </summary>
    public TopDown2DVector Normalized()
    {
        return TopDown2DVector.FromGameSpace(this.gameSpace.normalized);
    }

    /// <summary>
    /// Turns the ground-plane part counterclockwise by <paramref name="degrees"/>; the height
    /// stays.
    /// </summary>
    public void Rotate(float degrees)
    {
        Vector2 xy = Quaternion.Euler(0f, 0f, degrees) * this.GameSpaceXY;
        this.gameSpace = new Vector3(xy.x, xy.y, this.gameSpace.z);
    }

    /// <summary>
    /// Raises the <see cref="Pitch"/> by <paramref name="degrees"/> (at most to straight up),
    /// keeping the length and the heading on the ground plane.
    /// </summary>
    public void PitchUp(float degrees)
    {
        this.SetPitch(Mathf.Clamp(this.Pitch + degrees, -90f, 90f));
    }

    /// <summary>
    /// Keeps the <see cref="Pitch"/> within [<paramref name="minDegrees"/>, <paramref name="maxDegrees"/>],
    /// keeping the length and the heading on the ground plane.
    /// </summary>
    public void ClampPitch(float minDegrees, float maxDegrees)
    {
        this.SetPitch(Mathf.Clamp(this.Pitch, minDegrees, maxDegrees));
    }

    public bool Equals(TopDown2DVector other)
    {
        return this.gameSpace.Equals(other.gameSpace);
    }

    public override bool Equals(object obj)
    {
        return obj is TopDown2DVector && this.Equals((TopDown2DVector)obj);
    }

    public override int GetHashCode()
    {
        return this.gameSpace.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("(game {0}, {1}, height {2})", this.gameSpace.x, this.gameSpace.y, this.gameSpace.z);
    }

    /// <summary>
    /// A vector with no ground-plane part keeps heading east when pitched down from vertical.
    /// </summary>
    private void SetPitch(float degrees)
    {
        float length = this.gameSpace.magnitude;
        Vector2 heading = this.GameSpaceXY.normalized;
        if (heading == Vector2.zero)
        {
            heading = Vector2.right;
        }

        float radians = degrees * Mathf.Deg2Rad;
        Vector2 xy = heading * (Mathf.Cos(radians) * length);
        this.gameSpace = new Vector3(xy.x, xy.y, Mathf.Sin(radians) * length);
    }
}
