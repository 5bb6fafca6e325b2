// Replaces Rewired's Joystick (Rewired): a gamepad or joystick.
namespace Rewired
{
    /// <summary>
    /// A gamepad; the host or a test connects one with <see cref="ReInput.ControllerHelper.AddJoystick"/>.
    /// </summary>
    public sealed class Joystick : Controller
    {
        internal Joystick(int id, string hardwareName)
            : base(id, ControllerType.Joystick, hardwareName)
        {
        }
    }
}
