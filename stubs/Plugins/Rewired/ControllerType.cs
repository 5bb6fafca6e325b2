// Replaces Rewired's ControllerType (Rewired): the kinds of input device.
namespace Rewired
{
    /// <summary>
    /// Kinds of input device.
    /// </summary>
    public enum ControllerType
    {
        /// <summary>The keyboard.</summary>
        Keyboard,
        /// <summary>The mouse.</summary>
        Mouse,
        /// <summary>A gamepad or joystick.</summary>
        Joystick,
    }
}
