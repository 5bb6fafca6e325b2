using MelbeTiaGames.Host;
using Rewired;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 22: buffs and stats.
    /// </summary>
    public class BuffTests : EngineTest
    {
        /// <summary>
        /// The arena's environment buff (move speed scaled by 0.5) is kept on the hero: its stick moves it at half
        /// speed. A hit gives the hero the hit invulnerability buff: a second hit does nothing until the buff
        /// expires, then hits hurt again.
        /// </summary>
        [Fact]
        public void RoomBuffSlowsTheHeroAndHitInvulnerabilityExpires()
        {
            BuffTemplate slow = Arena.Asset<BuffTemplate>("Slow")
                .Set("duration", 1f)
                .Set("behavior", BuffTemplate.BehaviorMode.ModifyStat)
                .Set("statModifier", BuffTests.Modifier(StatType.MoveSpeed, StatModifier.ModifyMode.Scale, 0.5f));
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            Hero hero = Arena.Level(Arena.Hero(), zoneBuff: slow).LastSpawnedHero;
            BuffTemplate invulnerable = Arena.Asset<BuffTemplate>("HitInvulnerability").Set("duration", 0.5f);
            ApplicationManager.Instance.BuffTemplates.HitInvulnerability = invulnerable;
            Grunt grunt = Arena.Spawn(Arena.Grunt("Grunt", Team.Badguys, 5), 100f, 100f);
            EngineLoop.RunFrames(2);
            Assert.True(hero.BuffUser.HasBuffOfTemplate(slow));

            Rewired.Player input = ReInput.players.GetPlayer(0);
            input.SetButton(RewiredConsts.Action.UseWidget, true, pad);
            input.SetAxis(RewiredConsts.Action.FighterMoveX, 1f);
            EngineLoop.RunFrames(3);
            Assert.Equal(0.5f, hero.BipedController.DesiredBiped2d.MoveScale);
            input.SetAxis(RewiredConsts.Action.FighterMoveX, 0f);

            Health health = hero.HealthUser.Health;
            BuffTests.Hit(hero, grunt);
            Assert.Equal(8, health.CurrentHealth);
            Assert.True(hero.BuffUser.HasBuffOfTemplate(invulnerable));
            BuffTests.Hit(hero, grunt);
            Assert.Equal(8, health.CurrentHealth);

            EngineLoop.RunFrames(40);
            Assert.False(hero.BuffUser.HasBuffOfTemplate(invulnerable));
            Assert.True(hero.BuffUser.HasBuffOfTemplate(slow));
            BuffTests.Hit(hero, grunt);
            Assert.Equal(6, health.CurrentHealth);
            Assert.Empty(EngineLoop.Exceptions);
        }

        internal static object Modifier(StatType stat, StatModifier.ModifyMode mode, float value)
        {
            object modifier = default(StatModifier);
            modifier.Set("statDescriptor", new StatDescriptor { StatType = stat }).Set("modifyMode", mode).Set("value", value);
            return modifier;
        }

        private static void Hit(Fighter victim, Fighter attacker)
        {
            victim.HealthUser.Health.TakeDamage(new Damage(Arena.Damage(2f), victim.Root.TopDownPosition, default, new DamageOwner(attacker)));
        }
    }
}
