/*
 * Test fixture whose NotNull field adds to the inherited ParentRequiredObject.
 */
using UnityEngine;

namespace MelbeTiaGames.NotNull.Tests
{
    public class ChildClassWithNotNulls : ParentClassWithNotNulls
    {
        [Header("Child Fields")]
        [NotNull]
        public GameObject ChildRequiredObject;
    }
}
