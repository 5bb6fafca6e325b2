/*
 * Runs the Baron final boss fight across a set of platforms. LateInitialize wires each platform's
 * two doors and its vault seal to handlers here. Walking through a door swaps which platform is
 * active. Turning on a seal kills the boss once every platform's seal has been stepped into. While
 * the fight is playing, the Baron camera target's influence is blended every update from the
 * hero's height between two markers.
 */
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

public class BaronFinalBossEncounter : BossEncounter
{
    [Header("Baron Final Boss Encounter")]
    [SerializeField]
    [Tooltip("")] GameObject baronCameraTarget;

    [SerializeField]
    [Tooltip("")] GameObject baronMinCameraWeightMarker;

    [SerializeField]
    [Tooltip("")] GameObject baronMaxCameraWeightMarker;

    [SerializeField]
    [Tooltip("")] BaronAttackPoint bulletHellPoint;

    [SerializeField]
    [Tooltip("")] GameObject bulletHellWarning;

    [SerializeField]
    [Tooltip("")] BaronAttackPoint[] attackPoints;

    [SerializeField]
    [Tooltip("")] GameObject[] laserLanesVertical;

    [SerializeField]
    [Tooltip("")] GameObject[] laserLanesHorizontal;

    [SerializeField]
    [Tooltip("")] GameObject lightningBoltInsta;

    [SerializeField]
    [Tooltip("")] GameObject[] lightningBoltRain;

    [Space, SerializeField]
    [Tooltip("")] BaronBossPlatform[] platforms;

    [SerializeField]
    [Tooltip("")] BiomeID[] vaultSealBiomeOrder;

    [SerializeField]
    [Tooltip("")] VaultSeal[] backgroundVaultSeals;

    [SerializeField]
    [Tooltip("")] private Ease baronCameraWeightEase = Ease.Linear;

    public BaronAttackPoint BulletHellPoint
    {
        get { return bulletHellPoint; }
    }
    public BaronAttackPoint[] AttackPoints   
    {
        get { return attackPoints; }
    }
    public GameObject[] LaserLanesVertical
    {
        get { return laserLanesVertical; }
    }
    public GameObject[] LaserLanesHorizontal
    {
        get { return laserLanesHorizontal; }
    }
    public GameObject LightningBoltInsta
    {
        get { return lightningBoltInsta; }
    }
    public GameObject[] LightningBoltRain
    {
        get { return lightningBoltRain; }
    }
    public GameObject  BulletHellWarning
    {
        get { return bulletHellWarning; }
    }
    /// <summary>
    /// Returns the first platform in array order whose object is active in the hierarchy, or null
    /// if none is. During a door transition two platforms can be active, and then the earlier one
    /// in the array wins.
    /// </summary>
    public BaronBossPlatform CurrentPlatform
    {
        get
        {
            foreach (var platform in platforms)
                if (platform.gameObject.activeInHierarchy)
                    return platform;

            return null;
        }
    }

    /// <summary>
    /// When the player enters the encounter and does not go thru the platform doors.
    /// </summary>
    public void DEBUG_OnEnterViaDebugDoor() { }

    public void SetPlatformEnabled(BaronBossPlatform platform, bool isEnabled)
    {
        platform.gameObject.SetActive(isEnabled);
    }

    /// <summary>
    /// Gives the active platform's seal the biome at its own index, then hands the following
    /// biomes, wrapping around, to the background seals in order. Expects activePlatform to be an
    /// element of platforms, found by reference. Expects platforms to be as long as
    /// vaultSealBiomeOrder, since one index reads both. Example: with four biomes and the active
    /// platform at index 1, background seals 0, 1 and 2 get biomes 2, 3 and 0.
    /// </summary>
    public void RefreshVaultSealAnimTemplatesForActivePlatform(BaronBossPlatform activePlatform)
    {
        int activePlatformIndex = 0;
        while(platforms[activePlatformIndex] != activePlatform)
            ++activePlatformIndex;

        activePlatform.VaultSeal.SetBiome(vaultSealBiomeOrder[activePlatformIndex]);

        int vaultBiomeIndex = activePlatformIndex;
        for (int i = 0; i < backgroundVaultSeals.Length; ++i)
        {
            vaultBiomeIndex = (vaultBiomeIndex + 1) % vaultSealBiomeOrder.Length;
            var vaultSealBiomeIndex = vaultSealBiomeOrder[vaultBiomeIndex];

            var backgroundVaultSeal = backgroundVaultSeals[i];
            backgroundVaultSeal.SetBiome(vaultSealBiomeIndex);

            // A background seal whose platform's seal was already stepped into is switched on and
            // skipped to VaultBeamUp, so finished seals show as finished.
            if (platforms[vaultBiomeIndex].IsSealSteppedInto)
            {
                backgroundVaultSeal.SendMsg(new OnOffSwitch.Messages.TurnOn());
                backgroundVaultSeal.FastForwardLaser(VaultSealLaserFX.AnimSequence.VaultBeamUp);
            }
        }
    }

    public void CleanUpForMovingBetweenPlatforms()
    {
        // Destroy lingering projectiles, loot, and appearing doodads.
        this.TypeSweep<Projectile>();
        this.TypeSweep<Pickup>();
        this.TypeSweep<Doodad>();
    }

    /// <summary>
    /// Scans by squared distance, which ranks points the same as true distance without a square
    /// root. Only a strictly smaller value replaces the best, so ties keep the earlier point, and
    /// an empty array gives null. Example: points 3 and 2 away give 9 and 4, so the second wins.
    /// </summary>
    public BaronAttackPoint GetClosestAttackPoint(TopDown2DVector position)
    {
        // Note: this could get contentious between heroes.
        var maybeBestPoint = ((BaronAttackPoint)null, float.MaxValue);

        for (int i = 0; i < AttackPoints.Length; ++i)
        {
            var attackPoint = AttackPoints[i];
            var sqrMagnitude = (attackPoint.Position - position).SqrMagnitude;

            if (sqrMagnitude < maybeBestPoint.Item2)
            {
                maybeBestPoint.Item2 = sqrMagnitude;
                maybeBestPoint.Item1 = attackPoint;
            }
        }

        return maybeBestPoint.Item1;
    }

    protected override void Initialize()
    {
        base.Initialize();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // C# foreach declares a fresh variable per iteration, so each lambda reports the platform
        // its door belongs to.
        foreach (var platform in platforms)
        {
            platform.LeftDoor.InteractUseBegun.AddListener(() => OnPlatformDoorUseStarted(platform, platform.LeftDoor));
            platform.LeftDoor.InteractUseEnded.AddListener(() => OnPlatformDoorUseEnded(platform, platform.LeftDoor));
            platform.RightDoor.InteractUseBegun.AddListener(() => OnPlatformDoorUseStarted(platform, platform.RightDoor));
            platform.RightDoor.InteractUseEnded.AddListener(() => OnPlatformDoorUseEnded(platform, platform.RightDoor));
            platform.VaultSeal.TurnOnEvent.AddListener(OnPlatformSealTurnedOn);
        }

        var vaultSealAnimCount = vaultSealBiomeOrder.Length;
        var sealSpawnCount = backgroundVaultSeals.Length + 1;
        // Sets the seals up as if the first platform were active, matching OnInProgressEnter,
        // which enables only platforms[0].
        RefreshVaultSealAnimTemplatesForActivePlatform(platforms[0]);
    }

    protected override void OnInProgressEnter()
    {
        base.OnInProgressEnter();

        if (baronCameraTarget != null)
        {
            CameraManager.Instance.AddFollowTarget(baronCameraTarget.transform, 0f, 1f, 1f);
        }

        foreach (var platform in platforms)
        {
            var shouldBeEnabled = (platform == platforms.First());
            platform.gameObject.SetActive(shouldBeEnabled);
        }
    }

    protected  override void OnPlayingUpdate()
    {
        base.OnPlayingUpdate();
        UpdateCameraTargetBlending();
    }

    /// <summary>
    /// When the user will come out of this door, its platform is switched on before they arrive.
    /// </summary>
    void OnPlatformDoorUseStarted(BaronBossPlatform platform, DoorInteractable door)
    {
        if(door.NextUserShouldWalkOutOfDoor)
        {
            platform.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// If the user went in rather than out, this platform is switched off and the one holding the
    /// destination portal is switched on. The destination portal's direct parent is taken to be
    /// that platform.
    /// </summary>
    void OnPlatformDoorUseEnded(BaronBossPlatform platform, DoorInteractable door)
    {
        if(door.IsUserWalkingOutOfDoor == false)
        {
            platform.gameObject.SetActive(false);

            var otherDoorPortal = door.GetExpectedComponent<Portal>().DestinationPortal;
            var otherPlatform = otherDoorPortal.gameObject.transform.parent;
            otherPlatform.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns at the first platform whose seal is not stepped into, so Die is sent only once all
    /// of them are.
    /// </summary>
    void OnPlatformSealTurnedOn()
    {
        foreach (var platform in platforms)
        {
            if(platform.IsSealSteppedInto == false)
            {
                return;
            }
        }

        Boss.SendMsg(new Character.Messages.Die());
    }

    void UpdateCameraTargetBlending()
    {
        // This check, especially on the max, is technically redundant, but it is important insofar as we need the markers to
        // be present and accounted for in the scene for the logic to make sense. In short, they will always also be specified.
        if (baronCameraTarget != null && baronMaxCameraWeightMarker != null && baronMinCameraWeightMarker != null)
        {
            // InverseLerp clamps to 0..1. With markers at y 0 and y 10 and the hero at y 2.5 the
            // weight is 0.25. The default Linear ease keeps that value.
            var yWeight = Mathf.InverseLerp(baronMinCameraWeightMarker.transform.position.y, baronMaxCameraWeightMarker.transform.position.y,
                                       PlayerHero.transform.position.y);

            yWeight = EaseManager.Evaluate(baronCameraWeightEase, null, yWeight, 1f,
                                           DOTween.defaultEaseOvershootOrAmplitude, DOTween.defaultEasePeriod);

            var cameraTargets = ProCamera2D.Instance.CameraTargets;
            foreach (var cameraTarget in cameraTargets)
            {
                if (cameraTarget.TargetTransform == baronCameraTarget.transform)
                {
                    cameraTarget.TargetInfluence = yWeight;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Sends every T in the scene not under a Boss an immediate Die, then returns the pooled list,
    /// so the boss's own effects survive.
    /// </summary>
    private void TypeSweep<T>() where T : FX
    {
        var fxProjList = base.gameObject.scene.FindComponentsOfTypePooled<T>(false);

        for (var i = 0; i < fxProjList.Count; ++i)
        {
            if (fxProjList[i].GetComponentInParent<Boss>() == null)
            {
                fxProjList[i].SendMsg(new FX.Messages.Die { DestroyImmediately = true });
            }
        }
        ListPool.Free(fxProjList);
    }

    protected class BaronBossEncounterCoreStateMachine : BossEncounterStateMachine
    {
        protected class InProgress : BossEncounterStateMachine.InProgress
        {
        }

        protected class Complete : BossEncounterStateMachine.Complete
        {
            protected class Succeeded : BossEncounterStateMachine.Complete.Succeeded
            {
                /// <summary>
                /// Hides the base Enter with new and runs victory cleanup on the active platform,
                /// which CurrentPlatform must find.
                /// </summary>
                new private static void Enter(StateMachine.Instance instance)
                {
                    var encounter = (BaronFinalBossEncounter)instance.User;
                    var activePlatform = encounter.CurrentPlatform;
                    activePlatform.CleanUpForPlatformVictory();
                }
            }
        }
    }
}
