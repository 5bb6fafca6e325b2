using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Blend directions that control the Animation blends.
/// Contains all the blend values plus a prefix convention
/// for naming direction on the end of animations.
/// </summary>
public class BlendDirection
{
    public static readonly BlendDirection Up =
        new BlendDirection("Up", "U", new Vector2(0, 1));
    public static readonly BlendDirection UpRight =
        new BlendDirection("UpRight", "UR", new Vector2(1, 1));
    public static readonly BlendDirection Right =
        new BlendDirection("Right", "R", new Vector2(1, 0));
    public static readonly BlendDirection DownRight =
        new BlendDirection("DownRight", "DR", new Vector2(1, -1));
    public static readonly BlendDirection Down =
        new BlendDirection("Down", "D", new Vector2(0, -1));
    public static readonly BlendDirection DownLeft =
        new BlendDirection("DownLeft", "DL", new Vector2(-1, -1));
    public static readonly BlendDirection Left =
        new BlendDirection("Left", "L", new Vector2(-1, 0));
    public static readonly BlendDirection UpLeft =
        new BlendDirection("UpLeft", "UL", new Vector2(-1, 1));

    /// <summary>
    /// Style arrays are shared static instances returned directly; callers must not modify them.
    /// </summary>
    private static BlendDirection[] oneDirection =
    {
        BlendDirection.Down,
    };

    private static BlendDirection[] twoDirections =
    {
        BlendDirection.Left,
        BlendDirection.Right,
    };

    private static BlendDirection[] fourDirections =
    {
        BlendDirection.Up,
        BlendDirection.Right,
        BlendDirection.Down,
        BlendDirection.Left,
    };

    /// <summary>
    /// The eight-direction list also serves as AllDirections, so every direction lookup scans it.
    /// </summary>
    private static BlendDirection[] eightDirections =
    {
        BlendDirection.Up,
        BlendDirection.UpRight,
        BlendDirection.Right,
        BlendDirection.DownRight,
        BlendDirection.Down,
        BlendDirection.DownLeft,
        BlendDirection.Left,
        BlendDirection.UpLeft,
    };

    private BlendDirection(string name, string abbreviation, Vector2 blendValue)
    {
        this.Name = name;
        this.Abbreviation = abbreviation;
        this.BlendValue = blendValue;
    }

    public string Name
    {
        get; 
        private set;
    }

    public string Abbreviation
    {
        get; 
        private set;
    }

    public Vector2 BlendValue
    {
        get; 
        private set;
    }

    private static BlendDirection[] AllDirections
    {
        get
        {
            return BlendDirection.eightDirections;
        }
    }

    /// <summary>
    /// Gets an array of directions for the specified blend style, e.g. four directions
    /// for the Four directions blend style.
    /// </summary>
    /// <returns>The directions for blend style.</returns>
    /// <param name="blendStyle">Blend style to get directions for.</param>
    public static BlendDirection[] GetDirectionsForBlendStyle(BlendDirectionStyle blendStyle)
    {
        switch (blendStyle)
        {
            case BlendDirectionStyle.One:
                return BlendDirection.oneDirection;
            case BlendDirectionStyle.Two:
                return BlendDirection.twoDirections;
            case BlendDirectionStyle.Four:
                return BlendDirection.fourDirections;
            case BlendDirectionStyle.Eight:
                return BlendDirection.eightDirections;
            default:
                // Any style without an array throws rather than falling back.
                throw new System.NotImplementedException(string.Format("Could not find an array of blendDirections to match blend style: {0}", blendStyle));
        }
    }

    /// <summary>
    /// Finds the direction for vector. Gets the best match in the specified style.
    /// </summary>
    /// <returns>The direction for vector.</returns>
    /// <param name="direction">Direction.</param>
    /// <param name="blendStyle">Blend style, which changes which directions are allowed.</param>
    public static BlendDirection GetBestDirectionForVector(Vector2 direction, BlendDirectionStyle blendStyle = BlendDirectionStyle.Eight)
    {
        Vector2 blendValue = Vector2.zero;
        switch (blendStyle)
        {
            case BlendDirectionStyle.One:
                {
                    // Return Down
                    return BlendDirection.Down;
                }

            case BlendDirectionStyle.Two:
                {
                    // 0 is right, pi is left, -pi is right
                    blendValue = direction.RoundToNearestArc(2, 0f);
                    break;
                }

            case BlendDirectionStyle.Four:
                {
                    // Four-direction results must land exactly on axis unit vectors, because
                    // lookup uses Vector2 equality.
                    blendValue = direction.RoundToCardinals();
                    break;
                }

            case BlendDirectionStyle.Eight:
                {
                    // Diagonals are compared as (±1, ±1), not normalized, so the octant result is
                    // pushed to sign components. For example, (0.707, -0.707) becomes (1, -1), and
                    // (-1e-8, 1) becomes (0, 1).
                    blendValue = direction.RoundToOctants();

                    // Due to floating point rounding, we could be close at a 0 value,
                    // but our representation of that is an actual tiny negative value,
                    // so round to -1/1/0
                    blendValue.x = Mathf.Approximately(blendValue.x, 0f) ? 0f : 1f * Mathf.Sign(blendValue.x);
                    blendValue.y = Mathf.Approximately(blendValue.y, 0f) ? 0f : 1f * Mathf.Sign(blendValue.y);
                    break;
                }
        }

        // Unity's Vector2 == is approximate, but a value matching nothing, such as a zero input,
        // still falls back to Down.
        return BlendDirection.FindBlendDirectionByBlendValue(blendValue);
    }

    /// <summary>
    /// Finds the blend direction by blend value.
    /// </summary>
    /// <returns>The blend direction by blend value.</returns>
    /// <param name="expectedBlendValue">Blend value, e.g. the x,y values of the blend tree.</param>
    public static BlendDirection FindBlendDirectionByBlendValue(Vector2 expectedBlendValue)
    {
        for (int i = 0; i < BlendDirection.AllDirections.Length; i++)
        {
            if (BlendDirection.AllDirections[i].BlendValue == expectedBlendValue)
            {
                return BlendDirection.AllDirections[i];
            }
        }

        // Down is also the default when nothing matches, so failure is indistinguishable from a
        // real Down.
        return BlendDirection.Down;
    }
}
