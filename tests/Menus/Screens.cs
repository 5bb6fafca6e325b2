using MelbeTiaGames.Sparklite.UI;
using TMPro;
using UnityEngine;

namespace MelbeTiaGames.Tests.Menus
{
    /// <summary>
    /// The arena level the menus are opened in, and the player's presses and waits on them.
    /// </summary>
    internal static class Screens
    {
        /// <summary>
        /// Loads the arena with the hero (and the companion, when given) and the "Singletons" scene, whose application
        /// manager holds the menu prefabs.
        /// </summary>
        public static Hero Arena(Companion companion = null, Hero heroPrefab = null)
        {
            EngineLoop.FrameDeltaTime = 0.05f;
            return Combat.Arena.Level(heroPrefab ?? Combat.Arena.Hero(), companion).LastSpawnedHero;
        }

        /// <summary>
        /// Presses the button of <paramref name="action"/> for a frame, submitting the selection on a submit.
        /// </summary>
        public static void Press(int action)
        {
            Economy.Menus.Press(action);
        }

        /// <summary>
        /// Runs frames for <paramref name="seconds"/> of real time.
        /// </summary>
        public static void Wait(float seconds)
        {
            EngineLoop.RunFrames(Mathf.CeilToInt(seconds / EngineLoop.FrameDeltaTime));
        }

        /// <summary>
        /// The text of a button, or the value an option row shows in text (null when its text is inactive).
        /// </summary>
        public static string TextOf(Component widget)
        {
            Transform value = widget is OptionView ? widget.transform.Find("Value") : widget.transform;
            return value.gameObject.activeInHierarchy ? value.GetComponent<TextMeshProUGUI>().text : null;
        }
    }
}
