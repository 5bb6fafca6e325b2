/*
 * Succeeds as soon as CinematicOnBegin stops running and never fails; Skip forwards to that
 * cinematic.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class CinematicEncounter : Encounter
{
    public void Skip()
    {
        this.CinematicOnBegin.Skip();
    }

    protected override bool CheckForSuccess ()
    {
        return false == this.CinematicOnBegin.IsRunning;
    }

    protected override bool CheckForFailure()
    {
        return false;
    }
}
