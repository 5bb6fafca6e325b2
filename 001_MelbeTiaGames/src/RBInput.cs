/// <summary>
/// Short names of the menu action ids.
/// </summary>
public static class RBInput
{
    /// <summary>Backs out of menus.</summary>
    public const int Cancel = RewiredConsts.Action.UI_Cancel;
}
