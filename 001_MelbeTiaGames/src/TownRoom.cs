using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// A Town Room that contains functionality to animate the sprites within it and adjust the
/// characters that are visible in the room.
/// </summary>
public class TownRoom : Room
{
    [Header("TownRoom")]
    
    [SerializeField]
    [Tooltip("Rotating Sprite for the big fan blade")]
    private RotatingSprite bigBladeRotator;

    [SerializeField]
    [Tooltip("Rotating Sprite for the big fan blade's darker part")]
    private RotatingSprite bigBladeDarkRotator;

    [SerializeField]
    [Tooltip("Rotating Sprite for the shadow of the big fan blade")]
    private RotatingSprite shadowRotator;

    [SerializeField]
    [Tooltip("How many seconds it should take for the blade to do a full rotation")]
    private float secondsPerRotation = 25f;

    [SerializeField]
    [Tooltip("The nearest degree to round the rotation to")]
    private int roundToNearestDegree = 1;
    
    private float currentRotationRadians = 0f;

    private bool isPlayerAboveDeck = false;
    private TownSortHack[] hackSortObjects;

    public void SetPlayerAboveDeck(bool isAboveDeck)
    {
        this.isPlayerAboveDeck = isAboveDeck;
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Found once here and cached, so TownSortHack objects added to the scene later are never
        // re-sorted.
        this.hackSortObjects = this.gameObject.scene.FindComponentsOfType<TownSortHack>(true);

        // Initialize the shadowRotator's materials to display correctly
        this.shadowRotator.SpriteRenderer.material.SetInt("_StencilMask", 9);
    }

    // Update is called once per frame
    protected void Update()
    {
        this.AnimateFanBlades();

        // Sorting is reapplied every frame, so a change from SetPlayerAboveDeck takes effect on
        // the next Update.
        if (this.isPlayerAboveDeck)
        {
            this.RefreshSortingForTopDeck();
        }
        else
        {
            this.RefreshSortingForBelowDeck();
        }
    }

    private void AnimateFanBlades()
    {
        // Convert the seconds per rotation to rads per second
        float radsPerSecond = 0f;
        // A zero or negative duration leaves the blade standing still instead of dividing by zero.
        if (this.secondsPerRotation > 0f)
        {
            // With the default 25 seconds this is 2π / 25 ≈ 0.251 rad/s, about 14.4 degrees per
            // second.
            radsPerSecond = (2 * Mathf.PI) / this.secondsPerRotation;
        }
        else
        {
            radsPerSecond = 0f;
        }

        // Update the rads we should have rotated
        this.currentRotationRadians += (radsPerSecond * Time.deltaTime);
        float currentDegreeRotation = this.currentRotationRadians * Mathf.Rad2Deg;
        
        // Round the number for a sudo stop motion effect
        float degreeRotation = MathfUtilities.RoundToNearest(currentDegreeRotation, this.roundToNearestDegree);
        float radianRotation = degreeRotation * Mathf.Deg2Rad;

        // Apply the rotations
        this.bigBladeDarkRotator.SetRotation(radianRotation, BlendDirectionStyle.One);
        this.bigBladeRotator.SetRotation(radianRotation, BlendDirectionStyle.One);
        this.shadowRotator.SetRotation(radianRotation, BlendDirectionStyle.One);
    }

    private void RefreshSortingForTopDeck()
    {
        foreach (TownSortHack sortObject in this.hackSortObjects)
        {
            sortObject.SortForAbove();
        }
    }

    private void RefreshSortingForBelowDeck()
    {
        foreach (TownSortHack sortObject in this.hackSortObjects)
        {
            sortObject.SortForBelow();
        }
    }
}
