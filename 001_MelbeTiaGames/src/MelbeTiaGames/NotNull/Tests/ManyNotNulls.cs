/*
 * Test MonoBehaviour mixing three public NotNull fields of two types with an unmarked public
 * reference and a private one.
 */
using UnityEngine;

namespace MelbeTiaGames.NotNull.Tests
{
    public class ManyNotNulls : MonoBehaviour
    {
        public GameObject ObjectReferenceNoAttribute;

        [NotNull]
        public GameObject RequiredObjectA;

        [NotNull]
        public GameObject RequiredObjectB;

        private GameObject privateReference;

        [NotNull]
        public Animator RequiredAnimator;
    }
}
