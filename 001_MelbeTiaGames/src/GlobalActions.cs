/// <summary>
/// Actions that work on every screen.
/// </summary>
public enum GlobalActions
{
    /// <summary>Opens and closes the pause menu.</summary>
    Pause = RewiredConsts.Action.Misc_PauseScene,
}
