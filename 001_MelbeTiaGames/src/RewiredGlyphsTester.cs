/*
 * Debug view that each frame finds the first Rewired action player 0 is holding, picks that
 * action's element map on the player's controller, fills the labels with the action name, element
 * name, element id and key code, and points glyphView at the action. When no action is held or no
 * element map is found, the labels keep their previous text.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using MelbeTiaGames.Sparklite.UI;

/// <summary>
/// A debug class to display information about Rewired.ActionElementMaps and related Rewired concepts
/// </summary>
public class RewiredGlyphsTester : RBMonoBehaviour
{
	#region Inspector

	[SerializeField]
	private RewiredGlyphLibrary glyphLibrary;

	[SerializeField]
	private Text actionLabel;

	[SerializeField]
	private Text actionElementLabel;

	[SerializeField]
	private Text actionElementIDLabel;

	[SerializeField]
	private Text keyCodeLabel;

	[SerializeField]
	private RewiredActionGlyphViewBinder glyphView;

	[SerializeField]
	private Image glyphImage;

	#endregion

	private void Update()
	{
		this.UpdateGlyphInfo();
	}

	private void UpdateGlyphInfo()
	{
		// Get the Player with ID 0
		Rewired.Player player = ReInput.players.GetPlayer(0);

		// Find the currently held Action
		InputAction foundActiveAction = null;
		var allActions = ReInput.mapping.Actions;
		// Actions are scanned in mapping order and the first held one wins, so holding two buttons
		// shows only the earlier action.
		foreach (var action in allActions)
		{
			bool isHeld = player.GetButton(action.id);
			if (isHeld)
			{
				foundActiveAction = action;
				break;
			}
		}

		// Only do stuff if the action isn't null
		if (foundActiveAction != null)
		{
			// Get the last active Controller the player used
			var controller = player.controllers.GetLastActiveController();
			// If no controller has been used yet, fall back to the first joystick when one is
			// attached, otherwise the keyboard.
			if (controller == null)
			{
				if (player.controllers.joystickCount > 0)
				{
					controller = player.controllers.Joysticks[0];
				}
				else
				{
					controller = player.controllers.Keyboard;
				}
			}

			ActionElementMap bestActionElementMap = this.GetBestActionElementMap(player, controller, foundActiveAction);

			// If no best elementMap, exit
			if (bestActionElementMap == null)
			{
				return;
			}

			this.UpdateInfoViews(foundActiveAction, bestActionElementMap);

			// Update the glyph
			this.glyphView.ActionID = foundActiveAction.id;
		}
	}

	private ActionElementMap GetBestActionElementMap(Rewired.Player p, Controller controller, InputAction action)
	{
		// Returns null for any null input, which makes UpdateGlyphInfo return before touching the
		// labels or glyphView.
		if ((p == null) || (controller == null) || (action == null))
		{
			return null;
		}

		ActionElementMap bestMap = p.controllers.maps.GetFirstElementMapWithAction(controller, action.id, true);

		if (bestMap == null)
		{
			return null;
		}

		return bestMap;
	}

	private void UpdateInfoViews(InputAction action, ActionElementMap actionElementMap)
	{
		this.actionLabel.text = string.Format("Action: {0}", action.name);
		this.actionElementLabel.text = string.Format("Action Element Identifier (name): {0}", actionElementMap.elementIdentifierName);
		this.actionElementIDLabel.text = string.Format("ActionElementID: {0}", actionElementMap.elementIdentifierId);
		this.keyCodeLabel.text = string.Format("KeyCode: {0}", actionElementMap.keyCode);
	}
}
