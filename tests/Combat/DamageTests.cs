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
    public class DamageTests : ArenaTest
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

        /// <summary>
        /// Health's rules over a grunt's hits: hits on the own team or on oneself are ignored (the attacker is not
        /// even told) unless the damage allows them; an immune method, invulnerability and the window after a
        /// hurting hit deny it (the attacker hears DamageDenied) unless the damage ignores the window; amounts are
        /// rounded down; an invincible health keeps one point; the dead take nothing.
        /// </summary>
        [Fact]
        public void HealthIgnoresFriendsAndDeniesImmuneAndInvulnerableHits()
        {
            Grunt victim = Arena.Spawn(Arena.Grunt("Grunt", Team.Badguys, 10));
            Grunt friend = Arena.Spawn(Arena.Grunt("Friend", Team.Badguys, 10), 20f);
            Grunt foe = Arena.Spawn(Arena.Grunt("Foe", Team.Player, 10), 40f);
            EngineLoop.RunFrames(2);
            HealthConfig config = victim.Get<HealthConfig>("healthConfig");
            Health health = victim.HealthUser.Health;
            Heard foeHeard = new Heard();
            Heard friendHeard = new Heard();
            foe.HealthUser.Health.NotificationListeners.AddListener(foeHeard);
            friend.HealthUser.Health.NotificationListeners.AddListener(friendHeard);

            DamageTests.Hit(victim, friend, 2f);
            DamageTests.Hit(victim, victim, 2f);
            Assert.Equal(10, health.CurrentHealth);
            Assert.Empty(friendHeard.Messages);
            DamageTests.Hit(victim, friend, 1.9f, info => info.AllowFriendlyFire = true);
            Assert.Equal(9, health.CurrentHealth);

            EngineLoop.RunFrames(40);
            config.HitInvulnerabilityDuration = 0.5f;
            config.ImmuneMethods = DamageInfo.DamageMethod.GroundSlam;
            DamageTests.Hit(victim, foe, 3f, info => info.Method = DamageInfo.DamageMethod.GroundSlam);
            victim.HealthUser.SetInvulnerable(true);
            DamageTests.Hit(victim, foe, 3f);
            victim.HealthUser.SetInvulnerable(false);
            Assert.Equal(9, health.CurrentHealth);
            Assert.Equal(2, foeHeard.Of<Health.Notify.DamageDenied>().Count);

            DamageTests.Hit(victim, foe, 3f);
            DamageTests.Hit(victim, foe, 3f);
            Assert.Equal(6, health.CurrentHealth);
            DamageTests.Hit(victim, foe, 1f, info => info.IgnoreInvulnerability = true);
            Assert.Equal(5, health.CurrentHealth);
            EngineLoop.RunFrames(40);

            victim.HealthUser.SetInvincible(true);
            DamageTests.Hit(victim, foe, 100f);
            Assert.Equal(1, health.CurrentHealth);
            victim.HealthUser.SetInvincible(false);
            EngineLoop.RunFrames(40);
            DamageTests.Hit(victim, foe, 100f);
            Assert.True(health.IsDead);
            int heard = foeHeard.Messages.Count;
            DamageTests.Hit(victim, foe, 1f);
            Assert.Equal(heard, foeHeard.Messages.Count);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A fighter plays only the hit reactions it allows: a stun it cannot play hurts without a reaction. In
        /// an attack a flinch is dropped and the swing goes on, a stumble cuts it. A protection buff refuses hits.
        /// A lethal hit always plays as a knockback.
        /// </summary>
        [Fact]
        public void FighterPlaysTheHitReactionsItCan()
        {
            Grunt grunt = Arena.Spawn(Arena.Grunt("Grunt", Team.Badguys, 10, fighter =>
            {
                Arena.Sword(fighter, Arena.Damage(1f), 20f);
                fighter.Set("allowedHitReactions", DamageInfo.HitReaction.Flinch | DamageInfo.HitReaction.Stumble | DamageInfo.HitReaction.Knockback);
            }));
            Grunt foe = Arena.Spawn(Arena.Grunt("Foe", Team.Player, 10), 40f);
            EngineLoop.RunFrames(2);
            Heard heard = new Heard();
            grunt.NotificationListeners.AddListener(heard);

            DamageTests.Hit(grunt, foe, 1f, info => info.Reaction = DamageInfo.HitReaction.Stun);
            Assert.Equal(9, grunt.HealthUser.Health.CurrentHealth);
            Assert.Empty(heard.Of<Fighter.Notify.PlayingHitReaction>());

            grunt.WantsTo.Attack = true;
            grunt.WantsTo.AttackType = Fighter.AttackType.Melee1;
            EngineLoop.RunFrames(2);
            grunt.WantsTo.Attack = false;
            DamageTests.Hit(grunt, foe, 1f, info => info.Reaction = DamageInfo.HitReaction.Flinch);
            Assert.Equal(Fighter.AttackType.Melee1, grunt.CurrentAttackType);
            Assert.Empty(heard.Of<Fighter.Notify.PlayingHitReaction>());
            DamageTests.Hit(grunt, foe, 1f, info => info.Reaction = DamageInfo.HitReaction.Stumble);
            Assert.Null(grunt.CurrentAttackType);
            Assert.Single(heard.Of<Fighter.Notify.AttackCompleted>());
            Assert.Equal(DamageInfo.HitReaction.Stumble, heard.Of<Fighter.Notify.PlayingHitReaction>().Single().HitReaction);

            BuffTemplate shield = Objects.Asset<BuffTemplate>("Shield").Set("duration", -1f).Set("behavior", BuffTemplate.BehaviorMode.ModifyStat)
                .Set("statModifier", BuffTests.Modifier(StatType.ProtectionLevel, StatModifier.ModifyMode.AddValue, 1f));
            Buff shielded = grunt.BuffUser.ApplyBuff(shield);
            DamageTests.Hit(grunt, foe, 5f);
            Assert.Equal(7, grunt.HealthUser.Health.CurrentHealth);
            shielded.Cancel();
            DamageTests.Hit(grunt, foe, 7f, info => info.Reaction = DamageInfo.HitReaction.Flinch);
            Assert.Equal(DamageInfo.HitReaction.Knockback, heard.Of<Fighter.Notify.PlayingHitReaction>().Last().HitReaction);
            Assert.Single(heard.Of<Fighter.Notify.ReceivedLethalHit>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static void Hit(WorldObject victim, WorldObject attacker, float amount, Action<DamageInfo> change = null)
        {
            DamageInfo info = Arena.Damage(amount);
            change?.Invoke(info);
            victim.GetComponent<HealthUser>().Health.TakeDamage(new Damage(info, victim.Root.TopDownPosition, default, new DamageOwner(attacker)));
        }

        private static object KnockbackTest(Type testType, WorldObject victim, float force)
        {
            object test = Activator.CreateInstance(testType);
            return test.Set("Victim", victim).Set("Force", force).Set("Direction", new Vector3(1f, 0f, 1f));
        }
    }
}
