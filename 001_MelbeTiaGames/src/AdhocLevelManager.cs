/// <summary>
/// Base of the level managers of ad hoc test scenes: a game level that is not part of the
/// production game, so a game over reloads the scene itself.
/// </summary>
public class AdhocLevelManager : GameLevelManager
{
    public override bool IsProductionGameLevel => false;
}
