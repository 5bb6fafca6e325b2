using System;
using System.Linq;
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
            Enum swing = Arena.Id(typeof(Fighter), "AttackAnimIDBasic", "Attack");
            GameObject collision = EngineLoop.CreatePrefab("SwordCollision", go => go.AddComponent<CircleCollider2D>());
            collision.AddComponent<AttackCollision>();
            Attack melee = Arena.Asset<Attack>("Melee")
                .Set("animationEnum", (EnumerationEntry)swing)
                .Set("attackCollisionPrefab", collision)
                .Set("attackCollisionNodeID", NodeID.Attack0)
                .Set("damageInfo", Arena.Damage(2f, DamageInfo.HitReaction.Flinch))
                .Set("attackEventWindows", DamageTests.Windows((Attack.WindowAction.EnableAttackCollision, 0f, 0.2f)));
            Grunt attackerPrefab = Arena.Grunt("Hero", Team.Player, 10, grunt =>
            {
                Arena.Node(grunt.gameObject, NodeID.Attack0);
                grunt.Set("currentAnimTemplate", Arena.Anims((swing, 0.5f, false)));
                grunt.Get<Attack.EnumKeyedListAttack>("attacks")[Fighter.AttackType.Melee1] = melee;
            });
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

        private static AttackWindow[] Windows(params (Attack.WindowAction Action, float Start, float End)[] open)
        {
            AttackWindow[] windows = new AttackWindow[Enum.GetValues(typeof(Attack.WindowAction)).Length];
            for (int i = 0; i < windows.Length; i++)
            {
                windows[i] = ((AttackWindow)Activator.CreateInstance(typeof(AttackWindow), true)).Set("startTime", -1f).Set("endTime", -1f);
            }

            foreach ((Attack.WindowAction action, float start, float end) in open)
            {
                windows[(int)action].Set("startTime", start).Set("endTime", end);
            }

            return windows;
        }
    }
}
