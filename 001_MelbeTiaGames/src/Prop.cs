using UnityEngine;

/// <summary>
/// A simple environment entity that doesn't do anything. Probably just stuff that gets placed down
/// </summary>
[SelectionBase]
public class Prop : RBMonoBehaviour
{
}
