/// <summary>
/// A task that finishes as soon as it is made: the brain's handlers decide something, e.g. which
/// attack to use, and write the result where later tasks read it.
/// </summary>
public interface IDecision
{
    /// <summary>
    /// Asks the brain to decide.
    /// </summary>
    /// <returns>True if a decision was made.</returns>
    bool MakeDecision(Brain brain);
}
