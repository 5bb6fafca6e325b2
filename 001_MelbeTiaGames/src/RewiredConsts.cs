/// <summary>
/// The ids of the input actions, as the input library's editor defines them. Action ids the
/// scripts poll as plain numbers keep those numbers here: 11 submit, 12 cancel, 13 horizontal
/// menu axis, 16 pause, 28 and 29 previous and next page, 34 inventory, 35 world map, 56 in-game
/// menu, 60 cancel of the UI menus map category.
/// </summary>
public static class RewiredConsts
{
    /// <summary>
    /// Action ids.
    /// </summary>
    public static class Action
    {
        /// <summary>Horizontal move axis.</summary>
        public const int FighterMoveX = 0;

        /// <summary>Vertical move axis.</summary>
        public const int FighterMoveY = 1;

        /// <summary>The hero's attack.</summary>
        public const int Attack = 2;

        /// <summary>Uses the equipped gadget (held to keep using it).</summary>
        public const int Widget = 3;

        /// <summary>Interacts with the best interactable.</summary>
        public const int UseWidget = 4;

        /// <summary>Rocket dash.</summary>
        public const int RocketDash = 5;

        /// <summary>Dive.</summary>
        public const int Dive = 6;

        /// <summary>Uses the item in the first equip slot.</summary>
        public const int EquipSlotA = 7;

        /// <summary>Uses the item in the second equip slot.</summary>
        public const int EquipSlotB = 8;

        /// <summary>Calls the companion.</summary>
        public const int UseCompanion = 9;

        /// <summary>Melee attack of a player-controlled enemy.</summary>
        public const int Attack_Melee = 10;

        /// <summary>Confirms in menus.</summary>
        public const int UI_Submit = 11;

        /// <summary>Backs out of menus.</summary>
        public const int UI_Cancel = 12;

        /// <summary>Horizontal axis in menus.</summary>
        public const int UI_Horizontal = 13;

        /// <summary>Opens and closes the pause menu.</summary>
        public const int Misc_PauseScene = 16;

        /// <summary>The companion's claw fisher.</summary>
        public const int UseClawFisher = 17;

        /// <summary>The companion's muck vacuum (held).</summary>
        public const int UseMuckVac = 18;

        /// <summary>The companion's horn (held to charge the mega horn).</summary>
        public const int BeepHorn = 19;

        /// <summary>The companion's spark light.</summary>
        public const int Menu_LightTorchClockwise = 20;

        /// <summary>Previous page in paged menus.</summary>
        public const int UI_PreviousPage = 28;

        /// <summary>Next page in paged menus.</summary>
        public const int UI_NextPage = 29;

        /// <summary>The alternate action of a menu entry (quick equip in the patch menu).</summary>
        public const int Menu_Alternate = 30;

        /// <summary>Opens the in-game menu on its inventory page.</summary>
        public const int Misc_InventoryScene = 34;

        /// <summary>Opens the in-game menu on its world map page.</summary>
        public const int Misc_WorldMapScene = 35;

        /// <summary>Debug: shows or hides the cursor.</summary>
        public const int DEBUG_ToggleShowCursor = 40;

        /// <summary>Debug: hides or shows the whole HUD.</summary>
        public const int DEBUG_TOGGLE_HIDE_ALL_HUD = 41;

        /// <summary>Debug: toggles the HUD's debug display.</summary>
        public const int DEBUG_DisplayDebugUIToggle = 42;

        /// <summary>Debug: resizes the camera for the current resolution.</summary>
        public const int DEBUG_Camera_ForceResizeForCurrentResolution = 43;

        /// <summary>Debug: reloads the current scene.</summary>
        public const int DEBUG_ReloadScene = 44;

        /// <summary>Debug: clears the save's progression entries.</summary>
        public const int DEBUG_RESET_PROGRESSION_ENTRIES = 45;

        /// <summary>Debug: takes a screenshot.</summary>
        public const int DEBUG_Screenshot = 46;

        /// <summary>Debug: takes a screenshot scaled to the pixel-perfect zoom.</summary>
        public const int DEBUG_ScaledScreenshot = 47;

        /// <summary>Debug: gives the blimp dispenser another upgrade.</summary>
        public const int Debug_MaxHeroPointsForBlimpDispenser = 48;

        /// <summary>Debug: kills the hero.</summary>
        public const int Debug_InstaKill = 49;

        /// <summary>Debug: plays the hero's cheer.</summary>
        public const int Debug_Celebrate = 50;

        /// <summary>Opens and closes the in-game menu on its most recent page.</summary>
        public const int Menu_InGameMenu = 56;

        /// <summary>Cancel in the UI menus map category, the one left on while a system message is up.</summary>
        public const int Menu_Cancel = 60;
    }
}
