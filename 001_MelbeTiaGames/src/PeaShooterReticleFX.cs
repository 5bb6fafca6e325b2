/*
 * Shows and hides the pea shooter reticle by fading its arrow and dot sprites with DOTween and
 * switching both shadow objects on or off. While charging, the arrow slides from its arrow node
 * toward the dot and jitters more as the charge grows. Show puts the arrow back on its node before
 * fading in, so each charge starts from rest.
 */
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// PeaShooterReticleFX is the reticle for the PeaShooter type of weapons.
/// </summary>
public class PeaShooterReticleFX : ReticleFX
{
    [NotNull]
    [SerializeField]
    private Node arrowNode;
    [NotNull]
    [SerializeField]
    private Node dotNode;

    [NotNull]
    [SerializeField]
    private Transform peaShooterArrow;

    [NotNull]
    [SerializeField]
    private SpriteRenderer peaShooterArrowSpriteRenderer;

    [NotNull]
    [SerializeField]
    private WorldShadow arrowShadow;

    [NotNull]
    [SerializeField]
    private Transform peaShooterDot;

    [NotNull]
    [SerializeField]
    private SpriteRenderer peaShooterDotSpriteRenderer;

    [NotNull]
    [SerializeField]
    private SpriteRenderer dotShadow;

    /// <summary>
    /// Lazily filled cache of the sprites that fade; the shadows are not in it and are toggled as
    /// GameObjects instead.
    /// </summary>
    private List<SpriteRenderer> visibleSprites;

    [Header("Shake Config")]
    [SerializeField]
    private int shakeMagnitude = 0;

    private List<SpriteRenderer> VisibleSprites
    {
        get
        {
            if (this.visibleSprites == null)
            {
                // Built on first access from the two serialized renderers and reused afterwards.
                this.visibleSprites = new List<SpriteRenderer>
                {
                   this.peaShooterArrowSpriteRenderer,
                        this.peaShooterDotSpriteRenderer
                };
            }

            return this.visibleSprites;
        }
    }

    public override void Show()
    {
        this.SetShown(true);
    }

    public override void SetChargePercentage(float chargePercent)
    {
        // Slides the arrow along the line from its node to the dot: at chargePercent 0 it sits on
        // the node, at 0.5 halfway, at 1 on the dot.
        peaShooterArrow.position = Vector3.Lerp(
            arrowNode.transform.position,
            peaShooterDot.position,
            chargePercent);
        // Random.Range with ints returns an integer in [-shakeMagnitude, shakeMagnitude - 1],
        // scaled by the charge; with the default 0 both calls are Range(0, 0), which gives 0, so
        // there is no shake. The lerp above resets the position first, so the jitter never builds
        // up across calls.
        peaShooterArrow.position += new Vector3(
            Random.Range(-shakeMagnitude, shakeMagnitude),
            Random.Range(-shakeMagnitude, shakeMagnitude),
            0) * chargePercent;
    }

    public override void Hide()
    {
        this.SetShown(false);
    }

    public override void HideInstantly()
    {
        foreach (var renderer in VisibleSprites)
        {
            // Sets alpha to 0 directly, with no 0.25 second fade.
            renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, 0);
        }
        arrowShadow.gameObject.SetActive(false);
        dotShadow.gameObject.SetActive(false);
    }

    private void SetShown(bool shown)
    {
        if (shown)
        {
            peaShooterArrow.position = arrowNode.transform.position;
        }
        
        foreach (var renderer in this.VisibleSprites)
        {
            // DOKill stops any running fade on the renderer, so a Hide called during a Show fade
            // does not leave two fades competing over alpha.
            renderer.DOKill();
            renderer.DOFade(shown ? 1 : 0, 0.25f);
        }
        arrowShadow.gameObject.SetActive(shown);
        dotShadow.gameObject.SetActive(shown);
    }
}
