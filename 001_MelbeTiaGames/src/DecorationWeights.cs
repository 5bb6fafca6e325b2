using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Class for assigning weights to random decorations
/// </summary>
[System.Serializable]
public class DecorationWeights
{
    // List of Serializeable values
    [SerializeField]
    private List<WeightedDecoration> weightedDecorations;

    /// <summary>
    /// Gets the random decoration with a random seed.
    /// </summary>
    /// <returns>The decoration for a given seed.</returns>
    /// <param name="seed">Seed.</param>
    public GameObject GetDecorationForSeed(int seed)
    {
        // Missing list gives no decoration. An empty list, or total weight 0, also returns null
        // below.
        if (this.weightedDecorations == null)
        {
            return null;
        }

        var listOfDecorationsAccordingToWeights = new List<GameObject>();
        foreach (var weightedDecoration in this.weightedDecorations)
        {
            // Each decoration is repeated Weight times, so weights 3 and 1 give a 75%/25% split.
            // Zero or negative weights add nothing.
            for (int i = 0; i < weightedDecoration.Weight; i++)
            {
                listOfDecorationsAccordingToWeights.Add(weightedDecoration.Decoration);
            }
        }

        // Reseeding Unity's global Random makes the same seed always pick the same decoration, and
        // it also resets the sequence seen by other Random users.
        Random.InitState(seed);
        if (listOfDecorationsAccordingToWeights.Count > 0)
        {
            return listOfDecorationsAccordingToWeights.GetRandomElement();
        }

        return null;
    }

    /// <summary>
    /// Structure where a decoration is chosen at random at runtime
    /// a weighted value is applied to the possible outcomes
    /// </summary>
    [System.Serializable]
    private class WeightedDecoration
    {
        // Serializable values
        [SerializeField]
        private int weight;

        [SerializeField]
        private GameObject decoration;

        /// <summary>
        /// Gets the weight.
        /// </summary>
        /// <value>The weight.</value>
        public int Weight { get { return this.weight; } }

        /// <summary>
        /// Gets the decoration.
        /// </summary>
        /// <value>The decoration.</value>
        public GameObject Decoration { get { return this.decoration; } }
    }
}
