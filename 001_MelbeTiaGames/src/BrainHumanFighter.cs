/*
 * Maps a human player's stick or mouse input to a fighter's movement, facing and attack wants,
 * through two normal checks added after the base menu checks. Move input is read as a 2D axis and
 * rotated 180 degrees while a confusion buff is active. Its length becomes a throttle, clamped or
 * rescaled between two thresholds. Gamepad play faces the move direction, while mouse play faces
 * the cursor. FindNearestTarget separately finds the closest Badguys team member in the scene.
 */
using UnityEngine;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;

public class BrainHumanFighter : BrainHuman
{
    /// <summary>
    /// Input lengths below 0.2 count as no movement, and lengths above 0.9 count as full movement.
    /// </summary>
    private const float MoveThrottleThresholdMin = 0.2f;
    private const float MoveThrottleThresholdMax = 0.9f;

    /// <summary>
    /// Only the RescaleMovementToBeWithinDeadZones flag is read, in CalculateThrottleForMoveVector.
    /// </summary>
    [Header("Brain Human Fighter")]
    [SerializeField]
    [Tooltip("Options to try out different gameplay features.")]
    private GameplayOptions gameplayOptions;

    /// <summary>
    /// Degrees to rotate move input: 180 while confused, otherwise 0.
    /// </summary>
    private float confusionAngleOffset;

    /// <summary>
    /// Returns null when no Badguys exist. Distances are measured from this brain's transform, and
    /// only a strictly closer candidate replaces the current best, so ties keep the first found.
    /// </summary>
    public WorldObject FindNearestTarget()
    {
        // Check for enemies
        TeamUser[] teamUsers = this.ControlledObject.gameObject.scene.FindComponentsOfType<TeamUser>();
        WorldObject bestTargetObject = null;

        foreach (TeamUser teamUser in teamUsers)
        {
            if (teamUser.Team == Team.Badguys)
            {
                if (bestTargetObject == null)
                {
                    bestTargetObject = teamUser.gameObject.GetRootWorldObject();
                }
                else
                {
                    float distToThisUser = (teamUser.transform.position - this.transform.position).magnitude;
                    float distToBestTarget = (bestTargetObject.transform.position - this.transform.position).magnitude;
                    if (distToThisUser < distToBestTarget)
                    {
                        bestTargetObject = teamUser.gameObject.GetRootWorldObject();
                    }
                }
            }
        }

        return bestTargetObject;
    }

    protected override void ResetDesiredVars()
    {
        ((Fighter)this.ControlledObject).WantsTo = new Fighter.Desired();
    }

    protected override void AddInputChecks()
    {
        base.AddInputChecks();
        // Movement is registered before attacks.
        this.NormalActions.Add(this.CheckMovingAndAiming);
        this.NormalActions.Add(this.CheckAttacks);
    }

    private void CheckMovingAndAiming(Player player, WorldObject controlledObject)
    {
        Fighter fighter = controlledObject as Fighter;

        if (player.IsUsingGamepad())
        {
            this.ProcessMoveAndAimForGamePad(player, fighter);
        }
        else
        {
            this.ProcessMoveAndAimForMouse(player, fighter);
        }

        // A fighter without a BuffUser keeps its current offset.
        if (fighter.BuffUser != null)
        {
            if (fighter.BuffUser.HasBuffOfTemplate(ApplicationManager.Instance.BuffTemplates.Confusion))
            {
                // The offset only takes effect from the next input read, because this call's move
                // input is already processed.
                if (this.confusionAngleOffset == 0f)
                {
                    this.confusionAngleOffset = 180f;
                }
            }
            else
            {
                this.confusionAngleOffset = 0f;
            }
        }
    }

    private void ProcessMoveAndAimForMouse(Player player, Fighter fighter)
    {
        Rewired.Player inputPlayer = player.Input;
        Vector2 inputMoveVector = this.GetInputMoveVector(inputPlayer);
        // Near-zero input keeps the previous move direction rather than normalizing a zero vector.
        // The throttle below still drops to zero.
        Vector2 normalizedMoveDirection = inputMoveVector.sqrMagnitude > MathfUtilities.Sqr(0.00001f) ? inputMoveVector.normalized : fighter.WantsTo.MoveDirection;
        fighter.WantsTo.MoveDirection = normalizedMoveDirection;
        fighter.WantsTo.MoveThrottle = this.CalculateThrottleForMoveVector(inputMoveVector);

        // Aim
        fighter.WantsTo.FaceDirection = this.CalculateFaceDirectionForMouse(inputPlayer);
        fighter.WantsTo.FaceThrottle = 1;
    }

    private void ProcessMoveAndAimForGamePad(Player player, Fighter fighter)
    {
        Rewired.Player inputPlayer = player.Input;
        Vector2 inputMoveVector = this.GetInputMoveVector(inputPlayer);

        // For game pad, biasing to cardinals and rescaling for movement,
        // because stick will not produce purely vertical/horizontal input
        inputMoveVector = inputMoveVector.BiasToCardinals(15f);
        Vector2 normalizedMoveDirection = inputMoveVector.sqrMagnitude > MathfUtilities.Sqr(0.00001f) ? inputMoveVector.normalized : fighter.WantsTo.MoveDirection;
        fighter.WantsTo.MoveDirection = normalizedMoveDirection;
        fighter.WantsTo.MoveThrottle = this.CalculateThrottleForMoveVector(inputMoveVector);
        fighter.WantsTo.FaceDirection = fighter.WantsTo.MoveDirection; // faces the same direction as moving
        // With the stick released, the fighter keeps its facing direction at zero face throttle.
        fighter.WantsTo.FaceThrottle = fighter.WantsTo.MoveThrottle;
    }

    private Vector2 GetInputMoveVector(Rewired.Player playerInput)
    {
        // An offset of 180 inverts input, turning (1, 0) into (-1, 0).
        return playerInput.GetAxis2D(
            RewiredConsts.Action.FighterMoveX,
            RewiredConsts.Action.FighterMoveY)
            .RotateClockwiseByRadians((this.confusionAngleOffset) * Mathf.Deg2Rad);
    }

    private float CalculateThrottleForMoveVector(Vector2 moveVector)
    {
        float magnitude = moveVector.magnitude;
        float throttle = 0f;
        // Rescaling maps 0.2–0.9 onto 0–1 with clamping, so length 0.55 gives 0.5. Without it,
        // values inside the range pass through unchanged, so throttle jumps from 0 to 0.2 at the
        // lower threshold.
        if (this.gameplayOptions.RescaleMovementToBeWithinDeadZones)
        {
            throttle = Mathf.InverseLerp(MoveThrottleThresholdMin, MoveThrottleThresholdMax, magnitude);
        }
        else if (magnitude < MoveThrottleThresholdMin)
        {
            throttle = 0f;
        }
        else if (magnitude > MoveThrottleThresholdMax)
        {
            throttle = 1f;
        }
        else
        {
            throttle = magnitude;
        }

        return throttle;
    }

    private Vector2 CalculateFaceDirectionForMouse(Rewired.Player input)
    {
        Rewired.Mouse mouse = input.controllers.Mouse;

        // Faces towards mouse
        Vector2 toControlledObject = Camera.main.WorldToScreenPoint(this.ControlledObject.transform.position);
        // The screen point's z is dropped in the Vector2 conversion. A cursor exactly on the
        // object gives a zero vector.
        return (mouse.screenPosition - toControlledObject).normalized;
    }

    private void CheckAttacks(Player player, WorldObject controlledObject)
    {
        Fighter fighter = this.ControlledObject as Fighter;

        Rewired.Player inputPlayer = player.Input;

        // Cleared on every run; attack checks appended later in NormalActions can set them again
        // in the same pass.
        fighter.WantsTo.Attack = false;
        fighter.WantsTo.AttackType = null;
    }

    /// <summary>
    /// Serializable, so the options can be set on the component in the Unity inspector.
    /// </summary>
    [System.Serializable]
    public struct GameplayOptions
    {
        public bool RescaleMovementToBeWithinDeadZones;
    }
}
