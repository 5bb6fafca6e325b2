/*
 * Runs a boss fight as an encounter that succeeds once the boss's Dying notification arrives, then
 * plays a finish cinematic and records the defeat in the save data. LateInitialize gives the boss
 * to each assigned cinematic as its actor and registers this encounter as a listener on them and
 * on the boss. It then picks a room setup hook from the saved intro-watched flag. The nested
 * InProgress state sets the fatal-hit flag and engages the boss AI when either intro ends.
 * Succeeded starts the finish cinematic and, for reward-gated exits, unlocks the exit door when a
 * Gear reward is added.
 */
using MelbeTiaGames.Sparklite;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using System.Diagnostics;
using UnityEngine;

public abstract class BossEncounter : Encounter
{
    [Header ("Boss Encounter")]
    [Tooltip ("A reference to the biome this Boss corresponds to.")]
    [SerializeField]
    private BiomeID bossBiome;

    [NotNull]
    [Tooltip ("A reference to the boss.")]
    [SerializeField]
    private Boss boss;

    [Tooltip ("A reference to the cinematic to play for the boss introduction.")]
    [SerializeField]
    private BossCinematic bossIntroCinematic;

    [Tooltip ("A reference to the cinematic to play for the boss introduction on repeat encounters.")]
    [SerializeField]
    private BossCinematic bossQuickIntroCinematic; // plays if save has key to skip it (if already played once)

    [NotNull]
    [Tooltip ("A reference to the cinematic to play when the boss dies.")]
    [SerializeField]
    private BossCinematic bossFinishCinematic;

    [Tooltip ("Optional Achievement to award when the boss is defeated.")]
    [SerializeField]
    private UserAchievement defeatBossAchievement;

    [Tooltip ("A reference to the Door that leads to the normal Sparklite Core room.")]
    [SerializeField]
    private DoorInteractable doorToSparkliteCoreRoom;

    [Tooltip ("If set, unlocking of the exit door will be delayed until a Reward is picked up.")]
    [SerializeField]
    private bool isExitUnlockedViaBossReward;

    [Tooltip ("Optional key to provide in order to swap to Quick cinematic")]
    [SerializeField]
    private SaveGameKey introCineWatchedKey; // This watched flag determines whether a player has tried to encounter yet

    /// <summary>
    /// Set by the Dying handler and read by CheckForSuccess on the next Update message, which moves
    /// the state machine to Complete.
    /// </summary>
    private bool hasBossReceivedFatalHit;

    protected CinematicManager QuickIntroCinematic => this.bossQuickIntroCinematic;

    protected CinematicManager BossIntroCinematic => this.bossIntroCinematic;

    public Boss Boss { get { return this.boss; } }

    /// <summary>
    /// Position of the exit door's Door root in top-down coordinates.
    /// </summary>
    public TopDown2DVector ExitDoorPosition
    {
        get
        {
            return this.doorToSparkliteCoreRoom.GetComponent<Door>().Root.TopDownPosition;
        }
    }

    /// <summary>
    /// Records the defeat first, even when the door is missing or inactive, then sends Open and
    /// enables the core-room cinematic on the door.
    /// </summary>
    public void OpenExitDoor()
    {
        this.MarkBossDefeatedInSaveGame();

        // Open the door to the next encounter
        if (this.doorToSparkliteCoreRoom != null && this.doorToSparkliteCoreRoom.gameObject.activeInHierarchy)
        {
            this.doorToSparkliteCoreRoom.GetComponent<Door>().SendMsg(new Door.Messages.Open());
            this.SetCinematicToEnterCoreEnabled(true);
        }
    }

    /// <summary>
    /// Same steps as OpenExitDoor but sends Unlock instead of Open; the Gear reward handler in
    /// Succeeded takes this path.
    /// </summary>
    public void UnlockExitDoor()
    {
        this.MarkBossDefeatedInSaveGame();

        // Open the door to the next encounter
        if (this.doorToSparkliteCoreRoom != null && this.doorToSparkliteCoreRoom.gameObject.activeInHierarchy)
        {
            this.doorToSparkliteCoreRoom.GetComponent<Door>().SendMsg(new Door.Messages.Unlock());
            this.SetCinematicToEnterCoreEnabled(true);
        }
    }

    /// <summary>
    /// Calls to this method are removed by the compiler unless the DEBUG_HACKS symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional ("DEBUG_HACKS")]
    protected virtual void DEBUGDealDamageToBoss(Damage damage)
    {
        this.boss.HealthUser.Health.TakeDamage (damage);
    }

    protected override void LateInitialize ()
    {
        // Base runs first, so the reward is hidden and InitializationCompleted has already been
        // sent before the cinematics and boss listener are wired.
        base.LateInitialize();

        if (this.bossIntroCinematic != null)
        {
            this.bossIntroCinematic.SetBossActor (this.boss.gameObject);
            this.bossIntroCinematic.BossEncounter = this;
            this.bossIntroCinematic.NotificationListeners.AddListener(this);
        }

        if (this.bossQuickIntroCinematic != null)
        {
            bossQuickIntroCinematic.SetBossActor(this.boss.gameObject);
            bossQuickIntroCinematic.BossEncounter = this;
            bossQuickIntroCinematic.NotificationListeners.AddListener(this);
        }

        if (this.bossFinishCinematic != null)
        {
            this.bossFinishCinematic.SetBossActor (this.boss.gameObject);
            this.bossFinishCinematic.NotificationListeners.AddListener (this);
            this.bossFinishCinematic.BossEncounter = this;
        }

        this.boss.NotificationListeners.AddListener (this);

        // The core-room cinematic stays off until OpenExitDoor or UnlockExitDoor turns it back on.
        SetCinematicToEnterCoreEnabled(enabled: false);

        // An unset key reads as false, so a first attempt gets the normal intro setup and later
        // attempts get the quick one.
        if (MelbeTiaGames.Tools.Singleton<ApplicationManager>.Instance.CurrentSaveGameData.GenericProgression.GetBool(introCineWatchedKey, false))
        {
            this.SetupRoomForQuickIntroCinematic();
        }
        else
        {
            this.SetupRoomForNormalIntroCinematic();
        }
    }

    protected override bool CheckForSuccess()
    {
        // Success comes only from the boss's Dying notification.
        return this.hasBossReceivedFatalHit;
    }

    protected override bool CheckForFailure()
    {
        // The fight never fails from this check; a timed outcome can still end it through the base
        // timer.
        return false;
    }

    protected override void OnInProgressEnter ()
    {
        base.OnInProgressEnter();

        if (this.isExitUnlockedViaBossReward)
        {
            // With no hero or no inventory the subscription is skipped, so a reward pickup cannot
            // unlock the door through this path.
            Inventory playerInventory = this.PlayerHero?.Inventory;
            if (playerInventory != null)
            {
                playerInventory.NotificationListeners.AddListener (this);
            }
        }
    }

    protected override void Reset ()
    {
        base.Reset();
        // Default for the component: a 0.25 second delay, so Complete waits in PostCompleteDelay
        // before Succeeded starts the finish cinematic.
        this.PostCompleteDelay = 0.25f;
    }

    /// <summary>
    /// Called last by MarkBossDefeatedInSaveGame, after the save data and achievement are updated.
    /// </summary>
    protected virtual void AwardRewardsForBeatingBoss()
    {
        // Do nothing by default
    }

    protected override void OnPlayingUpdate()
    {
        base.OnPlayingUpdate();
    }

    /// <summary>
    /// Exactly one of these two hooks is called, once, at the end of LateInitialize, chosen by the
    /// intro-watched flag.
    /// </summary>
    protected virtual void SetupRoomForQuickIntroCinematic()
    {
        // Do nothing by default
    }

    protected virtual void SetupRoomForNormalIntroCinematic()
    {
        // Do nothing by default
    }

    private void SetCinematicToEnterCoreEnabled (bool enabled)
    {
        if (this.doorToSparkliteCoreRoom != null )
        {
            // Expects a CinematicInteractable on the same object as the door.
            this.doorToSparkliteCoreRoom.GetComponent<CinematicInteractable>().enabled = enabled;
        }
    }

    /// <summary>
    /// Sets the end scenario, marks the next world generation to be skipped, records the biome's
    /// boss as beaten and unlocks the companion, then awards the achievement and rewards; it runs
    /// each time the door is opened or unlocked.
    /// </summary>
    private void MarkBossDefeatedInSaveGame()
    {
        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.GameEndScenario = GameEndScenario.BossKilled;
        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.ShouldSkipNextWorldGen = true;
        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.SetBossDefeatedForBiome(this.bossBiome);
        
        // Unlock advisor
        Singleton<SaveGameManager>.Instance.GetCurrentSaveGame().HasUnlockedCompanion = true;

        this.TryAwardAchievementForBeatingBoss();
        this.AwardRewardsForBeatingBoss();
    }

    private void TryAwardAchievementForBeatingBoss()
    {
        if (this.defeatBossAchievement != null)
        {
            Player.Primary.User.Achievements.Award(this.defeatBossAchievement);
        }
    }

    protected class BossEncounterStateMachine : Encounter.EncounterStateMachine
    {
        protected class InProgress : Encounter.EncounterStateMachine.InProgress
        {
            /// <summary>
            /// Only the tracked boss's death is consumed here; Dying notifications from other
            /// characters pass on to the next handler.
            /// </summary>
            private static void Handle(Instance instance, Character.Notify.Dying msg)
            {
                var bossEncounter = ((BossEncounter)instance.User);

                if (msg.Character == bossEncounter.boss)
                {
                    // We've got a notification that the boss died, so set our flag.
                    // It will get picked up on Update(), which will lead to success state
                    bossEncounter.hasBossReceivedFatalHit = true;
                }
                else
                {
                    StateNextHandler(instance, ref msg);
                }
            }

            private static void Handle(Instance instance, CinematicManager.Notify.CinematicEnded msg)
            {
                BossEncounter bossEncounter = ((BossEncounter)instance.User);

                // Either intro counts, so the quick intro saves the flag and starts the fight the
                // same way the full one does.
                if (msg.Cinematic == bossEncounter.bossIntroCinematic ||
                    msg.Cinematic == bossEncounter.bossQuickIntroCinematic)
                {
                    // Save progress that this cinematic has been watched
                    if (bossEncounter.introCineWatchedKey != null)
                    {
                        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.GenericProgression.SetBool(bossEncounter.introCineWatchedKey, true);
                    }

                    // The boss AI is engaged only here, so the fight waits for the intro to
                    // finish.
                    bossEncounter.Boss.Brain.SendMsg(new BrainAIFighter.Messages.SetEngaged{ Engaged = true } );
                }
                else
                {
                    StateNextHandler(instance, ref msg);
                }
            }
        }

        protected class Complete : Encounter.EncounterStateMachine.Complete
        {
            protected class Succeeded : Encounter.EncounterStateMachine.Complete.Succeeded
            {
                /// <summary>
                /// The finish cinematic starts on entry to Succeeded, after any post-complete delay
                /// has passed.
                /// </summary>
                private static void Enter(Instance instance)
                {
                    BossEncounter bossEncounter = ((BossEncounter)instance.User);

                    bossEncounter.bossFinishCinematic.StartCinematic();
                }

                /// <summary>
                /// Handled only while in Succeeded; non-Gear rewards, and all rewards when the exit
                /// is not reward-gated, are ignored and not forwarded.
                /// </summary>
                private static void Handle(Instance instance, Inventory.Notify.RewardAdded msg)
                {
                    BossEncounter bossEncounter = ((BossEncounter)instance.User);

                    if (bossEncounter.isExitUnlockedViaBossReward &&
                        msg.TypeOfReward == Inventory.RewardType.Gear)
                    {
                        bossEncounter.UnlockExitDoor();
                    }
                }
            }
        }
    }
}
