/*
 * Holds the loot and reward that a world object gives up, and drops them on request. Loot falls
 * back from a value assigned through script to the inspector default. Reward does the same, but
 * when no reward is assigned through script it takes the global reward table's entry for
 * rewardSourceID if one is set. While loot with a hint effect is assigned, a coroutine spawns that
 * effect every few seconds. DropLoot spawns the pickups, clears the loot, stops the hint, updates
 * the beats table for beat holders and raises LootDropped.
 */
using MelbeTiaGames.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LootDropper : RBMonoBehaviour
{
    [SerializeField, Tooltip("Optional ID to use to identify the source of the reward. Used to find its item in the RewardTable.")]
    private RewardSourceID rewardSourceID;

    [SerializeField]
    private DynamicLootKey dynamicLootKey;

    [SerializeField, Tooltip("The loot to drop when no other reward is assigned through script.")]
    private LootInfo instanceLoot;

    [SerializeField, Tooltip("The reward to give the user when no other reward is assigned through script.")]
    private Reward instanceReward;

    [SerializeField, Tooltip("Node from which to spawn the hint fx. If none, it will use root, which is rarely correct.")]
    private Node hintFXNode;

    // Loot designated to drop
    [ReadOnly, SerializeField]
    private Reward reward;

    [ReadOnly, SerializeField]
    private LootInfo loot;

    [SerializeField]
    private BeatDropGroup beatDropGroup;

    public event System.Action<LootDropper> LootDropped;

    private Coroutine hintFXCoroutine;

    public enum BeatDropGroup
    {
        None,       // Not a beat holder. will always drop
        Fallback,   // This has the lowest priority when being seleted. This will typically be the group a drop shares with a non-beat lootdropper (i.e. shaker gets selected if rats are not a beat lootdropper)
        Preferred,  // This has the higher priority when being selected. Always chooses if in the PreferredGroup, but otherwise it uses the fallback.
    }

    public BeatDropGroup BeatGroup
    {
        get
        {
            return this.beatDropGroup;
        }
    }

    public enum DynamicLootKey
    {
        Shaker,
        Tier1,
        SmallChest,
        BigChest,
        _o_EnemySpawner,
        Enemy,
    }

    public DynamicLootKey LootKey
    {
        get
        {
            return dynamicLootKey;
        }

        set
        {
            this.dynamicLootKey = value;
        }
    }

    /// <summary>
    /// Gets the default fallback loot if no instance is being used.
    /// </summary>
    public LootInfo Loot
    {
        get
        {
            // Script-assigned loot wins; otherwise the inspector's instanceLoot is used, which may
            // also be null.
            if (this.loot == null)
            {
                return this.instanceLoot;
            }
            else
            {
                return this.loot;
            }
        }

        set
        {
            this.loot = value;
            // Restarted on each assignment so the hint effect follows the loot now returned by the
            // getter.
            this.RestartHintFX();
        }
    }

    public Reward Reward
    {
        get
        {
            // Order of precedence: the script-assigned reward, then the reward table entry for
            // rewardSourceID, then instanceReward when no ID is set.
            if (this.reward == null)
            {
                if (this.rewardSourceID == null)
                {
                    return this.instanceReward;
                }
                else
                {
                    return ApplicationManager.Instance.GlobalRewardTable.GetRewardForID(this.rewardSourceID);
                }
            }
            else
            {
                return this.reward;
            }
        }

        set
        {
            this.reward = value;
        }
    }

    public int BeatID { get; set; }

    public RewardSourceID RewardSourceID
    {
        get
        {
            return this.rewardSourceID;
        }

        set
        {
            this.rewardSourceID = value;
        }
    }

    public void CopyFrom(LootDropper other)
    {
        this.dynamicLootKey = other.dynamicLootKey;
        this.instanceLoot = other.instanceLoot;
        this.instanceReward = other.instanceReward;
        this.loot = other.loot;
        this.reward = other.reward;
        this.BeatID = other.BeatID;
    }

    public void DropLoot(Node spawnNode, FloatBounds speedXYMinMax = null, FloatBounds speedZMinMax = null)
    {
        if (this.Loot != null)
        {
            // Make sure we have the originator around to prevent the thing we shot from dropping on top of us if we were
            // killed.
            var origin = this.GetComponent<WorldObject>();
            // Stays null when this object has no WorldObject component, and is passed on as the
            // pickups' originator.
            GameObject originator = null;
            if (origin != null)
            {
                originator = origin.gameObject;
            }

            LootInfo.DropLoot(this.Loot, spawnNode, originator, speedXYMinMax, speedZMinMax);
        }

        // Clearing the loot runs RestartHintFX through the setter; if instanceLoot has a hint
        // effect, the getter falls back to it and the coroutine restarts, which is why the stop
        // below follows.
        this.Loot = null;

        if (this.hintFXCoroutine != null)
        {
            this.StopCoroutine(this.hintFXCoroutine);
        }

        // Only positive BeatIDs touch the beats table; the default 0 skips it.
        if (this.BeatID > 0)
        {
            ApplicationManager.Instance.CurrentSaveGameData.MetaLootTable.BeatsTable.SetBeatFoundByID(this.BeatID, false);
            ApplicationManager.Instance.CurrentSaveGameData.MetaLootTable.BeatsTable.AwardBeatAchievements();
        }

        // Raised on every call, even when there was no loot to spawn.
        this.LootDropped?.Invoke(this);
    }

    public void GiveRewardToInventoryUser(InventoryUser recipient)
    {
        // Uses the same precedence as the Reward getter; a null result gives nothing.
        if (this.Reward != null)
        {
            recipient.Inventory.AddReward(this.Reward);
        }
    }

    public void EDITOR_ClearInstanceReward()
    {
        this.instanceReward = null;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        this.RestartHintFX();
    }

    private IEnumerator WaitAndPlayHintFX()
    {
        while (true)
        {
            // The int overload of Random.Range excludes its maximum, so the wait is a whole 4, 5,
            // 6 or 7 seconds.
            yield return new WaitForSeconds(UnityEngine.Random.Range(4, 8));

            // Without a hintFXNode, the effect spawns at the WorldObject's root node.
            var currentPlayerNode = (this.hintFXNode != null) ? this.hintFXNode : this.GetComponent<WorldObject>().Root;

            WorldObject.Spawn2D<FX>(this.Loot.LootHintFX, currentPlayerNode.TopDownPosition, -90);
        }
    }

    private void RestartHintFX()
    {
        // Stopping first keeps at most one hint coroutine running per dropper.
        if (this.hintFXCoroutine != null)
        {
            this.StopCoroutine(this.hintFXCoroutine);
        }

        if (this.Loot != null && this.Loot.LootHintFX != null)
        {
            this.hintFXCoroutine = this.StartCoroutine(this.WaitAndPlayHintFX());
        }
    }
}
