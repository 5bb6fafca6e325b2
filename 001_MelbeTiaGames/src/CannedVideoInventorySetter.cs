/*
 * After late initialization, starts a coroutine that waits until player 0's hero has started and
 * has an inventory. It then gives the hero a fresh inventory holding the configured rewards,
 * marking each reward as seen in the current save data. Nothing happens when the reward list is
 * null or empty.
 */
using MelbeTiaGames.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CannedVideoInventorySetter : RBMonoBehaviour
{
    [SerializeField]
    private List<Reward> rewardsToSet;

    protected override void LateInitialize()
    {
        base.LateInitialize();

        this.StartCoroutine(this.WaitAndSetInventory());
    }

    private IEnumerator WaitAndSetInventory()
    {
        if (this.rewardsToSet == null || this.rewardsToSet.Count <= 0)
        {
            yield break;
        }

        yield return this.WaitUntilReady();

        // The hero is fetched again here because the player object may only appear during
        // WaitUntilReady.
        Hero hero = Player.FromIndex(0).PlayerObject.GetComponent<Hero>();
        if (hero == null)
        {
            yield break;
        }

        // This replaces the inventory WaitUntilReady waited for, so anything already in it no
        // longer belongs to the hero.
        Inventory inventory = new Inventory();
        hero.Inventory = inventory;

        foreach (var reward in this.rewardsToSet)
        {
            Singleton<ApplicationManager>.Instance.CurrentSaveGameData.SetRewardSeen(reward, true);
            inventory.AddReward(reward);
        }
    }

    private IEnumerator WaitUntilReady()
    {
        bool isReady = false;

        while (!isReady)
        {
            // Yields before the first check, so readiness is tested the next frame at the
            // earliest, even if the hero is already prepared.
            yield return null;

            GameObject hero = Player.FromIndex(0).PlayerObject;

            // Wait to have an inventory component on the hero
            if (hero != null)
            {
                Hero heroChar = hero.GetComponent<Hero>();

                if (heroChar != null && heroChar.HasStarted && heroChar.Inventory != null)
                {
                    isReady = true;
                }
            }
        }
    }
}
