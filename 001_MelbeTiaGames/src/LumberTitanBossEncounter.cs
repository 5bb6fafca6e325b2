/*
 * Exposes positions for a boss encounter: six nav point objects read as TopDown2DVector values,
 * and a barrage rectangle moved into world space. Every property reads the transform each time it
 * is called, so moving a nav point at runtime changes what its property returns.
 */
using UnityEngine;

public class LumberTitanBossEncounter : BossEncounter
{
	[Header("LumberTitan Boss Encounter")]
    [SerializeField]
    [Tooltip("")]
    private GameObject navPointTopLeft;

    [SerializeField]
    [Tooltip("")]
    private GameObject navPointTopCenter;

    [SerializeField]
    [Tooltip("")]
    private GameObject navPointTopRight;

    [SerializeField]
    [Tooltip("")]
    private GameObject navPointBottomLeft;

    [SerializeField]
    [Tooltip("")]
    private GameObject navPointBottomCenter;

    [SerializeField]
    [Tooltip("")]
    private GameObject navPointBottomRight;

    [SerializeField]
    [Tooltip("")]
    private Rect scatteredBarrageArea;

    /// <summary>
    /// Every nav getter needs its GameObject assigned in the inspector. The position is rebuilt
    /// from the transform on each call.
    /// </summary>
    public TopDown2DVector NavPositionTopLeft
    {
        get
        {
            return new TopDown2DVector(this.navPointTopLeft.transform.position);
        }
    }

    public TopDown2DVector NavPositionTopCenter
    {
        get
        {
            return new TopDown2DVector(this.navPointTopCenter.transform.position);
        }
    }

    public TopDown2DVector NavPositionTopRight
    {
        get
        {
            return new TopDown2DVector(this.navPointTopRight.transform.position);
        }
    }

    public TopDown2DVector NavPositionBottomLeft
    {
        get
        {
            return new TopDown2DVector(this.navPointBottomLeft.transform.position);
        }
    }

    public TopDown2DVector NavPositionBottomCenter
    {
        get
        {
            return new TopDown2DVector(this.navPointBottomCenter.transform.position);
        }
    }

    public TopDown2DVector NavPositionBottomRight
    {
        get
        {
            return new TopDown2DVector(this.navPointBottomRight.transform.position);
        }
    }

    public Rect ScatteredBarrageArea
    {
        get
        {
            // The serialized rect is stored relative to the encounter's object. For example, a
            // rect at (-5,-3) sized 10x6 with the object at (20,4) comes back at (15,1) with the
            // same size. The z coordinate is dropped by the Vector2 cast.
            var workingRect = this.scatteredBarrageArea;
            workingRect.position = workingRect.position + (Vector2)this.gameObject.transform.position;

            return workingRect;
        }
    }

    /// <summary>
    /// Adds nothing to BossEncounter's late initialization.
    /// </summary>
    protected override void LateInitialize()
    {
        base.LateInitialize();
    }
}
