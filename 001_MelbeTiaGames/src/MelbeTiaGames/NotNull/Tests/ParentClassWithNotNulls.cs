/*
 * Base test MonoBehaviour holding one NotNull field that ChildClassWithNotNulls inherits.
 */
using UnityEngine;

namespace MelbeTiaGames.NotNull.Tests
{
    public class ParentClassWithNotNulls : MonoBehaviour
    {
        [Header("Parent Fields")]
        [NotNull]
        public GameObject ParentRequiredObject;
    }
}
