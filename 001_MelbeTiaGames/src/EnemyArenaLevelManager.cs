/// <summary>
/// The level manager of the enemy arena, a test scene where the player fights enemies.
/// </summary>
public class EnemyArenaLevelManager : AdhocLevelManager
{
}
