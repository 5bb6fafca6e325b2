/*
 * Checks that the mine side level, built here with six rooms, doors, a reward chest, a radio
 * trigger and difficulty groups, links the rooms of its save's chosen layout into one route and
 * completes the right furnace when the chest opens. The test furnishes the level through the base
 * class's load callback, then follows its portals pair by pair and drives the hero from the foyer
 * to the reward room. The Portal, Group and ChestPrefab helpers build or look up pieces for it,
 * and ChestPrefab is also used by the minigame tests.
 */
using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using MelbeTiaGames.Tools;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.SideLevels
{
    /// <summary>
    /// Job 8: side dungeons, the mine.
    /// </summary>
    public class MineTests : SideLevelTest<MineLevelManager>
    {
        /// <summary>
        /// A mine loaded for layout 1 (a very easy room 1, then medium room 0 of two medium groups) links the
        /// foyer's exit to the first room's entrance, each room's exit to the next one's entrance and the last
        /// into the reward room, both ways (the hero walks from the foyer into room 1), and turns on its radio
        /// moments. Its chest holds the furnace's reward source while unclaimed, else the fallback loot; opening it
        /// marks the furnace completed.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MineLinksItsLayoutsRoomsAndCompletesTheFurnaceAtTheChest(bool claimed)
        {
            GameObject chestPrefab = ChestPrefab();
            TreasureChest chest = null;
            GameObject radio = null;
            this.Load("Mine", 1, 6, mine =>
            {
                // The save's furnace layouts are set inside the load callback, before the level
                // runs. The second entry is the layout that variant 1 is expected to use.
                Save.FurnaceLayouts.Set("layouts", new List<FurnaceLayoutTable.FurnaceLayout>
                {
                    new FurnaceLayoutTable.FurnaceLayout { RoomSequence = new MineLevelManager.FurnaceRoomSequence(0, 0, 0, 0, 0) },
                    new FurnaceLayoutTable.FurnaceLayout { RoomSequence = new MineLevelManager.FurnaceRoomSequence(1, -1, 0, -1, -1) },
                });
                Save.SetGlobalRewardAcquired(this.FurnaceRewards[1], claimed);
                Room[] rooms = this.Rooms;
                // Doors are mapped as key and door pairs. The foyer has only an exit, and the
                // reward room has only an entrance.
                MapDoors(rooms[0], RoomDoorBindings.RelativeKey.InteriorDoor, Door(rooms[0], "Exit"));
                for (int i = 1; i < 5; i++)
                {
                    MapDoors(rooms[i], RoomDoorBindings.RelativeKey.Ceiling, Door(rooms[i], "Entrance"), RoomDoorBindings.RelativeKey.InteriorDoor, Door(rooms[i], "Exit"));
                }

                MapDoors(rooms[5], RoomDoorBindings.RelativeKey.Ceiling, Door(rooms[5], "Entrance"));
                chest = Object.Instantiate(chestPrefab, rooms[5].transform).GetComponent<TreasureChest>();
                // The radio trigger starts inactive, so the later activeSelf check shows the level
                // switched it on.
                radio = Objects.Child(rooms[0].gameObject, "RadioMoment", typeof(Trigger));
                radio.SetActive(false);
                // Room 4 sits in both the VeryEasy and the Easy groups. Under this layout it is
                // not on the route, so its entrance stays unlinked.
                mine.Set("foyer", rooms[0]).Set("rewardRoom", rooms[5]).Set("rewardChest", chest)
                    .SetItems("radioMomentTriggers", radio.GetComponent<Trigger>())
                    .SetItems(
                        "roomGroups",
                        Group(MineLevelManager.RoomDifficulty.VeryEasy, rooms[4], rooms[1]),
                        Group(MineLevelManager.RoomDifficulty.Medium, rooms[2]),
                        Group(MineLevelManager.RoomDifficulty.Medium, rooms[3]),
                        Group(MineLevelManager.RoomDifficulty.Easy, rooms[4]));
            });

            // The expected route is foyer 0, rooms 1 to 3, then reward room 5. Five entries give
            // four exit-to-entrance pairs, each checked in both directions.
            int[] order = { 0, 1, 2, 3, 5 };
            for (int i = 0; i + 1 < order.Length; i++)
            {
                Portal exit = Portal(this.Rooms[order[i]], "Exit");
                Portal entrance = Portal(this.Rooms[order[i + 1]], "Entrance");
                Assert.Same(entrance, exit.DestinationPortal);
                Assert.Same(exit, entrance.DestinationPortal);
            }

            Assert.Null(Portal(this.Rooms[4], "Entrance").DestinationPortal);
            Assert.True(radio.activeSelf);
            Assert.Equal(claimed ? null : this.FurnaceRewards[1], chest.RewardSourceID);
            Assert.Equal(claimed ? ApplicationManager.Instance.Sparklite50Reward : null, chest.Reward);

            Assert.False(Save.IsFurnaceCompletedThisRun(1));
            // The hero uses the foyer's exit door, so reaching room 1 shows the link works for
            // walking as well as in the portal fields.
            this.Level.LastSpawnedHero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(Portal(this.Rooms[0], "Exit").GetComponent<DoorInteractable>());
            RunUntil(() => this.Level.CurrentRoom == this.Rooms[1], 300);
            // Rooms 2 and 3 are skipped by teleporting the hero straight into the reward room.
            this.MoveHeroTo(5);
            chest.Unlock();
            RunUntil(() => chest.IsOpen, 10);
            Assert.True(Save.IsFurnaceCompletedThisRun(1));
            // Only furnace 1, the one the layout index names, is completed. Furnace 0 stays
            // untouched.
            Assert.False(Save.IsFurnaceCompletedThisRun(0));
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static Portal Portal(Room room, string name)
        {
            return room.transform.Find(name).GetComponent<Portal>();
        }

        private static object Group(MineLevelManager.RoomDifficulty difficulty, params Room[] rooms)
        {
            // Builds one element of MineLevelManager's serialized roomGroups list by field name.
            // It is returned as object for SetItems.
            return Serialized.New(typeof(MineLevelManager), "roomGroups", "difficulty", difficulty, "rooms", new List<Room>(rooms));
        }

        internal static GameObject ChestPrefab()
        {
            // The chest has no interact trigger. Callers that need the hero to use it add an
            // InteractTrigger collider themselves, as the minigame test does.
            return Objects.Prefab("Chest", chest =>
            {
                chest.AddComponent<Node>();
                GameObject item = Objects.Child(chest, "Item", typeof(Node));
                Objects.Add<SpriteRenderer>(item, "Sprite");
                chest.AddComponent<LootDropper>();
                chest.AddComponent<TreasureChest>().Set("itemNode", item.GetComponent<Node>());
                chest.AddComponent<TreasureChestInteractable>();
            });
        }
    }
}
