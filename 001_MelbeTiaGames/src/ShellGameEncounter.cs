/*
 * Runs a shell game in which rewards, one of them the losing skull reward, are shuffled into
 * chests, moved around on authored paths in timed stages, and then opened by the player. The
 * cinematic drives RunChestSwapping, which shouts, waits and calls the move methods. Each move
 * round fills destinations with a random permutation, sends every chest along a path to another
 * chest's spot and waits until none is moving. Opening any chest sets gameOver, which
 * CheckForSuccess reports; only the skull adds a sound and a shout.
 */
using PathCreation;
using MelbeTiaGames.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// In this encounter, there is a shell game between some loot chests. When the player opens one and a skull appears, the game is over.
/// </summary>
public class ShellGameEncounter : Encounter
{
    [Header("Shell Game Encounter")]
    [SerializeField]
    private ShellGameEncounterCinematic cinematic;

    [SerializeField]
    [Tooltip("The game's host.")]
    private Talker gameHost;

    [SerializeField]
    [Tooltip("List of the chests to assign loot to.")]
    private List<TreasureChest> chests;

    [SerializeField]
    [Tooltip("List of rewards to assign to chests.")]
    private List<Reward> rewards;

    [SerializeField]
    [Tooltip("The skull 'reward'. Denotes losing.")]
    private Reward skullReward;

    [SerializeField]
    [Tooltip("The sound to play when a skull is rewarded.")]
    private SoundEffect skullFoundSound;

    [SerializeField]
    [Tooltip("Shouted when the player picks a skull.")]
    private SpeechDialogueNode[] skullFoundShouts;

    [Header("Simple Swap Setup")]
    [SerializeField]
    [Tooltip("The root node containing simple swapping paths.")]
    private GameObject simpleSwapPaths;

    [SerializeField]
    private SimpleSwapStage[] simpleSwapStages;

    [SerializeField]
    private SpeechDialogueNode[] endChestSwappingShouts;

    /// <summary>
    /// Index map for one move round: chest i travels to where chest destinations[i] stands. It is
    /// sized to the chest count.
    /// </summary>
    private int[] destinations;
    private int swapsRemainingInPhase;
    /// <summary>
    /// Set as soon as any chest is opened and read by CheckForSuccess.
    /// </summary>
    private bool gameOver = false;

    protected override void OnLateInitialize()
    {
        base.OnLateInitialize();

        foreach (var chest in this.chests)
        {
            chest.ChestOpened += this.OnChestOpened;
        }

        this.InitializeChests();

        destinations = new int[chests.Count];
    }

    private void InitializeChests()
    {
        // Do nothing until the number of chests and rewards match
        if (chests.Count != rewards.Count)
        {
            return;
        }

        // First, empty out the chests
        foreach (var chest in this.chests)
        {
            chest.Loot = null;
            chest.Reward = null;
            chest.SpoofReward = false;
        }

        SetChestsInteractable(false);

        // shuffle the rewards so that there is variety
        rewards.Shuffle();

        // After the shuffle the i-th reward goes to the i-th chest, so each chest receives exactly
        // one reward.
        int i = 0;
        foreach (var reward in this.rewards)
        {
            this.chests[i++].Reward = reward;
        }
    }

    private void SetChestsInteractable(bool isEnabled)
    {
        foreach (var chest in chests)
        {
            chest.GetComponent<Interactable>().SetInteractTriggerEnabled(isEnabled);
        }
    }

    private void MoveChestsOnSimplePaths(GameObject pathGroup, int swapCount, float pathStartingLocation = 0.0f, float travelTime = 3f)
    {
        SwapDestinations(swapCount);

        var biggestPathLength = 0f;
        for (int i = 0; i < chests.Count; ++i)
        {
            var chest = chests[i];
            var origin = chest.transform.position;

            // The target is where chest destinations[i] stands now, read before any chest has been
            // sent off this round.
            var dest = chests[destinations[i]].transform.position;

            var path = FindSimpleSwapPath(origin, dest, pathStartingLocation);
            // A chest with no authored path between its spot and its target stays where it is this
            // round.
            if (path == null)
            {
                continue;
            }

            var pathFollower = chest.GetComponent<SimplePathFollower>().PathFollower;
            // pathStartingLocation is 0 or 1 here, so a path is run start to end or end to start,
            // letting one authored path serve both directions of a swap.
            pathFollower.Follow(path, pathStartingLocation);
            pathFollower.SetDestination(1.0f - pathStartingLocation);
            biggestPathLength = Mathf.Max(biggestPathLength, path.path.length);
        }

        // Set the speed based on the biggest path to get this done close in time
        var maxSpeed = biggestPathLength / travelTime;

        // All chests share the speed of the longest path. For example, a longest path of 12 units
        // with travelTime 3 gives 4 units per second, so shorter trips finish earlier and the
        // round lasts about travelTime.
        foreach (var chest in chests)
        {
            var follower = chest.GetComponent<SimplePathFollower>();
            follower.MaxSpeed = maxSpeed;
            follower.SmoothTime = 0.1f;
        }
    }

    /// <summary>
    /// Builds a random permutation by swapping pairs, starting from the identity. With 3 chests and
    /// one swap of 0 and 2, [0,1,2] becomes [2,1,0], so chests 0 and 2 trade places and chest 1
    /// stays. Picks of the same index are retried without being counted, so exactly swapCount real
    /// swaps happen; a later swap may undo an earlier one.
    /// </summary>
    private void SwapDestinations(int swapCount)
    {
        this.ResetDestinations();

        for (int i = 0; i < swapCount; ++i)
        {
            int rand1 = Random.Range(0, this.destinations.Length);
            int rand2 = Random.Range(0, this.destinations.Length);
            if (rand1 == rand2)
            {
                --i;
                continue;
            }

            var tmp = this.destinations[rand1];
            this.destinations[rand1] = this.destinations[rand2];
            this.destinations[rand2] = tmp;
        }
    }

    /// <summary>
    /// Each path under pathGroup snaps its nearest chest to the path's point at start. It then runs
    /// the chest toward the opposite end at a speed that covers that path's length in travelTime.
    /// </summary>
    private void MoveChestsOnComplexPaths(GameObject pathGroup, float start = 0.0f, float travelTime = 3f)
    {
        List<PathCreator> paths = pathGroup.GetComponentsInChildrenPooled<PathCreator>(true);
        foreach (var path in paths)
        {
            Vector3 pathStart = path.path.GetPoint(start, EndOfPathInstruction.Stop);
            var chest = this.FindClosestChest(pathStart);
            chest.transform.position = pathStart;
            var follower = chest.GetComponent<SimplePathFollower>();
            follower.MaxSpeed = path.path.length / travelTime;
            follower.PathFollower.Follow(path, start);
            follower.PathFollower.SetDestination(1.0f - start);
        }

        ListPool.Free(paths);
    }

    private void ResetDestinations()
    {
        for (int i = 0; i < this.destinations.Length; ++i)
        {
            destinations[i] = i;
        }
    }

    /// <summary>
    /// Matches only on x and z, each within tolerance, so height is ignored. It returns the first
    /// path whose point at pathStartingLocation lies at start and whose point at the opposite end
    /// lies at end, otherwise null. The pooled list is freed on both exits.
    /// </summary>
    private PathCreator FindSimpleSwapPath(Vector3 start, Vector3 end, float pathStartingLocation, float tolerance = 3f)
    {
        List<PathCreator> swaps = this.simpleSwapPaths.GetComponentsInChildrenPooled<PathCreator>();

        foreach (var swap in swaps)
        {
            Vector3 checkStart = swap.path.GetPoint(pathStartingLocation, EndOfPathInstruction.Loop);
            if (Mathf.Abs(start.x - checkStart.x) > tolerance || Mathf.Abs(start.z - checkStart.z) > tolerance)
            {
                continue;
            }

            Vector3 checkEnd = swap.path.GetPoint(1.0f - pathStartingLocation, EndOfPathInstruction.Loop);
            if (Mathf.Abs(end.x - checkEnd.x) > tolerance || Mathf.Abs(end.z - checkEnd.z) > tolerance)
            {
                continue;
            }

            ListPool.Free(swaps);
            return swap;
        }

        ListPool.Free(swaps);
        return null;
    }

    private TreasureChest FindClosestChest(Vector3 point)
    {
        TreasureChest closest = null;
        // A chest 1000 units or more from the point is never chosen; if no chest is nearer, null
        // is returned.
        float closestDist = 1000.0f;
        foreach (var chest in this.chests)
        {
            float dist = Vector3.Distance(chest.transform.position, point);
            if (dist < closestDist)
            {
                closest = chest;
                closestDist = dist;
            }
        }

        return closest;
    }

    /// <summary>
    /// Polled by WaitWhile in StartSimpleSwaps; the move round ends once this turns false.
    /// </summary>
    private bool AreAnyChestsMoving()
    {
        foreach (var chest in this.chests)
        {
            if (chest.GetComponent<SimplePathFollower>().PathFollower.IsMoving)
            {
                return true;
            }
        }

        return false;
    }

    private void OnChestOpened(TreasureChest treasureChest)
    {
        // Interaction is switched off for every chest first, so only one pick counts. gameOver is
        // then set whichever chest was opened.
        SetChestsInteractable(false);

        bool lostGame = treasureChest.Reward == this.skullReward;
        if (lostGame)
        {
            this.PlaySound2D(this.skullFoundSound);
            this.Shout(this.skullFoundShouts, 5.0f);
        }

        gameOver = true;
    }

    // Some overrides to refine the basic state machine (namely to totally take over in the in-progress state)
    protected override void OnInProgressEnter()
    {
        // The in-progress state only starts the cinematic, which plays the whole swap sequence
        // through RunChestSwapping.
        cinematic.StartCinematic(1.5f);
    }

    protected override bool CheckForSuccess()
    {
        return gameOver;
    }

    protected override bool CheckForFailure()
    {
        // The game has no failure outcome: picking the skull still ends the encounter through
        // CheckForSuccess.
        return false;
    }

    private void PlaySound2D(SoundEffect soundEffect)
    {
        Singleton<SoundManager>.Instance.PlaySound2D(soundEffect);
    }

    private void Shout(SpeechDialogueNode dialogue, float timeout = 5.0f)
    {
        this.gameHost.Speak(dialogue, autoAdvanceTime: timeout);
    }

    private void Shout(SpeechDialogueNode[] dialogues, float timeout = 5.0f)
    {
        // The int overload of Random.Range excludes the upper bound, so any entry of the array may
        // be picked.
        this.Shout(dialogues[Random.Range(0, dialogues.Length)], timeout);
    }

    /// <summary>
    /// Runs as nested coroutines in order: a 2-second wait, the show and hide steps of 2 seconds
    /// each, the swap stages, then the closing shout. Chests become openable only at the very end.
    /// </summary>
    public IEnumerator RunChestSwapping()
    {
        yield return new WaitForSeconds(2.0f);

        yield return this.ShowChestContents();

        yield return this.HideChestContents();

        yield return this.StartSimpleSwaps();

        yield return this.EndChestSwapping();
    }

    private IEnumerator ShowChestContents()
    {
        yield return new WaitForSeconds(2.0f);
    }

    private IEnumerator HideChestContents()
    {
        yield return new WaitForSeconds(2.0f);
    }

    private IEnumerator StartSimpleSwaps()
    {
        // Each stage optionally shouts and pauses. It then runs SwapCount move rounds of
        // ShuffleOperations pair swaps each, starting a round only when every chest has stopped.
        foreach (var stage in simpleSwapStages)
        {
            if (stage.Shouts.Length > 0)
            {
                this.Shout(stage.Shouts, 5.0f);
                yield return new WaitForSeconds(stage.ShoutPause);
            }

            for (int i = 0; i < stage.SwapCount; ++i)
            {
                // The int call Random.Range(0, 2) yields 0 or 1, choosing the direction of the
                // paths for this round.
                MoveChestsOnSimplePaths(this.simpleSwapPaths, stage.ShuffleOperations, Random.Range(0, 2), stage.SwapTime);
                yield return new WaitWhile(this.AreAnyChestsMoving);
            }
        }
    }

    private IEnumerator EndChestSwapping()
    {
        this.Shout(this.endChestSwappingShouts, 5.0f);
        yield return new WaitForSeconds(2.0f);
        // The player can pick a chest only from this point on.
        SetChestsInteractable(true);
    }

    [System.Serializable]
    private struct SimpleSwapStage
    {
        [Tooltip("A shout is selected at random from the list when this stage begins.")]
        public SpeechDialogueNode[] Shouts;

        [Tooltip("The amount of time to wait when shouting.")]
        public float ShoutPause;

        [Tooltip("The estimated amount of time each set of swaps should take.")]
        public float SwapTime;

        [Tooltip("The number of swaps to perform for this stage.")]
        public int SwapCount;

        [Tooltip("The number of shuffles to perform for this stage.")]
        public int ShuffleOperations;
    }
}
