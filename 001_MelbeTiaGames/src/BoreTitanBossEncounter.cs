/*
 * Runs the BoreTitan boss fight. At setup it hides the pits and crumbling platforms and makes the
 * entry door start the intro cinematic, or the quick one once the room is prepared for that.
 * During the fight, falling-rock traps report spawned rocks into a list that GetNextRockToAttack
 * reads. Each body slam landed in stage 2 moves the pits from shown to cracked to crumbled.
 * Beating the boss marks the death reward as seen and adds it to the hero's inventory.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System.Collections.Generic;

using UnityEngine;

public class BoreTitanBossEncounter : BossEncounter
{
    [Header("BoreTitan Boss Encounter")]
    [NotNull]
    [SerializeField]
    protected Reward rewardOnDeath;

    [NotNull]
    [SerializeField]
    [Tooltip("")]
    private Node boreTitanChainAnchorPoint;

    [NotNull]
    [SerializeField]
    [Tooltip("")]
    private SpawnerTrap fallingRockTrapPrefab;

    [SerializeField]
    [Tooltip("")]
    private Node[] rockFallSpawnPoints;

    [SerializeField]
    [Tooltip("")]
    private GameObject pitContainer;

    [SerializeField]
    [Tooltip("")]
    private GameObject crumblingPlatformContainer;

    [SerializeField]
    private List<OnOffSwitch> torches;

    [SerializeField]
    private GameObject companionActor;

    [SerializeField]
    private DoorInteractable entryDoor;

    /// <summary>
    /// Filled by the InstanceSpawned handler in the in-progress state; entries for destroyed rocks
    /// stay in the list.
    /// </summary>
    private List<Doodad> spawnedRocks;

    /// <summary>
    /// Counts body slams landed while the boss is in stage 2; only the values 1 to 3 change the
    /// pits.
    /// </summary>
    private int numEnrageSlamImpacts;

    public Node BoreTitanChainAnchorPoint
    {
        get { return boreTitanChainAnchorPoint; }
    }

    /// <summary>
    /// Returns the earliest rock still alive. Unity's overloaded == makes destroyed objects compare
    /// equal to null, so those are skipped. Returns null when the list is empty or every rock is
    /// gone.
    /// </summary>
    public Doodad GetNextRockToAttack()
    {
        for (int i = 0; i < spawnedRocks.Count; ++i)
        {
            if (spawnedRocks[i] != null)
            {
                return  spawnedRocks[i];
            }
        }
        return null;
    }


    protected override void Initialize()
    {
        base.Initialize();

        spawnedRocks = new List<Doodad>();
        InitializePitsAndPlatforms();
        // Releasing the door starts the full intro; SetupRoomForQuickIntroCinematic replaces this
        // listener.
        entryDoor.InteractUserReleased.AddListener(() =>
        {
            BossIntroCinematic.StartCinematic();
        });

    }

    /// <summary>
    /// Puts the room in the state the full intro would leave it in: torches lit and set to start
    /// on, full lightness, companion hidden. RemoveAllListeners clears the listener added in
    /// Initialize, so releasing the door then starts only the quick cinematic.
    /// </summary>
    protected override void SetupRoomForQuickIntroCinematic()
    {
        foreach (var torch in torches)
        {
            torch.StartsOn = true;
            torch.SendMsg(new OnOffSwitch.Messages.TurnOn());
        }
        GetComponent<Room>().SetLightness(1f);

        companionActor.SetActive(false);

        entryDoor.InteractUserReleased.RemoveAllListeners();
        entryDoor.InteractUserReleased.AddListener(() =>
        {
            QuickIntroCinematic.StartCinematic();
        });
    }

    protected override void DEBUGDealDamageToBoss(Damage damage)
    {
        var boreTitan = (BoreTitan)Boss;
        var collider = boreTitan.BoreTitanAnchor.GetBodyColliders()[0];
        new Damage(damage.Info, damage.Position, damage.Direction, damage.Owner, collider, 1f, default(Vector2));
    }

    /// <summary>
    /// Keeps the pits and crumbling platforms in the scene but unseen. The container is deactivated
    /// and each platform's sprites, inactive children included, are turned off until the first
    /// stage-2 slam shows them.
    /// </summary>
    private void InitializePitsAndPlatforms()
    {
        pitContainer.SetActive(false);

        var crumblingPlatforms = crumblingPlatformContainer.GetComponentsInChildrenPooled<CrumblingPlatform>(true);
        foreach (var crumblingPlatform in crumblingPlatforms)
        {
            var spriteRenderers = crumblingPlatform.GetComponentsInChildrenPooled<SpriteRenderer>(true);
            foreach (var spriteRenderer in spriteRenderers)
            {
                spriteRenderer.enabled = false;
            }
            ListPool.Free(spriteRenderers);
            crumblingPlatform.CrackedDuration = -1; // Ensures crumbling platforms remain in their cracked state
        }

        ListPool.Free(crumblingPlatforms);
    }

    /// <summary>
    /// Spawns one trap per point, rotated by -90 and set to trigger on its own. It registers this
    /// encounter as a listener, so each spawned rock reaches the InstanceSpawned handler.
    /// </summary>
    private void SpawnFallingRocks()
    {
        foreach (var rockFallSpawnPoint in rockFallSpawnPoints)
        {
            var node = rockFallSpawnPoint.TopDownPosition;
            var rockTrap = WorldObject.Spawn2D(fallingRockTrapPrefab, node, -90);
            rockTrap.NotificationListeners.AddListener(this);
            rockTrap.AutoTrigger = true;
        }
    }

    private void ShowPitsAndPlatforms()
    {
        pitContainer.SetActive(true);

        var crumblingPlatforms = crumblingPlatformContainer.GetComponentsInChildrenPooled<CrumblingPlatform>(true);
        foreach (var crumblingPlatform in crumblingPlatforms)
        {
            var spriteRenderers = crumblingPlatform.GetComponentsInChildrenPooled<SpriteRenderer>(true);
            foreach (var spriteRenderer in spriteRenderers)
            {
                spriteRenderer.enabled = true;
            }
        }

        ListPool.Free(crumblingPlatforms);
    }

    /// <summary>
    /// Cracking and destroying are separate messages, sent on the second and third stage-2 slams.
    /// </summary>
    private void CrackPitPlatforms()
    {
        var crumblingPlatforms = crumblingPlatformContainer.GetComponentsInChildrenPooled<CrumblingPlatform>(true);
        foreach (var crumblingPlatform in crumblingPlatforms)
        {
            crumblingPlatform.SendMsg(new CrumblingPlatform.Messages.StartCrumbling());
        }

        ListPool.Free(crumblingPlatforms);
    }

    private void CrumblePitPlatforms()
    {
        var crumblingPlatforms = crumblingPlatformContainer.GetComponentsInChildrenPooled<CrumblingPlatform>(true);
        foreach (var crumblingPlatform in crumblingPlatforms)
        {
            crumblingPlatform.SendMsg(new FX.Messages.Die());
        }

        ListPool.Free(crumblingPlatforms);
    }

    protected override void AwardRewardsForBeatingBoss()
    {
        SilentlyGiveHeroReward(rewardOnDeath);
    }

    /// <summary>
    /// Does nothing without a hero; otherwise it marks rewardOnDeath as seen in the current save
    /// and adds it to the hero's inventory.
    /// </summary>
    private void SilentlyGiveHeroReward(Reward rewardToGive)
    {
        if (PlayerHero != null)
        {
            ApplicationManager.Instance.CurrentSaveGameData.SetRewardSeen(rewardOnDeath, true);
            PlayerHero.Inventory.AddReward(rewardOnDeath);
        }
    }

    protected class BoreTitanBossEncounterStateMachine : BossEncounterStateMachine
    {
        protected class InProgress : BossEncounterStateMachine.InProgress
        {
            private static void Handle(StateMachine.Instance instance, SpawnerTrap.Notify.InstanceSpawned msg)
            {
                var boreTitanBossEncounter = (BoreTitanBossEncounter)instance.User;
                // Casts every spawned instance to Doodad, so the trap prefab is expected to spawn
                // doodads.
                boreTitanBossEncounter.spawnedRocks.Add((Doodad)msg.SpawnedInstance);
            }

            /// <summary>
            /// Slams outside stage 2 are not counted. The message is passed to StateNextHandler in
            /// every case, so later handlers in the machine still see it.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, BoreTitan.Notify.BodySlamImpacted msg)
            {
                var boreTitanBossEncounter = (BoreTitanBossEncounter)instance.User;
                var boreTitan = (BoreTitan)boreTitanBossEncounter.Boss;

                if (boreTitan.Stage == 2)
                {
                    boreTitanBossEncounter.numEnrageSlamImpacts++;
                    switch (boreTitanBossEncounter.numEnrageSlamImpacts)
                    {
                        case 1:
                            boreTitanBossEncounter.ShowPitsAndPlatforms();
                            break;

                        case 2:
                            boreTitanBossEncounter.CrackPitPlatforms();
                            break;

                        case 3:
                            boreTitanBossEncounter.CrumblePitPlatforms();
                            break;
                    }
                }


                StateMachine.StateNextHandler(instance, ref msg);
            }
        }
    }
}
