namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Directions and headings on the ground plane. A heading is an angle in degrees measured
    /// counterclockwise from east (+X): 90 is north, -90 south.
    /// </summary>
    public static class Vector2Utilities
    {
        public static readonly Vector2 East = Vector2.right;

        public static readonly Vector2 South = Vector2.down;

        /// <summary>
        /// The four unit directions: north, east, south, west.
        /// </summary>
        public static readonly Vector2[] CardinalDirections = new Vector2[]
        {
            Vector2.up, Vector2.right, Vector2.down, Vector2.left,
        };

        /// <summary>
        /// The eight unit directions every 45 degrees, counterclockwise from east.
        /// </summary>
        public static readonly Vector2[] OctantDirections = new Vector2[]
        {
            Vector2.right,
            new Vector2(1f, 1f).normalized,
            Vector2.up,
            new Vector2(-1f, 1f).normalized,
            Vector2.left,
            new Vector2(-1f, -1f).normalized,
            Vector2.down,
            new Vector2(1f, -1f).normalized,
        };

        /// <summary>
        /// Gets the heading of <paramref name="direction"/>, in (-180, 180].
        /// </summary>
        public static float GetHeadingFromDirection(this Vector2 direction)
        {
            return Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Gets the unit direction of a heading.
        /// </summary>
        public static Vector2 GetDirectionFromHeading(float heading)
        {
            float radians = heading * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
        }

        /// <summary>
        /// Gets the signed angle in degrees, in (-180, 180], that turns <paramref name="from"/>
        /// onto <paramref name="to"/>: positive counterclockwise.
        /// </summary>
        public static float GetDegreesBetweenVectorsCCW(Vector2 from, Vector2 to)
        {
            float degrees = (Mathf.Atan2(to.y, to.x) - Mathf.Atan2(from.y, from.x)) * Mathf.Rad2Deg;
            if (degrees > 180f)
            {
                degrees -= 360f;
            }
            else if (degrees <= -180f)
            {
                degrees += 360f;
            }

            return degrees;
        }
    }
}
