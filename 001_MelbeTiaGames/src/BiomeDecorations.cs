using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// A wrapper around a decoration weight per tile so this can be an editor value
/// </summary>
[System.Serializable]
public class BiomeDecorations {
    [SerializeField]
    private List<DecorationsForTile> tileDecorations;

    [SerializeField]
    private DecorationWeights largeDoodads;

    [SerializeField]
    private List<TileBase> tilesForLargeDoodads;

    [SerializeField]
    private int largeDoodadSpawnChance;

    /// <summary>
    /// Gets the large doodads for this biome. Note that this does not live on a per-tile basis.
    /// </summary>
    /// <value>The large doodads.</value>
    public DecorationWeights LargeDoodads {
        get {
            return this.largeDoodads;
        }
    }

    /// <summary>
    /// Gets the tiles for which large doodads can be placed.
    /// </summary>
    /// <value>The tiles for large doodads.</value>
    public List<TileBase> TilesForLargeDoodads {
        get {
            return this.tilesForLargeDoodads;
        }
    }

    public int LargeDoodadSpawnChance {
        get {
            return this.largeDoodadSpawnChance;
        }
    }

    /// <summary>
    /// Returns null when the list is unset or no entry has this tile; callers must handle null.
    /// With duplicate entries for a tile, the first in list order wins.
    /// </summary>
    public DecorationWeights GetDecorationWeightsForTile(TileBase tile) {
        if (this.tileDecorations == null) {
            return null;
        }

        foreach (DecorationsForTile decorationPair in this.tileDecorations) {
            // Compared by reference, so only the exact tile asset matches, not an equal-looking
            // one.
            if (decorationPair.Tile == tile) {
                return decorationPair.WeightedDecorations;
            }
        }

        return null;
    }

    /// <summary>
    /// Pairs one tile with its weighted decorations so the pairing can be edited in the inspector,
    /// where dictionaries are not serialized.
    /// </summary>
    [System.Serializable]
    public class DecorationsForTile {
        [SerializeField]
        private TileBase tile;

        [SerializeField]
        private DecorationWeights weightedDecorations;

        public TileBase Tile {
            get {
                return this.tile;
            }
        }

        public DecorationWeights WeightedDecorations {
            get {
                return this.weightedDecorations;
            }
        }
    }
}
