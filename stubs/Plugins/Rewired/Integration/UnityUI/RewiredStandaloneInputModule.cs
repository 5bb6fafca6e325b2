// Replaces Rewired's RewiredStandaloneInputModule (Rewired.Integration.UnityUI): the UI input module's settings.
using UnityEngine;

namespace Rewired.Integration.UnityUI
{
    /// <summary>
    /// The event system's input module: the names of the actions that navigate, submit and cancel in the UI.
    /// They are held; the module does not drive the UI.
    /// </summary>
    public class RewiredStandaloneInputModule : MonoBehaviour
    {
        /// <summary>Action moving the selection left and right.</summary>
        public string horizontalAxis = "Horizontal";

        /// <summary>Action moving the selection up and down.</summary>
        public string verticalAxis = "Vertical";

        /// <summary>Action pressing the selected element.</summary>
        public string submitButton = "Submit";

        /// <summary>Action going back.</summary>
        public string cancelButton = "Cancel";
    }
}
