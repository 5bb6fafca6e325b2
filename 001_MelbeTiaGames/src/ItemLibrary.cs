using System;
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Every reward asset of the game, so that code can name them and saves can store them by GUID.
/// </summary>
public class ItemLibrary : Singleton<ItemLibrary>
{
    [SerializeField]
    private CurrencyLibrary currencies = new CurrencyLibrary();

    [SerializeField]
    [EnumKey(typeof(GunID))]
    private GunData.EnumKeyedListGunData guns = new GunData.EnumKeyedListGunData();

    [SerializeField]
    [EnumKey(typeof(GadgetID))]
    private GadgetData.EnumKeyedListGadgetData gadgets = new GadgetData.EnumKeyedListGadgetData();

    [SerializeField]
    [EnumKey(typeof(PartID))]
    private Part.EnumKeyedListPart parts = new Part.EnumKeyedListPart();

    [SerializeField]
    private Gear[] gearDatas = new Gear[0];

    [SerializeField]
    private WidgetData[] widgets = new WidgetData[0];

    [SerializeField]
    private Schematic[] schematics = new Schematic[0];

    [SerializeField]
    private ItemUpgrade[] itemUpgrades = new ItemUpgrade[0];

    [SerializeField]
    [Tooltip("The patch that fills an empty patch board slot (its size is 0 by 0).")]
    private Patch emptyPatch;

    [SerializeField]
    private Patch[] patches = new Patch[0];

    [SerializeField]
    [Tooltip("Rewards found only by GUID: dungeon keys, generic rewards, currency amounts, other guns and gadgets.")]
    private Reward[] otherRewards = new Reward[0];

    /// <summary>
    /// Gets the currencies by name.
    /// </summary>
    public CurrencyLibrary Currencies
    {
        get { return this.currencies; }
    }

    /// <summary>
    /// Gets every gear.
    /// </summary>
    public Gear[] AllGearDatas
    {
        get { return this.gearDatas; }
    }

    /// <summary>
    /// Gets every widget kind.
    /// </summary>
    public WidgetData[] AllWidgets
    {
        get { return this.widgets; }
    }

    /// <summary>
    /// Gets every schematic.
    /// </summary>
    public Schematic[] AllSchematics
    {
        get { return this.schematics; }
    }

    /// <summary>
    /// Gets every item upgrade.
    /// </summary>
    public ItemUpgrade[] AllItemUpgrades
    {
        get { return this.itemUpgrades; }
    }

    /// <summary>
    /// Gets every patch.
    /// </summary>
    public Patch[] AllPatches
    {
        get { return this.patches; }
    }

    /// <summary>
    /// Gets the patch that fills an empty patch board slot.
    /// </summary>
    public Patch EmptyPatch
    {
        get { return this.emptyPatch; }
    }

    private IEnumerable<Reward> AllRewards
    {
        get
        {
            IEnumerable<Reward>[] groups =
            {
                this.currencies?.All, this.guns, this.gadgets, this.parts, this.gearDatas, this.widgets,
                this.schematics, this.itemUpgrades, this.patches, new Reward[] { this.emptyPatch }, this.otherRewards,
            };
            return groups.Where(g => g != null).SelectMany(g => g).Where(r => r != null);
        }
    }

    /// <summary>
    /// Gets the gun named <paramref name="id"/>.
    /// </summary>
    public GunData GetGunData(GunID id)
    {
        return this.guns[id];
    }

    /// <summary>
    /// Gets the gadget named <paramref name="id"/>.
    /// </summary>
    public GadgetData GetGadgetData(GadgetID id)
    {
        return this.gadgets[id];
    }

    /// <summary>
    /// Gets the part named <paramref name="id"/>.
    /// </summary>
    public Part GetPart(PartID id)
    {
        return this.parts[id];
    }

    /// <summary>
    /// Finds the reward saved as <paramref name="guid"/>.
    /// </summary>
    /// <returns>The reward, or null when the GUID is unset, no reward has it or it is not a <typeparamref name="T"/>.</returns>
    public T GetRewardFromGUID<T>(SaveableGUID guid) where T : Reward
    {
        if (!guid.IsSet)
        {
            return null;
        }

        foreach (Reward reward in this.AllRewards)
        {
            if (reward.SaveableGUID == guid)
            {
                return reward as T;
            }
        }

        return null;
    }

    /// <summary>
    /// The currencies by name.
    /// </summary>
    [Serializable]
    public class CurrencyLibrary
    {
        public Currency Scrap;
        public Currency SparkliteChunk;
        public Currency FizzyPiece;
        public Currency GreasyPiece;
        public Currency ShinyPiece;
        public Currency SturdyPiece;
        public Currency WobblyPiece;

        /// <summary>
        /// Gets every currency.
        /// </summary>
        public IEnumerable<Currency> All
        {
            get
            {
                return new[] { this.Scrap, this.SparkliteChunk, this.FizzyPiece, this.GreasyPiece, this.ShinyPiece, this.SturdyPiece, this.WobblyPiece };
            }
        }
    }
}
