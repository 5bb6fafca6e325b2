using System.Collections;
using UnityEngine;

/// <summary>
/// Coordinates the flow of the Shell Game Encounter
/// </summary>
public class ShellGameEncounterCinematic : CinematicManager
{
    [SerializeField]
    private ShellGameEncounter encounter;

    protected override void SetupCinematicTimeline()
    {
        // A duration of -1 is passed here and the cinematic is ended by the coroutine below when
        // swapping finishes.
        this.SetDuration(-1);
        this.StartCoroutine(RunCinematic());
    }

    private IEnumerator RunCinematic()
    {
        yield return encounter.RunChestSwapping();

        this.EndCinematic();
    }
}
