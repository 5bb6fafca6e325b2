/// <summary>
/// Short names of the menu action ids, grouped as the input library groups them.
/// </summary>
public static class RInput
{
    /// <summary>
    /// Action ids.
    /// </summary>
    public static class Action
    {
        /// <summary>Confirms in menus.</summary>
        public const int Submit = RewiredConsts.Action.UI_Submit;

        /// <summary>Backs out of menus.</summary>
        public const int Cancel = RewiredConsts.Action.UI_Cancel;
    }
}
