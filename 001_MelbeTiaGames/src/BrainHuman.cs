/*
 * Turns a human player's input into actions on the controlled object through three lists of
 * callbacks, each taking the controlling player and the controlled object. Initialize creates the
 * lists and only then calls AddInputChecks. Subclasses override AddInputChecks by calling the base
 * and appending their own checks, so checks run in registration order. On each Update in the
 * Normal state, the message is forwarded first. If an object and a player are bound, the pausable
 * list runs, followed by the normal list. The debug list is walked by ProcessDebugActions.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for brains where controlled by human players.
/// </summary>
public abstract class BrainHuman : Brain
{
    /// <summary>
    /// Filled by AddInputChecks with the general debug toggles and the screenshot check.
    /// </summary>
    protected List<System.Action<Player, WorldObject>> DebugActions { get; private set; }

    /// <summary>
    /// Menu-opening checks, in order: pause, inventory, world map, in-game menu. They run before
    /// NormalActions.
    /// </summary>
    protected List<System.Action<Player, WorldObject>> PausableActions { get; private set; }

    /// <summary>
    /// Left empty by this class; fighter subclasses append movement and attack checks.
    /// </summary>
    protected List<System.Action<Player, WorldObject>> NormalActions { get; private set; }

    protected override void Initialize()
    {
        base.Initialize();

        this.DebugActions = new List<System.Action<Player, WorldObject>>();
        this.PausableActions = new List<System.Action<Player, WorldObject>>();
        this.NormalActions = new List<System.Action<Player, WorldObject>>();

        // Must follow list creation, since AddInputChecks and every override add to these lists.
        this.AddInputChecks();
    }

    /// <summary>
    /// Overrides shown here call the base first, so these checks stay ahead of theirs.
    /// </summary>
    protected virtual void AddInputChecks()
    {
        this.DebugActions.Add(this.CheckDebugGeneral);
        this.DebugActions.Add(this.CheckDebugScreenshots);

        this.PausableActions.Add(this.CheckPause);
        this.PausableActions.Add(this.CheckInventoryPause);
        this.PausableActions.Add(this.CheckWorldMapPause);
        this.PausableActions.Add(this.CheckInGameMenu);
    }

    /// <summary>
    /// This function does some common checks for the human input and also processes what to do based on the input.
    /// </summary>
    private void UpdateNormalState()
    {
        // If the app manager pausing dialog was closed this frame, ignore input.
        // This helps prevent a visual snap glitch from triggering moving actions too soon.
        if (ApplicationManager.Instance.WasPausingDialogClosedThisFrame)
        {
            return;
        }

        // Nothing to do if no object is bound
        if (this.ControlledObject == null)
        {
            return;
        }

        // Need a controlling player
        if (this.ControllingPlayer == null)
        {
            return;
        }

        // Check the input
        this.ProcessPausableActions();
        // Pausable checks go first. If one of them leaves time paused, the normal checks are
        // skipped this frame.
        this.ProcessNormalActions();
    }

    /// <summary>
    /// The Conditional attribute removes calls to this method from builds that do not define
    /// DEBUG_HACKS.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_HACKS")]
    private void ProcessDebugActions()
    {
        foreach (System.Action<Player, WorldObject> action in this.DebugActions)
        {
            action.Invoke(this.ControllingPlayer, this.ControlledObject);
        }
    }

    private void ProcessPausableActions()
    {
        foreach (System.Action<Player, WorldObject> action in this.PausableActions)
        {
            // Pause is re-read before every action, so once one action leaves time paused, the
            // rest of the list is skipped.
            if (!TimeManager.Instance.IsPaused)
            {
                action.Invoke(this.ControllingPlayer, this.ControlledObject);
            }
        }
    }

    private void ProcessNormalActions()
    {
        // Pause is checked once for the whole list, unlike the pausable list.
        if (!TimeManager.Instance.IsPaused)
        {
            foreach (System.Action<Player, WorldObject> action in this.NormalActions)
            {
                action.Invoke(this.ControllingPlayer, this.ControlledObject);
            }
        }
    }

    private void CheckDebugGeneral(Player player, WorldObject controlledObject)
    {
        Rewired.Player inputPlayer = player.Input;
        if (inputPlayer.GetButtonDown(RewiredConsts.Action.DEBUG_ToggleShowCursor))
        {
            Cursor.visible = !Cursor.visible;
        }

        if (inputPlayer.GetButtonDown(RewiredConsts.Action.DEBUG_TOGGLE_HIDE_ALL_HUD))
        {
            SparkliteDebug.IsHUDHidden = !SparkliteDebug.IsHUDHidden;
        }

        if (inputPlayer.GetButtonDown(RewiredConsts.Action.DEBUG_DisplayDebugUIToggle))
        {
            this.DebugToggleDebugInfoHUD();
        }

        if (inputPlayer.GetButtonDown(RewiredConsts.Action.DEBUG_Camera_ForceResizeForCurrentResolution))
        {
            CameraManager.Instance.ResizeCameraForCurrentResolution();
        }

        if (inputPlayer.GetButtonDown(RewiredConsts.Action.DEBUG_ReloadScene))
        {
            // Reloads, by name, the scene that holds the controlled object.
            SceneLoader.LoadScene(this.ControlledObject.gameObject.scene.name);
        }

        if (inputPlayer.GetButtonDown(RewiredConsts.Action.DEBUG_RESET_PROGRESSION_ENTRIES))
        {
            ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.ClearAllEntries();

            var interactables =
                this.gameObject.scene.FindComponentsOfType<Talker>(true);

            foreach (var interactable in interactables)
            {
            }
        }
    }

    private void CheckDebugScreenshots(Player player, WorldObject controlledObject)
    {
        // Because of the else-if, a plain screenshot press wins: pressing both in one frame saves
        // a single unscaled screenshot.
        if (player.Input.GetButtonDown(RewiredConsts.Action.DEBUG_Screenshot))
        {
            ScreenshotCapturer.Instance.SaveScreenshot();
        }
        else if (player.Input.GetButtonDown(RewiredConsts.Action.DEBUG_ScaledScreenshot))
        {
            // Cannot scale this in demo because it will be a wrong resolution (1280 x 720 for 0.5f scale)
            if (LevelManager.Instance is EnemyArenaLevelManager)
            {
                return;
            }

            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DPixelPerfect pc2dPixelPerfect = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DPixelPerfect>();
            float zoom = 1f;
            if (pc2dPixelPerfect != null)
            {
                // Scale is the inverse of the pixel-perfect zoom, so zoom 2 gives 0.5. Without
                // that component, scale stays 1.
                zoom = 1 / pc2dPixelPerfect.Zoom;
            }

            ScreenshotCapturer.Instance.SaveScreenshotScaled(zoom);
        }
    }

    private void CheckPause(Player player, WorldObject controlledObject)
    {
        // Each menu check returns early when the level disables pause menus.
        if (LevelManager.Instance.DisablePauseMenus)
        {
            return;
        }

        if (player.Input.GetButtonDown(RewiredConsts.Action.Misc_PauseScene))
        {
            ApplicationManager.Instance.PauseMenuPrefab.ShowOnCamera(ProCamera2D.Instance.GameCamera, this.ControllingPlayer, null);
        }
    }

    private void CheckInventoryPause(Player player, WorldObject controlledObject)
    {
        if (LevelManager.Instance.DisablePauseMenus)
        {
            return;
        }

        if (player.Input.GetButtonDown(RewiredConsts.Action.Misc_InventoryScene))
        {
            // Inventory, world map and in-game menu checks all show the same InGameMenu prefab and
            // differ only in the page opened afterward.
            InGameMenu ingameMenu =
                (InGameMenu)ApplicationManager.Instance.InGameMenuPrefab.ShowOnCamera(ProCamera2D.Instance.GameCamera, this.ControllingPlayer, null);
            ingameMenu.ShowPage(InGameMenu.PageIndex.Inventory);
        }
    }

    private void CheckInGameMenu(Player player, WorldObject controlledObject)
    {
        if (LevelManager.Instance.DisablePauseMenus)
        {
            return;
        }

        Rewired.Player inputPlayer = player.Input;

        // Reads ControllingPlayer instead of the player argument. When called from
        // UpdateNormalState, the two are the same object.
        if (this.ControllingPlayer.Input.GetButtonDown(RewiredConsts.Action.Menu_InGameMenu))
        {
            InGameMenu ingameMenu =
                (InGameMenu)ApplicationManager.Instance.InGameMenuPrefab.ShowOnCamera(ProCamera2D.Instance.GameCamera, this.ControllingPlayer, null);

            ingameMenu.OpenMostRecentPage();
        }
    }

    private void CheckWorldMapPause(Player player, WorldObject controlledObject)
    {
        if (LevelManager.Instance.DisablePauseMenus)
        {
            return;
        }

        if (player.Input.GetButtonDown(RewiredConsts.Action.Misc_WorldMapScene))
        {
            InGameMenu ingameMenu =
                (InGameMenu)ApplicationManager.Instance.InGameMenuPrefab.ShowOnCamera(ProCamera2D.Instance.GameCamera, this.ControllingPlayer, null);

            ingameMenu.ShowPage(InGameMenu.PageIndex.WorldMap);
        }
    }

    private void DebugToggleDebugInfoHUD()
    {
        // The cast yields null when the spawned HUD is not a HUD, and then the toggle does
        // nothing.
        HUD hud = LevelManager.Instance.SpawnedHUD as HUD;
        if (hud != null)
        {
            hud.ToggleDebugDisplay();
        }
    }

    /// <summary>
    /// Common state machine for BrainHumans
    /// </summary>
    protected class BrainHumanStateMachine : BrainStateMachine
    {
        /// <summary>
        /// Standard normal state for Human brains.
        /// It updates for input
        /// </summary>
        protected class Normal : BrainStateMachine.Normal
        {
            private static void Handle(StateMachine.Instance instance, Messages.Update msg)
            {
                // The next handler runs before input is processed, so input acts on the state left
                // by that handling.
                StateMachine.StateNextHandler(instance, ref msg);

                BrainHuman brain = (BrainHuman)instance.User;
                brain.UpdateNormalState();
            }
        }
    }
}
