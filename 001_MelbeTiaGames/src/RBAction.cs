/// <summary>
/// Short names of the action ids that the global UI handlers poll.
/// </summary>
public static class RBAction
{
    /// <summary>Confirms in menus.</summary>
    public const int Submit = RewiredConsts.Action.UI_Submit;
}
