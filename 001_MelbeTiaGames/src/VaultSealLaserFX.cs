using DG.Tweening;
using UnityEngine;

/// <summary>
/// Laser for the vault seal. It drives its target node and line width with DOTween in one of two
/// sequences.
/// </summary>
public class VaultSealLaserFX : FXLaser
{
    [Header("Vault Seal Laser")]
    [SerializeField] private Node laserTarget;
    
    [SerializeField] private MelbeTiaGames.Tools.FloatBounds laserWidth;

    private Tween currentTargetTween;
    private Tween currentLineTween;
    
    /// <summary>
    /// Starts the sequence, then completes both tweens at once. Target and width land on their end
    /// values in the same call, and the start delays are skipped.
    /// </summary>
    public void SkipAnimation(AnimSequence animSequence)
    {
        StartAnimation(animSequence);
        
        // Complete tweens
        if (currentLineTween != null)
        {
            currentLineTween.Complete();
        }

        if (currentTargetTween != null)
        {
            currentTargetTween.Complete();
        }
    }

    /// <summary>
    /// Running tweens are completed first so the new sequence starts from their end values. The
    /// target moves are relative to the current position, so a half-finished move would shift where
    /// the next one ends.
    /// </summary>
    public void StartAnimation(AnimSequence animSequence)
    {
        // Complete running tweens
        if (currentTargetTween != null)
        {
            currentTargetTween.Complete();
        }

        if (currentLineTween != null)
        {
            currentLineTween.Complete();
        }
        
        // Animation up in the vault
        if (animSequence == AnimSequence.VaultBeamUp)
        {
            // Relative move: the target rises 400 units above where it is now, over half a second.
            currentTargetTween = laserTarget.transform.DOMoveY(laserTarget.transform.position.y + 400, 0.5f);

            // Start width tween outward
            LineRenderer.widthMultiplier = laserWidth.Min;
            currentLineTween = DOTween.To(() => LineRenderer.widthMultiplier,
                (float d) => LineRenderer.widthMultiplier = d,
                laserWidth.Max,
                3f).SetDelay(1.2f);
        }

        // After animating out of the vault, modify the target position to the hero and
        // the width of the tween.
        if (animSequence == AnimSequence.HeroTeleportIn)
        {
            // Ensure the beam intercepts lower on the hero's sight instead of
            // overshooting them when the desired length of the laser changes.
            const float DOWN_OFFSET_PERCENT = 0.91845f;
            // Example: with a DesiredLength of 200, the target drops about 183.7 units over 0.125
            // s.
            float downOffset = DesiredLength * DOWN_OFFSET_PERCENT;
            currentTargetTween = laserTarget.transform.DOMoveY(laserTarget.transform.position.y - downOffset, 0.125f);

            // Start width tween contracting
            LineRenderer.widthMultiplier = laserWidth.Max;
            currentLineTween = DOTween.To(() => LineRenderer.widthMultiplier,
                (float d) => LineRenderer.widthMultiplier = d,
                laserWidth.Min,
                0.5f).SetDelay(0.125f);
        }
        
        // Clear tween references once they finish.
        currentTargetTween.onComplete += () => currentTargetTween = null;
        currentLineTween.onComplete += () => currentLineTween = null;
    }

    protected override void Initialize()
    {
        base.Initialize();

        // The laser aims at the same node that the sequences move.
        SetTarget(laserTarget);
    }

    public enum AnimSequence
    {
        VaultBeamUp,
        HeroTeleportIn,
    }
}
