/*
 * Test MonoBehaviour in which no field carries the NotNull attribute.
 */
using UnityEngine;

namespace MelbeTiaGames.NotNull.Tests
{
    public class EmptyScript : MonoBehaviour
    {
        public int PublicInt;
        private int privateInt;

        public void DoNothing()
        {
        }
    }
}
