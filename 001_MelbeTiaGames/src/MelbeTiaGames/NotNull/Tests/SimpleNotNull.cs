/*
 * Test MonoBehaviour pairing one NotNull GameObject field with one unmarked field.
 */
using UnityEngine;

namespace MelbeTiaGames.NotNull.Tests
{
    public class SimpleNotNull : MonoBehaviour
    {
        public GameObject ObjectReferenceNoAttribute;

        [NotNull]
        public GameObject RequiredObject;
    }
}
