namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    public static class Vector2IntExtensions
    {
        /// <summary>
        /// Gets the vector with a z of 0.
        /// </summary>
        public static Vector3Int ToVector3Int(this Vector2Int vector)
        {
            return new Vector3Int(vector.x, vector.y, 0);
        }
    }
}
