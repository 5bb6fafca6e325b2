// Replaces Rewired's ActionElementMap (Rewired): the binding of an action to an element of a controller.
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Binds an action to a button or axis of a controller. The host or a test creates them and adds them with
    /// <see cref="Player.ControllerHelper.MapHelper.AddElementMap"/>.
    /// </summary>
    public class ActionElementMap
    {
        /// <summary>
        /// Binds <paramref name="actionId"/> to element <paramref name="elementIdentifierId"/> of
        /// <paramref name="controller"/> (a keyboard element also has a key code).
        /// </summary>
        public ActionElementMap(Controller controller, int actionId, int elementIdentifierId, string elementIdentifierName, KeyCode keyCode = default)
        {
            this.controller = controller;
            this.actionId = actionId;
            this.elementIdentifierId = elementIdentifierId;
            this.elementIdentifierName = elementIdentifierName;
            this.keyCode = keyCode;
        }

        /// <summary>The controller holding the element.</summary>
        public Controller controller { get; }

        /// <summary>The bound action.</summary>
        public int actionId { get; }

        /// <summary>Id of the element on its controller.</summary>
        public int elementIdentifierId { get; }

        /// <summary>Name of the element.</summary>
        public string elementIdentifierName { get; }

        /// <summary>The key, for keyboard elements.</summary>
        public KeyCode keyCode { get; }
    }
}
