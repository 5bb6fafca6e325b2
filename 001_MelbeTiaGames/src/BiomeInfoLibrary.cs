using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Finds the BiomeInfo (tiles, borders, music) of a biome.
/// </summary>
public class BiomeInfoLibrary : Singleton<BiomeInfoLibrary>
{
    [SerializeField]
    [Tooltip("The BiomeInfo of each biome.")]
    private List<BiomeInfoForID> biomes = new List<BiomeInfoForID>();

    /// <summary>
    /// The first entry for the biome; null when there is none.
    /// </summary>
    public BiomeInfo GetBiomeInfoForID(BiomeID biomeID)
    {
        foreach (BiomeInfoForID entry in this.biomes)
        {
            if (entry.BiomeID == biomeID)
            {
                return entry.BiomeInfo;
            }
        }

        return null;
    }

    [Serializable]
    private class BiomeInfoForID
    {
        [SerializeField]
        private BiomeID biomeID;

        [SerializeField]
        private BiomeInfo biomeInfo;

        public BiomeID BiomeID
        {
            get { return this.biomeID; }
        }

        public BiomeInfo BiomeInfo
        {
            get { return this.biomeInfo; }
        }
    }
}
