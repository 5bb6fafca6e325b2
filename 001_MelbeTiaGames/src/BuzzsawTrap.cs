using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// <para>
/// Moves in the specified direction on an initial pass and switches directions
/// when it runs into a wall.
/// </para>
/// </summary>
public class BuzzsawTrap : FX
{
    [SerializeField]
    [Tooltip("Flag the buzzsaw to initially move to the left.")]
    private bool startMovingLeft;

    [NotNull]
    [SerializeField]
    [Tooltip("")]
    private SoundEffect sawStartSFX = null;

    [NotNull]
    [SerializeField]
    [Tooltip("")]
    private SoundEffect sawLoopSFX = null;

    [NotNull]
    [SerializeField]
    [Tooltip("")]
    private SoundEffect sawHitStopSFX = null;

    private BipedController2D biped;

    private float initialPerpendicularPosition;

    private SoundInstance activeSawLoopSFX;

    private BipedController2D Biped
    {
        get
        {
            if (this.biped == null)
            {
                this.biped = this.GetExpectedComponent<BipedController2D>();
            }

            return this.biped;
        }
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        // The starting y is kept so that every turn can snap the saw back onto its original line.
        this.initialPerpendicularPosition = this.Root.TopDownPosition.WorldSpaceVector.y;
        this.SwitchToDirection(this.startMovingLeft ? Vector2.left : Vector2.right);
    }

    protected void OnCollisionEnter2D(Collision2D collision)
    {
        // Hit a wall
        bool turnAroundSawHit = false;
        foreach (var contact in collision.contacts)
        {
            // A contact whose normal points against the travel direction means a head-on hit,
            // which reverses the saw; a flat floor or ceiling normal has no x component and
            // never counts as a hit.
            if (contact.normal.x * this.Biped.MoveDirection.x < 0)
            {
                turnAroundSawHit = true;
                break;
            }
        }

        if (turnAroundSawHit)
        {
            Singleton<SoundManager>.Instance.PlaySoundAt(this.sawHitStopSFX, this.Root.TopDownPosition);
            if (this.activeSawLoopSFX != null)
            {
                // The loop sound is stopped before SwitchToDirection starts a new one, so the two
                // loops never stack.
                this.activeSawLoopSFX.Stop();
                this.activeSawLoopSFX = null;
            }

            this.SwitchToDirection(-this.Biped.MoveDirection);
        }
    }

    private void SwitchToDirection(Vector2 moveDirection)
    {
        this.Biped.SnapMoveDirection(moveDirection);
        this.Biped.SnapFaceDirection(moveDirection);

        // Move the saw back to the original position. This prevents it from reaching the end but not quite making contact
        // with the wall on the way back, which sometimes happens when running into lower ceilings
        Vector3 position = Root.TopDownPosition.WorldSpaceVector;
        position.y = this.initialPerpendicularPosition;
        Biped.SnapToPosition(new TopDown2DVector(position));

        // Forces full speed after every turn.
        this.Biped.DesiredBiped2d.MoveScale = 1;

        Singleton<SoundManager>.Instance.PlaySoundOn(this.sawStartSFX, this, NodeID.Root);
        this.activeSawLoopSFX = Singleton<SoundManager>.Instance.PlaySoundOn(this.sawLoopSFX, this, NodeID.Root);
    }
}
