using UnityEngine;
using System.Collections.Generic;
using MelbeTiaGames.Tools;

public class SurfaceMask : ScriptableObject
{
    [Header("Surface Mask")]
    [SerializeField]
    [Tooltip("The collection of SurfaceIDs that make up this SurfaceMask.")]
    private List<SurfaceID> mask;

    /// <summary>
    /// Returns a copy, so callers can edit the list without changing the asset.
    /// </summary>
    public List<SurfaceID> GetMask()
    {
        return new List<SurfaceID>(this.mask);
    }

    /// <summary>
    /// Filters the raycast hits by surface mask. 
    ///  This will remove any RaycastHit2D structs from the array if the hit collider
    ///  is not a member of this SurfaceMask. Function returns the number of valid hits
    ///  available in the array. This number will be less or equal to the length of the array.
    /// </summary>
    /// <returns>The number of valid hits in the raycast array</returns>
    /// <param name="hits">Raycast array to test</param>
    /// <param name="numHits">Number of valid hits in the input array</param>
    public int FilterRaycastHitsBySurfaceMask(RaycastHit2D[] hits, int numHits)
    {
        // Hits without a SurfaceOverride, or with a null collider, are kept; only overrides whose
        // ID is outside the mask are cleared.
        int numNullifiedHits = 0;

        for (int i = 0; i < numHits; ++i)
        {
            RaycastHit2D hit = hits[i];
            if (hit.collider != null)
            {
                SurfaceOverride surfaceOverride = hit.collider.GetComponent<SurfaceOverride>();

                if (surfaceOverride != null && !this.mask.Contains(surfaceOverride.SurfaceID))
                {
                    // Newly created RaycastHit2D structs compare equal to a default instance,
                    // and will implicitly convert to a boolean false value
                    hits[i] = new RaycastHit2D();
                    ++numNullifiedHits;
                }
            }
        }

        // Now, pack the nullified entries
        // we created at the end of the array, without reordering the array.
        for (int i = 0; i < numHits; ++i)
        {
            // If this value is null
            if (!hits[i])
            {
                // Scans forward to the next kept hit and pulls it down, preserving the relative
                // order of kept hits.
                int j = i;
                while (j < numHits && !hits[j])
                {
                    ++j;
                }

                // No kept hits remain past this point, so the rest of the range is already all
                // cleared entries.
                if (j >= numHits)
                {
                    break;
                }
                else
                {
                    hits[i] = hits[j];
                    hits[j] = new RaycastHit2D();
                }
            }
        }

        // Entries from the returned count up to the old numHits are default structs.
        numHits -= numNullifiedHits;

        return numHits;
    }
}
