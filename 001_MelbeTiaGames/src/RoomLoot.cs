/// <summary>
/// The loot world generation gave one room: what its droppers drop by kind, and the beat it
/// hides, if any.
/// </summary>
public class RoomLoot
{
    public LootInfo SmallChestLoot { get; set; }

    /// <summary>
    /// Loot for shakers and other loot doodads.
    /// </summary>
    public LootInfo DoodadLootFallback { get; set; }

    /// <summary>
    /// Loot for enemies and enemy spawners.
    /// </summary>
    public LootInfo EnemySpawnerLootFallback { get; set; }

    /// <summary>
    /// The loot that drops the beat.
    /// </summary>
    public LootInfo BeatInfo { get; set; }

    /// <summary>
    /// The beat's ID in the BeatsTable; 0 when the room holds no beat.
    /// </summary>
    public int BeatID { get; set; }

    /// <summary>
    /// Seeds the choice of the dropper that gets the beat.
    /// </summary>
    public int BeatSeed { get; set; }

    public bool HasBeat
    {
        get { return this.BeatID > 0; }
    }

    /// <summary>
    /// The loot for droppers of the key; null for big chests, which keep their own loot.
    /// </summary>
    public LootInfo GetLootForKey(LootDropper.DynamicLootKey lootKey)
    {
        switch (lootKey)
        {
            case LootDropper.DynamicLootKey.SmallChest:
                return this.SmallChestLoot;
            case LootDropper.DynamicLootKey.Shaker:
            case LootDropper.DynamicLootKey.Tier1:
                return this.DoodadLootFallback;
            case LootDropper.DynamicLootKey._o_EnemySpawner:
            case LootDropper.DynamicLootKey.Enemy:
                return this.EnemySpawnerLootFallback;
            default:
                return null;
        }
    }
}
