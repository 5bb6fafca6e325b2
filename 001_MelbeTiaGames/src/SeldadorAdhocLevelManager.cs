/*
 * Test level manager that makes player 0's hero invincible once the level enters running and, each
 * frame, plays testSFX on that hero when P is pressed.
 */
using UnityEngine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Sparklite.WorldGen;

/// <summary>
/// Adhoc level manager for testing. Make sure adhoc scenes aren't checked in with this!
/// </summary>
public class SeldadorAdhocLevelManager : AdhocLevelManager
{
	[Header("Seldador Adhoc Level Manager")]
	[SerializeField]
	private SoundEffect testSFX;

	/// <summary>
	/// Returns the ground height under the object's top-down root position as WorldPhysics reports
	/// it.
	/// </summary>
	public float HackGetGroundHeight(WorldObject worldObject)
	{
		return WorldPhysics.GetHeightAtPosition(worldObject.Root.TopDownPosition);
	}

	protected override void OnEnterRunning()
	{
		base.OnEnterRunning();

		Player p0 = Player.FromIndex(0);
		var playerHero = p0.PlayerObject.GetComponent<Hero>();
		playerHero.HealthUser.SetInvincible(true);
	}

	protected override void Update()
	{
		base.Update();

		// Returns early while player 0 or its object is missing, so the hero lookup below never
		// reads a null player.
		if ((Player.FromIndex(0) == null) || (Player.FromIndex(0).PlayerObject == null))
		{
			return;
		}

		Hero playerHero = Player.FromIndex(0).PlayerObject.GetComponent<Hero>();
		if (Input.GetKeyDown(KeyCode.P))
		{
			Singleton<SoundManager>.Instance.PlaySoundOn(this.testSFX, playerHero, NodeID.Root);
		}
	}
}
