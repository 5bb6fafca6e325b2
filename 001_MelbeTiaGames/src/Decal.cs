using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using MelbeTiaGames.Tools;

/// <summary>
/// Base class for a TopDown2DDecal
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class Decal : RBMonoBehaviour
{
    /// <summary>
    /// Spawn raises spawned decals to order 1, so they draw above decals that keep order 0.
    /// </summary>
    public const int DefaultDecalSortOrder = 0;
    public const int SpawnedDecalSortOrder = 1;

    [SerializeField]
    [Tooltip("Does the decal have a fixed lifetime?")]
    private bool isFixedLifetime;

    [SerializeField]
    [Tooltip("Seconds decal will live before disappearing")]
    [ConditionalShow("isFixedLifetime", false, true)]
    private float lifetimeSeconds;

    [SerializeField]
    [Tooltip("Duration for fade out in seconds (0s for instant)")]
    [ConditionalShow("isFixedLifetime", false, true)]
    private float fadeOutDurationSeconds;

    [SerializeField]
    [Tooltip("Flag to enable the decal's sprite to be flipped, either on x or y or both.")]
    private bool enableSpriteFlipping;

    [SerializeField]
    [Tooltip("A list of decal sprites to select randomly")]
    [FormerlySerializedAs("decalSprites")]
    private List<Sprite> randomSprites;

    private SpriteRenderer spriteRenderer;
    private Tween outstandingTween;

    private SpriteRenderer SpriteRenderer
    {
        get
        {
            // The component is fetched on first use, so the property works before any other setup
            // has cached it.
            if (this.spriteRenderer == null)
            {
                this.spriteRenderer = this.gameObject.GetExpectedComponent<SpriteRenderer>();
            }

            return this.spriteRenderer;
        }
    }

    /// <summary>
    /// Spawns a new decal instance at the given position.
    /// </summary>
    /// <returns>The decal instance.</returns>
    /// <param name="decalToSpawn">Decal to spawn.</param>
    /// <param name="spawnPosition">Position at which the decal is spawned.</param>
    public static Decal Spawn(Decal decalToSpawn, TopDown2DVector spawnPosition)
    {
        var spawnedDecalObject = GameObject.Instantiate<GameObject>(decalToSpawn.gameObject, spawnPosition.WorldSpaceVector, Quaternion.identity);
        spawnedDecalObject.GetExpectedComponent<Decal>().spriteRenderer.sortingOrder = SpawnedDecalSortOrder;
        return spawnedDecalObject.GetExpectedComponent<Decal>();
    }

    protected override void Initialize()
    {
        base.Initialize();

        // Set the sorting layer on every decal just to make sure it's set.
        this.SpriteRenderer.sortingLayerID = 1956985553;
        this.SpriteRenderer.sortingOrder = DefaultDecalSortOrder;

        if (this.randomSprites != null && this.randomSprites.Count > 0)
        {
            // The integer Random.Range excludes its maximum, so the index is always in 0..Count-1.
            // A null or empty list keeps the prefab's sprite.
            Sprite decalSprite = this.randomSprites[Random.Range(0, this.randomSprites.Count)];
            this.SpriteRenderer.sprite = decalSprite;
        }

        if (this.enableSpriteFlipping)
        {
            // Each axis is chosen independently, so a decal can be flipped on x, y, both or
            // neither.
            this.SpriteRenderer.flipX = RandomUtilities.RandomChance(50);
            this.SpriteRenderer.flipY = RandomUtilities.RandomChance(50);
        }
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Only fixed-lifetime decals remove themselves; all others stay until something else
        // destroys them.
        if (this.isFixedLifetime)
        {
            // Apparently, it is a better design to not destroy the object but use a pooling system.
            // However, I would then also need a factory which manages all decals in order to efficiently get a pooled decal (with cached components, etc).
            // I decided against the pooling approach because the added complexity was not worth it.
            this.FadeOutAndDie();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Killing the pending tween stops OnFadeComplete from running against an object that has
        // already been destroyed.
        if (this.outstandingTween != null)
        {
            this.outstandingTween.Kill();
        }
    }

    /// <summary>
    /// Function which "burns" the decal off the immediate play area
    /// </summary>
    private void FadeOutAndDie()
    {
        // Waits lifetimeSeconds, then fades alpha to 0 over fadeOutDurationSeconds. For example, 5
        // and 0.5 destroy the decal about 5.5 s after LateInitialize. Using material gives this
        // renderer its own material copy, so other decals do not fade with it.
        this.outstandingTween = this.SpriteRenderer.material.DOFade(0, this.fadeOutDurationSeconds).SetDelay(this.lifetimeSeconds).OnComplete(this.OnFadeComplete);
    }

    private void OnFadeComplete()
    {
        // Cleared before destroying so that OnDestroy does not kill a tween that has already
        // completed.
        this.outstandingTween = null;
        Destroy(this.gameObject);
    }
}
