// Stand-in for the Unity engine's RectInt: an axis-aligned 2D rectangle of integer cells.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A rectangle of cells given by its minimum corner and size.
    /// </summary>
    [Serializable]
    public struct RectInt
    {
        /// <summary>Creates a rectangle from its minimum corner and size.</summary>
        public RectInt(Vector2Int position, Vector2Int size)
        {
            this.position = position;
            this.size = size;
        }

        /// <summary>The minimum corner.</summary>
        public Vector2Int position { get; set; }

        /// <summary>The width and height.</summary>
        public Vector2Int size { get; set; }

        /// <summary>Every cell inside, x fastest, then y.</summary>
        public IEnumerable<Vector2Int> allPositionsWithin
        {
            get
            {
                Vector2Int min = this.position;
                Vector2Int max = this.position + this.size;
                for (int y = min.y; y < max.y; y++)
                {
                    for (int x = min.x; x < max.x; x++)
                    {
                        yield return new Vector2Int(x, y);
                    }
                }
            }
        }

        /// <summary>Whether the cell lies inside (maximum edges excluded).</summary>
        public bool Contains(Vector2Int position)
        {
            Vector2Int min = this.position;
            Vector2Int max = this.position + this.size;
            return position.x >= min.x && position.y >= min.y && position.x < max.x && position.y < max.y;
        }
    }
}
