using System.Collections.Generic;
using MelbeTiaGames.Host;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 24: enemy AI and spawning.
    /// </summary>
    public class EnemyTests : EngineTest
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
                spawner = point.AddComponent<EnemySpawner>().Set("pickMethod", 2);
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
    }
}
