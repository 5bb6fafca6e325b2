/// <summary>
/// Menu actions named by what they do in the game's menus.
/// </summary>
public enum SparkliteInputAction
{
    /// <summary>The alternate action of a menu entry (quick equip in the patch menu).</summary>
    MenuAlternate = RewiredConsts.Action.Menu_Alternate,
}
