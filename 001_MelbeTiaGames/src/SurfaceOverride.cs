/*
 * Marks an object as having a given SurfaceID and holds a renderer whose sorting layer and order
 * decide which overlapping override wins. The renderer is found with GetComponentInChildren only
 * when none is assigned, from both Initialize and Reset.
 */
using UnityEngine;

public class SurfaceOverride : RBMonoBehaviour
{
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private SurfaceID surfaceID;

    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private Renderer firstChildRenderer;

    public SurfaceID SurfaceID
    {
        get
        {
            return this.surfaceID;
        }

        set
        {
            this.surfaceID = value;
        }
    }

    public Renderer Renderer
    {
        get { return this.firstChildRenderer; }
    }

    protected override void Initialize()
    {
        base.Initialize();

        this.CacheRenderer();
    }

    protected override void Reset()
    {
        base.Reset();

        this.CacheRenderer();
    }

    private void CacheRenderer()
    {
        if (this.firstChildRenderer == null)
        {
            this.firstChildRenderer = this.GetComponentInChildren<Renderer>();
        }
    }
}
