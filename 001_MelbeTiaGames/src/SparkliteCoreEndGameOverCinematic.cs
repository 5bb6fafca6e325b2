/*
 * Plays the end-of-game sequence as two chained coroutines. The timeline's only event starts
 * MoveHero. MoveHero walks the hero with TickWalkHeroToPosition, swaps the dead core for the alive
 * one, fires the beam and the white fade, starts a looping hum and opens the dialog overlay. The
 * dialog's DialogFinished event then starts DoPostDialogEvents, which stops that hum and snaps and
 * pans the camera marker across four rooms while helper coroutines clear muck tiles, damage the
 * sludges and poof catersplitter chains. It ends by awarding the achievement and loading the
 * Credits scene. activeFoundersLoopSFX is the state the two halves share, so it must be set before
 * the dialog opens.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using MelbeTiaGames.Sparklite;
using MelbeTiaGames.Sparklite.RoomEditor;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tools = MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using Random = UnityEngine.Random;

/// <summary>
/// Cinematic that plays after completing the Sparklite Core (after defeating the final boss).
/// </summary>
public class SparkliteCoreEndGameOverCinematic : CinematicManager
{
    /// <summary>
    /// Targets for the camera marker tweens. Each Start/End pair is used as a snap-then-pan: the
    /// marker is placed on Start and then tweened linearly to End.
    /// </summary>
    [Header("Camera Targets")]
    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform coreAndHeroCameraTarget = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform coreCameraTarget = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform foothillsCameraTargetStart = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform foothillsCameraTargetEnd = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform desertCameraTargetStart = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform desertCameraTargetEnd = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform forestCameraTargetStart = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform forestCameraTargetEnd = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform townCameraTarget = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform townCameraTargetEnd = null;

    /// <summary>
    /// walkTargetCoreReturn and sealTransform are the two stops the hero is walked to in MoveHero,
    /// and both walks end with the hero facing up.
    /// </summary>
    [Header("Walk Targets")]
    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform walkTargetCoreReturn = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform sealTransform = null;

    [Header("Actors")]
    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private VaultSeal coreSealFX = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private GameObject deadCore = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private GameObject aliveCore = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Room foothillsRoom = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private FX muckKilLFX = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private RoomPreviewer foothillsPreviewer = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Character sludgeA = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Character sludgeB = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Character sludgeC = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Character sludgeD = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Room desertRoom = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform desertLeftHalf = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Transform desertRightHalf = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private GameObject desertRumble = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Room forestRoom = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private FX catersplitPoof = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private SoundEffect catersplitPoofSFX = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private AnimTemplate catersplitterCleanHead = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private AnimTemplate catersplitterCleanWeak = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private AnimTemplate catersplitterCleanBody = null;

    [SerializeField, NotNull(IgnorePrefab = true), Tooltip("")]
    private Room townRoom = null;

    [Header("Assets")]
    [NotNull, SerializeField, Tooltip("")]
    private UIDialog sparkliteCoreEndUIPrefab = null;

    [NotNull, SerializeField]
    private DialogueNode architectDialogueNode = null;

    [NotNull, SerializeField, Tooltip("")]
    private MusicTrack music = null;

    [NotNull, SerializeField, Tooltip("")]
    private SoundEffect skyAmbience = null;

    [NotNull, SerializeField, Tooltip("")]
    private SoundEffect coreBeamSFX = null;

    [NotNull, SerializeField, Tooltip("")]
    private SoundEffect coreFoundersLoopSFX = null;

    [NotNull, SerializeField, Tooltip("")]
    private SoundEffect desertEarthquakeLoopSFX = null;

    [NotNull, SerializeField, Tooltip("")]
    private SoundEffect desertEarthquakeEndSFX = null;

    [NotNull, SerializeField, Tooltip("")]
    private UserAchievement defeatFinalBossAchievement = null;

    /// <summary>
    /// Set by ShowCoreEndUI to the overlay cast to ArchitectsDialog; its DialogFinished event is
    /// what resumes the sequence.
    /// </summary>
    private MelbeTiaGames.Sparklite.UI.ArchitectsDialog spawnedUI;
    /// <summary>
    /// Assigned just before the dialog is shown and stopped at the start of DoPostDialogEvents, so
    /// the hum lasts for the whole dialog.
    /// </summary>
    private SoundInstance activeFoundersLoopSFX;

    #region CinematicManager

    protected override void SetupCinematicTimeline()
    {
        // -1 is passed as the duration and only one event is scheduled, at time 0. In this class
        // the sequence ends by loading the Credits scene, not through a timeline event.
        this.SetDuration(-1);
        this.AddCinematicEvent(0, this.BeginMoveHeroCoroutine);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();
    }

    #endregion CinematicManager

    private void BeginMoveHeroCoroutine()
    {
        this.StartCoroutine(this.MoveHero());
    }

    /// <summary>
    /// Runs the pre-dialog half in strict order. Camera tweens are started without waiting, so they
    /// run while the hero walks.
    /// </summary>
    private IEnumerator MoveHero()
    {
        // Move Camera to Core
        this.MoveCameraToCore();

        yield return this.WalkHeroToCoreReturn();

        // Face towards core
        this.FaceTowardsCore();

        // Start beam sfx 
        Tools.Singleton<SoundManager>.Instance.PlaySound2D(this.coreBeamSFX);

        yield return new WaitForSeconds(0.5f);

        // Heal Core
        float walkSpeed = 3;
        // walkSpeed is used as the core's drop duration, and the wait below uses the same value.
        // The core therefore finishes its 3 s descent before the camera moves to frame core and
        // hero.
        this.HealCore(walkSpeed);

        yield return new WaitForSeconds(walkSpeed);

        this.MoveCameraToCoreAndHero();

        // Wait for Camera to get into position
        yield return this.WalkHeroToSeal();

        this.FaceTowardsCamera();

        yield return new WaitForSeconds(1.0f);

        // Start Showing VFX for core healing
        this.StartBeamFX();

        yield return new WaitForSeconds(2.0f);

        // Start Vault vfx fade out
        this.StartVaultFade();

        yield return new WaitForSeconds(3.0f);

        // Stored here, before the dialog opens, because DoPostDialogEvents stops the hum through
        // this field.
        this.activeFoundersLoopSFX = Tools.Singleton<SoundManager>.Instance.PlaySound2D(this.coreFoundersLoopSFX);

        // Start ui
        this.ShowCoreEndUI();
    }

    private void MoveCameraToCoreAndHero()
    {
        // Move Camera
        this.CameraMarker.transform.DOMove(this.coreAndHeroCameraTarget.position, 2.0f);
    }

    /// <summary>
    /// Three-second tween that MoveHero does not wait on, so it overlaps the walk to
    /// walkTargetCoreReturn.
    /// </summary>
    private void MoveCameraToCore()
    {
        // Move Camera
        this.CameraMarker.transform.DOMove(this.coreCameraTarget.position, 3.0f);
    }

    /// <summary>
    /// Polls once per physics step until TickWalkHeroToPosition reports arrival; there is no
    /// timeout.
    /// </summary>
    private IEnumerator WalkHeroToCoreReturn()
    {
        while (this.TickWalkHeroToPosition(new TopDown2DVector(this.walkTargetCoreReturn.position), Vector2.up) == false)
        {
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator WalkHeroToSeal()
    {
        while (this.TickWalkHeroToPosition(new TopDown2DVector(this.sealTransform.position), Vector2.up) == false)
        {
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Makes one steering step per call and returns false while the hero is still farther than 2
    /// units away. It returns true once the hero is within that distance, so the walk coroutines
    /// loop on it until it succeeds.
    /// </summary>
    private bool TickWalkHeroToPosition(TopDown2DVector destination, Vector2 endingFaceDirection)
    {
        // Both thresholds are squared distances: arrival is within 2 units (2² = 4), and the
        // throttle ramp runs over 32 units (32² = 1024).
        float completedDistSqr = 4.0f;
        float slownDownDistSqr = 1024.0f;
        TopDown2DVector diff = destination - this.ControlledHero.Root.TopDownPosition;
        if (diff.GameSpaceXY.sqrMagnitude > completedDistSqr)
        {
            this.ControlledHero.WantsTo.MoveDirection = diff.GameSpaceXY.normalized;
            this.ControlledHero.WantsTo.FaceDirection = this.ControlledHero.WantsTo.MoveDirection;
            // Mathf.Lerp clamps t to 0..1, so the throttle is 0.4 beyond 32 units and falls toward
            // 0.2 as the hero closes in. At 16 units, t = 256 / 1024 = 0.25, which gives a
            // throttle of 0.25.
            this.ControlledHero.WantsTo.MoveThrottle = Mathf.Lerp(0.2f, 0.4f, diff.GameSpaceXY.sqrMagnitude / slownDownDistSqr);
            return false;
        }

        // On arrival the throttle is zeroed and the requested ending facing is applied, which lets
        // the walk loop stop calling.
        this.ControlledHero.WantsTo.MoveThrottle = 0.0f;
        this.ControlledHero.WantsTo.FaceDirection = endingFaceDirection;
        return true;
    }

    private void FaceTowardsCore()
    {
        this.ControlledHero.WantsTo.FaceDirection = Vector2.up;
    }

    private void HealCore(float tweenDuration)
    {
        // Disable Core (Dead)
        this.deadCore.SetActive(false);

        // Enable Core (Alive) Start it below.
        float healedCoreHeight = 351.1f;
        // Starts 150 units above its rest height, at y = 501.1 with x fixed at 242. DOMoveY then
        // drops it to 351.1.
        this.aliveCore.transform.position = new Vector3(242f, healedCoreHeight + 150, 0);

        // Move the alive core into position.
        this.aliveCore.transform.DOMoveY(healedCoreHeight, tweenDuration).OnComplete(this.OnCoreTweenComplete);
        this.aliveCore.SetActive(true);
    }

    private void OnCoreTweenComplete()
    {
        // Add a parallax-ness to the core overlay so it doesn't seem so static.
        ParallaxObject parallax = this.aliveCore.AddComponent<ParallaxObject>();
        // The parallax component is attached only after the drop tween has completed.
        parallax.ParallaxFactor = -0.4f;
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
        // The 3.0 and 200.0 values go straight to the camera manager. MoveHero waits 3 s after
        // this call before starting the hum and the dialog.
        Tools.Singleton<CameraManager>.Instance.StartVaultFadeToWhite(3.0f, 200.0f);
    }

    private void ShowCoreEndUI()
    {
        // The cast throws InvalidCastException if ShowAsOverlay returns a dialog that is not an
        // ArchitectsDialog. The overlay is tied to the player who owns the controlled hero.
        this.spawnedUI = (ArchitectsDialog)this.sparkliteCoreEndUIPrefab.ShowAsOverlay(Player.FromGameObject(this.ControlledHero.gameObject));
        this.spawnedUI.ShowDialogueNode(this.architectDialogueNode);
        // This subscription is the only route into DoPostDialogEvents.
        this.spawnedUI.DialogFinished += this.HandleDialogFinished;
    }

    /// <summary>
    /// In each room section the waits add up to that room's pan time, so a pan ends just as the
    /// next room is revealed. Foothills: 2 + 3.9 + 0.2 + 0.2 + 0.2 + 2.2 = 8.7 s. Desert: 2 + 4 +
    /// 1.2 + 1.0 = 8.2 s.
    /// </summary>
    private IEnumerator DoPostDialogEvents()
    {
        // Stop the hum sound
        this.activeFoundersLoopSFX.Stop();

        // Start music
        Tools.Singleton<MusicManager>.Instance.StopMusic();
        Tools.Singleton<MusicManager>.Instance.PlayMusic(this.music);

        // Stop the Vault Fade
        Tools.Singleton<CameraManager>.Instance.StopVaultFade();

        // Clear Room Boundaries
        Tools.Singleton<CameraManager>.Instance.ClearAllRoomBoundaries();

        // Start by panning across the Foothills
        this.foothillsRoom.SetEnabled(true);
        // Room boundaries are cleared first, which lets the marker be snapped here, outside the
        // core room.
        this.CameraMarker.transform.position = this.foothillsCameraTargetStart.position;
        this.CameraMarker.transform.DOMove(this.foothillsCameraTargetEnd.position, 8.7f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(2f);

        // Start showing muck getting cleaned
        this.StartCoroutine(this.CleanupMuck(2.5f));
        yield return new WaitForSeconds(3.9f);

        // Kill first set of sludge
        this.KillSludge(this.sludgeA);
        yield return new WaitForSeconds(0.2f);

        // Kill second set of sludge
        this.KillSludge(this.sludgeB);
        yield return new WaitForSeconds(0.2f);

        // Set third set of sludge
        this.KillSludge(this.sludgeC);
        yield return new WaitForSeconds(0.2f);

        // Kill fourth set of sludge
        this.KillSludge(this.sludgeD);
        yield return new WaitForSeconds(2.2f);

        // Reveal the desert
        this.CameraMarker.transform.DOKill();
        this.desertRoom.SetEnabled(true);
        // Rumble and rift particles are switched off at the reveal and switched on only when the
        // halves start moving.
        this.desertRumble.SetActive(false);
        this.SetRiftParticlesEnabled(false);
        this.CameraMarker.transform.position = this.desertCameraTargetStart.position;
        this.CameraMarker.transform.DOMove(this.desertCameraTargetEnd.position, 8.2f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(2f);

        // Split the 2 sides of Dustheart; start rumble
        DOTween.To(
            () => { return this.desertLeftHalf.transform.position.x; },
            v => { this.desertLeftHalf.transform.SetPositionX(Mathf.RoundToInt(v)); },
            this.desertLeftHalf.transform.position.x + 24,
            4.0f).SetEase(Ease.OutCubic);
        // The left half shifts +24 in x and the right half -24, each over 4 s with OutCubic
        // easing. Each setter rounds to a whole number, so positions change in integer steps.
        DOTween.To(
            () => { return this.desertRightHalf.transform.position.x; },
            v => { this.desertRightHalf.transform.SetPositionX(Mathf.RoundToInt(v)); },
            this.desertRightHalf.transform.position.x - 24,
            4.0f).SetEase(Ease.OutCubic);
        this.desertRumble.SetActive(true);
        // Kept in a local so it can be stopped after the 4 s wait, which matches the length of the
        // split tweens.
        SoundInstance activeEarthquakeLoopSFX = Tools.Singleton<SoundManager>.Instance.PlaySound2D(this.desertEarthquakeLoopSFX);
        this.SetRiftParticlesEnabled(true);
        yield return new WaitForSeconds(4.0f);

        // Stop rumble
        this.desertRumble.SetActive(false);
        this.SetRiftParticlesEnabled(false);
        activeEarthquakeLoopSFX.Stop();
        Tools.Singleton<SoundManager>.Instance.PlaySound2D(this.desertEarthquakeEndSFX);

        yield return new WaitForSeconds(1.2f);

        // Reveal Elderbug
        this.forestRoom.SetEnabled(true);
        this.forestRoom.GetComponent<Room>().SetAIEngagement(true);

        yield return new WaitForSeconds(1.0f);

        // Reveal the forest: Pan the camera to the Caters
        this.CameraMarker.transform.DOKill();
        this.CameraMarker.transform.position = this.forestCameraTargetStart.position;
        this.CameraMarker.transform.DOMove(this.forestCameraTargetEnd.position, 6f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.5f);

        // Heads are collected first. Body and weak nodes are then reached through each head's
        // GetAllNodesInChain.
        CatersplitterNode[] catersplitters = this.forestRoom.GetComponentsInChildren<CatersplitterNode>();
        List<CatersplitterNode> catersplitterHeads = new List<CatersplitterNode>();
        foreach (CatersplitterNode c in catersplitters)
        {
            if (c.IsHeadNode)
            {
                catersplitterHeads.Add(c);
            }
        }

        // Kill catersplitters
        foreach (CatersplitterNode c in catersplitterHeads)
        {
            // Chains are poofed one at a time, each awaited, with 0.5 s between them. With a 1.0 s
            // duration, two heads take about 3 s.
            yield return this.StartCoroutine(this.PoofCatersplitter(c, 1.0f));
            yield return new WaitForSeconds(0.5f);
        }

        yield return new WaitForSeconds(1.5f);

        // Reveal town
        this.townRoom.SetEnabled(true);
        this.CameraMarker.transform.DOKill();
        this.CameraMarker.transform.position = this.townCameraTarget.position;
        // The camera background is set to RGB (111, 150, 160) when the town is shown.
        ProCamera2D.Instance.GetComponent<Camera>().backgroundColor = new Color32(111, 150, 160, 255);

        yield return new WaitForSeconds(1.0f);

        this.TryAwardAchievementForBeatingBossFinal();

        yield return new WaitForSeconds(4.0f);

        // Started 5 s after the town reveal. The waits below (2 + 8 = 10 s) end with this 10 s
        // pan, followed by 5 s more before the credits.
        this.CameraMarker.transform.DOMove(this.townCameraTargetEnd.position, 10f).SetEase(Ease.OutCubic);

        yield return new WaitForSeconds(2f);

        // The sky ambience sound is optional; with no sound assigned, the wait timing is
        // unchanged.
        if (this.skyAmbience != null)
        {
            Tools.Singleton<SoundManager>.Instance.PlaySound2D(this.skyAmbience);
        }

        yield return new WaitForSeconds(8.0f);

        yield return new WaitForSeconds(5.0f);

        // Continue to credits
        SceneLoader.LoadScene("Credits");
    }

    /// <summary>
    /// Clears shallow muck tiles in a random order. For each tile it spawns an FX, waits, then
    /// removes the tile. The pause per tile is duration divided by the tile count, so 50 tiles over
    /// 2.5 s gives 0.05 s each. With no tiles the loop body, and its division, never runs.
    /// </summary>
    private IEnumerator CleanupMuck(float duration)
    {
        // Find the Muck tiles
        MasterTilemaps tilemaps = this.foothillsPreviewer.GetComponentInChildren<MasterTilemaps>();
        Tilemap muck = tilemaps.GetSurfaceTilemapLayer(SurfaceID.MuckShallow);
        TilemapContents allMuck = muck.GetAllNonEmptyTiles();
        Vector3Int[] muckTileCells = allMuck.GetAllPositions();
        muckTileCells.Shuffle();

        foreach (Vector3Int muckCell in muckTileCells)
        {
            // Z is forced to 0, so the FX position and SetTile both use the layer-0 cell.
            Vector3Int muckCell3D = new Vector3Int(muckCell.x, muckCell.y, 0);
            Vector3 position = muck.CellToWorld(muckCell3D);
            WorldObject.Spawn2D<FX>(this.muckKilLFX, new TopDown2DVector(position), -90.0f);
            yield return new WaitForSeconds(duration / muckTileCells.Length);

            // Clear the surface
            muck.SetTile(muckCell3D, null);
        }
    }

    /// <summary>
    /// Swaps every node in the head's chain to a clean template and poofs it, waiting duration
    /// divided by the chain count per node. A chain of 5 over 1.0 s gives 0.2 s per node.
    /// </summary>
    private IEnumerator PoofCatersplitter(CatersplitterNode head, float duration)
    {
        List<CatersplitterNode> chain = head.GetAllNodesInChain();
        foreach (CatersplitterNode c in chain)
        {
            // Swap to the clean templates so they don't respawn on death
            if (c.IsHeadNode)
            {
                c.CurrentAnimTemplate = this.catersplitterCleanHead;
            }
            else if (c.IsWeakNode)
            {
                c.CurrentAnimTemplate = this.catersplitterCleanWeak;
            }
            else
            {
                c.CurrentAnimTemplate = this.catersplitterCleanBody;
            }

            // Spawn poof effect and sound
            FX spawnedFX = WorldObject.Spawn2D<FX>(this.catersplitPoof, c.Root.FindNodeByID(NodeID.CenterOfMass).TopDownPosition, -90.0f);
            Singleton<SoundManager>.Instance.PlaySoundOn(this.catersplitPoofSFX, spawnedFX);

            yield return new WaitForSeconds(duration / chain.Count);
        }
    }

    /// <summary>
    /// Builds a fresh DamageInfo at runtime (Amount 40000, Method None, Reaction Flinch) and
    /// applies it through the sludge's HealthUser, at the sludge's own position.
    /// </summary>
    private void KillSludge(Character sludge)
    {
        var poisonInfo = ScriptableObject.CreateInstance<DamageInfo>();
        poisonInfo.Amount = 40000.0f;
        poisonInfo.Method = DamageInfo.DamageMethod.None;
        poisonInfo.Reaction = DamageInfo.HitReaction.Flinch;

        sludge.GetComponent<HealthUser>().Health.TakeDamage(
            new Damage(poisonInfo, sludge.Root.TopDownPosition));
    }

    /// <summary>
    /// Toggles only the emission module of every particle system under both halves. In Unity,
    /// setting enabled on the EmissionModule copy still affects the system.
    /// </summary>
    private void SetRiftParticlesEnabled(bool enabled)
    {
        ParticleSystem[] leftParticles = this.desertLeftHalf.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in leftParticles)
        {
            ParticleSystem.EmissionModule f = p.emission;
            f.enabled = enabled;
        }

        ParticleSystem[] right = this.desertRightHalf.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in right)
        {
            ParticleSystem.EmissionModule f = p.emission;
            f.enabled = enabled;
        }
    }

    /// <summary>
    /// Awards to Player.Primary, which is not necessarily the player the dialog overlay was tied
    /// to.
    /// </summary>
    private void TryAwardAchievementForBeatingBossFinal()
    {
        if (this.defeatFinalBossAchievement != null)
        {
            Player.Primary.User.Achievements.Award(this.defeatFinalBossAchievement);
        }
    }

    /// <summary>
    /// Subscribed in ShowCoreEndUI; it starts the post-dialog half as a new coroutine.
    /// </summary>
    private void HandleDialogFinished()
    {
        this.StartCoroutine(this.DoPostDialogEvents());
    }
}
