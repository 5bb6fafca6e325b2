/*
 * Builds a WorldmapMenu prefab whose parts are named RectTransform children, then checks it
 * against a world generated with seed 4242 and saved into the current save game. It checks which
 * parts each display mode shows, what the landing site button asks of the ApplicationManager, and
 * that the worldmap the menu makes goes away once the menu is destroyed. The checks find the parts
 * by the names MenuPrefab gives them.
 */
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.World
{
    /// <summary>
    /// The worldmap menu opened in town, in the economy tests' running town level.
    /// </summary>
    public class WorldmapMenuTests : Economy.EconomyTest
    {
        private static WorldmapMenu MenuPrefab()
        {
            return Objects.Prefab("WorldmapMenu", go =>
            {
                go.AddComponent<RectTransform>();
                // Adds a child named after the part with a RectTransform and the requested
                // component; the test's Find calls depend on these names.
                T Part<T>(string name) where T : Component => Objects.Child(go, name, typeof(RectTransform)).AddComponent<T>();
                go.AddComponent<WorldmapMenu>()
                    .Set("worldmapPrefab", WorldFixture.WorldmapPrefab())
                    .Set("mapContainer", Objects.Child(go, "Map", typeof(RectTransform)).GetComponent<RectTransform>())
                    .Set("townContainer", Objects.Child(go, "Town", typeof(RectTransform)).GetComponent<RectTransform>())
                    .Set("worldmapRenderer", Part<RawImage>("MapImage").gameObject.AddComponent<WorldmapRenderTexture>())
                    .Set("heroIcon", Part<Image>("HeroIcon"))
                    .Set("heroInTownImage", Part<Image>("HeroInTown"))
                    .Set("landingSiteButton", Part<Button>("LandingSite"))
                    .Set("closePrompt", Part<Button>("Close"))
                    .Set("confirmPrompt", Part<Button>("Confirm"));
            }).GetComponent<WorldmapMenu>();
        }

        [Fact]
        public void MenuInTownShowsTheSkyTownAndTheWorldAndItsLandingSiteStartsARun()
        {
            this.Start();
            // Saves the generated world so that the menu and CurrentWorldBlueprint below read the
            // same world.
            WorldFixture.Generator().GenerateAndSaveWorld(4242);
            WorldmapMenu prefab = WorldmapMenuTests.MenuPrefab();

            // Before the tutorial is done only the sky town shows; the hero is marked in town, and the
            // landing site can't be picked from there.
            WorldmapMenu menu = Object.Instantiate(prefab);
            // Reads activeSelf, so a part counts as shown even when a parent is inactive.
            bool Has(string part) => menu.transform.Find(part).gameObject.activeSelf;
            // The tuple order is map, town, hero in town, hero icon and landing site.
            Assert.Equal((false, true, true, false, false), (Has("Map"), Has("Town"), Has("HeroInTown"), Has("HeroIcon"), Has("LandingSite")));
            Assert.False(menu.transform.Find("LandingSite").GetComponent<Button>().interactable);
            WorldBlueprint world = ApplicationManager.Instance.CurrentSaveGameData.CurrentWorldBlueprint;
            RoomBlueprint corner = world.GetRoomBlueprintAtCell(Vector2Int.zero);
            Worldmap map = Object.FindObjectOfType<Worldmap>();
            // The origin cell of the path tilemap must show the corner room's biome and real
            // exits, named as WorldFixture.PathTiles names them.
            Assert.Equal(corner.BiomeID.ToString() + (int)corner.ExitsForReal, map.transform.Find("Paths").GetComponent<Tilemap>().GetTile(Vector3Int.zero).name);
            Assert.NotNull(GameObject.Find("WorldmapRenderCamera"));

            menu.SetDisplayMode(WorldmapMenu.DisplayMode.SelectingLandingZone);
            Assert.Equal((true, false, true), (Has("Confirm"), Has("Close"), menu.transform.Find("LandingSite").GetComponent<Button>().interactable));
            menu.SetDisplayMode(WorldmapMenu.DisplayMode.RevealingMap);
            Assert.False(Has("HeroInTown"));

            // The landing site button sends the hero to the foothills' landing zone.
            menu.transform.Find("LandingSite").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(BiomeID.Foothills, ApplicationManager.Instance.DesiredBiomeID);
            // The desired portal is the interior door of the room at the foothills landing zone's
            // cell.
            Assert.Equal(world.GetRoomBlueprintAtCell(world.GetCellForCategoryInBiome(BiomeID.Foothills, RoomInfo.Category.LandingZone)).DoorBindings.InteriorDoor.PortalID, ApplicationManager.Instance.DesiredPortalID);

            // Closing the menu takes its worldmap away.
            Object.Destroy(menu.gameObject);
            // Unity carries out Object.Destroy at the end of the frame, so a frame must run before
            // the worldmap is gone.
            EngineLoop.RunFrame();
            Assert.Null(Object.FindObjectOfType<Worldmap>());

            // Once the tutorial is done the world shows too.
            ApplicationManager.Instance.CurrentSaveGameData.TutorialProgress.SetBool(SaveGameKeyLibrary.Instance.HasCompletedTutorial, true);
            // A fresh instance reads the tutorial flag when it is set up, so the map shows without
            // reopening the menu above.
            Assert.True(Object.Instantiate(prefab).transform.Find("Map").gameObject.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
