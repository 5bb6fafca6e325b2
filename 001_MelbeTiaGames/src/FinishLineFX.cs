using UnityEngine;
using MelbeTiaGames.Tools;

/// @brief The finish line of a race, raising an event when something crosses it.
public class FinishLineFX : FX
{
    [NotNull]
    [SerializeField]
    private FX poleFX;

    [NotNull]
    [SerializeField]
    private Trigger finishLineTrigger;

    [NotNull]
    [SerializeField]
    private Node jetpackDestinationNode;

    /// @brief Raised when something enters the finish line trigger.
    public event System.Action FinishLineEntered;

    /// @brief Where racers on foot should head.
    public TopDown2DVector FootRacerDestinationPoint
    {
        get
        {
            return Root.TopDownPosition;
        }
    }

    /// @brief Where jetpack racers should head.
    public TopDown2DVector JetpackRacerDestinationPoint
    {
        get
        {
            return jetpackDestinationNode.TopDownPosition;
        }
    }

    /// @copydoc FX::Initialize
    protected override void Initialize()
    {
        base.Initialize();
        finishLineTrigger.EnterEvent.AddListener(HandleTriggerEntered);
    }

    /// <summary>
    /// Fires for any collider entering the trigger, not only racers.
    /// </summary>
    private void HandleTriggerEntered(Collider2D collider)
    {
        // Null check because the event is null when nothing has subscribed.
        if (FinishLineEntered != null)
        {
            FinishLineEntered.Invoke();
        }
    }

    /// @copydoc FX::OnDyingEnter
    protected override void OnDyingEnter()
    {
        // The pole is a separate FX, so it is told to die along with the finish line.
        poleFX.SendMsg<FX.Messages.Die>(default(FX.Messages.Die));
    }
}
