/*
 * Describes a weighted set of loot collections and turns one of them into flying pickups. DropLoot
 * picks a collection by weight and asks it for a randomized list of pickups. That list holds scrap
 * made into change by LootBanker, one energy pickup per energy unit, and independently rolled
 * pieces. Their projectile prefabs go to a newly spawned PickupProjectileSpawner that throws them
 * out in a random radial pattern.
 */
using System.Collections.Generic;
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// This is an aggregation of currencies that will be dropped as loot, attached to pickup projectiles
/// for an enemy that is defeated.
/// </summary>
public class LootInfo : ScriptableObject
{
    [SerializeField]
    private FX lootHintFX;

    [SerializeField]
    private List<LootCollection> loots;

    [System.Serializable]
    public class LootCollection
    {
        [SerializeField, Range(1, 20), Tooltip("The amount of weight this has when randomly picking among items in a LootCollection.")]
        private int weight = 1;

        [SerializeField, Tooltip("The possible amount of scrap that can drop from this collection.")]
        private IntBounds scrapAmount;

        [SerializeField, Tooltip("Reference to the Energy's PickupInfo object. This may someday get managed by some sort of banker object,"
            + "that gives you change for a specified value.")]
        private EnergyPickupInfo energyPickup;

        [SerializeField, Tooltip("The possible amount of energy that can drop from this collection.")]
        private IntBounds energyAmount;

        [SerializeField, Tooltip("The pieces to drop in this loot collection.")]
        private List<PickupWithPercentChance> pieces;

        public int Weight
        {
            get
            {
                // Weights below 1 count as 1, so every collection stays in the draw.
                if (this.weight < 1)
                {
                    return 1;
                }
                else
                {
                    return this.weight;
                }
            }
        }

        [System.Serializable]
        public class PickupWithPercentChance
        {
            public int PercentChanceToDrop;

            public PickupInfo Pickup;
        }

        public List<PickupInfo> RandomizePickups()
        {
            int scrapToDrop = this.scrapAmount.GetRandomValueWithinBounds();
            int energyToDrop = this.energyAmount.GetRandomValueWithinBounds();
            List<PickupInfo> pickupsToDrop = new List<PickupInfo>(scrapToDrop + energyToDrop);

            // MakeChange breaks the amount down greedily from the largest currency: with
            // currencies worth 10, 5 and 1, 27 scrap becomes five pickups worth 10, 10, 5, 1 and
            // 1.
            List<CurrencyPickupInfo> scrapToDropList = LootBanker.Instance.MakeChange(scrapToDrop);

            pickupsToDrop.AddRange(scrapToDropList);

            // Loop over and get energy pickups
            for (int i = 0; i < energyToDrop; ++i)
            {
                pickupsToDrop.Add(this.energyPickup);
            }

            // Build a list of pickups to drop, then drop it
            foreach (var piece in this.pieces)
            {
                // Check if we drop the piece regardless
                if (RandomUtilities.RandomChance(piece.PercentChanceToDrop))
                {
                    // Each piece is rolled on its own, so any number of them, including none or
                    // all, can drop.
                    pickupsToDrop.Add(piece.Pickup);
                }
            }

            return pickupsToDrop;
        }
    }

    public FX LootHintFX
    {
        get
        {
            return this.lootHintFX;
        }
    }

    public static void DropLoot(LootInfo lootInfo, Node source, GameObject originator, FloatBounds speedXY = null, FloatBounds speedZ = null)
    {
        if (lootInfo == null)
        {
            return;
        }

        // Default launch speeds are 10 to 20 on XY and 100 to 150 on Z.
        if (speedXY == null)
        {
            speedXY = new FloatBounds(10f, 20f);
        }

        if (speedZ == null)
        {
            speedZ = new FloatBounds(100f, 150f);
        }

        // Spawn the spawner for pickups.
        PickupProjectileSpawner pickupSpawner = PatternSpawner<Projectile>.SpawnOn<PickupProjectileSpawner>(source.transform, DamageOwner.None);
        pickupSpawner.Origiator = originator;
        pickupSpawner.RotationSpeedMinMax = new FloatBounds(180f, 360f);
        pickupSpawner.SpeedXYMinMax = speedXY;
        pickupSpawner.SpeedZMinMax = speedZ;
        // The spawner's headings come from the shared RandomRadial heading pattern.
        pickupSpawner.ShotPattern = ApplicationManager.Instance.HeadingPatterns.RandomRadial;

        // Grab a list of pickups.
        List<PickupInfo> drops = lootInfo.GetRandomLootCollection().RandomizePickups();

        // Projectiles come from a pooled list that is returned at the end; ToArray copies it
        // first, so the spawner never holds the pooled list.
        List<Projectile> projs = ListPool.Allocate<Projectile>();
        foreach (PickupInfo dropped in drops)
        {
            if (dropped.ProjPrefab == null)
            {
                string.Format("Can't drop pickup {0} because no Projectile prefab is specified in pickup.", dropped);
            }
            else
            {
                projs.Add((Projectile)dropped.ProjPrefab);
            }
        }

        // Pickup infos and ammo are handed over before StartSpawning so the spawner has both when
        // it begins.
        pickupSpawner.PickupInfosToAttach = drops.ToArray();
        pickupSpawner.AssignAmmo(projs.ToArray());
        pickupSpawner.StartSpawning();

        ListPool.Free(projs);
    }

    public LootCollection GetRandomLootCollection()
    {
        // Each collection is added Weight times, so a uniform pick becomes weighted: weights 3 and
        // 1 give a four-entry list and a 3 in 4 chance for the first collection.
        List<LootCollection> weightedPicks = ListPool.Allocate<LootCollection>();
        foreach (var entry in this.loots)
        {
            for (int i = 0; i < entry.Weight; ++i)
            {
                weightedPicks.Add(entry);
            }
        }

        LootCollection chosenLootCollection = null;
        // With no collections the list is empty and null is returned.
        if (weightedPicks.Count > 0)
        {
            chosenLootCollection = weightedPicks.GetRandomElement<LootCollection>();
        }
        else
        {
            chosenLootCollection = null;
        }

        ListPool.Free(weightedPicks);
        return chosenLootCollection;
    }
}
