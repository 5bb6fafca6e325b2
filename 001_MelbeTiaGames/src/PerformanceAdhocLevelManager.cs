/*
 * Extends the ad hoc level manager with two manual benchmarks that run after the base update, once
 * player 0 has a player object. P plays the test sound on the hero's root node. S sends one
 * million CheckChangeStates messages to the hero and logs the elapsed time.
 */
using MelbeTiaGames.Tools;
using System.Diagnostics;
using UnityEngine;

public class PerformanceAdhocLevelManager : AdhocLevelManager
{
    [Header("Performance Level Manager")]
    [SerializeField]
    private SoundEffect testSFX;

    protected override void Update()
    {
        base.Update();

        if(Player.FromIndex(0) == null || Player.FromIndex(0).PlayerObject == null)
        {
            return;
        }

        Hero hero = Player.FromIndex(0).PlayerObject.GetComponent<Hero>();

        if (Input.GetKeyDown(KeyCode.P))
        {
            // Create sound on the hero
            Singleton<SoundManager>.Instance.PlaySoundOn(
                    this.testSFX,
                    hero,
                    NodeID.Root);
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            var stopWatch = new Stopwatch();
            // The stopwatch covers only the send loop, so the logged time excludes the base update
            // and sound work.
            stopWatch.Start();
            int numMessages = 1000000;
            for (int i = 0; i < numMessages; i++)
            {
                hero.SendMsg(new Character.Messages.CheckChangeStates());
            }

            stopWatch.Stop();
            UnityEngine.Debug.LogFormat("Time elapsed for [{0}] messages: {1}", numMessages, stopWatch.Elapsed);
        }
    }
}
