/// <summary>
/// How the last run ended, which decides where the hero appears back in town.
/// </summary>
public enum GameEndScenario
{
    SaveLoaded,
    Death,
    BossKilled,
    ReturnViaCruz
}
