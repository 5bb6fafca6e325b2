/// <summary>
/// Physics layers of the AI's helper objects. The numbers match <see cref="Constants.Layers"/>.
/// </summary>
public enum GameLayer
{
    /// <summary>
    /// The trigger around an enemy that notices opponents coming near.
    /// </summary>
    AggroProximity = 17,
}
