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
    /// Job 10: ad hoc test levels, the performance level and their base.
    /// </summary>
    public class PerformanceAdhocLevelTests : SideLevelTest<PerformanceAdhocLevelManager>
    {
        /// <summary>
        /// In the performance level, P plays the test sound on the hero; S times a million state checks sent to
        /// the hero and logs how long they took.
        /// </summary>
        [Fact]
        public void PerformanceLevelPlaysItsTestSoundOnTheHero()
        {
            SoundEffect sound = Objects.Asset<SoundEffect>("TestSound");
            this.Load("Performance", 0, 1, level => level.Set("testSFX", sound));
            Assert.Null(this.Level.LastSpawnedHero.GetComponentInChildren<SoundInstance>());

            Press(KeyCode.P);
            Assert.Same(sound, this.Level.LastSpawnedHero.GetComponentInChildren<SoundInstance>().SoundEffect);
            System.IO.TextWriter console = System.Console.Out;
            System.IO.StringWriter log = new System.IO.StringWriter();
            System.Console.SetOut(log);
            try
            {
                Press(KeyCode.S);
            }
            finally
            {
                System.Console.SetOut(console);
            }

            Assert.Contains("Time elapsed for [1000000] messages", log.ToString());
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// An ad hoc level is no production level: when its hero dies, the game over brings back the same
        /// scene, not the town, with the hero's saved health refilled.
        /// </summary>
        [Fact]
        public void AdhocLevelReloadsItselfOnGameOver()
        {
            UIDialog gameOver = Objects.Prefab("GameOver", go =>
            {
                go.AddComponent<Canvas>();
                go.AddComponent<CanvasGroup>();
                go.AddComponent<GameOver>()
                    .Set("blackBackground", Objects.Image(go, "Black"))
                    .Set("whiteForeground", Objects.Image(go, "White"))
                    .Set("craneSequence", Objects.Add<InstantGameOverSequence>(go, "Crane"))
                    .Set("foundersSequence", Objects.Add<InstantGameOverSequence>(go, "Founders"));
            }).GetComponent<UIDialog>();
            this.Load("Performance", 0, 1, level => level.Set("gameOverUIDialogPrefab", gameOver), Arena.Hero(h => h.Set("landingFXPrefab", Arena.Fx("Dust"))));
            PerformanceAdhocLevelManager first = this.Level;
            Hero hero = first.LastSpawnedHero;
            hero.HealthUser.Health.TakeDamage(new Damage(Arena.Damage(50f), hero.Root.TopDownPosition));
            Save.SavedHealthPoints.Current = 0;

            RunUntil(() => this.Level != first && this.Level.HasStartedRunning, 1200);
            Assert.Equal("Performance", SceneManager.GetActiveScene().name);
            Assert.False(SceneManager.GetSceneByName("Town").isLoaded);
            Assert.Equal(Save.SavedHealthPoints.Max, Save.SavedHealthPoints.Current);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Presses <paramref name="key"/> for a frame.
        /// </summary>
        internal static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.RunFrame();
            Input.SetKey(key, false);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// A game over sequence without art: it retries as soon as it starts.
        /// </summary>
        internal sealed class InstantGameOverSequence : GameOverSequence
        {
            public override void Prepare()
            {
            }

            public override void StartSequence()
            {
                this.OnFinishedCallback(GameOverInput.Retry);
            }

            protected override void InitializeDerived()
            {
            }
        }
    }
}
