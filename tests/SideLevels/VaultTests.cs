using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.SideLevels
{
    /// <summary>
    /// Job 8: side dungeons, the vault.
    /// </summary>
    public class VaultTests : SideLevelTest<VaultLevelManager>
    {
        /// <summary>
        /// A vault of two doors loaded for variant 3 starts the hero at door 1 (the variants wrap round the
        /// doors) to its own music. Putting the vault's item back on its rack takes it from the hero, gives the
        /// rack's reward after its show and marks vault 3 completed, no other.
        /// </summary>
        [Fact]
        public void VaultStartsAtItsVariantsDoorAndIsCompletedWhenItsItemIsReturned()
        {
            EngineLoop.FrameDeltaTime = 0.1f;
            MusicTrack music = Objects.Asset<MusicTrack>("VaultMusic");
            GunData item = Objects.Asset<GunData>("VaultGun");
            Part reward = Objects.Asset<Part>("VaultPart");
            ItemRackInteractable rack = null;
            this.Load("Vault", 3, 2, vault =>
            {
                GameObject rackObject = Objects.Child(this.Rooms[1].gameObject, "ItemRack", typeof(Node), typeof(SpriteRenderer));
                rackObject.AddComponent<OnOffSwitch>();
                rack = rackObject.AddComponent<ItemRackInteractable>()
                    .Set("interactTrigger", Objects.Add<CircleCollider2D>(rackObject, "InteractTrigger"))
                    .Set("itemRenderer", rackObject.GetComponent<SpriteRenderer>())
                    .Set("rewardToGiveAndTake", item)
                    .Set("rewardToGiveOnReturningItem", reward)
                    .Set("particles", Objects.Add<ParticleSystem>(rackObject, "Particles"))
                    .Set("forceField", Objects.Add<ParticleSystemForceField>(rackObject, "ForceField"));
                vault.Set("defaultHeroStartLocation", GameLevelManager.StartLocation.Door)
                    .SetItems("doorsForVariants", Door(this.Rooms[0], "Door"), Door(this.Rooms[1], "Door"))
                    .SetItems("finishingItemRacks", rack)
                    .Set("vaultMusic", music);
            }, Arena.Hero(hero => Arena.Node(hero.gameObject, NodeID.CenterOfMass)));

            Assert.Same(this.Rooms[1], this.Level.StartingRoom);
            Assert.Same(this.Rooms[1], this.Level.CurrentRoom);
            Assert.True(MusicManager.Instance.IsPlayingTrack(music));
            Inventory inventory = this.Level.LastSpawnedHero.Inventory;
            inventory.AddReward(item);
            this.Level.LastSpawnedHero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(rack);
            EngineLoop.RunFrames(5);
            Assert.False(inventory.HasReward(item));
            Assert.False(Save.IsVaultCompleted(3));

            RunUntil(() => Save.IsVaultCompleted(3), 60);
            Assert.True(inventory.HasReward(reward));
            Assert.False(Save.IsVaultCompleted(1));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
