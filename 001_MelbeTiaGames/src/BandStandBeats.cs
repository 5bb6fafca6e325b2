using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The beats on display at the town's band stand: per biome a stand of beat objects showing how
/// many beats were found there, and one drum beat per town beat.
/// </summary>
public class BandStandBeats : RBMonoBehaviour
{
    private const float RevealDuration = 0.5f;

    [SerializeField]
    [Tooltip("The stand of each biome.")]
    private List<BiomeStand> stands = new List<BiomeStand>();

    [SerializeField]
    [Tooltip("The drum beats, indexed by town beat ID minus one.")]
    private GameObject[] drumBeats = new GameObject[0];

    [SerializeField]
    [Tooltip("The idle flourishes of the beats, paused while the band plays.")]
    private Behaviour[] spiceBehaviours = new Behaviour[0];

    /// <summary>
    /// Shows numBeats of the biome's beat objects, picked with rng, and hides the rest; the
    /// complete-set object shows when isSetComplete.
    /// </summary>
    public void SetBeatsActiveForBiome(BiomeID biome, int numBeats, bool isSetComplete, System.Random rng)
    {
        BiomeStand stand = this.stands.Find(s => s.Biome == biome);
        if (stand == null)
        {
            return;
        }

        var hiddenBeats = new List<GameObject>(stand.Beats);
        foreach (GameObject beat in hiddenBeats)
        {
            beat.SetActive(false);
        }

        for (int i = 0; i < numBeats && hiddenBeats.Count > 0; i++)
        {
            int pick = rng.Next(hiddenBeats.Count);
            hiddenBeats[pick].SetActive(true);
            hiddenBeats.RemoveAt(pick);
        }

        if (stand.SetCompleteObject != null)
        {
            stand.SetCompleteObject.SetActive(isSetComplete);
        }
    }

    /// <summary>
    /// Shows or hides a drum beat; shown with animate, it grows in from nothing. Indices out of
    /// range are ignored.
    /// </summary>
    public void SetDrumbBeatVisible(int index, bool visible, bool animate)
    {
        if (index < 0 || index >= this.drumBeats.Length)
        {
            return;
        }

        GameObject drumBeat = this.drumBeats[index];
        drumBeat.SetActive(visible);
        if (visible && animate)
        {
            drumBeat.transform.localScale = Vector3.zero;
            drumBeat.transform.DOScale(Vector3.one, RevealDuration).SetEase(Ease.OutBack);
        }
    }

    public void SetBeatsSpiceEnabled(bool isEnabled)
    {
        foreach (Behaviour spice in this.spiceBehaviours)
        {
            spice.enabled = isEnabled;
        }
    }

    [Serializable]
    private class BiomeStand
    {
        [SerializeField]
        private BiomeID biome;

        [SerializeField]
        private GameObject[] beats = new GameObject[0];

        [SerializeField]
        private GameObject setCompleteObject;

        public BiomeID Biome
        {
            get { return this.biome; }
        }

        public GameObject[] Beats
        {
            get { return this.beats; }
        }

        public GameObject SetCompleteObject
        {
            get { return this.setCompleteObject; }
        }
    }
}
