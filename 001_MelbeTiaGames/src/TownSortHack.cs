using UnityEngine;

/// <summary>
/// Moves a town renderer between two sortings, one for when the player is on the top deck and one
/// for when the player is below it.
/// </summary>
public class TownSortHack : RBMonoBehaviour
{
    [SerializeField]
    private Renderer targetRenderer;

    [SerializeField]
    private int aboveDeckSortingLayerID;

    [SerializeField]
    private int aboveDeckSortingOrder;

    [SerializeField]
    private int belowDeckSortingLayerID;

    [SerializeField]
    private int belowDeckSortingOrder;

    /// <summary>
    /// Sorts for a player on the top deck.
    /// </summary>
    public void SortForAbove()
    {
        this.ApplySorting(this.aboveDeckSortingLayerID, this.aboveDeckSortingOrder);
    }

    /// <summary>
    /// Sorts for a player below the deck.
    /// </summary>
    public void SortForBelow()
    {
        this.ApplySorting(this.belowDeckSortingLayerID, this.belowDeckSortingOrder);
    }

    protected override void Initialize()
    {
        base.Initialize();

        if (this.targetRenderer == null)
        {
            this.targetRenderer = this.GetComponent<Renderer>();
        }
    }

    private void ApplySorting(int sortingLayerID, int sortingOrder)
    {
        this.targetRenderer.sortingLayerID = sortingLayerID;
        this.targetRenderer.sortingOrder = sortingOrder;
    }
}
