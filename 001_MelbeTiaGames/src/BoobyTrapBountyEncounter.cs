/*
 * Runs a chest-opening game in which a shuffled set of chests holds either loot or a spoofed
 * reward, and skull and bomb rewards count against the player. OnLateInitialize subscribes to
 * every chest and fills them. OnChestOpened keeps the counters that CheckForSuccess and
 * CheckForFailure read, and has the host shout at milestones. Entering the in-progress state
 * records the hero's currency and unlocks the chests. Leaving it takes back any currency gained,
 * removes loose pickups and locks the chests again.
 */
using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

public class BoobyTrapBountyEncounter : Encounter
{
    [Header("Booby Trap Bounty Encounter")]
    [SerializeField]
    [Tooltip("The game's host.")]
    private Talker gameHost;

    [SerializeField]
    [Tooltip("List of the chests to assign loot to.")]
    private List<TreasureChest> chests;

    [SerializeField]
    [Tooltip("List of loots to assign to chests.")]
    private List<LootInfo> loots;

    [SerializeField]
    [Tooltip("List of 'rewards' to assign to chests.")]
    private List<Reward> rewards;

    [SerializeField]
    [Tooltip("The skull 'reward'. Three of these results in a loss.")]
    private Reward skullReward;

    [SerializeField]
    [Tooltip("The bomb 'reward'. One of these results in a loss.")]
    private Reward bombReward;

    [SerializeField]
    [Tooltip("The type of currency awarded to the player.")]
    private Currency currencyAwarded;

    /// <summary>
    /// Currency held when play began; OnInProgressExit removes whatever the hero holds above it.
    /// </summary>
    private int initialCurrencyAmount;
    /// <summary>
    /// Chests still to open that hold neither a skull nor a bomb; zero means success.
    /// </summary>
    private int prizesRemaining;
    private int skullsCollected;
    private int bombsCollected;

    [Header("Sounds")]

    [SerializeField]
    [Tooltip("The sound to play whenever a skull is found.")]
    private SoundEffect skullFoundSound;

    [SerializeField]
    [Tooltip("The sound to play whenever a skull is found.")]
    private SoundEffect bombFoundSound;

    [Header("Dialogue")]

    [SerializeField]
    [Tooltip("Shouted when the player finds their first skull.")]
    private SpeechDialogueNode[] firstSkullShouts;

    [SerializeField]
    [Tooltip("Shouted when the player finds their second skull.")]
    private SpeechDialogueNode[] secondSkullShouts;

    [SerializeField]
    [Tooltip("Shouted when the player finds their third skull.")]
    private SpeechDialogueNode[] thirdSkullShouts;

    [SerializeField]
    [Tooltip("Shouted when the player finds the bomb.")]
    private SpeechDialogueNode[] bombShouts;

    [SerializeField]
    [Tooltip("Shouted when the player finds all but five prizes.")]
    private SpeechDialogueNode[] fivePrizesRemainingShouts;

    protected override void OnLateInitialize()
    {
        base.OnLateInitialize();

        foreach (var chest in chests)
        {
            chest.ChestOpened += OnChestOpened;
        }

        InitializeChests(loots, rewards);
    }

    /// <summary>
    /// Requires the loot count plus the reward count to equal the chest count; otherwise it logs
    /// and leaves the chests untouched. The check reads the fields and the loops read the
    /// parameters, and the one caller passes the fields. After shuffling, the first loots.Count
    /// chests get loot and the rest get rewards in order. Example: 10 chests, 7 loots and rewards
    /// of two skulls and one bomb leave prizesRemaining at 7.
    /// </summary>
    private void InitializeChests(List<LootInfo> loots, List<Reward> rewards)
    {
        if (this.loots.Count + this.rewards.Count != chests.Count)
        {
            Debug.LogError("BoobyTrapBounty: The total number of loot infos and rewards must equal the number of chests.");
            return;
        }

        // Clear out the chests
        foreach (var chest in chests)
        {
            chest.Loot = null;
            chest.Reward = null;
            chest.SpoofReward = false;
        }

        // Disable interaction until the encounter starts
        SetChestsInteractable(false);

        // Shuffle the chests to maintain the illusion of randomness.
        chests.Shuffle();

        // Set each chest to hold a prize.
        int i;
        for (i = 0; i < loots.Count; i++)
        {
            chests[i].Loot = loots[i];
        }

        // Starts from every chest and drops one per skull or bomb chest below, so rewards of any
        // other kind still count as prizes.
        prizesRemaining = chests.Count;

        // Set each chest to hold a 'reward', designed to be the skull and bomb.
        foreach (var reward in rewards)
        {
            var chest = chests[i];
            chest.Reward = reward;
            chest.SpoofReward = true;
            if (reward == skullReward || reward == bombReward)
            {
                prizesRemaining--;
            }
            i++;
        }

    }

    /// <summary>
    /// Opens the chest.
    /// </summary>
    /// <param name="treasureChest">Treasure chest.</param>
    private void OnChestOpened(TreasureChest treasureChest)
    {
        if (treasureChest.Reward == skullReward)
        {
            skullsCollected++;

            PlaySound2D(skullFoundSound);

            switch (skullsCollected)
            {
                case 1:
                    Shout(firstSkullShouts);
                    break;

                case 2:
                    Shout(secondSkullShouts);
                    break;

                case 3:
                    Shout(thirdSkullShouts);
                    break;
            }

            return;
        }

        if (treasureChest.Reward == bombReward)
        {
            bombsCollected++;
            PlaySound2D(bombFoundSound);
            // Bomb shouts stay up for 7 seconds instead of the default 5.
            Shout(bombShouts, 7f);
            return;
        }
        else
        {
            prizesRemaining--;
        }

        // Checked only after a prize is opened, so the shout fires once, as the count drops
        // through 5.
        if (prizesRemaining == 5)
        {
            Shout(fivePrizesRemainingShouts);
        }
    }

    private void SetChestsInteractable(bool isEnabled)
    {
        foreach (var chest in chests)
        {
            chest.GetComponent<Interactable>().SetInteractTriggerEnabled(isEnabled);
        }

    }

    private void PlaySound2D(SoundEffect soundEffect)
    {
        SoundManager.Instance.PlaySound2D(soundEffect);
    }

    private void Shout(SpeechDialogueNode dialogue, float timeout = 5f)
    {
        gameHost.Speak(dialogue, null, null, null, timeout);
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so any index from 0 to Length - 1 can be
    /// picked, and the array needs at least one entry.
    /// </summary>
    private void Shout(SpeechDialogueNode[] dialogues, float timeout = 5f)
    {
        Shout(dialogues[Random.Range(0, dialogues.Length)], timeout);
    }

    private int PlayerCurrencyAmount
    {
        get { return PlayerHero.GetComponent<InventoryUser>().Inventory.GetAmountOfCurrency(currencyAwarded); }
    }

    private void RemoveCurrency(int amount)
    {
        PlayerHero.GetComponent<InventoryUser>().Inventory.RemoveCurrencyAmount(new CurrencyAmount(currencyAwarded, amount));
    }

    /// <summary>
    /// Looks only at the scene's root objects, so a Pickup nested under another object is left in
    /// place.
    /// </summary>
    private void DestroyRemainingLootPickups()
    {
        var sceneRootGameObjects = base.gameObject.scene.GetRootGameObjectsPooled();
        foreach (var gameObject in sceneRootGameObjects)
        {
            var pickup = gameObject.GetComponent<Pickup>();
            if (pickup != null)
            {
                Destroy(pickup.gameObject);
            }
        }

        ListPool.Free(sceneRootGameObjects);
    }

    protected override bool CheckForSuccess()
    {
        return prizesRemaining == 0;
    }

    protected override bool CheckForFailure()
    {
        // Three skulls or a single bomb makes the game a loss.
        return skullsCollected >= 3 || bombsCollected > 0;
    }

    protected override void OnInProgressEnter()
    {
        this.initialCurrencyAmount = this.PlayerCurrencyAmount;
        Debug.Log($"Initial Player Currency: {this.initialCurrencyAmount}");
        SetChestsInteractable(true);
    }

    protected override void OnInProgressExit()
    {
        // Removes only what was gained during play: starting at 100 and ending at 160 takes away
        // 60, leaving the hero at 100.
        this.RemoveCurrency(this.PlayerCurrencyAmount - initialCurrencyAmount);
        DestroyRemainingLootPickups();
        SetChestsInteractable(false);
    }
}
