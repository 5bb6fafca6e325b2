/*
 * Builds a "Town" scene for the town tests: it takes the economy test's level, keeps its hero,
 * companion and zone, removes that level's manager and puts a TownLevelManager wired to freshly
 * made props in its place. Every prop is made through Thing, which records it in Props by name, so
 * tests can read its active state or a component with On and Prop. Things reuses a recorded prop
 * or makes a new one, which lets upgrades and shelves share objects made earlier. Nested
 * configurations of the manager are made with Serialized.New from the manager type, a field name
 * and name/value pairs.
 */
using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.WorldGen;
using MelbeTiaGames.Tests.Economy;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MelbeTiaGames.Tests.Town
{
    /// <summary>
    /// Base of the town tests: the economy tests' game (singletons, save slot 0, the hero spawned with the saved
    /// inventory) whose "Town" scene holds TownLevelManager as its scene file would: four spawn points, the med bay
    /// upgrade (rubble cleared at level 1, a wing at 2, a backpack rack at 3), the item shop upgrade with one tier of
    /// widget stands, three med bay patch displays, a sparklite socket for each of the med bay and the saloon, two
    /// workbenches, the item shop's keeper, two beat rocks, the band stand and the med bay, opto, twins, jetpack and
    /// monster hunter props.
    /// </summary>
    public abstract class TownTest : EconomyTest
    {
        /// <summary>
        /// Set when the test object is built and handed to the manager below, so tests can compare
        /// against the same quest, dialogue, music and key objects the town uses.
        /// </summary>
        protected readonly TwinExplorersQuest TwinIntro = Objects.Asset<TwinExplorersQuest>("TwinIntro");
        protected readonly DialogueNode OutOfStock = Objects.Asset<SpeechDialogueNode>("OutOfStock");
        protected readonly DialogueNode SoldOut = Objects.Asset<SpeechDialogueNode>("SoldOut");
        protected readonly MusicTrack VictoryMusic = Objects.Asset<MusicTrack>("TownBossVictory");
        protected readonly SaveGameKey SpokenIntro = SaveGameKey.Create("HasSpokenMedBayIntro");
        protected readonly SaveGameKey OptoCinematicPlayed = SaveGameKey.Create("HasPlayedOptoCinematic");

        /// <summary>The town level manager of the scene loaded last.</summary>
        protected TownLevelManager Town { get; private set; }

        /// <summary>The scene's objects by name.</summary>
        protected Dictionary<string, GameObject> Props { get; } = new Dictionary<string, GameObject>();

        /// <summary>Whether the scene's object <paramref name="name"/> is active.</summary>
        protected bool On(string name)
        {
            // Throws KeyNotFoundException for a name no Thing call recorded; activeSelf reads the
            // object's own flag, not whether its parents are active.
            return this.Props[name].activeSelf;
        }

        /// <summary>The component <typeparamref name="T"/> of the scene's object <paramref name="name"/>.</summary>
        protected T Prop<T>(string name)
            where T : Component
        {
            return this.Props[name].GetComponent<T>();
        }

        /// <summary>
        /// The base level is built first, and its hero, companion and zone are read before
        /// DestroyImmediate removes its manager; DestroyImmediate removes it at once, so it is
        /// already gone when TownLevelManager is added to the same object.
        /// </summary>
        protected override GameLevelManager BuildLevel()
        {
            // Cleared so this build's lookups cannot find objects from a previous build.
            this.Props.Clear();
            GameLevelManager game = base.BuildLevel();
            GameObject level = game.gameObject;
            Character hero = game.HeroPrefab;
            Character companion = game.Get<Character>("companionPrefab");
            Zone zone = game.Zone;
            Object.DestroyImmediate(game);

            // Slots 0 and 1 each offer several patches; slot 2 offers only the big patch, for 30.
            ShopLootTable medBayLoot = Objects.Asset<ShopLootTable>("MedBayLoot")
                .SetItems("itemsInSlot0", Item(this.HealthPatch, 10), Item(this.WidePatch, 20))
                .SetItems("itemsInSlot1", Item(this.HealthPatch, 10), Item(this.WidePatch, 20), Item(this.BigPatch, 30))
                .SetItems("itemsInSlot2", Item(this.BigPatch, 30));
            // One sold-out sign prefab is shared by all five shelves: a doodad with a talk
            // interactable triggered by its own box collider.
            Doodad soldOutSign = Objects.Prefab("SoldOutSign", go => go.AddComponent<Doodad>().gameObject.AddComponent<TalkInteractable>().Set("interactTrigger", go.AddComponent<BoxCollider2D>())).GetComponent<Doodad>();
            object medBay = Serialized.New(typeof(TownLevelManager), "medBayConfiguration", "MedBayLootTable", medBayLoot, "MedBayItemDisplays", new List<ShopItemInteractable>
            {
                this.Shelf("MedBayShelf0", soldOutSign), this.Shelf("MedBayShelf1", soldOutSign), this.Shelf("MedBayShelf2", soldOutSign),
            });
            // Arguments run left to right: the first shelf's Thing("ItemShop") makes and records
            // the shop, so the second shelf's Props["ItemShop"] finds it; swapping them would
            // throw KeyNotFoundException.
            object itemShopTier = Serialized.New(typeof(TownLevelManager), "shopItemInteractablesPerTier", "ShopItems", new List<ShopItemInteractable>
            {
                this.Shelf("WidgetStand0", soldOutSign, this.Thing("ItemShop")), this.Shelf("WidgetStand1", soldOutSign, this.Props["ItemShop"]),
            });
            this.Socket("MedBaySocket", TownUpgrade.ID.MedicalBay);
            this.Socket("SaloonSocket", TownUpgrade.ID.Saloon);
            // The interactable's trigger is the box collider added with the object, and each of
            // its three lines marks its own save key when spoken.
            GameObject hawk = this.Thing("Hawk", typeof(Node), typeof(Talker), typeof(BoxCollider2D));
            hawk.AddComponent<UpgradeableBuildingNPCTalkInteractable>().Set("upgradeIDForNPC", TownUpgrade.ID.ItemShop).Set("interactTrigger", hawk.GetComponent<Collider2D>())
                .Set("introDialogueBeforeQuest", Line("HawkBefore")).Set("introDialogueDuringQuest", Line("HawkDuring")).Set("introDialogueAfterQuest", Line("HawkAfter"));

            // The drums are switched off after being handed over; the loop reads back the same
            // array that was just set.
            BandStandBeats bandStand = this.Thing("BandStand").AddComponent<BandStandBeats>().Set("drumBeats", this.Things("Drum0", "Drum1", "Drum2", "Drum3"));
            foreach (GameObject drum in bandStand.Get<GameObject[]>("drumBeats"))
            {
                drum.SetActive(false);
            }

            level.AddComponent<WorldGeneratorTrigger>().Set("crewCard", Objects.Asset<GenericReward>("CrewCard"));
            // Spawn points sit 60 units apart along y 90, from x 60 to 240. The boss victory room
            // is the first room of the zone's first room set. Rock 1 is removed with its beat and
            // rock 3 stays. The med bay starts with Rubble on and MedBay, MedBayWing and
            // BackpackRack off; tier 1 turns MedBay on and Rubble off, and tiers 2 and 3 turn on
            // the wing and the rack. The item shop reuses the recorded ItemShop. The saloon's one
            // tier turns nothing on or off.
            this.Town = level.AddComponent<TownLevelManager>()
                .Set("heroPrefab", hero)
                .Set("companionPrefab", companion)
                .Set("zone", zone)
                .Set("spawnPointOutside", this.Spot("SpawnOutside", 60f))
                .Set("spawnPointMedBay", this.Spot("SpawnMedBay", 120f))
                .Set("spawnPointCrowsNest", this.Spot("SpawnCrowsNest", 180f))
                .Set("spawnPointViaCruz", this.Spot("SpawnViaCruz", 240f))
                .Set("townMusicBossVictory", this.VictoryMusic)
                .Set("townRoomToUseBossVictoryMusic", zone.Get<System.Collections.IList>("roomSets")[0].Get<List<Room>>("rooms")[0])
                .Set("hasSpokenIntroKey", this.SpokenIntro)
                .Set("hasPlayedOptoCinematicKey", this.OptoCinematicPlayed)
                .Set("medBayEncounter", this.Thing("MedBayEncounter").AddComponent<CinematicEncounter>())
                .Set("introToMedBayCinematic", this.Cinematic("IntroToMedBay"))
                .Set("returnToMedBayCinematic", this.Cinematic("ReturnToMedBay"))
                .Set("medTechCinematicInteract", this.Thing("MedTech").AddComponent<CinematicInteractable>())
                .Set("medbayOpto", this.Thing("MedBayOpto"))
                .Set("crowsNestOpto", this.Thing("CrowsNestOpto"))
                .Set("doorToCrowsNest", this.Thing("DoorToCrowsNest", typeof(BoxCollider2D)).AddComponent<Door>().Set("startingState", Door.StartState.Closed).Set("startingLock", 2))
                .Set("optoCinematicTrigger", this.Thing("OptoTrigger", typeof(BoxCollider2D)).AddComponent<MelbeTiaGames.Tools.Trigger>())
                .Set("beatsConcertCinematic", this.Thing("BeatsConcert").AddComponent<BeatsConcertCinematic>())
                .Set("beatsInStands", bandStand)
                .Set("beatsIntroCinematic", this.Thing("BeatsIntro").AddComponent<BeatsIntroCinematic>().Set("bandStand", bandStand)
                    .Set("bandLeader", this.Thing("BandLeader", typeof(Talker)).GetComponent<Talker>()).Set("bandLeaderNode", Line("BandLeaderIntro")))
                .Set("hasPickedUpBeatKey", SaveGameKey.Create("HasPickedUpBeat"))
                .SetItems("beatSources", this.Beat("BeatRock1", 1, true), this.Beat("BeatRock3", 3, false))
                .Set("unlockTownBuildingCinematic", this.Cinematic("UnlockTownBuilding"))
                .Set("objectToEnableWithTwins", this.Thing("Twins"))
                .Set("objectToEnableWhenTwinsExplore", this.Thing("TwinsAway"))
                .Set("jetPackRacerToActivate", this.Thing("JetpackRacer"))
                .Set("monsterHunterContainer", this.Thing("MonsterHunter"))
                .Set("twinIntro", this.TwinIntro)
                .Set("medBayConfiguration", medBay)
                .SetItems("shopItemInteractablesPerTier", itemShopTier)
                .SetItems("inventionWorkbenches", this.Workbench("Workbench0"), this.Workbench("Workbench1"))
                .SetItems(
                    "townUpgrades",
                    this.Upgrade(TownUpgrade.ID.MedicalBay, new[] { "Rubble" }, new[] { "MedBay", "MedBayWing", "BackpackRack" }, ("MedBay", "Rubble"), ("MedBayWing", null), ("BackpackRack", null)),
                    this.Upgrade(TownUpgrade.ID.ItemShop, new string[0], new[] { "ItemShop" }, ("ItemShop", null)),
                    this.Upgrade(TownUpgrade.ID.Saloon, new string[0], new string[0], (null, null)));
            return this.Town;
        }

        /// <summary>
        /// Fills the scene of a level other than the town, which the hero can leave the town for.
        /// </summary>
        protected GameLevelManager BuildOtherLevel()
        {
            // Skips all the town wiring; Props is left as it was, so names from the last town
            // build still resolve.
            return base.BuildLevel();
        }

        /// <summary>
        /// A line that, spoken, marks the save key of its name.
        /// </summary>
        internal static SpeechDialogueNode Line(string name)
        {
            // The string, the talk event and the save key all use the line's name, so a test can
            // find the key a spoken line marks by that name.
            SpeechDialogueNode line = Objects.Asset<SpeechDialogueNode>(name).Set("stringToSpeak", Objects.Asset<GameStringInfo>(name));
            line.TalkEvents.Add(Objects.Asset<SetSaveGameBoolTalkEvent>(name).Set("saveGameKey", SaveGameKey.Create(name)));
            return line;
        }

        /// <summary>
        /// A rock dropping the beat <paramref name="id"/>, removed with its beat when <paramref name="kill"/>.
        /// </summary>
        private object Beat(string name, int id, bool kill)
        {
            // A nested beatSources entry: a LootDropper on its own node object, the beat number, a
            // save key named after the rock, and whether the rock goes when its beat is taken.
            return Serialized.New(typeof(TownLevelManager), "beatSources", "BeatDropper", this.Thing(name, typeof(Node)).AddComponent<LootDropper>(), "BeatID", id, "SaveGameKey", SaveGameKey.Create(name), "KillGameObject", kill);
        }

        private InventionMachineInteractable Workbench(string name)
        {
            GameObject bench = this.Thing(name, typeof(Node), typeof(BoxCollider2D));
            // The bench's interact trigger is the box collider made with it.
            return bench.AddComponent<InventionMachineInteractable>().Set("itemSpriteRenderer", Objects.Add<SpriteRenderer>(bench, "Item")).Set("interactTrigger", bench.GetComponent<Collider2D>());
        }

        private static object Item(Reward reward, int cost)
        {
            // Returned as object so SetItems can take the entries as a list of loot table items.
            return new ShopLootTable.ShopItem { Reward = reward, Cost = cost };
        }

        private GameObject Thing(string name, params System.Type[] components)
        {
            // The object is made at the root; assigning by key replaces any earlier entry of the
            // same name, so later lookups see the newest object.
            GameObject thing = Objects.Child(null, name, components);
            this.Props[name] = thing;
            return thing;
        }

        private Node Spot(string name, float x)
        {
            Node spot = this.Thing(name, typeof(Node)).GetComponent<Node>();
            // World position, so all spawn points share height 90.
            spot.transform.position = new Vector3(x, 90f);
            return spot;
        }

        private CinematicManager Cinematic(string name)
        {
            // Every cinematic made here pans for half a second and holds for half a second.
            return this.Thing(name).AddComponent<UpgradeTownBuildingCinematic>().Set("panDuration", 0.5f).Set("holdDuration", 0.5f);
        }

        private ShopItemInteractable Shelf(string name, Doodad soldOutSign, GameObject building = null)
        {
            GameObject shelf = this.Thing(name, typeof(Node), typeof(Pickup), typeof(BoxCollider2D));
            // A null building moves the shelf to the root; false keeps its local position. The
            // shelf stays recorded under its own name even when parented.
            shelf.transform.SetParent(building?.transform, false);
            return shelf.AddComponent<ShopItemInteractable>().Set("interactTrigger", shelf.GetComponent<Collider2D>()).Set("soldOutSignPrefab", soldOutSign).Set("hidePromptDescription", true)
                .Set("outOfStockDialogueNode", this.OutOfStock).Set("soldOutDialogueNode", this.SoldOut);
        }

        private void Socket(string name, TownUpgrade.ID building)
        {
            this.Thing(name, typeof(Node)).AddComponent<TownBuildingSparkliteInteractable>()
                .Set("buildingToUpgrade", building)
                .Set("unlockPrompt", Objects.Asset<GameStringInfo>("Unlock"))
                .Set("upgradePrompt", Objects.Asset<GameStringInfo>("Upgrade"))
                .Set("notAvailableInDemoPrompt", Objects.Asset<GameStringInfo>("NotInDemo"));
        }

        /// <summary>
        /// A town upgrade whose tiers, each costing 50 sparklite, turn on the first and off the second of the named props.
        /// </summary>
        private object Upgrade(TownUpgrade.ID id, string[] initiallyOn, string[] initiallyOff, params (string On, string Off)[] tiers)
        {
            // Each tier costs 50 sparklite; Things drops null names, so a (null, null) tier turns
            // nothing on or off.
            List<TownUpgrade.Tier> made = new List<TownUpgrade.Tier>();
            foreach ((string on, string off) in tiers)
            {
                made.Add(new TownUpgrade.Tier().Set("cost", new CurrencyAmount(this.Sparklite, 50))
                    .Set("objectsToTurnOnWhenAcquired", this.Things(on)).Set("objectsToTurnOffWhenAcquired", this.Things(off)));
            }

            return new TownUpgrade().Set("id", id).Set("objectsToInitiallyTurnOn", this.Things(initiallyOn))
                .Set("objectsToInitiallyTurnOff", this.Things(initiallyOff)).Set("upgradeTiers", made);
        }

        private GameObject[] Things(params string[] names)
        {
            List<GameObject> things = new List<GameObject>();
            foreach (string name in names)
            {
                if (name != null)
                {
                    // Null names are skipped; a recorded name reuses its object, and any other
                    // name makes and records a new one.
                    things.Add(this.Props.TryGetValue(name, out GameObject thing) ? thing : this.Thing(name));
                }
            }

            return things.ToArray();
        }
    }
}
