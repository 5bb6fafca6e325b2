/*
 * Chooses the animation template for the root world object by biome: SetBiome looks the biome up
 * in a serialized list and assigns the match to the root's CurrentAnimTemplate, and LateInitialize
 * falls back to the serialized starting biome only if nothing called SetBiome first.
 */
using UnityEngine;
using System.Collections.Generic;

public class BiomeAnimTemplateSet : RBMonoBehaviour
{
    [System.Serializable]
    private class AnimTemplateForBiome
    {
        public BiomeID Biome;
        public AnimTemplate AnimTemplate;
    }

    /// <summary>
    /// Starts with one entry per listed biome, each with a null template to be filled in the
    /// inspector.
    /// </summary>
    [SerializeField]
    private List<AnimTemplateForBiome> animTemplates = new List<AnimTemplateForBiome>()
    {
        new AnimTemplateForBiome() { Biome = BiomeID.Foothills, AnimTemplate = null },
        new AnimTemplateForBiome() { Biome = BiomeID.Forest, AnimTemplate = null },
        new AnimTemplateForBiome() { Biome = BiomeID.Swamp, AnimTemplate = null },
        new AnimTemplateForBiome() { Biome = BiomeID.Desert, AnimTemplate = null },
        new AnimTemplateForBiome() { Biome = BiomeID.Mountains, AnimTemplate = null }
    };
    
    [SerializeField]
    private BiomeID startingBiome;

    private WorldObject parentWorldObject;
    /// <summary>
    /// Resolved through GetRootWorldObject on first use and then cached for as long as the cached
    /// value is non-null.
    /// </summary>
    private WorldObject ParentWorldObject
    {
        get
        {
            if (this.parentWorldObject == null)
            {
                this.parentWorldObject = this.gameObject.GetRootWorldObject();
            }

            return this.parentWorldObject;
        }
    }

    private bool hasBeenAssigned = false;

    public void SetBiome(BiomeID biome)
    {
        AnimTemplate biomeSprite = null;
        // The scan does not stop at a match, so with duplicate biome entries the last one wins;
        // with no match the template assigned is null.
        foreach (AnimTemplateForBiome animTemplateForBiome in this.animTemplates)
        {
            if (animTemplateForBiome.Biome == biome)
            {
                biomeSprite = animTemplateForBiome.AnimTemplate;
            }
        }

        this.ParentWorldObject.CurrentAnimTemplate = biomeSprite;
        this.hasBeenAssigned = true;
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        if (!this.hasBeenAssigned)
        {
            SetBiome(this.startingBiome);
        }
    }
}
