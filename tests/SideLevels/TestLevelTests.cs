using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.SideLevels
{
    /// <summary>
    /// Job 10: ad hoc test levels, Seldador's level.
    /// </summary>
    public class SeldadorAdhocLevelTests : SideLevelTest<SeldadorAdhocLevelManager>
    {
        /// <summary>
        /// Seldador's level makes the hero invincible once it runs: a lethal hit leaves him standing. P plays the
        /// test sound on him.
        /// </summary>
        [Fact]
        public void SeldadorLevelKeepsTheHeroAliveAndPlaysItsTestSound()
        {
            SoundEffect sound = Objects.Asset<SoundEffect>("TestSound");
            this.Load("Seldador", 0, 1, level => level.Set("testSFX", sound), Arena.Hero(h => h.Set("landingFXPrefab", Arena.Fx("Dust"))));
            Hero hero = this.Level.LastSpawnedHero;
            hero.HealthUser.Health.TakeDamage(new Damage(Arena.Damage(50f), hero.Root.TopDownPosition));
            EngineLoop.RunFrames(30);
            Assert.False(hero.HealthUser.Health.IsDead);
            Assert.Equal("Running", this.Level.StateMachineInstance.CurrentStateName.Substring(this.Level.StateMachineInstance.CurrentStateName.LastIndexOf('+') + 1));

            PerformanceAdhocLevelTests.Press(KeyCode.P);
            Assert.Same(sound, hero.GetComponentInChildren<SoundInstance>().SoundEffect);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }

    /// <summary>
    /// Job 10: ad hoc test levels, the trajectory level.
    /// </summary>
    public class TrajectoryAdhocLevelTests : SideLevelTest<TrajectoryAdhocLevelManager>
    {
        /// <summary>
        /// In the trajectory level, key 2 picks the second shot test and space fires a shot from its origin, launched
        /// along the high arc the level's mode computes toward the test's destination: it rises and lands again.
        /// A shot whose arc cannot be had (too slow to reach) stays where it was spawned.
        /// </summary>
        [Theory]
        [InlineData(1, 60, true)]
        [InlineData(2, 60, true)]
        [InlineData(0, 20, false)]
        public void TrajectoryLevelLaunchesTheChosenTestsShotAlongItsArc(int mode, int value, bool valid)
        {
            WorldObject shotPrefab = Objects.Prefab("Shot", go =>
            {
                go.AddComponent<Node>();
                Arena.Controller<BipedController2D>(go);
                go.AddComponent<WorldObject>();
            }).GetComponent<WorldObject>();
            Node[] nodes = new Node[4];
            this.Load("Trajectory", 0, 1, level =>
            {
                for (int i = 0; i < 4; i++)
                {
                    nodes[i] = Objects.Add<Node>(this.Rooms[0].gameObject, "Node" + i);
                    nodes[i].transform.position = new Vector3(100f + (200f * (i % 2)), 50f + (100f * (i / 2)), 0f);
                }

                level.Set("shotPrefab", shotPrefab).Set("shotMode", mode).Set("shotSpeed", value).Set("shotAngle", value).Set("shotHeight", value)
                    .SetItems(
                        "shotTests",
                        Serialized.New(typeof(TrajectoryAdhocLevelManager), "shotTests", "Origin", nodes[0], "Destination", nodes[1]),
                        Serialized.New(typeof(TrajectoryAdhocLevelManager), "shotTests", "Origin", nodes[2], "Destination", nodes[3]));
            });

            PerformanceAdhocLevelTests.Press(KeyCode.Alpha2);
            Input.SetKey(KeyCode.Space, true);
            EngineLoop.RunFrame();
            Input.SetKey(KeyCode.Space, false);
            BipedController2D shot = Object.FindObjectsOfType<WorldObject>().Single(w => w.name.StartsWith("Shot")).GetComponent<BipedController2D>();
            Assert.Equal(nodes[2].transform.position, shot.transform.position);
            Trajectory arc = new Trajectory(nodes[2].TopDownPosition, nodes[3].TopDownPosition, shot.GravityScale);
            if (mode == 0)
            {
                arc.CalculateTrajectoryForSpeed(value);
            }
            else if (mode == 1)
            {
                arc.CalculateTrajectoryForAngle(value);
            }
            else
            {
                arc.CalculateTrajectoryForHeight(value);
            }

            Assert.Equal(valid, arc.IsValid);
            Assert.Equal(valid ? 1f : 0f, shot.DesiredBiped2d.MoveScale);
            if (valid)
            {
                Assert.Equal(arc.HighArc.LaunchVelocity.x, shot.ConfigBiped2d.MoveSpeed, 3);
                Assert.Equal(Vector2.right, shot.DesiredBiped2d.MoveDirection);
            }

            float highest = 0f;
            for (int frame = 0; frame < 300 && (frame < 5 || !shot.IsGrounded); frame++)
            {
                EngineLoop.RunFrame();
                highest = Mathf.Max(highest, shot.HeightOffGround);
            }

            Assert.Equal(valid, highest > 10f);
            Assert.True(shot.IsGrounded);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
