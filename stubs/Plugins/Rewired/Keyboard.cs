// Replaces Rewired's Keyboard (Rewired): the keyboard.
namespace Rewired
{
    /// <summary>
    /// The keyboard.
    /// </summary>
    public sealed class Keyboard : Controller
    {
        internal Keyboard()
            : base(0, ControllerType.Keyboard, "Keyboard")
        {
        }
    }
}
