/*
 * A Doodad that is launched by knockback hits. Its Active state turns the hit's direction and
 * force into a vertical force and a clamped ground-plane force on its BipedController2D. On the
 * first such hit it also sprays its configured loot as projectiles. The controller's HitGround
 * event spawns an optional landing FX. LateInitialize wires that event and makes any Rigidbody2D
 * non-kinematic so physics can move the rock.
 */
using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public class KnockRock : Doodad
{
	protected class KnockRockStateMachine : DoodadStateMachine
	{
		/// <summary>
		/// Active state
		/// </summary>
		protected class Active : DoodadStateMachine.Active
		{
			private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {
				// Other hit reactions skip the launch but still reach the next handler below.
				if (msg.ReceivedDamage.Info.Reaction == DamageInfo.HitReaction.Knockback)
				{
                    KnockRock knockRock = (KnockRock)instance.User;
					BipedController2D controller = knockRock.GetExpectedComponent<BipedController2D>();

                    TopDown2DVector direction = msg.ReceivedDamage.Direction;
					// Unity's integer Random.Range excludes the maximum, so the jitter is a whole
					// number of degrees from -20 to 19.
					direction.Rotate(Random.Range(-20, 20));
					direction.ClampPitch(60f, 60f);
					float vForce = direction.GameHeight * msg.ReceivedDamage.Force;
					controller.SetVerticalForce(vForce);

					Vector2 xyForce = direction.GameSpaceXY * msg.ReceivedDamage.Force;
					// The cap falls as force rises: 175 at forces up to 1000, 50 at 1200 and
					// above, and linear in between. For example, force 1100 gives 112.5.
					float maxForce = Mathf.Lerp(175f, 50f, Mathf.InverseLerp(1000f, 1200f, msg.ReceivedDamage.Force));
					xyForce = Vector2.ClampMagnitude(xyForce, maxForce);
					controller.ApplyForce(xyForce);

					// The flag is set only after a drop, so loot sprays on the first knockback
					// only.
					if (!knockRock.hasDroppedKnockLoot) {
						knockRock.DropKnockRockLoot();
					}
				}

				StateMachine.StateNextHandler(instance, ref msg);
            }
		}
	}

	[HeaderAttribute("Knock Rock")]
	[SerializeField]
	[Tooltip("The FX to play when this KnockRock lands.")]
	private FX landingFX;

    [SerializeField]
    [Tooltip("Loot to drop when getting knocked.")]
    private LootInfo lootOnKnock;

    private bool hasDroppedKnockLoot;

    protected override void LateInitialize()
    {
        base.LateInitialize();
        
        this.GetExpectedComponent<BipedController2D>().HitGround += this.OnHitGround;

        Rigidbody2D rigidbody = this.GetComponent<Rigidbody2D>();
        if(rigidbody != null) {
            rigidbody.isKinematic = false;
        }
    }

    private void OnHitGround(object sender, BaseController2D.HitGroundEventArgs e)
    {
        if (this.landingFX != null) { 
		    WorldObject.Spawn2D<FX>(this.landingFX, this.Root.TopDownPosition, -90f);
        }
	}

    private void DropKnockRockLoot()
    {
        // With no loot configured the flag stays false, so this check reruns on each knockback
        // without effect.
        if (lootOnKnock == null)
        {
            return;
        }

        ProjectileSpawner spawner = PatternSpawner<Projectile>.SpawnOn<ProjectileSpawner>(this.CenterOfMassNode.transform, DamageOwner.None);

        spawner.RotationSpeedMinMax = new FloatBounds(180f, 360f);
        spawner.SpeedXYMinMax = new FloatBounds(7f, 20f);
        spawner.SpeedZMinMax = new FloatBounds(100f, 150f);

        spawner.ShotPattern = ApplicationManager.Instance.HeadingPatterns.RandomRadial;

        // Randomize the order of the elements as to not spawn a set of "equal" elements - they could still be
        // different due to their internal "random" nature, but we want it to be as non-biased as possible.
        List<PickupInfo> categoryPickups = this.lootOnKnock.GetRandomLootCollection().RandomizePickups();

        // Entries without a projectile prefab are skipped, so the spawner may receive fewer
        // projectiles than pickups, or none.
        List<Projectile> projectiles = new List<Projectile>(categoryPickups.Count);
        foreach (PickupInfo info in categoryPickups)
        {
            if (info.ProjPrefab == null)
            {
                string.Format("Doodad {0} Can't drop pickup {1} because no Projectile prefab is specified in pickup.", this, info);
                continue;
            }
            projectiles.Add((Projectile)info.ProjPrefab);
        }

        spawner.AssignAmmo(projectiles.ToArray());
        spawner.StartSpawning();

        this.hasDroppedKnockLoot = true;
    }
}
