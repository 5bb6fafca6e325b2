using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Trigger action to call when a new run starts.
///
/// This will set up the SaveGameData properties for a new run
/// and open the connected LoadZone.
/// </summary>
[RequireComponent(typeof(LoadZone))]
[AddComponentMenu("TriggerActions/StartRun")]
public class StartRun : RBMonoBehaviour, ITriggerAction
{
    /// <summary>
    /// Save data is updated and biomes revealed before the LoadZone runs, so the next area loads
    /// with the new run's state.
    /// </summary>
    public void ExecuteAction()
    {
        var currentGameData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        currentGameData.NumRuns += 1;
        currentGameData.ShouldSkipNextWorldGen = false;
        // Death is set as the default ending for the new run, so any other ending has to overwrite
        // it later in the run.
        currentGameData.GameEndScenario = GameEndScenario.Death;

        // This reads CurrentWorldBlueprint, so that blueprint must already exist for this run.
        this.RevealBiomesForPatches();

        var myLoadZone = this.GetExpectedComponent<LoadZone>();
        myLoadZone.ExecuteAction();
    }

    /// <summary>
    /// Executes the event.
    /// </summary>
    /// <param name="touchingCollider">Touching collider.</param> 
    public void HandleTriggerEvent(Collider2D touchingCollider)
    {
        this.ExecuteAction();
    }

    private void RevealBiomesForPatches()
    {
        // If the primary player has no InventoryUser, the map reveal is skipped but the run still
        // starts.
        InventoryUser inventoryUser = Player.Primary.PlayerObject.GetComponent<InventoryUser>();
        if (inventoryUser == null)
        {
            return;
        }

        // Hard-coding the map of patch -> biome for now. It ideally would come from a data source of some kind, but
        // there are only 5 of them and it hasn't change in forever, so seems OK for now.
        var patchBiomeMap = new System.Collections.Generic.Dictionary<GearAttribute.GearEnabledFunctionality, BiomeID>();
        patchBiomeMap.Add(GearAttribute.GearEnabledFunctionality.MapRevealFoothills, BiomeID.Foothills);
        patchBiomeMap.Add(GearAttribute.GearEnabledFunctionality.MapRevealForest, BiomeID.Forest);
        patchBiomeMap.Add(GearAttribute.GearEnabledFunctionality.MapRevealSwamp, BiomeID.Swamp);
        patchBiomeMap.Add(GearAttribute.GearEnabledFunctionality.MapRevealDesert, BiomeID.Desert);
        patchBiomeMap.Add(GearAttribute.GearEnabledFunctionality.MapRevealMountains, BiomeID.Mountains);

        // Each equipped map-reveal patch reveals its own biome, so owning two patches reveals two
        // biomes.
        foreach (var patchBiomePair in patchBiomeMap)
        {
            GearAttribute.GearEnabledFunctionality patch = patchBiomePair.Key;
            BiomeID biomeToReveal = patchBiomePair.Value;

            if (inventoryUser.Inventory.HasGearThatEnablesFunctionality(patch))
            {
                this.RevealBiomeForPatch(biomeToReveal);
            }
        }
    }

    private void RevealBiomeForPatch(BiomeID biomeID)
    {
        SaveGameData data = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        RoomGridBlueprint roomGridBlueprint = data.CurrentWorldBlueprint.GetRoomGridForBiome(biomeID);
        var worldOrigin = data.CurrentWorldBlueprint.GetWorldOriginForBiomeID(biomeID);

        // This walks every cell in the biome's room grid, and world coordinates are the biome
        // origin plus the local cell.
        for (int y = 0; y < roomGridBlueprint.Dimensions.y; y++)
        {
            for (int x = 0; x < roomGridBlueprint.Dimensions.x; x++)
            {
                var localPosInBiome = new Vector2Int(x, y);
                WorldmapCoordinate worldmapCoordinate = new WorldmapCoordinate(0, worldOrigin + localPosInBiome);

                RoomBlueprint roomBlueprint = roomGridBlueprint.GetBlueprintByLocalCoordinate(x, y);
                // Empty cells and rooms from other biomes that share the grid are skipped.
                if (roomBlueprint.Category != RoomInfo.Category.Null && roomBlueprint.BiomeID == biomeID)
                {
                    // Rooms are only marked as known on the map, not as visited.
                    RoomExplorationStatus status = RoomExplorationStatus.KnownButUnseen;
                    data.SetRoomExploredStatus(worldmapCoordinate, status);
                }
            }
        }
    }
}
