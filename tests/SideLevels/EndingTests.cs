using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.SideLevels
{
    /// <summary>
    /// Job 11: the demo's exit and its demo-only objects.
    /// </summary>
    public class DemoExitTests : SideLevelTest<GameLevelManager>
    {
        public override void Dispose()
        {
            ApplicationManager.IsInDemoMode = false;
            base.Dispose();
        }

        /// <summary>
        /// In demo mode, a level's demo objects show and its demo exit door leads to the "EndDemo" scene instead of
        /// its linked door: the hero walking through it gets there. Outside demo mode the objects hide and the
        /// door keeps its link.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DemoExitDoorLeadsToTheEndOfTheDemoOnlyInDemoMode(bool demo)
        {
            ApplicationManager.IsInDemoMode = demo;
            bool ended = false;
            Objects.RegisterScene("EndDemo", () => ended = true);
            DoorInteractable exit = null;
            GameObject demoObject = null;
            this.Load("Digsite", 0, 1, level =>
            {
                exit = Door(this.Rooms[0], "ExitDoor", 300f);
                exit.gameObject.AddComponent<DemoExitPortal>();
                exit.GetComponent<PortalToPortal>().DestinationPortal = Door(this.Rooms[0], "OtherDoor", 100f).GetComponent<Portal>();
                GameObject group = Objects.Child(this.Rooms[0].gameObject, "DemoGroup", typeof(DemoWOGroup));
                demoObject = Objects.Child(group, "DemoSign", typeof(Node), typeof(WorldObject));
            });

            Assert.Equal(demo, demoObject.activeSelf);
            Assert.Equal(demo, exit.GetComponent<PortalToPortal>() == null);
            PortalToScene toScene = exit.GetComponent<PortalToScene>();
            Assert.Equal(demo, toScene != null);
            if (demo)
            {
                Assert.Equal("EndDemo", toScene.SceneToLoad);
                Assert.Same(exit.transform.Find("Snap").GetComponent<Node>(), toScene.EntrySnapPoint);
                this.Level.LastSpawnedHero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(exit);
                RunUntil(() => ended && SceneManager.GetActiveScene().name == "EndDemo", 600);
            }

            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
