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
    public class WeaponTests : EngineTest
    {
        /// <summary>
        /// The hero equips pea shooters costing 3 energy; the gun's button fires them: the energy is paid, a
        /// projectile flies the way the hero faces and, hitting a badguy (the contact its controller's casts
        /// would find), takes its health, shows its hit FX and dies.
        /// </summary>
        [Fact]
        public void EquippedGunFiresAProjectileThatHurtsWhatItHits()
        {
            FX spark = Arena.Fx("Spark");
            PeaShooterProjectile pea = null;
            EngineLoop.CreatePrefab("Pea", go =>
            {
                go.AddComponent<Node>();
                Arena.Controller<ProjectileController2D>(go);
                pea = go.AddComponent<PeaShooterProjectile>();
                pea.Set("damage", Arena.Damage(2f)).Set("maxNumHits", 1);
                pea.Set("initialControllerConfig", new ProjectileController2D.Configuration { SpeedXY = 120f });
                pea.ProjectileFX.Hit = spark;
            });
            GunData data = Arena.Asset<GunData>("PeaShooters").Set("energyCost", new EnergyCost(3)).Set("isEquippable", true);
            PeaShooters gun = null;
            EngineLoop.CreatePrefab("PeaShooters", go =>
            {
                go.AddComponent<Node>();
                GameObject sprite = new GameObject("Sprite", typeof(SpriteRenderer));
                sprite.transform.SetParent(go.transform, false);
                gun = go.AddComponent<PeaShooters>();
                gun.Set("data", data).Set("projectile", pea).Set("rotatingSprite", sprite.AddComponent<RotatingSprite>())
                    .Set("fullChargeTime", 0.5f).Set("minSpeedScale", 1f).Set("maxSpeedScale", 1f);
            });
            data.Set("prefab", gun);
            Grunt gruntPrefab = Arena.Grunt("Grunt", Team.Badguys, 5);
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            Grunt target = Arena.Spawn(gruntPrefab, 240f, 60f);
            hero.EquipItem(data, 0);
            Rewired.Player input = ReInput.players.GetPlayer(0);
            input.SetAxis(RewiredConsts.Action.FighterMoveY, -1f);
            input.SetButton(RewiredConsts.Action.EquipSlotA, true, pad);
            EngineLoop.RunFrame();
            input.SetAxis(RewiredConsts.Action.FighterMoveY, 0f);
            input.SetButton(RewiredConsts.Action.EquipSlotA, false);

            PeaShooterProjectile shot = null;
            RunUntil(() => (shot = Object.FindObjectOfType<PeaShooterProjectile>()) != null, 30);
            Assert.Equal(7, hero.GetComponent<EnergyUser>().Energy.CurrentEnergy);
            float startY = shot.transform.position.y;
            EngineLoop.RunFrames(10);
            Assert.True(shot.transform.position.y < startY - 10f, "flies down: " + shot.transform.position);

            WeaponTests.Hit(shot, target);
            Assert.Equal(3, target.HealthUser.Health.CurrentHealth);
            RunUntil(() => shot == null, 120);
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
