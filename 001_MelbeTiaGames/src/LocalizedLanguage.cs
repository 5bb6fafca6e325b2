/// <summary>
/// The languages the game's text is written in. The values are the ones stored in the profile's
/// language setting and picked by the options menu.
/// </summary>
public enum LocalizedLanguage
{
    /// <summary>English (US).</summary>
    English = 0,

    /// <summary>Spanish.</summary>
    Spanish = 1,

    /// <summary>French.</summary>
    French = 2,

    /// <summary>German.</summary>
    German = 3,

    /// <summary>Chinese (Simplified).</summary>
    Chinese = 4,

    /// <summary>Traditional Chinese.</summary>
    TraditionalChinese = 5,

    /// <summary>Japanese.</summary>
    Japanese = 6,
}
