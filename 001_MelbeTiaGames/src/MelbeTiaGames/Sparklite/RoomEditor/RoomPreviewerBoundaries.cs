using BitStrap;
using MelbeTiaGames.Sparklite;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.RoomEditor
{
    public class RoomPreviewerBoundaries : RBMonoBehaviour
    {
        #region Private Classes
        [System.Serializable]
        private class BoundaryForBiome
        {
            [SerializeField]
            private BiomeInfo biome;

            [SerializeField]
            private GameObject boundaryObject;

            public BiomeInfo Biome
            {
                get
                {
                    return this.biome;
                }
            }

            public GameObject BoundaryObject
            {
                get
                {
                    return this.boundaryObject;
                }
            }
        }
        #endregion

        [SerializeField]
        private System.Collections.Generic.List<BoundaryForBiome> boundaryHelpers;

        private BiomeInfo currentBiome;

        public void SetBoundaryActive(bool active)
        {
            // Showing a boundary only turns on the one matching the current biome; hiding turns
            // off every boundary.
            if (active)
            {
                this.RefreshActiveBoundary();
            }
            else
            {
                foreach (BoundaryForBiome boundary in this.boundaryHelpers)
                {
                    // Throws if an entry has no boundary object assigned.
                    boundary.BoundaryObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Sets up and Shows the Prefab GameObject that is used as boundary markers when creating Rooms.
        /// This is different from the BoundaryHelper that is a child of RoomPreviewer because this
        /// boundary always exists, while the RoomPreviewer one is only used when creating Rooms in-editor.
        /// </summary>
        /// <param name="biome"> The specific Biome to show</param>
        public void SetActiveBoundaryForBiome(BiomeInfo biome)
        {
            this.currentBiome = biome;
            this.RefreshActiveBoundary();
        }

        private void RefreshActiveBoundary()
        {
            foreach (BoundaryForBiome boundary in this.boundaryHelpers)
            {
                // Reference comparison: at most the entries for the current biome are shown, and
                // all are hidden while no biome is set.
                boundary.BoundaryObject.SetActive(boundary.Biome == this.currentBiome);
            }
        }
    }
}
