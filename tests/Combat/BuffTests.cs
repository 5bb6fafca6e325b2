/*
 * Checks how buffs act on fighters: a zone's environment buff kept on the hero and slowing its
 * movement, the hit invulnerability a hit grants, and how stacked, refreshed, ignored, preventing
 * and cancelling templates and heal or damage over time act on a grunt. Each test first loads a
 * level or the Singletons scene, spawns its fighters and runs frames before anything is applied.
 * Template builds the buff assets and Modifier the stat modifiers they carry. Hit feeds a 1-point
 * damage straight into a victim's Health, so health moves in small whole steps that the assertions
 * trace.
 */
using MelbeTiaGames.Host;
using Rewired;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 22: buffs and stats.
    /// </summary>
    public class BuffTests : ArenaTest
    {
        /// <summary>
        /// The arena's environment buff (move speed scaled by 0.5) is kept on the hero: its stick moves it at half
        /// speed. A hit gives the hero the hit invulnerability buff: a second hit does nothing until the buff
        /// expires, then hits hurt again.
        /// </summary>
        [Fact]
        public void RoomBuffSlowsTheHeroAndHitInvulnerabilityExpires()
        {
            // Scales move speed by 0.5, and is handed to the level as its zone buff rather than
            // applied to the hero directly.
            BuffTemplate slow = Objects.Asset<BuffTemplate>("Slow")
                .Set("duration", 1f)
                .Set("behavior", BuffTemplate.BehaviorMode.ModifyStat)
                .Set("statModifier", BuffTests.Modifier(StatType.MoveSpeed, StatModifier.ModifyMode.Scale, 0.5f));
            // The joystick gives the button presses below a controller to come from.
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            Hero hero = Arena.Level(Arena.Hero(), zoneBuff: slow).LastSpawnedHero;
            BuffTemplate invulnerable = ApplicationManager.Instance.BuffTemplates.HitInvulnerability;
            // The grunt only serves as the attacker named in each Hit; it stands at (100, 100),
            // away from the hero's spawn point at (240, 135).
            Grunt grunt = Arena.Spawn(Arena.Grunt("Grunt", Team.Badguys, 5), 100f, 100f);
            // Two frames let the zone buff reach the hero before it is checked.
            EngineLoop.RunFrames(2);
            Assert.True(hero.BuffUser.HasBuffOfTemplate(slow));

            Rewired.Player input = ReInput.players.GetPlayer(0);
            input.SetButton(RewiredConsts.Action.UseWidget, true, pad);
            input.SetAxis(RewiredConsts.Action.FighterMoveX, 1f);
            EngineLoop.RunFrames(3);
            // 0.5 is the Slow modifier's scale value, read back from the controller's desired move
            // scale.
            Assert.Equal(0.5f, hero.BipedController.DesiredBiped2d.MoveScale);
            input.SetAxis(RewiredConsts.Action.FighterMoveX, 0f);

            Health health = hero.HealthUser.Health;
            // The hero has 10 health, so one 1-point hit leaves 9 and adds the hit invulnerability
            // buff.
            BuffTests.Hit(hero, grunt, DamageInfo.DamageMethod.None);
            Assert.Equal(9, health.CurrentHealth);
            Assert.True(hero.BuffUser.HasBuffOfTemplate(invulnerable));
            // This hit lands while that buff lasts, so it changes nothing.
            BuffTests.Hit(hero, grunt, DamageInfo.DamageMethod.None);
            Assert.Equal(9, health.CurrentHealth);

            // After 40 frames invulnerability is gone while Slow, whose own duration is 1 s, is
            // still on as the zone keeps it; the third hit then takes 9 to 8.
            EngineLoop.RunFrames(40);
            Assert.False(hero.BuffUser.HasBuffOfTemplate(invulnerable));
            Assert.True(hero.BuffUser.HasBuffOfTemplate(slow));
            BuffTests.Hit(hero, grunt, DamageInfo.DamageMethod.None);
            Assert.Equal(8, health.CurrentHealth);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// How a BuffUser takes a buff again: stacked intensity compounds a melee-only damage scale (other damage
        /// is untouched), ends one step at a time and, once expired, leaves melee hits as they were; a refreshed buff lasts from its last application; an
        /// ignored repeat is refused; a buff that prevents another keeps it off, one that cancels another ends it.
        /// A heal over time heals at each interval; a damage over time of intensity 2 hurts twice as much, its
        /// damage asset unchanged.
        /// </summary>
        [Fact]
        public void BuffsStackRefreshPreventAndCancelAsTheirTemplatesSay()
        {
            // Only the Singletons scene: these checks need the application managers but no level.
            Arena.Singletons();
            Grunt grunt = Arena.Spawn(Arena.Grunt("Grunt", Team.Badguys, 20));
            // Foe is on the player team and only serves as the attacker in each Hit.
            Grunt foe = Arena.Spawn(Arena.Grunt("Foe", Team.Player, 10), 40f);
            EngineLoop.RunFrames(2);
            BuffUser buffs = grunt.BuffUser;
            Health health = grunt.HealthUser.Health;
            object meleeDoubled = BuffTests.Modifier(StatType.DamageIn, StatModifier.ModifyMode.Scale, 2f);
            // Narrows the descriptor to melee, so damage of any other method passes unscaled.
            meleeDoubled.Set("statDescriptor", new StatDescriptor { StatType = StatType.DamageIn, DamageMethod = DamageInfo.DamageMethod.Melee });
            BuffTemplate exposed = BuffTests.Template("Exposed", 5f, BuffTemplate.MultipleApplicationMode.StackIntensity)
                .Set("behavior", BuffTemplate.BehaviorMode.ModifyStat).Set("statModifier", meleeDoubled);

            // At intensity 1 the melee hit deals 1 x 2 = 2 and the other hit 1, so 20 - 3 = 17.
            Buff exposedBuff = buffs.ApplyBuff(exposed);
            BuffTests.Hit(grunt, foe, DamageInfo.DamageMethod.Melee);
            BuffTests.Hit(grunt, foe, DamageInfo.DamageMethod.None);
            Assert.Equal(17, health.CurrentHealth);
            // StackIntensity returns the same buff at intensity 2, so the scale compounds: 1 x 2 x
            // 2 = 4, and 17 - 4 = 13.
            Assert.Same(exposedBuff, buffs.ApplyBuff(exposed));
            BuffTests.Hit(grunt, foe, DamageInfo.DamageMethod.Melee);
            Assert.Equal(13, health.CurrentHealth);
            // End takes off one step of intensity, leaving the buff on at 1.
            exposedBuff.End();
            Assert.Equal(1, exposedBuff.IntensityCount);
            Assert.True(buffs.HasBuffOfTemplate(exposed));

            BuffTemplate slow = BuffTests.Template("Slow", 0.5f, BuffTemplate.MultipleApplicationMode.RefreshExisting);
            buffs.ApplyBuff(slow);
            // Reapplied 18 frames in, the 0.5 s Slow counts from the new application: 18 frames
            // later one copy is still there, and after another 18 it has run out.
            EngineLoop.RunFrames(18);
            buffs.ApplyBuff(slow);
            EngineLoop.RunFrames(18);
            Assert.Single(buffs.ActiveBuffs.FindAll(buff => buff.Template == slow));
            EngineLoop.RunFrames(18);
            Assert.False(buffs.HasBuffOfTemplate(slow));

            BuffTemplate burn = BuffTests.Template("Burn", 5f, BuffTemplate.MultipleApplicationMode.IgnoreNew);
            BuffTemplate wet = BuffTests.Template("Wet", 5f, BuffTemplate.MultipleApplicationMode.IgnoreNew).Set("canceledByBuffs", new[] { burn });
            BuffTemplate fireproof = BuffTests.Template("Fireproof", 5f, BuffTemplate.MultipleApplicationMode.IgnoreNew).Set("preventBuffs", new[] { burn });
            buffs.ApplyBuff(wet);
            // Burn goes on and ends Wet, which lists it as cancelling; a second Burn is ignored
            // and returns null.
            Assert.NotNull(buffs.ApplyBuff(burn));
            Assert.Null(buffs.ApplyBuff(burn));
            Assert.False(buffs.HasBuffOfTemplate(wet));
            // Burn is cancelled first, so the refusal below comes from Fireproof's prevention and
            // not from IgnoreNew.
            buffs.CancelBuffsOfTemplate(burn);
            buffs.ApplyBuff(fireproof);
            Assert.Null(buffs.ApplyBuff(burn));

            int healthBefore = health.CurrentHealth;
            BuffTemplate regen = BuffTests.Template("Regen", 1.1f, BuffTemplate.MultipleApplicationMode.RefreshExisting)
                .Set("behavior", BuffTemplate.BehaviorMode.EventOverTime)
                .Set("eventOverTimeBehavior", BuffTemplate.EventOverTimeBehaviorMode.Heal)
                .Set("eventOverTimeConfig", new BuffTemplate.EventOverTimeConfiguration { EventIntervalInSeconds = 0.5f })
                .Set("healOverTimeConfig", new BuffTemplate.HealOverTimeConfiguration { HealAmount = 2 });
            // Two 2-point heals fall within the 1.1 s buff, at 0.5 s and 1.0 s; health is 13 of
            // 20, so the +4 is not capped.
            buffs.ApplyBuff(regen);
            EngineLoop.RunFrames(90);
            Assert.Equal(healthBefore + 4, health.CurrentHealth);

            DamageInfo sting = Arena.Damage(1f);
            sting.Method = DamageInfo.DamageMethod.None;
            BuffTemplate poison = BuffTests.Template("Poison", 1.1f, BuffTemplate.MultipleApplicationMode.StackIntensity)
                .Set("behavior", BuffTemplate.BehaviorMode.EventOverTime)
                .Set("eventOverTimeBehavior", BuffTemplate.EventOverTimeBehaviorMode.Damage)
                .Set("eventOverTimeConfig", new BuffTemplate.EventOverTimeConfiguration { EventIntervalInSeconds = 0.5f })
                .Set("damageOverTimeConfig", new BuffTemplate.DamageOverTimeConfiguration { DamageInfo = sting });
            // Two applications stack to intensity 2, so each 0.5 s tick deals 2, and two ticks
            // undo the regen's 4.
            buffs.ApplyBuff(poison);
            buffs.ApplyBuff(poison);
            EngineLoop.RunFrames(70);
            Assert.Equal(healthBefore, health.CurrentHealth);
            // The doubled amount is not written back into the damage asset the template holds.
            Assert.Equal(1f, sting.Amount);

            // 304 frames have run since Exposed's 5 s began, so it has expired and a melee hit
            // deals just 1.
            EngineLoop.RunFrames(90);
            Assert.False(buffs.HasBuffOfTemplate(exposed));
            BuffTests.Hit(grunt, foe, DamageInfo.DamageMethod.Melee);
            Assert.Equal(healthBefore - 1, health.CurrentHealth);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Sets only duration and repeat mode; callers add the behaviour and any links to other
        /// templates.
        /// </summary>
        private static BuffTemplate Template(string name, float duration, BuffTemplate.MultipleApplicationMode mode)
        {
            return Objects.Asset<BuffTemplate>(name).Set("duration", duration).Set("multiApplicationMode", mode);
        }

        private static void Hit(Fighter victim, Fighter attacker, DamageInfo.DamageMethod method)
        {
            // Goes straight to Health.TakeDamage at the victim's root position, with no collision
            // or attack involved, the attacker named as owner.
            DamageInfo info = Arena.Damage(1f);
            info.Method = method;
            victim.HealthUser.Health.TakeDamage(new Damage(info, victim.Root.TopDownPosition, default, new DamageOwner(attacker)));
        }

        internal static object Modifier(StatType stat, StatModifier.ModifyMode mode, float value)
        {
            // default(StatModifier) held as object, so the named fields are written into that one
            // boxed value, which is returned for a template's statModifier.
            object modifier = default(StatModifier);
            modifier.Set("statDescriptor", new StatDescriptor { StatType = stat }).Set("modifyMode", mode).Set("value", value);
            return modifier;
        }

    }
}
