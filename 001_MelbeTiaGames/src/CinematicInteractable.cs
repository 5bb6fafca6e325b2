using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Plays a cinematic when the user interacts with this.
/// </summary>
public class CinematicInteractable : Interactable
{
    [Header("Cinematic Interactable")]
    [NotNull]
    [SerializeField]
    [Tooltip("Cinematic to Play")]
    private CinematicManager cinematic;

    [SerializeField]
    [Tooltip("If true, allows the Cinematic to be replayed, making this interactable reusable.")]
    private bool canBeReplayed = false;

    /// <summary>
    /// Gets a value indicating whether this instance can be replayed.
    /// </summary>
    public bool CanBeReplayed
    {
        get
        {
            return this.canBeReplayed;
        }
    }

    protected override bool IsInstantUse
    {
        get { return true; }
    }

    public override bool IsUsable()
    {
        // Usable only while this component is enabled and the cinematic agrees to be played from
        // this interactable.
        return this.enabled && this.cinematic.CanBePlayedByInteractable(this) ;
    }

    protected override void OnExitUseInteractable()
    {
        base.OnExitUseInteractable();

        // The cinematic starts only after the base exit handling has run, so it begins once this
        // use has ended.
        this.cinematic.StartCinematic();
    }
}
