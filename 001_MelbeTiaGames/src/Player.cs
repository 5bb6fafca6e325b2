using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using Rewired;
using UnityEngine;

public class Player
{
    /// <summary>
    /// Fixed slots for two local players; the index into this array is the player's index.
    /// </summary>
    private static Player[] activePlayers = new Player[2];

    private Rewired.Player input = null;
    private GameObject playerObject = null;
    private RumbleListener rumbleListener = null;
    private User user = null;
    private int index = -1;

    #region Construction

    private Player()
    {
    }

    #endregion
    #region Statics

    public static Player Primary
    {
        get
        {
            return activePlayers[0];
        }
    }

    public static Player Secondary
    {
        get
        {
            return activePlayers[1];
        }
    }

    public User User
    {
        get
        {
            return this.user;
        }
    }

    public static int NumActivePlayers
    {
        get
        {
            // Counts filled slots, so a player in slot 1 with slot 0 empty still counts as one.
            int i = 0;
            foreach (var p in activePlayers)
            {
                if (p != null)
                {
                    i++;
                }
            }

            return i;
        }
    }

    public static bool Is2ndPlayerPresent
    {
        get
        {
            return NumActivePlayers > 1;
        }
    }

    public int Index
    {
        get
        {
            return this.index;
        }
    }

    public GameObject PlayerObject
    {
        get
        {
            return this.playerObject;
        }

        set
        {
            this.playerObject = value;
            if (this.playerObject != null)
            {
                this.AssignPlayerRumbleListener();
            }
            else
            {
                this.DeleteRumbleListener();
            }
        }
    }

    public Rewired.Player Input
    {
        get
        {
            return this.input;
        }
    }

    public bool HasMouseAndKeyboardBound
    {
        get
        {
            return this.input.controllers.hasKeyboard;
        }
    }

    public bool HasJoystickBound
    {
        get
        {
            return this.input.controllers.joystickCount > 0;
        }
    }

    public static Player FromIndex(int index)
    {
        // Indexes outside the two slots return null instead of throwing.
        if (index >= 0 && index < 2)
        {
            return Player.activePlayers[index];
        }

        return null;
    }

    public static Player FromGameObject(GameObject gameObject)
    {
        for (int i = 0; i < 2; ++i)
        {
            if (Player.activePlayers[i] != null && Player.activePlayers[i].playerObject == gameObject)
            {
                return Player.activePlayers[i];
            }
        }

        return null;
    }

    private static bool IsKeyboardAssigned()
    {
        IList<Rewired.Player> players = ReInput.players.Players;
        for (int i = 0; i < players.Count; i++)
        {
            Rewired.Player player = players[i];
            if (player.controllers.hasKeyboard == true)
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsJoystickAssigned(Joystick joystick)
    {
        IList<Rewired.Player> players = ReInput.players.Players;
        for (int i = 0; i < players.Count; i++)
        {
            Rewired.Player player = players[i];
            if (player.controllers.Joysticks.Contains(joystick))
            {
                return true;
            }
        }
        
        return false;
    }
    #endregion
    #region Creation

    /// <summary>
    /// Return newly created Player object for inputting device (keyboard or joystick)
    /// that is pressing any button.  If there is no keyboard/joystick being 
    /// used, then return null.
    /// </summary>
    /// <returns></returns>
    public static Player CreateIfButtonPressed()
    {
        Keyboard keyboard = ReInput.controllers.Keyboard;

        // A keyboard held by any Rewired player cannot create a new player, so one keyboard never
        // drives two players.
        if (IsKeyboardAssigned() == false && (keyboard.GetAnyButtonDown() == true))
        {
            return Player.Create(null, true);
        }

        IList<Joystick> joysticks = ReInput.controllers.Joysticks;
        for (int i = 0; i < joysticks.Count; i++)
        {
            Joystick joyStick = joysticks[i];
            // Only joysticks that belong to no player can start a new player.
            bool isJoyUnassignedAndActive = (IsJoystickAssigned(joyStick) == false) && (joyStick.GetAnyButtonDown() == true);
            if (isJoyUnassignedAndActive)
            {
                return Player.Create(joyStick, false);
            }
        }

        return null;
    }

    /// <summary>
    /// this is the single player default
    /// </summary>
    /// <returns></returns>
    public static Player CreateDefault()
    {
        IList<Joystick> joysticks = ReInput.controllers.Joysticks;
        Joystick joyStick = null;
        if (joysticks.Count > 0)
        {
            joyStick = joysticks[0];
        }
        
        // The default player gets both the first joystick, if there is one, and the keyboard and
        // mouse.
        return Player.Create(joyStick, true);
    }

    /// <summary>
    /// Creates a player for the given joystick. You must pass either null or an active
    /// joystick or else the player will never be able to log in.
    /// </summary>
    /// <returns></returns>
    private static Player Create(Joystick joystick, bool useMouseAndKeyboard)
    {
        if (!User.EnsureValidLogin(joystick, useMouseAndKeyboard))
        {
            // User is signed out and login has been cancelled, abort.
            return null;
        }

        for (int i = 0; i < 2; ++i)
        {
            // Only an empty slot is treated as free; a player without a player object keeps its
            // slot.
            if (Player.activePlayers[i] == null)
            {
                var ret = new Player();
                Player.activePlayers[i] = ret;

                ret.index = i;
                // Each slot maps to the Rewired player with the same index.
                ret.input = ReInput.players.GetPlayer(i);

                if (joystick != null)
                {
                    GiveJoystickToPlayer(ret, joystick);
                }

                // Keyboard and mouse are always set together, and they are also cleared when a
                // player is destroyed.
                ret.input.controllers.hasKeyboard = useMouseAndKeyboard;
                ret.input.controllers.hasMouse = useMouseAndKeyboard;

                ret.user = CreateUser(i, joystick, useMouseAndKeyboard);

                return ret;
            }
        }

        // Null when both slots hold players.
        return null;
    }

    private static User CreateUser(int playerIndex, Joystick joystick, bool useMouseAndKeyboard)
    {
        // Only player 0 gets a User; later players share the login, so their User is null.
        if (playerIndex > 0)
        {
            return null;
        }

        return new User(joystick, useMouseAndKeyboard);
    }

    /// <summary>
    /// Destroy and release this Player. Should only be called under *very* special
    /// circumstances.
    /// </summary>
    public void Destroy()
    {
        input.controllers.hasKeyboard = false;
        input.controllers.hasMouse = false;
        // Controllers are removed one at a time until none remain, which returns the joysticks to
        // the unassigned pool.
        while (input.controllers.joystickCount != 0)
        {
            input.controllers.RemoveController(input.controllers.Joysticks[0]);
        }

        this.DeleteRumbleListener();
        this.input = null;
        this.playerObject = null;
        this.user = null;

        // Frees the slot. The index is reset afterward, so calling Destroy twice would index with
        // -1.
        Player.activePlayers[this.index] = null;
        this.index = -1;
    }
    #endregion
    #region Managing Input
    /// <summary>
    /// Bind a new joystick by pressing a button on it, if the player doesn't have one yet.
    /// </summary>
    /// <returns><c>true</c>, if joystick was bound, <c>false</c> otherwise.</returns>
    public bool BindJoystickIfPressed()
    {
        if (this.input.controllers.joystickCount == 0)
        {
            IList<Joystick> joysticks = ReInput.controllers.Joysticks;
            for (int i = 0; i < joysticks.Count; i++)
            {
                Joystick joystick = joysticks[i];
                // This checks assignment through ReInput, not through IsJoystickAssigned, so
                // either way a joystick another player holds is skipped.
                if (ReInput.controllers.IsControllerAssigned(joystick.type, joystick.id) == false && joystick.GetAnyButtonDown() == true)
                {
                    Player.GiveJoystickToPlayer(this, joystick);
                    return true;
                }
            }
        }

        return false;
    }

    public bool BindKeyboardIfPressed()
    {
        if (this.Input.controllers.hasKeyboard == false)
        {
            Keyboard keyboard = ReInput.controllers.Keyboard;

            if ((IsKeyboardAssigned() == false) && (keyboard.GetAnyButtonDown() == true))
            {
                // Taking the keyboard also takes the mouse, to match Create.
                this.Input.controllers.hasKeyboard = true;
                this.input.controllers.hasMouse = true;
                return true;
            }
        }

        return false;
    }

    // Returns the last-used controller, falling back to a joystick or the keyboard.
    public Controller GetMostRecentController()
    {
        Controller controller = this.Input.controllers.GetLastActiveController();

        // If there is no active controller, it means the player is not yet able to control the game.
        // They need to press some buttons to select the right input device first.
        if (controller == null)
        {
            // We default to grabbing a gamepad first because it's probably what the
            // player would use. If there isn't one, we fall back to the keyboard.
            if (this.Input.controllers.joystickCount > 0)
            {
                controller = this.Input.controllers.Joysticks[0];
            }
            else
            {
                controller = this.Input.controllers.Keyboard;
            }
        }

        return controller;
    }

    public bool IsUsingGamepad()
    {
        Controller controller = this.GetMostRecentController();
        // Null or non-joystick controllers count as not using a gamepad.
        return controller != null && controller.type == ControllerType.Joystick;
    }

    public static void GiveJoystickToPlayer(Player player, Joystick joystick)
    {
        // The false argument is passed to Rewired's AddController.
        player.input.controllers.AddController(joystick, false);
    }
    #endregion
    #region Managing PlayerObject
    /// <summary>
    /// Reuses the existing listener and moves it under the new player object, so it follows that
    /// object.
    /// </summary>
    private void AssignPlayerRumbleListener()
    {
        if (this.rumbleListener == null)
        {
            this.rumbleListener = RumbleListener.Create(this);
        }

        this.rumbleListener.transform.SetParent(this.PlayerObject.transform, false);
    }

    private void DeleteRumbleListener()
    {
        // The listener component is destroyed, but its game object is left in place.
        UnityEngine.Object.Destroy(this.rumbleListener);
        this.rumbleListener = null;
    }

    #endregion
}
