/*
 * Stages a band concert whose music and length depend on how many beats the save game holds, then
 * has the band leader speak a closing line that can hand out pending beat rewards. At start, the
 * concert level and whether a reward is pending are cached from save data. A single timeline event
 * starts WaitForConcert, which plays the level's track, runs DanceBandLeader alongside it, and
 * then moves the camera and starts the dialogue. Dialogue callbacks finish the job:
 * HandleNodeAdvanced awards rewards on listed nodes, and HandleShoutCompleted ends the cinematic.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames.Tools;
using UnityEngine;

public class BeatsConcertCinematic : CinematicManager {

  /// <summary>
  /// An inspector row that pairs a concert level with its music track and a play length in seconds.
  /// </summary>
  [System.Serializable]
  private class MusicForLevel {
    [SerializeField] private BeatsConcertCinematic.ConcertLevel level;
    [SerializeField] private MusicTrack track;
    [SerializeField] private float duration;
    public BeatsConcertCinematic.ConcertLevel Level { get { return level; } }
    public MusicTrack Track { get { return track; } }
    public float Duration { get { return duration; } }
  }

  /// <summary>
  /// These values double as counts: GetConcertLevelForBeatCount casts the number of thresholds met
  /// straight to this enum, so the order of the values matters.
  /// </summary>
  public enum ConcertLevel {
    Intro,
    TenBeats,
    TwentyBeats,
    ThirtyBeats,
    FortyBeats,
    Final
  }

  [Header("Beats Concert Cinematic")]
  [SerializeField] private Talker bandLeader;
  [SerializeField] private BandStandBeats bandStand;

  [SerializeField] private DialogueNode concertFinishNoReward;
  [SerializeField] private DialogueNode concertFinishReward;
  [SerializeField] private DialogueNode finalConcertDoneNode;
  [SerializeField] private DialogueNode finalConcertRepeatNode;
  [SerializeField] private List<DialogueNode> nodesToAwardRewardsOns;
  [SerializeField] private Reward[] beatsRewards;
  [SerializeField] private BeatsConcertCinematic.MusicForLevel[] musicTracks;
  private ConcertLevel concertLevel;

  /// <summary>
  /// Goes up by one on each start; only ResetPlayCount lowers it.
  /// </summary>
  public int PlayCount { get; private set; }
  public ConcertLevel Level { get { return this.concertLevel; } set { this.concertLevel = value; } }
  private bool ConcertHasReward { get; set; }

  public void ResetPlayCount() {
    this.PlayCount = 0;
  }

  protected override void SetupCinematicTimeline() {
    // The end comes from HandleShoutCompleted calling EndCinematic after the closing dialogue.
    SetDuration(-1);
    AddCinematicEvent(0f, BeginConcert);

  }

  protected override void OnCinematicStarted() {
    // Runs before the base start so that concertLevel and ConcertHasReward are already settled
    // when the concert and the closing dialogue read them.
    this.CacheConcertLevel();
    base.OnCinematicStarted();
    ControlledHero.WantsTo.FaceDirection = Vector2.up;
    this.PlayCount++;
  }

  private void BeginConcert() {
    this.StartCoroutine(this.WaitForConcert());
  }

  private IEnumerator WaitForConcert() {

    // If the level has no entry in musicTracks, duration comes back as 0 and the concert wait
    // below ends at once.
    MusicManager.Instance.StopMusic(1f);
    var track = this.GetMusicTrackForLevel(this.concertLevel);
    MusicManager.Instance.PlayMusic(track);
    this.bandStand.SetBeatsSpiceEnabled(false);

    var duration = this.GetDurationForLevel(this.concertLevel);
    var dancing = this.StartCoroutine(this.DanceBandLeader(duration));

    yield return new WaitForSeconds(duration);
    this.bandStand.SetBeatsSpiceEnabled(true);
    // The dance coroutine also stops on its own once its clock passes duration. Stopping it here
    // and clearing the anim request ensures no dance anim is requested while the leader speaks.
    this.StopCoroutine(dancing);
    this.bandLeader.GetComponent<Character>().CharacterWantsTo.GenericAnimIDToPlay = null;
    // Centres the camera over 1s on the midpoint between the band leader and this cinematic's
    // transform.
    this.CameraMarker.transform.DOMove((this.bandLeader.transform.position + this.transform.position) * 0.5f, 1f);

    yield return new WaitForSeconds(1f);
    var node = this.GetFinishingDialogueNode();
    this.bandLeader.Speak(node, HandleNodeAdvanced, HandleShoutCompleted);

    yield return new WaitForSeconds(0.5f);
    TurnToBandLeader();

    // Room music resumes 1.5s after the concert ends, without waiting for the dialogue callbacks.
    LevelManager.Instance.PlayCurrentRoomSetMusic();
    yield break;
  }

  private IEnumerator DanceBandLeader(float duration) {
    var startingTime = Time.time;
    var character = this.bandLeader.GetComponent<Character>();

    while (true) {
      var time = Time.time - startingTime;
      if (time > duration) {
        break;
      }

      var loopDuration = 5.12f;
      // Alternates every 5.12s: loop 0 sways, loop 1 bounces, and so on. At 6s whichLoop is 1
      // (Bounce), and at 11s it is 2 (Sway).
      var whichLoop = Mathf.FloorToInt(time / loopDuration);
      if (whichLoop % 2 > 0) {
        character.CharacterWantsTo.GenericAnimIDToPlay = BandLeaderTalkInteractable.LeaderAnimIDs.BounceLoop;
      } else {
        character.CharacterWantsTo.GenericAnimIDToPlay = BandLeaderTalkInteractable.LeaderAnimIDs.SwayLoop;
      }

      // Rewrites the anim ID about every 1/60 of a real second, while elapsed time is measured
      // with scaled Time.time.
      yield return new WaitForSecondsRealtime(1f / 60f);
    }
  }

  private DialogueNode GetFinishingDialogueNode() {
    // Four outcomes: the Final level picks the done or repeat node, other levels pick the reward
    // or no-reward node, each decided by the flag cached at start.
    if (this.concertLevel == ConcertLevel.Final) {
      if (this.ConcertHasReward) {
        return this.finalConcertDoneNode;
      } else {
        return this.finalConcertRepeatNode;
      }
    } else {
      if (this.ConcertHasReward) {
        return this.concertFinishReward;
      } else {
        return this.concertFinishNoReward;
      }
    }
  }

  private void TurnToBandLeader() {
    // This is the vector from the hero to the band leader, which becomes the facing direction.
    var heroWorldPosition = this.bandLeader.GetComponent<WorldObject>().Root.TopDownPosition - ControlledHero.Root.TopDownPosition;
    var faceDirection = heroWorldPosition.WorldSpaceVector;
    ControlledHero.WantsTo.FaceDirection = faceDirection.normalized;
  }

  private void HandleNodeAdvanced(DialogueNode nodeClosed, DialogueNode nodeSpoken, DialogueNode nextNode) {
    // Rewards are granted only when the spoken node is listed in nodesToAwardRewardsOns.
    if (this.nodesToAwardRewardsOns.Contains(nodeSpoken)) {
      this.AwardOutstandingBeats();
    }
  }

  private void HandleShoutCompleted(DialogueNode nodeSpoken, DialogueNode nextNode) {
    this.EndCinematic();
  }

  private void CacheConcertLevel() {
    var saveGame = ApplicationManager.Instance.CurrentSaveGameData;
    this.ConcertHasReward = this.HasOutstandingBeatsReward(saveGame);
    var numBeats = saveGame.GetTotalNumBeatsFound();
    this.Level = GetConcertLevelForBeatCount(numBeats);
  }

  /// <summary>
  /// Counts every threshold met, so list order does not matter. Meeting two thresholds gives value
  /// 2 (TwentyBeats), and meeting none gives Intro.
  /// </summary>
  private static ConcertLevel GetConcertLevelForBeatCount(int numBeats) {
    var concertAchieved = 0;
    foreach (var beatThreshold in SaveGameData.BeatThresholds) {
      if (numBeats >= beatThreshold) {
        concertAchieved++;
      }
    }

    return (ConcertLevel)concertAchieved;
  }

  private bool HasOutstandingBeatsReward(SaveGameData saveGame) {
    var listOfPendingRewards = saveGame.GetPendingBeatsRewardTiers();
    return listOfPendingRewards.Count > 0;
  }

  private void AwardOutstandingBeats() {
    var saveGame = ApplicationManager.Instance.CurrentSaveGameData;
    System.Collections.Generic.List<int> beatsRewardTiers = saveGame.GetPendingBeatsRewardTiers();

    // A pooled list, handed back with ListPool.Free at the end of this method.
    System.Collections.Generic.List<Reward> rewardsToAward = ListPool.Allocate<Reward>();
    for (int index = 0; index < beatsRewardTiers.Count; index++) {
      int tier = beatsRewardTiers[index];
      // A tier outside beatsRewards, or one mapped to a null entry, adds no item but still raises
      // MaxAwardedBeatsTier below. For example, pending tiers 1 and 5 with four rewards grant only
      // tier 1 but set the maximum to at least 5.
      if (tier >= 0 && tier < this.beatsRewards.Length) {
        Reward reward = this.beatsRewards[tier];
        if (reward != null) {
          rewardsToAward.Add(reward);
        }
      }
    }

    var player = Player.FromIndex(0);
    foreach (Reward reward in rewardsToAward) {
      Inventory playerInventory = player.PlayerObject.GetComponent<InventoryUser>().Inventory;

      // Clear notification that reward has been seen before adding to Inventory so notifiction NOT displayed
      saveGame.SetRewardSeen(reward, false);
      playerInventory.AddReward(reward);
    }

    foreach (var tier in beatsRewardTiers) {
      // Keeps the highest tier ever awarded; a lower pending tier never lowers it.
      saveGame.MaxAwardedBeatsTier = Mathf.Max(saveGame.MaxAwardedBeatsTier, tier);
    }

    ListPool.Free(rewardsToAward);
  }

  private MusicTrack GetMusicTrackForLevel(BeatsConcertCinematic.ConcertLevel level) {
    var musicInfoForLevel = this.GetMusicInfoForLevel(level);
    if (musicInfoForLevel == null) {
      return null;
    }

    return musicInfoForLevel.Track;
  }

  private float GetDurationForLevel(BeatsConcertCinematic.ConcertLevel level) {
    var musicInfoForLevel = this.GetMusicInfoForLevel(level);
    if (musicInfoForLevel == null) {
      return 0f;
    }

    return musicInfoForLevel.Duration;
  }

  private BeatsConcertCinematic.MusicForLevel GetMusicInfoForLevel(BeatsConcertCinematic.ConcertLevel level) {
    // The first entry for the level wins. Null means no match, which the two callers turn into a
    // null track and a duration of 0.
    foreach (var musicForLevel in this.musicTracks) {
      if (musicForLevel.Level == level) {
        return musicForLevel;
      }
    }

    return null;
  }
}
