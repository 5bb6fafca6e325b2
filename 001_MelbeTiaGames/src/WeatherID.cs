/// <summary>
/// The weather effects a room set can play.
/// </summary>
public enum WeatherID
{
    None = 0,
    Clouds,
    Drizzle,
    Snow,
    ThunderstormLightningOnly,
}
