public partial class OnOffSwitch
{
    public static class Messages
    {
        /// <summary>
        /// Turns the switch on.
        /// </summary>
        public struct TurnOn
        {
        }

        /// <summary>
        /// Turns the switch off.
        /// </summary>
        public struct TurnOff
        {
        }

        /// <summary>
        /// Turns the switch on when off and off when on.
        /// </summary>
        public struct Toggle
        {
        }
    }
}
