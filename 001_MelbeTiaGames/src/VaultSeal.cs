/*
 * On/off switch that owns a laser effect: it hides the laser on initialize, shows it again to play
 * or skip an animation sequence, and kills it with a Die message. The biome is passed on to the
 * required BiomeAnimTemplateSet.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Vault seal, used as part of an Encounter. It can shoot a <seealso cref="VaultSealLaserFX"/>
/// up to the ceiling.
/// </summary>
[RequireComponent(typeof(BiomeAnimTemplateSet))]
public class VaultSeal : OnOffSwitch
{
	[Header("Vault Seal")]
	[SerializeField]
	private VaultSealLaserFX laser;

	private BiomeAnimTemplateSet animTemplateSet;

	/// <summary>
	/// Looked up lazily on first use, so SetBiome works no matter when it is first called.
	/// </summary>
	private BiomeAnimTemplateSet AnimTemplateSet
	{
		get
		{
			if (this.animTemplateSet == null)
			{
				this.animTemplateSet = this.GetExpectedComponent<BiomeAnimTemplateSet>();
			}

			return this.animTemplateSet;
		}
	}

	public void SetBiome(BiomeID biome)
	{
		this.AnimTemplateSet.SetBiome(biome);
	}

	public void FastForwardLaser(VaultSealLaserFX.AnimSequence animSequence)
	{
		this.laser.gameObject.SetActive(true);
		this.laser.SkipAnimation(animSequence);
	}

	public void ShootLaser(VaultSealLaserFX.AnimSequence animSequence)
	{
		this.laser.gameObject.SetActive(true);
		this.laser.StartAnimation(animSequence);
	}

	public void KillLaser(bool destroyImmediately = false)
	{
		this.laser.SendMsg(new FX.Messages.Die() { DestroyImmediately = destroyImmediately });
	}

	protected override void Initialize()
	{
		base.Initialize();
		this.laser.gameObject.SetActive(false);
	}
}
