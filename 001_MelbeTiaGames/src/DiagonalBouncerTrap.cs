/*
 * Drives a BipedController2D along diagonal lines. At late initialization it sets full move scale
 * and the configured start direction. On every collision it reflects the current move direction
 * off the averaged contact normal. Both paths go through SetMoveDirection, which clears driving
 * velocity before snapping the move and face direction, so the new heading replaces the old
 * motion.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// <para>
/// Diagonal bouncer, a trap that bounces at perfect diagonal angles.
/// </para>
/// </summary>
public class DiagonalBouncerTrap : FX
{
    [Header("Diagonal Bouncer")]
    [SerializeField]
    [Tooltip("The initial direction to move in (will be rounded to closest diagonal).")]
    private Vector2 initialDirection;

    private BipedController2D biped;

    #region Properties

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

    #endregion

    #region Unity Callbacks

    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.Biped.DesiredBiped2d.MoveScale = 1;
        this.SetMoveDirection(this.initialDirection.RoundToDiagonals().normalized);
    }

    protected void OnCollisionEnter2D(Collision2D collision)
    {
        // Hit a wall
        Vector2 aggregateNormal = Vector2.zero;
        foreach (var contact in collision.contacts)
        {
            // Average the contact normals.
            aggregateNormal += contact.normal;
        }

        // If the normals cancel out, e.g. two contacts with normals (1,0) and (-1,0), the sum is
        // zero and Normalize leaves it zero, so Reflect returns the move direction unchanged.
        aggregateNormal.Normalize();

        // Reflect the trajectory around the averaged contact normal
        var nextMoveDirection = Vector2.Reflect(this.Biped.MoveDirection, aggregateNormal).RoundToDiagonals();

        // Example: moving (0.707,0.707) into a ceiling with normal (0,-1) reflects to
        // (0.707,-0.707). Normalizing after rounding keeps the result unit length.
        this.SetMoveDirection(nextMoveDirection.normalized);
    }

    #endregion

    #region Private

    private void SetMoveDirection(Vector2 moveDirection)
    {
        this.Biped.ClearDrivingVelocity();
        this.Biped.SnapMoveDirection(moveDirection);
        this.Biped.SnapFaceDirection(moveDirection);
    }

    #endregion
}
