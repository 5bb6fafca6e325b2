/*
 * Lays the chain along a straight line from its root to the BoreTitan's tail attach node on every
 * update, and on request swings it down onto a point, spawns a quicksand pit there and pulls it
 * back. Path holds root-relative points: LateInitialize snapshots them as home positions, the
 * pound coroutine tweens them toward the target, and StopQuicksandPound tweens them home and
 * broadcasts the spawned pit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// @brief Chain that hangs from a BoreTitan and can pound the ground to leave a quicksand pit.
public class BoreTitanChain : FXChain
{
    /// <summary>
    /// Indexed per Path point when returning home, so its length must match Path.NumPoints.
    /// </summary>
    private List<TopDown2DVector> chainHomeLocalPositions;
    /// <summary>
    /// Non-null only while a pound runs; StopQuicksandPound does nothing when it is null.
    /// </summary>
    private Coroutine poundSequenceCoroutine;
    private DesertQuicksandPit recentlySpawnedPit;

    /// @brief The BoreTitan this chain belongs to.
    public BoreTitan BoreTitan { get; set; }

    /// @brief Swing the chain down onto the destination and spawn a quicksand pit there.
    /// @param destination Where the chain lands.
    /// @param quicksandPitPrefab The pit to spawn at the destination.
    public void PerformQuicksandPound(TopDown2DVector destination, DesertQuicksandPit quicksandPitPrefab)
    {
        poundSequenceCoroutine = StartCoroutine(QuicksandPoundCoroutine(destination, quicksandPitPrefab));
    }

    /// @copydoc FXChain::Initialize
    protected override void Initialize()
    {
        base.Initialize();
        OnNodeAdded += HandleNodeAdded;
    }

    /// @copydoc FXChain::LateInitialize
    protected override void LateInitialize()
    {
        base.LateInitialize();
        // Copies the layout left by base setup; the chain returns to these positions after every
        // pound.
        chainHomeLocalPositions = new List<TopDown2DVector>();
        for (int i = 0; i < Path.NumPoints; i++)
        {
            chainHomeLocalPositions.Add(Path[i]);
        }
    }

    /// @copydoc FXChain::BaseUpdate
    protected override void BaseUpdate(float deltaTime)
    {
        base.BaseUpdate(deltaTime);
        UpdateChainPositions();
    }

    private void HandleNodeAdded(FX node)
    {
        BoreTitan.SetCollisionIgnoredAgainstWorldObject(node, true, false);
        if (node is BoreTitanAnchor)
        {
            ((BoreTitanAnchor)node).BoreTitan = BoreTitan;
        }
    }

    /// <summary>
    /// Spaces the points evenly from the root (progress 0) to the attach node (progress 1), so with
    /// 5 points progress is 0, 0.25, 0.5, 0.75, 1. The arc term is scaled by 0, so the points stay
    /// on the straight line.
    /// </summary>
    private void UpdateChainPositions()
    {
        TopDown2DVector toAttachNode = BoreTitan.TailChainAttachNode.TopDownPosition - Root.TopDownPosition;
        List<TopDown2DVector> positions = new List<TopDown2DVector>();
        int numPoints = Path.NumPoints;
        for (int i = 0; i < numPoints; i++)
        {
            float progress = (float)i / (float)(numPoints - 1);
            TopDown2DVector position = toAttachNode * progress;
            float arcHeight = Mathf.Sin(progress * Mathf.PI) * 0f;
            position += TopDown2DVector.Up * arcHeight;
            positions.Add(position);
        }

        for (int i = 0; i < numPoints; i++)
        {
            Path[i] = TopDown2DVector.FromGameSpace(positions[i].GameSpaceVector);
        }
    }

    private void StopQuicksandPound()
    {
        if (poundSequenceCoroutine != null)
        {
            StopCoroutine(poundSequenceCoroutine);
            poundSequenceCoroutine = null;

            int numPoints = Path.NumPoints;
            for (int i = 0; i < numPoints; i++)
            {
                // The loop index is copied so each tween's getter and setter capture their own
                // point rather than the shared loop variable.
                int indexForDelegate = i;
                TopDown2DVector homePosition = chainHomeLocalPositions[indexForDelegate];
                DOTween.To(
                    () => Path[indexForDelegate].GameSpaceVector,
                    v => Path[indexForDelegate] = TopDown2DVector.FromGameSpace(v),
                    homePosition.GameSpaceVector,
                    0.5f)
                    .SetEase(Ease.OutBack);
            }

            NotificationListeners.SendMessageToAll<BoreTitanChain.Notify.QuicksandPoundFinished>(
                new BoreTitanChain.Notify.QuicksandPoundFinished { spawnedPit = recentlySpawnedPit });
        }
    }

    private IEnumerator QuicksandPoundCoroutine(TopDown2DVector destination, DesertQuicksandPit quicksandPitPrefab)
    {
        // Made relative to the root because Path points are root-relative.
        TopDown2DVector toDestination = destination - Root.TopDownPosition;
        List<TopDown2DVector> chainPoundPositions = new List<TopDown2DVector>();
        int numPositions = Path.NumPoints;
        for (int i = 0; i < numPositions; i++)
        {
            float progress = (float)i / (float)(numPositions - 1);
            TopDown2DVector position = toDestination * progress;
            // A sine arc peaking at 32 units midway lifts the chain, while its two ends stay at
            // the root and the destination.
            float arcHeight = Mathf.Sin(progress * Mathf.PI) * 32f;
            position += TopDown2DVector.Up * arcHeight;
            chainPoundPositions.Add(position);
        }

        for (int i = 0; i < numPositions; i++)
        {
            int indexForDelegate = i;
            DOTween.To(
                () => Path[indexForDelegate].GameSpaceVector,
                v => Path[indexForDelegate] = TopDown2DVector.FromGameSpace(v),
                chainPoundPositions[indexForDelegate].GameSpaceVector,
                0.5f)
                .SetEase(Ease.InBack);
            // Staggers the swing: with 5 points the tweens start at 0, 0.1, 0.2, 0.3 and 0.4 s,
            // the loop ends at 0.5 s, the pit spawns at 0.9 s and the chain is recalled at 1.3 s.
            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(0.4f);
        recentlySpawnedPit = WorldObject.Spawn2D<DesertQuicksandPit>(quicksandPitPrefab, destination, -90f);
        yield return new WaitForSeconds(0.4f);
        // Called from inside this coroutine while its handle is still set, so the return tweens
        // and the notification run.
        StopQuicksandPound();
    }

    /// @brief Notification messages this class sends out.
    public static class Notify
    {
        /// @brief The chain has finished pounding and returned home.
        public struct QuicksandPoundFinished
        {
            /// @brief The pit spawned by the pound.
            public DesertQuicksandPit spawnedPit { get; set; }
        }
    }
}
