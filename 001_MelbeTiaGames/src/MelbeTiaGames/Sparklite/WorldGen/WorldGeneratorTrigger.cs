namespace MelbeTiaGames.Sparklite.WorldGen
{
    using System;
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using Random = UnityEngine.Random;

    /// <summary>
    /// Script that generates the world for the current save game.
    /// </summary>
    public class WorldGeneratorTrigger : RBMonoBehaviour
    {
        // Dedicated Reward that defines the conditions for when the crew card
        // appears in the grid. Loading it in explicitly simplifies our worldgen
        // options without significantly cluttering it.
        [SerializeField]
        private Reward crewCard;

        [SerializeField]
        [Tooltip("Optional reference to a room library to allow generation in editor.")]
        private RoomInfoLibrary roomLibraryOverride;

        [SerializeField]
        private LootDistributor lootDistributorOverride;

        [SerializeField]
        private QuestRequirementDistributor questRequirementDistributorOverride;

        private RoomInfoLibrary RoomLibrary
        {
            get
            {
                if (this.roomLibraryOverride != null)
                {
                    return this.roomLibraryOverride;
                }

                return RoomInfoLibrary.Instance;
            }
        }

        private LootDistributor LootDistributor
        {
            get
            {
                if (this.lootDistributorOverride != null)
                {
                    return this.lootDistributorOverride;
                }

                return LootDistributor.Instance;
            }
        }

        private QuestRequirementDistributor QuestRequirementDistributorOverride
        {
            get
            {
                if (this.questRequirementDistributorOverride != null)
                {
                    return this.questRequirementDistributorOverride;
                }

                return QuestRequirementDistributor.Instance;
            }
        }

        /// <summary>
        /// Seed 0 means pick one at random from -100000 to 99999 (the upper bound is exclusive for
        /// ints), so 0 itself can't be asked for as a fixed seed.
        /// </summary>
        public void GenerateAndSaveWorld(int seed = 0)
        {
            var seedToUse = seed;
            if (seedToUse == 0)
            {
                seedToUse = Random.Range(-100000, 100000);
            }

            var saveGameData = ApplicationManager.Instance.CurrentSaveGameData;

            var newBp = this.GenerateWorld(seedToUse, saveGameData);
            saveGameData.CurrentWorldBlueprint = newBp;
            // The seed actually used is saved, so a random world can be rebuilt.
            saveGameData.LastWorldSeed = seedToUse;
        }

        public WorldBlueprint GenerateWorld(int seed, SaveGameData saveGame)
        {
            var worldGenerator = new WorldGenerator();
            var zoneFitter = new ZoneRoomFitter(this.RoomLibrary);
            // The quest distributor must be set up from the save before generation, because
            // generation reads from it.
            this.QuestRequirementDistributorOverride.InitializeForSaveGameData(saveGame);

            // This should always result in a valid Blueprint. When generation fails,
            // GenerateBlueprint falls back to a known good seed.
            var genOptions = this.CreateWorldGenOptionsForSaveGame(saveGame);
            var blueprint = worldGenerator.GenerateBlueprint(
                seed,
                new BiomeDistributor(),
                new ExitsDistributor(),
                new CategoryDistributor(),
                new CategoryVariantDistributor(saveGame.FurnaceLayouts),
                this.QuestRequirementDistributorOverride,
                zoneFitter,
                this.LootDistributor,
                saveGame.MetaLootTable,
                genOptions);

            return blueprint;
        }

        private WorldGenerator.GenerationOptions CreateWorldGenOptionsForSaveGame(SaveGameData saveGame)
        {
            return new WorldGenerator.GenerationOptions
            {
                // Force the minigame into the foothills while the foothill boss
                // is not yet defeated and the crew card reward hasn't been seen.
                ForceMinigameInFoothills = !saveGame.IsBossDefeatedForBiome(BiomeID.Foothills) && !saveGame.HasSeenReward(this.crewCard),
            };
        }
    }
}
