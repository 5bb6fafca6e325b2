using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// A ScriptableObject that allows us to quickly customize layers that a Caster should hit.
/// </summary>
public class HitMask : ScriptableObject
{
    [Header("Hit Mask")]
    [Layer]
    [SerializeField]
    [Tooltip("The LayerMask in the project to use as a starting mask.")]
    private LayerMask baseMask;

    [Space]
    [SerializeField]
    [Tooltip("Additional Layers that the base mask should hit.")]
    private LayerMask addBits;

    [SerializeField]
    [Tooltip("Layers to remove from the base mask.")]
    private LayerMask removeBits;

    /// <summary>
    /// Recomputed on every read, so changes to the collision matrix show up straight away.
    /// </summary>
    public LayerMask Mask => this.CalculateMaskValue();

    private LayerMask CalculateMaskValue()
    {
        // Starts from the layers the base layer collides with in the Physics2D matrix, adds
        // addBits, and then takes away removeBits, so removal wins when a layer is in both.
        return (Physics2D.GetLayerCollisionMask(this.baseMask) | this.addBits) & ~this.removeBits;
    }
}
