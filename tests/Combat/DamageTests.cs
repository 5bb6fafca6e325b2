using System;
using System.Linq;
using System.Reflection;
using MelbeTiaGames.Host;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 20: damage, health and knockback.
    /// </summary>
    public class DamageTests : EngineTest
    {
        public DamageTests()
        {
            Arena.Singletons();
        }

        /// <summary>
        /// A grunt of the player's team swings its melee attack at a badguy: the attack window spawns the attack
        /// collision, its contact with the victim takes health through Health, the attacker and the victim hear
        /// the hit, the victim flinches, and a last hit kills it: it dies, its corpse is removed.
        /// </summary>
        [Fact]
        public void HitOnFighterTakesHealthAndDiesAtZero()
        {
            Grunt attackerPrefab = Arena.Grunt("Hero", Team.Player, 10, grunt => Arena.Sword(grunt, Arena.Damage(2f, DamageInfo.HitReaction.Flinch), 20f));
            Grunt victimPrefab = Arena.Grunt("Grunt", Team.Badguys, 3);

            Grunt attacker = Arena.Spawn(attackerPrefab);
            Grunt victim = Arena.Spawn(victimPrefab, 10f);
            EngineLoop.RunFrames(2);
            Heard victimHeard = new Heard();
            Heard attackerHeard = new Heard();
            victim.HealthUser.Health.NotificationListeners.AddListener(victimHeard);
            attacker.HealthUser.Health.NotificationListeners.AddListener(attackerHeard);
            attacker.NotificationListeners.AddListener(attackerHeard);

            attacker.WantsTo.Attack = true;
            attacker.WantsTo.AttackType = Fighter.AttackType.Melee1;
            AttackCollision sword = null;
            RunUntil(() => (sword = attacker.GetComponentInChildren<AttackCollision>()) != null, 10);
            Arena.Touch(sword, victim);
            Arena.Touch(sword, victim);

            Assert.Equal(1, victim.HealthUser.Health.CurrentHealth);
            Assert.Single(victimHeard.Of<Health.Notify.ReceivingDamage>());
            Assert.Single(victimHeard.Of<Health.Notify.DamageReceived>());
            Assert.Single(attackerHeard.Of<Health.Notify.DamageSent>());
            Assert.False(attackerHeard.Of<Health.Notify.DamageAccepted>().Single().IsLethal);
            Assert.Contains("HitFlinch", Arena.State(victim));

            RunUntil(() => sword == null, 60);
            RunUntil(() => (sword = attacker.GetComponentInChildren<AttackCollision>()) != null, 60);
            Arena.Touch(sword, victim);

            Assert.True(victim.IsDead);
            Assert.Single(victimHeard.Of<Health.Notify.Died>());
            Assert.True(attackerHeard.Of<Health.Notify.DamageAccepted>().Last().IsLethal);
            Assert.Equal("Grunt", attackerHeard.Of<Fighter.Notify.KilledSomething>().Single().VictimHealthUserID);
            RunUntil(() => victim == null, 300);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// KnockbackTester, on Space, knocks each of its victims back in turn, a second apart: the victim loses 4
        /// health (its own damage, allowed to hurt it), plays its knockback and is thrown up; the next victim
        /// waits for its turn.
        /// </summary>
        [Fact]
        public void KnockbackTesterKnocksEachVictimBackInTurn()
        {
            Grunt prefab = Arena.Grunt("Grunt", Team.Badguys, 10);
            Grunt first = Arena.Spawn(prefab, 0f);
            Grunt second = Arena.Spawn(prefab, 50f);
            Type testType = typeof(KnockbackTester).GetNestedType("KnockbackTest", BindingFlags.NonPublic);
            Array tests = Array.CreateInstance(testType, 2);
            tests.SetValue(DamageTests.KnockbackTest(testType, first, 600f), 0);
            tests.SetValue(DamageTests.KnockbackTest(testType, second, 300f), 1);
            new GameObject("KnockbackTester").AddComponent<KnockbackTester>().Set("timeBetweenTests", 1f).Set("knockbackTests", tests);
            EngineLoop.RunFrames(2);

            Input.SetKey(KeyCode.Space, true);
            EngineLoop.RunFrame();
            Input.SetKey(KeyCode.Space, false);
            EngineLoop.RunFrame();
            Assert.Equal(6, first.HealthUser.Health.CurrentHealth);
            Assert.Contains("HitKnockback", Arena.State(first));
            Assert.True(first.BipedController.Velocity.z > 0f, "thrown up");
            Assert.Equal(10, second.HealthUser.Health.CurrentHealth);

            EngineLoop.RunFrames(60);
            Assert.Equal(6, second.HealthUser.Health.CurrentHealth);
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static object KnockbackTest(Type testType, WorldObject victim, float force)
        {
            object test = Activator.CreateInstance(testType);
            return test.Set("Victim", victim).Set("Force", force).Set("Direction", new Vector3(1f, 0f, 1f));
        }
    }
}
