namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    public static class Vector3IntExtensions
    {
        /// <summary>
        /// Gets the x and y, dropping z.
        /// </summary>
        public static Vector2Int GetXY(this Vector3Int vector)
        {
            return new Vector2Int(vector.x, vector.y);
        }
    }
}
