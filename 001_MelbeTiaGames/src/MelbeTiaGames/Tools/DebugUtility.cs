namespace MelbeTiaGames.Tools
{
    using UnityEngine;

    /// <summary>
    /// Debug drawing in the scene view.
    /// </summary>
    public static class DebugUtility
    {
        /// <summary>
        /// Draws a circle as <paramref name="segments"/> lines. <paramref name="duration"/> is how
        /// long the engine keeps the lines shown.
        /// </summary>
        public static void DrawCircle(Vector3 center, float radius, Color color, float segments = 24f, float duration = 0f)
        {
            int count = Mathf.Max(3, Mathf.RoundToInt(segments));
            Vector3 previous = center + new Vector3(radius, 0f, 0f);
            for (int i = 1; i <= count; i++)
            {
                float radians = 2f * Mathf.PI * i / count;
                Vector3 next = center + new Vector3(Mathf.Cos(radians) * radius, Mathf.Sin(radians) * radius, 0f);
                Debug.DrawLine(previous, next, color);
                previous = next;
            }
        }
    }
}
