/*
 * Runs a timed kill encounter in the arena twice, once killing its spawned grunt and once letting
 * the clock run out. It checks that success, the reward's active state and the Succeeded or Failed
 * notices all follow the kill flag. The room is furnished with an enemy spawner and with the
 * encounter on the room's own GameObject, linked through the encounter's enemySpawners list.
 */
using MelbeTiaGames.Host;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 26: encounters.
    /// </summary>
    public class EncounterTests : ArenaTest
    {
        /// <summary>
        /// The arena's room holds a kill encounter of 2 seconds over its enemy spawner: entering the room begins
        /// it. Killing the spawned grunt in time succeeds (listeners hear it, the reward shows); letting the time
        /// run out fails it (the reward stays hidden).
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void KillEncounterSucceedsWhenItsEnemyDiesInTime(bool kill)
        {
            Grunt gruntPrefab = Arena.Grunt("Grunt", Team.Badguys, 2);
            KillEncounter encounter = null;
            GameObject reward = null;
            Arena.Level(Arena.Hero(), furnish: room =>
            {
                GameObject point = new GameObject("EnemySpawner", typeof(SpriteRenderer));
                point.transform.SetParent(room.transform, false);
                point.transform.position = new Vector3(300f, 135f, 0f);
                // The spawner's pool holds only the 2-health grunt, at Easy difficulty.
                EnemySpawner spawner = point.AddComponent<EnemySpawner>().Filled().Set("pickMethod", 2);
                spawner.AddCharacterToPool(new EnemySpawner.CharacterAtDifficulty { Character = gruntPrefab, Difficulties = EnemySpawner.Difficulties.Easy });
                reward = new GameObject("Reward");
                reward.transform.SetParent(room.transform, false);
                encounter = room.gameObject.AddComponent<KillEncounter>()
                    .Set("isTimedEncounter", true)
                    .Set("durationInSeconds", 2f)
                    .Set("outcomeOnTimesUp", 2)
                    .Set("rewardToActivate", reward);
                encounter.Get<System.Collections.Generic.List<EnemySpawner>>("enemySpawners").Add(spawner);
            });
            Heard heard = new Heard();
            encounter.NotificationListeners.AddListener(heard);
            RunUntil(() => encounter.IsStarted, 10);
            // A new GameObject starts active, so an inactive reward here shows it was hidden once
            // the encounter began.
            Assert.False(reward.activeSelf);

            Grunt grunt = Object.FindObjectOfType<Grunt>();
            // 30 frames in, the encounter must still be open, whether or not the grunt dies next.
            EngineLoop.RunFrames(30);
            Assert.False(encounter.IsCompleted);
            if (kill)
            {
                // 5 damage exceeds the grunt's 2 health, so this one hit kills it; no DamageOwner
                // is given.
                grunt.HealthUser.Health.TakeDamage(new Damage(Arena.Damage(5f), grunt.Root.TopDownPosition));
            }

            // Both branches end here: the kill completes the encounter early, otherwise the
            // 2-second timer must run out within 150 frames.
            RunUntil(() => encounter.IsCompleted, 150);
            Assert.Equal(kill, encounter.IsSuccess);
            Assert.Equal(kill, reward.activeSelf);
            Assert.Equal(kill ? 1 : 0, heard.Of<Encounter.Notify.Succeeded>().Count);
            Assert.Equal(kill ? 0 : 1, heard.Of<Encounter.Notify.Failed>().Count);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
