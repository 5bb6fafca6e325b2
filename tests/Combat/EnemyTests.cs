using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 24: enemy AI and spawning.
    /// </summary>
    public class EnemyTests : ArenaTest
    {
        /// <summary>
        /// The arena's room holds an enemy spawner: entering the room spawns its grunt, whose AI brain joins the
        /// room's enemies and is engaged. Hit by the hero, it takes the hero as its target and swings at it.
        /// </summary>
        [Fact]
        public void SpawnedGruntAggroesOnTheHeroThatHitsIt()
        {
            BrainAIFighter.AIInfo aggressive = new BrainAIFighter.AIInfo().Set("canAggro", true).Set("canChase", true);
            Grunt gruntPrefab = Arena.Grunt("Grunt", Team.Badguys, 5, grunt =>
            {
                Arena.Sword(grunt, Arena.Damage(1f), 40f);
                grunt.Get<Brain>("aiBrain").Set("aiInfo", aggressive);
            });
            EnemySpawner spawner = null;
            Hero hero = Arena.Level(Arena.Hero(), furnish: room =>
            {
                room.Set("autoEngageEnemies", true);
                GameObject point = new GameObject("EnemySpawner", typeof(SpriteRenderer));
                point.transform.SetParent(room.transform, false);
                point.transform.position = new Vector3(270f, 135f, 0f);
                spawner = point.AddComponent<EnemySpawner>().Filled().Set("pickMethod", 2);
                spawner.AddCharacterToPool(new EnemySpawner.CharacterAtDifficulty { Character = gruntPrefab, Difficulties = EnemySpawner.Difficulties.Easy });
            }).LastSpawnedHero;

            Grunt grunt = null;
            RunUntil(() => (grunt = Object.FindObjectOfType<Grunt>()) != null, 10);
            Room room = spawner.GetComponentInParent<Room>();
            RunUntil(() => room.Enemies.Length == 1, 30);
            Assert.Same(grunt, room.Enemies[0]);
            EngineLoop.RunFrames(30);
            Assert.Null(grunt.CurrentAttack);

            grunt.HealthUser.Health.TakeDamage(new Damage(Arena.Damage(1f), grunt.Root.TopDownPosition, default, new DamageOwner(hero)));
            RunUntil(() => grunt.CurrentAttackType != null, 120);
            Assert.Equal(Fighter.AttackType.Melee1, grunt.CurrentAttackType);
            Assert.Equal(-1f, grunt.Root.FaceDirection.x, 1);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A buff sending the serialized message MoleHog_SpawnRocks at its start and every second makes a mole hog
        /// throw its volley: its pattern spawner fires three rocks at once, along the pattern's headings, each
        /// crediting the mole hog with its damage.
        /// </summary>
        [Fact]
        public void SerializedMessageMakesAMoleHogThrowItsRockPattern()
        {
            Arena.Singletons();
            Projectile rock = Arena.Projectile<Projectile>("Rock", 1f);
            MoleHog moleHog = Arena.Spawn(Arena.Prefab<MoleHog>("MoleHog", Team.Badguys, mole => mole
                .Set("healthConfig", Arena.Health(5, "MoleHog"))
                .Set("aiBrain", Arena.Brain<BrainAIMoleHog>("MoleHogBrain"))
                .Set("isAIControlled", true)
                .Set("rockProjectilePrefab", rock)
                .Set("projectileSpawnNode", Arena.Node(mole.gameObject, NodeID.Proj0))
                .Set("projectileSpawnHeadingPattern", HeadingPattern.CreateInstance("Fan", 0f, 90f, -90f))
                .Set("numProjectilesToSpawn", new IntBounds(3, 3))));
            EngineLoop.RunFrames(2);
            BuffTemplate rumble = Objects.Asset<BuffTemplate>("Rumble")
                .Set("duration", 1.5f)
                .Set("behavior", BuffTemplate.BehaviorMode.EventOverTime)
                .Set("eventOverTimeBehavior", BuffTemplate.EventOverTimeBehaviorMode.SendMessage)
                .Set("eventOverTimeConfig", new BuffTemplate.EventOverTimeConfiguration { EventIntervalInSeconds = 1f, PerformEventAtStart = true })
                .Set("sendMessageOverTimeConfig", new BuffTemplate.SendMessageOverTimeConfiguration { MessageToSend = SerializedMessage.ID.MoleHog_SpawnRocks });

            moleHog.BuffUser.ApplyBuff(rumble);
            Projectile[] rocks = Object.FindObjectsOfType<Projectile>();
            Assert.Equal(3, rocks.Length);
            Assert.All(rocks, shot => Assert.Same(moleHog, shot.DamageOwner.WorldObject));
            int[] headings = rocks.Select(shot => Mathf.RoundToInt(Vector2Utilities.GetHeadingFromDirection(shot.InitialControllerConfig.MoveDirection))).OrderBy(h => h).ToArray();
            Assert.Equal(new[] { -90, 0, 90 }, headings);


            EngineLoop.RunFrames(70);
            Assert.Equal(6, Object.FindObjectsOfType<Projectile>().Length);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A brute whose dash attack finds no target to jump onto drops the jump and keeps its move speed and
        /// acceleration.
        /// </summary>
        [Fact]
        public void BruteDashWithoutATargetKeepsItsMoveSpeed()
        {
            Arena.Singletons();
            Brute brute = Arena.Spawn(Arena.Prefab<Brute>("Brute", Team.Badguys, prefab =>
            {
                prefab.Set("healthConfig", Arena.Health(5, "Brute")).Set("aiBrain", Arena.Brain<BrainAIFighter>("BruteBrain")).Set("isAIControlled", true);
                prefab.Get<Attack.EnumKeyedListAttack>("attacks")[Fighter.AttackType.Special1] = Objects.Asset<Attack>("Leap").Set("attackBehavior", AttackBehavior.ThreePartDash);
            }));
            EngineLoop.RunFrames(2);

            brute.SendMsg(new Fighter.Messages.PerformAttack { AttackType = Fighter.AttackType.Special1 });
            EngineLoop.RunFrames(2);
            Assert.Equal((60f, 600f), (brute.BipedController.ConfigBiped2d.MoveSpeed, brute.BipedController.ConfigBiped2d.MoveAcceleration));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
