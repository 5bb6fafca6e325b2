/*
 * Test MonoBehaviour whose one required field sets the attribute's IgnorePrefab property to true.
 */
using UnityEngine;

namespace MelbeTiaGames.NotNull.Tests
{
    public class NotNullInScene : MonoBehaviour
    {
        [NotNull(IgnorePrefab=true)]
        public GameObject RequiredObject;
    }
}
