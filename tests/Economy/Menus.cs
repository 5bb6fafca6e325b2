using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MelbeTiaGames.Tests.Economy
{
    /// <summary>
    /// The player's presses on the economy's menus (the host's menu prefabs).
    /// </summary>
    internal static class Menus
    {
        /// <summary>
        /// Presses the button of <paramref name="action"/> on the player's gamepad for a frame; a submit
        /// also submits the selected element, as the input module does.
        /// </summary>
        public static void Press(int action)
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            Player.Primary.Input.SetButton(action, true);
            EngineLoop.RunFrame();
            if (action == RInput.Action.Submit && selected != null)
            {
                ExecuteEvents.Execute(selected, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }

            Player.Primary.Input.SetButton(action, false);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Selects slot <paramref name="index"/> of <paramref name="grid"/>, as moving onto it does, and lets
        /// the grid and its menu see it.
        /// </summary>
        public static RewardSlot Select(ItemGridView grid, int index)
        {
            grid.Slots[index].Button.Select();
            EngineLoop.RunFrames(2);
            return grid.Slots[index];
        }
    }
}
