// Replaces PathCreation's EndOfPathInstruction: what a position past either end of a path means.
namespace PathCreation
{
    /// <summary>
    /// How positions beyond the ends of a path are mapped back onto it.
    /// </summary>
    public enum EndOfPathInstruction
    {
        /// <summary>Wrap around to the other end.</summary>
        Loop,
        /// <summary>Come back along the path (ping-pong).</summary>
        Reverse,
        /// <summary>Stay at the end.</summary>
        Stop,
    }
}
