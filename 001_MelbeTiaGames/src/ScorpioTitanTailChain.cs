/*
 * Runs the tail pound attack on the chain's path points. Each point is tweened along an arc toward
 * a destination, then an impact AOE and a quicksand pit are spawned there. After that, every point
 * is tweened back to the positions recorded in LateInitialize, and listeners are told which pit
 * was spawned. The sequence runs as a coroutine whose handle is stored, and StopQuicksandPound
 * does the return and the notification only while that handle is set. LateInitialize must
 * therefore run before any pound.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// ScorpioTitanTailChain is an FXChain for the Scorpion body on ScorpioTitan
/// </summary>
public class ScorpioTitanTailChain : FXChain
{
    [Header("Scorpio Titan Tail Chain")]
    [NotNull]
    [SerializeField]
    [Tooltip("The prefab to spawn when the tail pounds into the ground.")]
    private AOE tailPoundImpactAOEPrefab;

    /// <summary>
    /// Path point values recorded after base initialization; the return tweens go back to these.
    /// </summary>
    private List<TopDown2DVector> chainHomeLocalPositions;
    private Coroutine poundSequenceCoroutine;
    private DesertQuicksandPit recentlySpawnedPit;

    public ScorpioTitan ScorpioTitan
    {
        get;
        set;
    }

    public void PerformQuicksandPound(TopDown2DVector destination, DesertQuicksandPit quicksandPitPrefab)
    {
        // The handle is what lets StopQuicksandPound tell whether a pound is running.
        this.poundSequenceCoroutine = StartCoroutine(QuicksandPoundCoroutine(destination, quicksandPitPrefab));
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.chainHomeLocalPositions = new List<TopDown2DVector>();
        for (int i = 0; i < this.Path.NumPoints; ++i)
        {
            this.chainHomeLocalPositions.Add(this.Path[i]);
        }
    }

    protected override void BaseUpdate(float deltaTime)
    {
        base.BaseUpdate(deltaTime);
    }

    private void StopQuicksandPound()
    {
        // A null handle means no pound is running, so nothing is tweened back and no notification
        // is sent.
        if (this.poundSequenceCoroutine != null)
        {
            StopCoroutine(this.poundSequenceCoroutine);
            this.poundSequenceCoroutine = null;

            var numPositions = this.Path.NumPoints;
            for (int i = 0; i < numPositions; ++i)
            {
                // A C# for loop shares one variable across all iterations, so each lambda needs
                // its own copy of the index; capturing i would leave every tween on the final
                // index.
                var indexForDelegate = i;

                // Interpolate back to the starting local position of the chain
                var duration = 0.5f;
                DOTween.To(
                        () => { return this.Path[indexForDelegate].GameSpaceVector; },
                        (v) => { this.Path[indexForDelegate] = TopDown2DVector.FromGameSpace(v); },
                        this.chainHomeLocalPositions[indexForDelegate].GameSpaceVector,
                        duration)
                    .SetEase(Ease.OutBack);
            }

            // Passes along the pit spawned by the pound so listeners can act on it.
            this.NotificationListeners.SendMessageToAll(new Notify.QuicksandPoundFinished { spawnedPit = this.recentlySpawnedPit });
        }
    }

    private IEnumerator QuicksandPoundCoroutine(TopDown2DVector destination, DesertQuicksandPit quicksandPitPrefab)
    {
        // The offset from the Root to the destination, measured in the same frame as the path
        // points.
        TopDown2DVector heightDifference = destination - this.Root.TopDownPosition;

        // Start with a linear interpolation to the destination, then add the sin of the progress
        // multiplied by a height
        List<TopDown2DVector> chainPoundPositions = new List<TopDown2DVector>();
        var numPositions = this.Path.NumPoints;
        const float ChainPoundHeight = 32f;
        for (int i = 0; i < numPositions; ++i)
        {
            // Interpolate from our current position to the destination normal
            var normalPos = heightDifference * (i / (numPositions - 1f));
            // t = i/(n-1) runs from 0 at the first point to 1 at the last, and sin(t*pi) lifts the
            // middle of the chain. With 5 points, t is 0, 0.25, 0.5, 0.75 and 1, and the heights
            // are 0, about 22.6, 32, about 22.6 and 0, so both ends rest on the straight line.
            var height = Mathf.Sin(((i / (numPositions - 1f)) * Mathf.PI)) * ChainPoundHeight;
            normalPos += TopDown2DVector.Up * height;
            chainPoundPositions.Add(normalPos);
        }

        // The delay between successive point tweens; with MaxNumNodes at 10 the points start 0.05
        // seconds apart, giving a ripple down the chain.
        var cascadeDelay = (0.5f / MaxNumNodes);
        for (int i = 0; i < numPositions; ++i)
        {
            var indexForDelegate = i;
            DOTween.To(
                    () =>
                    {
                        return this.Path[indexForDelegate].GameSpaceVector;
                    },
                    (v) =>
                    {
                        this.Path[indexForDelegate] = TopDown2DVector.FromGameSpace(v);
                    },
                    chainPoundPositions[indexForDelegate].GameSpaceVector,
                    0.5f)
                .SetEase(Ease.InBack);
            
            // Staggers the tween starts, and the later wait of 0.5 minus this delay times the
            // impact to the tweens' end.
            yield return new WaitForSeconds(cascadeDelay);
        }

        // Wait the remaining time for the pound to happen
        yield return new WaitForSeconds(0.5f - cascadeDelay);

        // Spawn the quicksand after the tail pounds in
        AOE.Spawn(this.tailPoundImpactAOEPrefab, destination, new DamageOwner((WorldObject)this.ScorpioTitan), -90f);
        // The pit is kept so the finish notification can report it.
        this.recentlySpawnedPit = WorldObject.Spawn2D<DesertQuicksandPit>(quicksandPitPrefab, destination);

        yield return new WaitForSeconds(0.4f);

        // Ends the sequence: the points ease back home over 0.5 seconds and listeners are
        // notified.
        StopQuicksandPound();
    }

    public static class Notify
    {
        public struct QuicksandPoundFinished
        {
            /// <summary>
            /// The quicksand pit the finished pound spawned.
            /// </summary>
            public DesertQuicksandPit spawnedPit { get; set; }
        }
    }
}
