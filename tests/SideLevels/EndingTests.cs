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

        /// <summary>
        /// A demo exit door set to force the exit leads to the "EndDemo" scene outside demo mode too.
        /// </summary>
        [Fact]
        public void ForcedDemoExitDoorLeadsToTheEndOfTheDemo()
        {
            DoorInteractable exit = null;
            this.Load("Digsite", 0, 1, level =>
            {
                exit = Door(this.Rooms[0], "ExitDoor", 300f);
                exit.gameObject.AddComponent<DemoExitPortal>().Set("forceDemoExit", true);
            });

            Assert.Null(exit.GetComponent<PortalToPortal>());
            Assert.Equal("EndDemo", exit.GetComponent<PortalToScene>().SceneToLoad);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    /// <summary>
    /// Job 11: the credits.
    /// </summary>
    public class CreditsTests : SideLevelTest<GameLevelManager>
    {
        /// <summary>
        /// The credits scene, where the hero runs around: its credits scroll from top to bottom (twice as fast
        /// when asked), then the thanks show and hide, the screen fades out while the hero cheers and the title
        /// loads. Without a hero the title loads with no fade.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CreditsScrollThenThankThePlayerAndGoToTheTitle(bool hero)
        {
            EngineLoop.FrameDeltaTime = 0.1f;
            bool title = false;
            Objects.RegisterScene("Title", () => title = true);
            CreditsDialog credits = null;
            UIWidget thanks = null;
            ScrollRect scroll = null;
            this.Load("Credits", 0, 1, level =>
            {
                GameObject canvas = Objects.Child(null, "CreditsCanvas", typeof(Canvas));
                scroll = Objects.Add<ScrollRect>(canvas, "CreditsScroll");
                thanks = Objects.Add<UIWidget>(canvas, "ThanksForPlaying");
                credits = canvas.AddComponent<CreditsDialog>().Set("totalTimeForCredits", 10f).Set("creditsScrollPanel", scroll).Set("thanksForPlayingShowable", thanks);
            });

            if (!hero)
            {
                Player.Primary.PlayerObject = null;
            }

            scroll.verticalNormalizedPosition = 0.3f;
            credits.Show();
            credits.SetTimeScale(2f);
            Assert.Equal(1f, scroll.verticalNormalizedPosition);
            Assert.False(thanks.gameObject.activeSelf);
            EngineLoop.RunFrames(30);
            Assert.InRange(scroll.verticalNormalizedPosition, 0.4f, 0.6f);

            RunUntil(() => thanks.gameObject.activeSelf, 40);
            Assert.True(scroll.verticalNormalizedPosition <= 0f);
            EngineLoop.RunFrames(20);
            Assert.True(thanks.IsShown);
            RunUntil(() => title && SceneManager.GetActiveScene().name == "Title", 200);
            Assert.Equal(hero ? 1f : 0f, GearFade.Instance.Coverage);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    /// <summary>
    /// Job 11: the thanks for playing at the end of the demo.
    /// </summary>
    public class ThanksForPlayingTests : SideLevelTest<GameLevelManager>
    {
        /// <summary>
        /// The "EndDemo" scene's dialog fades its black background in, then types its thanks a character at a
        /// time with a click each, the hero picture cheers to a chime, and the title loads five seconds later.
        /// </summary>
        [Fact]
        public void ThanksForPlayingTypesItsThanksCheersAndGoesToTheTitle()
        {
            EngineLoop.FrameDeltaTime = 0.1f;
            bool title = false;
            Objects.RegisterScene("Title", () => title = true);
            ThanksForPlayingDialog dialog = null;
            TMPro.TextMeshProUGUI text = null;
            Animator hero = null;
            SoundEffect chime = Objects.Asset<SoundEffect>("Chime");
            SoundEffect click = Objects.Asset<SoundEffect>("TextChar");
            Objects.RegisterScene("EndDemo", () =>
            {
                GameObject canvas = Objects.Child(null, "ThanksCanvas", typeof(Canvas), typeof(CanvasGroup));
                GameObject textObject = Objects.Child(canvas, "Thanks", typeof(TMPro.TextMeshProUGUI), typeof(UIWidget), typeof(MelbeTiaGames.Tools.TextTyper.TextTyper));
                text = textObject.GetComponent<TMPro.TextMeshProUGUI>();
                text.text = "Thanks!";
                textObject.SetActive(false);
                LoadingIcon icon = Objects.Child(canvas, "HeroCheer", typeof(Animator), typeof(SpriteRenderer)).AddComponent<LoadingIcon>()
                    .Set("animTemplate", Arena.Anims((Hero.AnimID.EmoteCheerStart, 0.48f, false), (Hero.AnimID.EmoteCheerLoop, 1f, true)))
                    .Set("animToPlay", (EnumerationEntry)Hero.AnimID.EmoteCheerStart);
                hero = icon.GetComponent<Animator>();
                dialog = canvas.AddComponent<ThanksForPlayingDialog>()
                    .Set("particlesBlast", Objects.Child(canvas, "Particles", typeof(ParticleSystem)))
                    .Set("textCharSFX", click)
                    .Set("chimeSFX", chime)
                    .Set("backgroundAlphaGroup", Objects.Add<CanvasGroup>(canvas, "Background"))
                    .Set("textAlphaGroup", Objects.Add<CanvasGroup>(canvas, "TextGroup"))
                    .Set("heroSpriteRenderer", Objects.Add<SpriteRenderer>(canvas, "HeroSprite"));
            });
            this.LoadSingletons();
            SceneLoader.LoadScene("EndDemo", null, false);
            RunUntil(() => dialog != null && SceneManager.GetActiveScene().name == "EndDemo", 100);

            RunUntil(() => dialog.Get<CanvasGroup>("backgroundAlphaGroup").alpha >= 1f, 20);
            Assert.False(text.gameObject.activeSelf);
            RunUntil(() => text.gameObject.activeSelf && text.text == "Th", 20);
            Assert.Contains(Object.FindObjectsOfType<SoundInstance>(), s => s.SoundEffect == click);
            RunUntil(() => text.text == "Thanks!", 30);
            Assert.Equal(1f, dialog.Get<CanvasGroup>("textAlphaGroup").alpha);
            RunUntil(() => hero.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("EmoteCheerLoop"), 20);
            Assert.Contains(Object.FindObjectsOfType<SoundInstance>(), s => s.SoundEffect == chime);
            EngineLoop.RunFrames(45);
            Assert.False(title);
            RunUntil(() => title && SceneManager.GetActiveScene().name == "Title", 100);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    /// <summary>
    /// Job 11: the end cinematic at the Sparklite core.
    /// </summary>
    public class CoreEndCinematicTests : SideLevelTest<GameLevelManager>
    {
        /// <summary>
        /// The core's end cinematic, for a player who has watched it before: the hero faces the core, the seal
        /// fires its beam up after a second and at three seconds the hero's health is refilled and the town (or
        /// the baron's dig site, where the cinematic leads there) loads.
        /// </summary>
        [Theory]
        [InlineData(false, "Town")]
        [InlineData(true, "DigsiteBaron")]
        public void CoreEndCinematicRefillsHealthAndLeavesForItsNextScene(bool toBaron, string next)
        {
            EngineLoop.FrameDeltaTime = 0.1f;
            bool loaded = false;
            Objects.RegisterScene(next, () => loaded = true);
            SaveGameKey watched = SaveGameKey.Create("HasWatchedCoreEnd");
            SparkliteCoreEndCinematic cinematic = null;
            GameObject laser = null;
            this.Load("SparkliteCore", 0, 1, level =>
            {
                GameObject room = this.Rooms[0].gameObject;
                GameObject seal = Objects.Child(room, "Seal", typeof(Node), typeof(Animator));
                seal.AddComponent<BiomeAnimTemplateSet>().SetItems("animTemplates", Serialized.New(typeof(BiomeAnimTemplateSet), "animTemplates", "AnimTemplate", Arena.Anims()));
                seal.transform.position = new Vector3(240f, 135f, 0f);
                laser = Objects.Child(seal, "Laser", typeof(Node), typeof(LineRenderer));
                VaultSealLaserFX beam = laser.AddComponent<VaultSealLaserFX>().Set("laserTarget", Arena.Node(laser, NodeID.Attach0));
                cinematic = Objects.Add<SparkliteCoreEndCinematic>(room, "CoreEndCinematic")
                    .Set("coreAndHeroCameraTarget", Objects.Child(room, "CoreAndHeroTarget").transform)
                    .Set("coreCameraTarget", Objects.Child(room, "CoreTarget").transform)
                    .Set("sealTransform", seal.transform)
                    .Set("coreSealFX", seal.AddComponent<VaultSeal>().Set("laser", beam))
                    .Set("coreBeamSFX", Objects.Asset<SoundEffect>("CoreBeam"))
                    .Set("coreFoundersLoopSFX", Objects.Asset<SoundEffect>("FoundersLoop"))
                    .Set("goToBaronFightOnComplete", toBaron)
                    .Set("hasWatchedSequenceKey", watched);
            });
            Save.GenericProgression.SetBool(watched, true);
            Save.SavedHealthPoints.Current = 3;
            Assert.False(laser.activeSelf);

            cinematic.SetupCinematicForBiome(BiomeID.Mountains);
            cinematic.StartCinematic();
            EngineLoop.RunFrames(15);
            Assert.True(laser.activeSelf);
            Assert.Equal(Vector2.down, this.Level.LastSpawnedHero.WantsTo.FaceDirection);
            Assert.Equal(3, Save.SavedHealthPoints.Current);

            RunUntil(() => loaded && SceneManager.GetActiveScene().name == next, 200);
            Assert.Equal(Save.SavedHealthPoints.Max, Save.SavedHealthPoints.Current);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
