/*
 * Test MonoBehaviour where NotNull comes last of three attributes on one field, so a search has to
 * look past Tooltip and SerializeField.
 */
using UnityEngine;

namespace MelbeTiaGames.NotNull.Tests
{
    public class SeveralAttributes : MonoBehaviour
    {
        [Tooltip("A Required Object Field")]
        [SerializeField]
        [NotNull]
        public GameObject RequiredObject;
    }
}
