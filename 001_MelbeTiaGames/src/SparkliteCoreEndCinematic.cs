/*
 * Plays the Sparklite core ending and then loads the next scene. SetupCinematicForBiome picks the
 * architect's dialogue node for the biome, and ShowCoreEndUI uses it later. The timeline depends
 * on a save flag: a viewer who has already seen the sequence gets a short version that finishes at
 * 3s. Anyone else gets the full version with camera moves, the beam, a fade to white and, at 11s,
 * a looping sound and the architect's dialog overlay, which finishes when its DialogFinished event
 * fires. Finishing stops the fade, refills saved health and loads either DigsiteBaron or Town. The
 * beam sound plays when the cinematic starts.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SparkliteCoreEndCinematic : CinematicManager
{
    #region Vars
    [Header("Sparklite Core End Cinematic")]
	[NotNull]
	[SerializeField]
	[Tooltip("")]
	private MelbeTiaGames.Sparklite.UI.UIDialog sparkliteCoreEndUIPrefab = null;

	[NotNull(IgnorePrefab = true)]
	[SerializeField]
	[Tooltip("")]
	private Transform coreAndHeroCameraTarget = null;

	[NotNull(IgnorePrefab = true)]
	[SerializeField]
	[Tooltip("")]
	private Transform coreCameraTarget = null;

	[NotNull(IgnorePrefab = true)] 
	[SerializeField] 
	[Tooltip("")] 
	private Transform sealTransform = null;

	[NotNull(IgnorePrefab = true)]
	[SerializeField]
	[Tooltip("")]
	private VaultSeal coreSealFX = null;

	[NotNull]
	[SerializeField]
	[Tooltip("")]
	private SoundEffect coreBeamSFX = null;

	[NotNull]
	[SerializeField]
	[Tooltip("")]
	private SoundEffect coreFoundersLoopSFX = null;
    
    /// <summary>
    /// Searched in order by GetDialogueNodeForBiomeID, so if two entries share a biome, the first
    /// one wins.
    /// </summary>
    [SerializeField] private List<BiomeSpecificSettings> biomeSettings;

    /// <summary>
    /// Any value above zero replaces the bloom intensity used by the fade; zero or a negative value
    /// falls back to 200.
    /// </summary>
    [SerializeField] private float bloomIntensityOverride;
    
    [SerializeField] private bool goToBaronFightOnComplete;
    
    [SerializeField] private SaveGameKey hasWatchedSequenceKey;

    
    private DialogueNode architectDialogueNode;
    private MelbeTiaGames.Sparklite.UI.ArchitectsDialog spawnedUI;
    
    [System.Serializable]
    class BiomeSpecificSettings
    {
        public BiomeID Biome;
        public DialogueNode ArchitectsNode;
    }
    #endregion

    /// <summary>
    /// Call this before the timeline reaches ShowCoreEndUI; if it is skipped or the biome has no
    /// entry, architectDialogueNode stays null.
    /// </summary>
    public void SetupCinematicForBiome(BiomeID biome)
    {
        this.architectDialogueNode = this.GetDialogueNodeForBiomeID(biome);
    }

    protected override void SetupCinematicTimeline()
    {
	    this.SetDuration(-1f);

	    SaveGameData data = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
	    // With no key assigned, the full sequence always plays.
	    if (this.hasWatchedSequenceKey != null && data.GenericProgression.GetBool(this.hasWatchedSequenceKey))
	    {
			this.AddCinematicEvent(0, this.WalkHeroToSealEvent);
		    this.AddCinematicEvent(0, this.MoveCameraToCore);
		    this.AddCinematicEvent(1f, this.FaceTowardsCamera);
		    this.AddCinematicEvent(1, this.StartBeamFX);
		    // The short path never shows the UI and calls the finish handler directly at 3s.
		    this.AddCinematicEvent(3f, this.HandleDialogFinished);
	    }
	    else
	    {
		    this.AddCinematicEvent(0, this.WalkHeroToSealEvent);
		    this.AddCinematicEvent(0, this.MoveCameraToCore);
		    this.AddCinematicEvent(1f, this.FaceTowardsCore);
		    this.AddCinematicEvent(3, this.MoveCameraToCoreAndHero);
		    this.AddCinematicEvent(4f, this.FaceTowardsCamera);
		    this.AddCinematicEvent(6, this.StartBeamFX);
		    this.AddCinematicEvent(8, this.StartVaultFade);
		    this.AddCinematicEvent(11, this.PlayFoundersLoopSFX);
		    this.AddCinematicEvent(11, this.ShowCoreEndUI);
	    }
	}

	protected override void OnCinematicStarted()
	{
        base.OnCinematicStarted();
		Singleton<SoundManager>.Instance.PlaySound2D(this.coreBeamSFX);
	}

    /// <summary>
    /// Linear scan; an empty list or a biome with no entry returns null.
    /// </summary>
    private DialogueNode GetDialogueNodeForBiomeID(BiomeID biomeID)
    {
        foreach(BiomeSpecificSettings set in biomeSettings)
        {
            if (set.Biome == biomeID)
            {
                return set.ArchitectsNode;
            }
        }
        return null;
    }

    private void MoveCameraToCoreAndHero()
    {
        this.CameraMarker.transform.DOMove(this.coreAndHeroCameraTarget.position, 2f);
    }

	private void MoveCameraToCore()
    {
        this.CameraMarker.transform.DOMove(this.coreCameraTarget.position, 3f);
    }

    private void WalkHeroToSealEvent()
    {
        this.StartCoroutine(this.WalkHeroToSeal());
    }

	private IEnumerator WalkHeroToSeal()
	{
		while (!this.TickWalkHeroToPosition(
			new TopDown2DVector(this.sealTransform.position), 
			Vector2.up))
		{
			// Steers once per physics step, so movement follows FixedUpdate rather than the frame
			// rate.
			yield return new WaitForFixedUpdate();
		}
    }

	private bool TickWalkHeroToPosition(TopDown2DVector destination, Vector2 endingFaceDirection)
	{
		// Both radii are compared against squared distances, so the hero stops within 2 units and
		// slows down inside 32 units (1024 = 32²).
		float destinationRadius = 4f;
		float slowdownRadius = 1024f;

		TopDown2DVector dirToDest = destination - this.ControlledHero.Root.TopDownPosition;

		if (dirToDest.GameSpaceXY.sqrMagnitude > destinationRadius)
		{
			this.ControlledHero.WantsTo.MoveDirection = dirToDest.GameSpaceXY.normalized;
			this.ControlledHero.WantsTo.FaceDirection = this.ControlledHero.WantsTo.MoveDirection;
			// Throttle scales with squared distance: at 16 units, 256/1024 = 0.25 gives 0.2 +
			// 0.8·0.25 = 0.4. Lerp clamps t, so anything beyond 32 units runs at full throttle,
			// and the throttle never drops below 0.2 while moving.
			this.ControlledHero.WantsTo.MoveThrottle = Mathf.Lerp(0.2f, 1f, dirToDest.GameSpaceXY.sqrMagnitude / slowdownRadius);

			return false;
		}
		else
		{
			// On arrival the walk stops and the hero takes the requested final facing, which is
			// Vector2.up for the seal.
			this.ControlledHero.WantsTo.MoveThrottle = 0;
			this.ControlledHero.WantsTo.FaceDirection = endingFaceDirection;
			return true;
		}
	}

    private void FaceTowardsCore()
    {
        this.ControlledHero.WantsTo.FaceDirection = Vector2.up;
    }

    private void FaceTowardsCamera()
    {
        this.ControlledHero.WantsTo.FaceDirection = Vector2.down;
    }

    private void StartBeamFX()
    {
	    this.coreSealFX.ShootLaser(VaultSealLaserFX.AnimSequence.VaultBeamUp);
    }

    private void StartVaultFade()
    {
        if (this.bloomIntensityOverride > 0)
        {
            Singleton<CameraManager>.Instance.StartVaultFadeToWhite(3.0f, this.bloomIntensityOverride);
        }
        else
        {
            Singleton<CameraManager>.Instance.StartVaultFadeToWhite(3.0f, 200.0f);
        }
    }

    private void PlayFoundersLoopSFX()
    {
		Singleton<SoundManager>.Instance.PlaySound2D(this.coreFoundersLoopSFX);
	}

	private void ShowCoreEndUI()
	{
        // The cast requires the prefab's overlay to be an ArchitectsDialog; any other dialog type
        // throws here.
        this.spawnedUI = (MelbeTiaGames.Sparklite.UI.ArchitectsDialog)this.sparkliteCoreEndUIPrefab.ShowAsOverlay(Player.FromGameObject(this.ControlledHero.gameObject));
        this.spawnedUI.ShowDialogueNode(this.architectDialogueNode);
        // Subscribed after the node is shown; this event is the only route to the scene change in
        // the full sequence.
        this.spawnedUI.DialogFinished += this.HandleDialogFinished;
    }

    private void HandleDialogFinished()
    {
        Singleton<CameraManager>.Instance.StopVaultFade();
        // Sets saved health to its maximum before the next scene loads.
        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.SavedHealthPoints.Current = 
            Singleton<ApplicationManager>.Instance.CurrentSaveGameData.SavedHealthPoints.Max;
        // The serialized flag chooses the destination scene; both loads skip the fade-out.
        if (this.goToBaronFightOnComplete)
        {
            SceneLoader.LoadScene("DigsiteBaron", requiredScenes: null, skipFadeOut: true);
        }
        else
        {
            SceneLoader.LoadScene("Town", requiredScenes: null, skipFadeOut: true);
        }
    }
}
