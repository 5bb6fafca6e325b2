using System;
using System.Linq;
using System.Reflection;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace MelbeTiaGames.Tests.Tools
{
    /// <summary>
    /// Job 43: Debug menu and cheats: DebugMenu, SparkliteDebug.
    /// </summary>
    public class DebugMenuTests : ToolsTest
    {
        private readonly Quest twinQuest = Objects.Asset<TwinExplorersQuest>("TwinExplorers");
        private readonly Quest racerQuest = Objects.Asset<RacerQuest>("Racer");

        /// <summary>
        /// The debug menu opens on its main menu; a main menu button opens its menu (whose buttons alone
        /// answer then, the first one selected) and the full health cheat heals the hurt hero and closes the
        /// menu.
        /// </summary>
        [Fact]
        public void HeroMenuRefillsHeroHealth()
        {
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            ApplicationManager.Instance.CurrentSaveGameData.SavedHealthPoints.Current = 6;
            DebugMenu menu = this.Open();

            Assert.True(DebugMenuTests.Find(menu, "mainMenuResources").activeSelf);
            Assert.False(DebugMenuTests.Find(menu, "heroMenuResources").activeSelf);
            Assert.Equal("LoadScenes", EventSystem.current.currentSelectedGameObject.name);
            Assert.Equal("Turn Invulnerability ON", DebugMenuTests.Find(menu, "heroMenuResources", "ToggleInvincibility").GetComponentInChildren<Text>(true).text);

            DebugMenuTests.Click(menu, "mainMenuResources", "Hero");
            Assert.True(DebugMenuTests.Find(menu, "heroMenuResources").activeSelf);
            Assert.False(DebugMenuTests.Find(menu, "mainMenuResources", "Misc").GetComponent<Button>().interactable);
            Assert.Equal("ToggleInvincibility", EventSystem.current.currentSelectedGameObject.name);
            DebugMenuTests.Click(menu, "mainMenuResources", "Misc");
            Assert.False(DebugMenuTests.Find(menu, "miscMenuResources").activeSelf);

            Assert.Equal(6, hero.HealthUser.Health.CurrentHealth);
            DebugMenuTests.Click(menu, "heroMenuResources", "FullHealth");
            Assert.Equal(10, hero.HealthUser.Health.CurrentHealth);
            RunUntil(() => menu == null, 120);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The misc menu hides the hero (its sprites and colliders off, out of the player's team) and its
        /// companion's sprites, and shows them again (the lights, off in a lit room, as they were); the HUD
        /// cheat hides the HUD and closes the menu.
        /// </summary>
        [Fact]
        public void MiscMenuHidesHeroAndHud()
        {
            Hero hero = Arena.Level(Arena.Hero(), Arena.Companion()).LastSpawnedHero;
            DebugMenu menu = this.Open();
            DebugMenuTests.Click(menu, "mainMenuResources", "Misc");
            SpriteRenderer[] sprites = hero.GetComponentsInChildren<SpriteRenderer>(true).Concat(hero.Companion.GetComponentsInChildren<SpriteRenderer>(true)).ToArray();
            Collider2D[] colliders = hero.GetComponentsInChildren<Collider2D>(true);
            bool[] shown = sprites.Select(sprite => sprite.enabled).ToArray();

            DebugMenuTests.Click(menu, "miscMenuResources", "HideHero");
            Assert.All(sprites, sprite => Assert.False(sprite.enabled));
            Assert.All(colliders, collider => Assert.False(collider.enabled));
            Assert.Equal(Team.Environment, hero.GetComponent<TeamUser>().Team);
            DebugMenuTests.Click(menu, "miscMenuResources", "ShowHero");
            Assert.Equal(shown, sprites.Select(sprite => sprite.enabled));
            Assert.Contains(true, shown);
            Assert.All(colliders, collider => Assert.True(collider.enabled));
            Assert.Equal(Team.Player, hero.GetComponent<TeamUser>().Team);

            try
            {
                DebugMenuTests.Click(menu, "miscMenuResources", "ToggleHUD");
                Assert.True(SparkliteDebug.IsHUDHidden);
                RunUntil(() => menu == null, 120);
            }
            finally
            {
                SparkliteDebug.IsHUDHidden = false;
            }

            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The world map cheat reveals the world map and is kept in the primary user's stored profile, so a
        /// user signing in later finds it on.
        /// </summary>
        [Fact]
        public void WorldMapCheatIsStoredInProfile()
        {
            Arena.Level(Arena.Hero());
            DebugMenu menu = this.Open();
            DebugMenuTests.Click(menu, "mainMenuResources", "Misc");
            DebugMenuTests.Click(menu, "miscMenuResources", "ToggleWorldMapVisibility");
            Assert.True(SparkliteDebug.IsWorldMapVisible);
            Assert.True(new User(null, false).Profile.GetBool("DEBUG_IsWorldMapVisible", false));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Cancel steps back from a menu to the main menu, and closes the debug menu from there; the currency
        /// cheat gives the hero 1000 scrap and none of the other currencies.
        /// </summary>
        [Fact]
        public void CancelStepsBackAndCurrencyCheatGivesScrap()
        {
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            DebugMenu menu = this.Open();
            DebugMenuTests.Click(menu, "mainMenuResources", "GiveCurrency");
            DebugMenuTests.Press(RewiredConsts.Action.UI_Cancel);
            Assert.False(DebugMenuTests.Find(menu, "giveCurrencyMenuResources").activeSelf);
            Assert.True(DebugMenuTests.Find(menu, "mainMenuResources", "GiveCurrency").GetComponent<Button>().interactable);
            DebugMenuTests.Press(RewiredConsts.Action.UI_Cancel);
            RunUntil(() => menu == null, 120);

            menu = this.Open();
            DebugMenuTests.Click(menu, "mainMenuResources", "GiveCurrency");
            DebugMenuTests.Click(menu, "giveCurrencyMenuResources", "Currencies");
            Assert.Equal(1000, hero.Inventory.GetAmountOfCurrency(ItemLibrary.Instance.Currencies.Scrap));
            Assert.Equal(0, hero.Inventory.GetAmountOfCurrency(ItemLibrary.Instance.Currencies.ShinyPiece));
            RunUntil(() => menu == null, 120);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The quest toggles show which quests the save holds completed; checking one completes its quest
        /// (with the quest's own effect), unchecking it sets it back to not started.
        /// </summary>
        [Fact]
        public void QuestTogglesCompleteAndResetQuests()
        {
            Arena.Level(Arena.Hero());
            ApplicationManager.Instance.CurrentSaveGameData.SetQuestProgress(this.racerQuest, QuestInstance.QuestStatus.Completed);
            DebugMenu menu = this.Open();
            DebugMenuTests.Click(menu, "mainMenuResources", "Quests");
            Toggle twin = DebugMenuTests.Find(menu, "questsMenuResources", "TwinToggle").GetComponent<Toggle>();
            Toggle racer = DebugMenuTests.Find(menu, "questsMenuResources", "RacerToggle").GetComponent<Toggle>();
            Assert.True(racer.isOn);
            Assert.False(twin.isOn);

            twin.isOn = true;
            Assert.Equal(QuestInstance.QuestStatus.Completed, ApplicationManager.Instance.CurrentSaveGameData.GetQuestProgress(this.twinQuest));
            Assert.Equal(2, ApplicationManager.Instance.CurrentSaveGameData.NumDeathsUntilTwinsExplore);
            racer.isOn = false;
            Assert.Equal(QuestInstance.QuestStatus.ActiveNotStarted, ApplicationManager.Instance.CurrentSaveGameData.GetQuestProgress(this.racerQuest));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The digsite button does nothing while the game is in no biome (the menu stays open on its level);
        /// the town button closes the menu and loads the town in place of the level.
        /// </summary>
        [Fact]
        public void LoadSceneButtonsLoadTheirScene()
        {
            Arena.Level(Arena.Hero());
            StartScenes.Register();
            DebugMenu menu = this.Open();
            DebugMenuTests.Click(menu, "mainMenuResources", "LoadScenes");

            DebugMenuTests.Click(menu, "loadScenesMenuResources", "Digsite");
            EngineLoop.RunFrames(60);
            Assert.True(menu != null && menu.Alpha > 0f);
            Assert.True(SceneManager.GetSceneByName("Arena").isLoaded);

            DebugMenuTests.Click(menu, "loadScenesMenuResources", "Town");
            RunUntil(() => SceneManager.GetSceneByName("Town").isLoaded && menu == null);
            Assert.False(SceneManager.GetSceneByName("Arena").isLoaded);
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static GameObject Find(DebugMenu menu, string resources, string item = null)
        {
            object found = menu.Get<object>(resources);
            if (item != null)
            {
                found = found.GetType().GetField(item) != null ? found.Get<object>(item) : found.Get<object>("Buttons").Get<object>(item);
            }

            return found is Component component ? component.gameObject : (GameObject)found.Get<GameObject>("Menu");
        }

        private static void Click(DebugMenu menu, string resources, string button)
        {
            DebugMenuTests.Find(menu, resources, button).GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
            EngineLoop.RunFrame();
        }

        private static void Press(int action)
        {
            Player.Primary.Input.SetButton(action, true);
            EngineLoop.RunFrame();
            Player.Primary.Input.SetButton(action, false);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Shows the debug menu prefab (as its prefab file holds it: the three menu groups, each menu a child
        /// of its group with a labelled button for each of its buttons, the quests menu with a toggle and a
        /// quest for each quest) over the screen for the primary player.
        /// </summary>
        private DebugMenu Open()
        {
            GameObject prefab = Objects.Prefab("DebugMenu", go =>
            {
                go.AddComponent<Canvas>();
                DebugMenu menu = go.AddComponent<DebugMenu>();
                foreach (string group in new[] { "primaryMenuGroup", "secondaryMenuGroup", "tertiaryMenuGroup" })
                {
                    menu.Set(group, Objects.Child(go, group, typeof(RectTransform)));
                }

                foreach (FieldInfo field in typeof(DebugMenu).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.Name.EndsWith("Resources")))
                {
                    string group = field.Name == "mainMenuResources" ? "primaryMenuGroup" : field.Name == "stubUseMeResources" ? "tertiaryMenuGroup" : "secondaryMenuGroup";
                    GameObject menuObject = Objects.Child(menu.Get<GameObject>(group), field.Name, typeof(RectTransform));
                    object resources = Activator.CreateInstance(field.FieldType).Set("Menu", menuObject);
                    FieldInfo buttonsField = field.FieldType.GetField("Buttons");
                    object buttons = buttonsField != null ? Activator.CreateInstance(buttonsField.FieldType) : resources;
                    foreach (FieldInfo item in buttons.GetType().GetFields().Where(f => f.Name != "Menu"))
                    {
                        GameObject itemObject = Objects.Child(menuObject, item.Name, typeof(RectTransform));
                        item.SetValue(buttons, item.FieldType == typeof(Button) ? itemObject.AddComponent<Button>()
                            : item.FieldType == typeof(Toggle) ? itemObject.AddComponent<Toggle>()
                            : item.Name.StartsWith("Racer") ? this.racerQuest
                            : item.Name.StartsWith("Twin") ? this.twinQuest
                            : Objects.Asset<BioLabQuest>(item.Name));
                        Objects.Add<Text>(itemObject, "Label");
                    }

                    menu.Set(field.Name, buttonsField != null ? resources.Set("Buttons", buttons) : resources);
                }
            });
            DebugMenu shown = (DebugMenu)prefab.GetComponent<DebugMenu>().ShowAsOverlay(Player.Primary);
            EngineLoop.RunFrame();
            return shown;
        }
    }
}
