using System.Reflection;
using MelbeTiaGames.Host;
using Rewired;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 23: weapons and gadgets.
    /// </summary>
    public class WeaponTests : ArenaTest
    {
        /// <summary>
        /// The hero equips pea shooters costing 3 energy; the gun's button fires them: the energy is paid, a
        /// projectile flies the way the hero faces and, hitting a badguy (the contact its controller's casts
        /// would find), takes its health, shows its hit FX and dies.
        /// </summary>
        [Fact]
        public void EquippedGunFiresAProjectileThatHurtsWhatItHits()
        {
            GunData data = Arena.PeaShooters(3);
            Grunt gruntPrefab = Arena.Grunt("Grunt", Team.Badguys, 5);
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            Grunt target = Arena.Spawn(gruntPrefab, 240f, 60f);
            hero.EquipItem(data, 0);
            Arena.Fire(pad);

            PeaShooterProjectile shot = Object.FindObjectOfType<PeaShooterProjectile>();
            Assert.NotNull(shot);
            Assert.Equal(7, hero.GetComponent<EnergyUser>().Energy.CurrentEnergy);
            Assert.Equal(2f, shot.Get<DamageInfo>("damage").Amount);
            float startY = shot.transform.position.y;
            EngineLoop.RunFrames(10);
            Assert.True(shot.transform.position.y < startY - 10f, "flies down: " + shot.transform.position);

            WeaponTests.Hit(shot, target);
            Assert.Equal(3, target.HealthUser.Health.CurrentHealth);
            Assert.NotNull(Object.FindObjectOfType<FX>());
            RunUntil(() => shot == null, 120);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The hero's second slot holds a mine dispenser: its button drops a mine at the hero, credited to the hero;
        /// the mine arms, triggers itself, burns its fuse and blows up into its area of effect, owned by the hero.
        /// </summary>
        [Fact]
        public void GadgetDropsAMineThatBlowsUpIntoTheHerosAreaOfEffect()
        {
            AOE blast = Objects.Prefab("Blast", go => go.AddComponent<Node>()).AddComponent<AOE>().Set("damageInfo", Arena.Damage(3f));
            Mine minePrefab = Objects.Prefab("Mine", go => go.AddComponent<Node>()).AddComponent<Mine>().Filled()
                .Set("triggeredByTime", true).Set("triggerTime", 0.2f).Set("fuseTime", 0.3f);
            minePrefab.Get<object>("chainedFX").Set("dying", blast);
            GadgetData data = Objects.Asset<GadgetData>("MineDispenser").Set("isEquippable", true);
            data.Set("prefab", Objects.Prefab("MineDispenser", go => go.AddComponent<Node>()).AddComponent<MineDispenser>().Set("data", data).Set("doodadPrefab", minePrefab));
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            hero.EquipItem(data, 1);

            Rewired.Player input = ReInput.players.GetPlayer(0);
            input.SetButton(RewiredConsts.Action.EquipSlotB, true, pad);
            EngineLoop.RunFrame();
            input.SetButton(RewiredConsts.Action.EquipSlotB, false);
            EngineLoop.RunFrame();
            Mine mine = Object.FindObjectOfType<Mine>();
            Assert.NotNull(mine);
            Assert.Same(hero, mine.DamageOwner.WorldObject);
            Assert.Equal(hero.transform.position, mine.transform.position);

            RunUntil(() => Object.FindObjectOfType<AOE>() != null, 60);
            Assert.Same(hero, Object.FindObjectOfType<AOE>().DamageOwner.WorldObject);
            RunUntil(() => mine == null, 60);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A plasma bolt released at the first charge level has a third of its strength: the equipped gun scales the
        /// damage it sends, so a bolt of 6 takes 2 health, and passes through the grunt it hit.
        /// </summary>
        [Fact]
        public void PlasmaBoltDamageScalesWithItsCharge()
        {
            GunData data = Objects.Asset<GunData>("PlasmaGun").Set("isEquippable", true);
            GameObject prefab = Objects.Prefab("PlasmaGun", go => go.AddComponent<Node>());
            RotatingSprite sprite = Arena.Node(prefab, NodeID.Root).gameObject.AddComponent<RotatingSprite>();
            data.Set("prefab", prefab.AddComponent<PlasmaGun>().Filled().Set("data", data).Set("rotatingSprite", sprite).Set("fullChargeTime", 3f)
                .Set("projectile", Arena.Projectile<PlasmaGunProjectile>("Bolt", 6f))
                .Set("chargeLoopSFX", Objects.Asset<SoundEffect>("ChargeLoop")).Set("chargeEndSFX", Objects.Asset<SoundEffect>("ChargeEnd")));
            data.Prefab.Get<Item.UseConfig>("useConfig").Set("hasWarmUpStage", true).Set("forceUserRecovery", true).Set("warmUpStageConfig", new Item.PairedStageConfig
            {
                ControllingObject = Item.PairedStageConfig.ControllingObjectType.User,
                ControlMethod = Item.PairedStageConfig.ControlMethodType.Manual,
                UserConfig = new Item.UserStageConfig { UserAnim = PlasmaGun.UserAnimID.PlasmaAimLoop },
            });
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            Grunt target = Arena.Spawn(Arena.Grunt("Grunt", Team.Badguys, 10), 240f, 60f);
            hero.EquipItem(data, 0);
            Arena.Fire(pad);

            PlasmaGunProjectile bolt = Object.FindObjectOfType<PlasmaGunProjectile>();
            WeaponTests.Hit(bolt, target);
            Assert.Equal(8, target.HealthUser.Health.CurrentHealth);
            Assert.True(bolt.ProjectileController2D.FlagForPassThrough);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// What the projectile controller's cast along its path reports when it meets <paramref name="victim"/>'s body.
        /// </summary>
        private static void Hit(Projectile shot, WorldObject victim)
        {
            Collider2D body = victim.transform.Find("Collision").GetComponent<Collider2D>();
            ProjectileController2D.HitEventArgs args = new ProjectileController2D.HitEventArgs
            {
                Collider = body,
                HitGameObject = victim.gameObject,
                HitPosition2D = victim.Root.TopDownPosition,
                Normal = Vector2.up,
            };
            typeof(ProjectileController2D).GetMethod("OnHit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(shot.ProjectileController2D, new object[] { args });
        }
    }
}
