using MelbeTiaGames.Host;
using Rewired;
using UnityEngine;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// Job 21: energy.
    /// </summary>
    public class EnergyTests : ArenaTest
    {
        /// <summary>
        /// The hero's 10 energy pays two shots of 5 (consumed, then depleted); a third is refused. Energy pickups
        /// refill it: 3 points (gained), then 20 clamped to the maximum (full); one that a grunt touches is
        /// not taken. (Recharging waits a minute after use here, so only the pickups refill it.)
        /// </summary>
        [Fact]
        public void ShotsConsumeEnergyAndPickupsRefillIt()
        {
            GameObject gruntPrefab = Arena.Grunt("Grunt", Team.Badguys, 5).gameObject;
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            Energy energy = hero.GetComponent<EnergyUser>().Set("rechargeDelayAfterUse", 60f).Energy;
            Heard heard = new Heard();
            energy.NotificationListeners.AddListener(heard);
            hero.EquipItem(Arena.PeaShooters(5), 0);

            Arena.Fire(pad);
            Arena.Fire(pad);
            Arena.Fire(pad);
            Assert.Equal(0, energy.CurrentEnergy);
            Assert.Single(heard.Of<Energy.Notify.EnergyConsumed>());
            Assert.Single(heard.Of<Energy.Notify.EnergyDepleted>());
            Assert.Equal(2, Object.FindObjectsOfType<PeaShooterProjectile>().Length);

            EnergyTests.Touch(EnergyTests.Pickup(3, hero), hero.gameObject);
            Assert.Equal(3, energy.CurrentEnergy);
            Assert.Single(heard.Of<Energy.Notify.EnergyGained>());

            Pickup big = EnergyTests.Pickup(20, hero);
            EnergyTests.Touch(big, Object.Instantiate(gruntPrefab));
            Assert.Equal(3, energy.CurrentEnergy);
            EnergyTests.Touch(big, hero.gameObject);
            Assert.Equal(10, energy.CurrentEnergy);
            Assert.Single(heard.Of<Energy.Notify.EnergyFull>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Energy spent by shots comes back by itself, a point a second.
        /// </summary>
        [Fact]
        public void SpentEnergyRechargesOverTime()
        {
            Joystick pad = ReInput.controllers.AddJoystick("Pad");
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            Energy energy = hero.GetComponent<EnergyUser>().Energy;
            hero.EquipItem(Arena.PeaShooters(5), 0);

            Arena.Fire(pad);
            Assert.Equal(5, energy.CurrentEnergy);
            RunUntil(() => energy.CurrentEnergy == 6, 70);
            EngineLoop.RunFrames(125);
            Assert.Equal(8, energy.CurrentEnergy);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// An energy pickup that skips its glide to the hero fills the energy of the hero who touches it at once.
        /// </summary>
        [Fact]
        public void PickupWithoutGlideGoesToTheHeroWhoTouchesIt()
        {
            Hero hero = Arena.Level(Arena.Hero()).LastSpawnedHero;
            Energy energy = hero.GetComponent<EnergyUser>().Energy;
            energy.ConsumeEnergy(10);
            EnergyPickupInfo info = Objects.Asset<EnergyPickupInfo>("QuickEnergy").Set("value", 10).Set("skipLerp", true).Set("animTemplate", Arena.Anims());
            Pickup pickup = global::Pickup.SpawnAtPosition(info, hero.Root.TopDownPosition + new TopDown2DVector(new Vector2(20f, 0f), 0f));

            EnergyTests.Touch(pickup, hero.gameObject);
            Assert.Equal(10, energy.CurrentEnergy);
            Assert.True(pickup == null);
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static Pickup Pickup(int value, WorldObject near)
        {
            EnergyPickupInfo info = Objects.Asset<EnergyPickupInfo>("Energy" + value).Set("value", value).Set("animTemplate", Arena.Anims());
            return global::Pickup.SpawnAtPosition(info, near.Root.TopDownPosition + new TopDown2DVector(new Vector2(20f, 0f), 0f));
        }

        /// <summary>
        /// The contact of <paramref name="toucher"/>'s body with the pickup's trigger, then frames until it is taken or not.
        /// </summary>
        private static void Touch(Pickup pickup, GameObject toucher)
        {
            EngineLoop.RunFrame();
            Collider2D body = toucher.transform.Find("Collision").GetComponent<Collider2D>();
            typeof(Pickup).GetMethod("OnTriggerEnter2D", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(pickup, new object[] { body });
            EngineLoop.RunFrames(60);
        }
    }
}
