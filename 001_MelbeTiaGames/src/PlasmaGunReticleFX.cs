/*
 * Shows and hides the plasma gun reticle by fading an arrow sprite and two dot sprites with
 * DOTween and switching every WorldShadow beneath it on or off. Charge has an effect only once it
 * reaches full: from then on each call puts the arrow on its node and jitters it. The sprite and
 * shadow lists are built on first use and then reused.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// PlasmaGunReticleFX is an fx for reticles of the plasma gun type of weapon.
/// </summary>
public class PlasmaGunReticleFX : ReticleFX
{
    [NotNull]
    [SerializeField]
    private SpriteRenderer arrowSpriteRender;
    [NotNull]
    [SerializeField]
    private Node arrowNode;
    [NotNull]
    [SerializeField]
    private SpriteRenderer dotOneSpriteRender;
    [NotNull]
    [SerializeField]
    private SpriteRenderer dotTwoSpriteRender;

    private List<SpriteRenderer> visibleSprites;
    private List<WorldShadow> shadows;

    [Header("Shake Config")]
    [SerializeField]
    private int shakeMagnitude = 0;

    private List<SpriteRenderer> VisibleSprites
    {
        get
        {
            if (this.visibleSprites == null)
            {
                this.visibleSprites = new List<SpriteRenderer>
                {
                   this.arrowSpriteRender,
                   this.dotOneSpriteRender,
                   this.dotTwoSpriteRender
                };
            }

            return this.visibleSprites;
        }
    }

    private List<WorldShadow> Shadows
    {
        get
        {
            if (this.shadows == null)
            {
                // Passing true includes inactive children, so the list still finds the shadows
                // even if it is first built after SetShown(false) has switched them off.
                this.shadows = new List<WorldShadow>(this.GetComponentsInChildren<WorldShadow>(true));
            }

            return this.shadows;
        }
    }

    public override void Show()
    {
        this.SetShown(true);
    }

    public override void SetChargePercentage(float chargePercent)
    {
        // Below full charge nothing moves, and the arrow keeps the position it had last.
        if (chargePercent >= 1f)
        {
            // Resetting to the node before adding the offset keeps the jitter from building up
            // over frames.
            arrowSpriteRender.transform.position = arrowNode.transform.position;
            // With shakeMagnitude 2 and chargePercent 1, each axis gets an integer offset from -2
            // to 1; with the default 0 there is no offset.
            arrowSpriteRender.transform.position += new Vector3(
                Random.Range(-shakeMagnitude, shakeMagnitude),
                Random.Range(-shakeMagnitude, shakeMagnitude),
                0) * chargePercent;
        }
    }

    public override void Hide()
    {
        this.SetShown(false);
    }

    public override void HideInstantly()
    {
        foreach (var renderer in VisibleSprites)
        {
            // Alpha is set to 0 at once, without a tween.
            renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, 0);
        }
        foreach (var shadow in Shadows)
        {
            shadow.gameObject.SetActive(false);
        }
        
    }

    private void SetShown(bool shown)
    {
        foreach (var renderer in this.VisibleSprites)
        {
            // Stops any fade still running before the new one starts, so the last call wins.
            renderer.DOKill();
            renderer.DOFade(shown ? 1 : 0, 0.25f);
        }

        foreach (var shadow in this.Shadows)
        {
            shadow.gameObject.SetActive(shown);
        }
    }
}
