// Stand-in for the Unity engine's TilemapCollider2D: holds its settings; physics queries find nothing.
namespace UnityEngine.Tilemaps
{
    /// <summary>
    /// Collider made of a tilemap's tiles.
    /// </summary>
    public sealed class TilemapCollider2D : Collider2D
    {
    }
}
