using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Singleton GameObject to handle Localization. This relies on
/// UILocalize, which wraps TextMeshPro.
/// </summary>
public class LocalizationManager : Singleton<LocalizationManager>
{
    /// <summary>
    /// Declared for edit-time use. The runtime language comes from Initialize and SetLanguage
    /// instead.
    /// </summary>
    public const LocalizedLanguage InEditorLanugage = LocalizedLanguage.English;

    [SerializeField]
    private UnityEvent languageChanged;

    private LocalizedLanguage currentLanguage;

    public LocalizedLanguage CurrentLanguage
    {
        get { return currentLanguage; }
    }

    /// <summary>
    /// Gets the event Fired when the language changes. Can be used by UIText elements
    /// that need to have their text refreshed when the language changes.
    /// 
    /// See UILocalize for an example of a UI Element using this. 
    /// </summary>
    public UnityEvent LanguageChanged
    {
        get { return languageChanged; }
    }

    /// <summary>
    /// Runs on first access to the singleton. The initial language comes from the OS, not from a
    /// saved setting.
    /// </summary>
    protected override void Initialize()
    {
        // This is called when this singleton is created, which happens when 
        // GetInstance is called and the instance hasn't been set yet.

        base.Initialize();

        // Cache the system language.
        this.currentLanguage = GetLanguageForSystemLanguage(Application.systemLanguage);        
    }

    /// <summary>
    /// Unknown ints become English, so a dropdown with extra or reordered entries never throws.
    /// </summary>
    public void SetLanguageByValue(int value)
    {
        // Set this by value from, e.g. a Dropdown Menu.
        var language = GetLanguageForValue(value);
        this.SetLanguage(language);
    }

    /// <summary>
    /// Sets the language. This is the only function outside this class from which
    /// you should be setting languages. It ensures stuff
    /// going on behind the scenes and firing off events is all cool.
    /// </summary>
    /// <param name="language">Language.</param>
    public void SetLanguage(LocalizedLanguage language)
    {
        LocalizedLanguage oldLanguage = this.currentLanguage;
        this.currentLanguage = language;

        // Listeners fire only on a real change. Setting the same language again does not refresh
        // the UI.
        if (oldLanguage != this.currentLanguage)
        {
            // Fire language changed event.
            this.LanguageChanged.Invoke();
        }
    }

    /// <summary>
    /// Gets the language for an int value. This is useful when working
    /// with e.g. a Dropdown Menu, which will most likely set the language
    /// by an int value.
    /// </summary>
    /// <returns>The language for value.</returns>
    /// <param name="value">Value.</param>
    private static LocalizedLanguage GetLanguageForValue(int value)
    {
        // Maps by the enum's underlying int, so dropdown order must match the LocalizedLanguage
        // numbering.
        switch (value)
        {
            case (int)LocalizedLanguage.English:
                return LocalizedLanguage.English;

            case (int)LocalizedLanguage.French:
                return LocalizedLanguage.French;

            case (int)LocalizedLanguage.German:
                return LocalizedLanguage.German;

            case (int)LocalizedLanguage.Spanish:
                return LocalizedLanguage.Spanish;

            case (int)LocalizedLanguage.Chinese:
                return LocalizedLanguage.Chinese;

            case (int)LocalizedLanguage.Japanese:
                return LocalizedLanguage.Japanese;

            case (int)LocalizedLanguage.TraditionalChinese:
                return LocalizedLanguage.TraditionalChinese;
            default:
                // If we didn't recognize the int value, then assume English
                return LocalizedLanguage.English;
        }
    }

    /// <summary>
    /// Returns the language for the system language.
    /// If the system language is not supported, then it will
    /// return English.
    /// </summary>
    /// <returns>The language for the system language.</returns>
    /// <param name="systemLanguage">System language.</param>
    private static LocalizedLanguage GetLanguageForSystemLanguage(SystemLanguage systemLanguage)
    {
        switch (systemLanguage)
        {
            case SystemLanguage.English:
                return LocalizedLanguage.English;

            case SystemLanguage.Spanish:
                return LocalizedLanguage.Spanish;

            case SystemLanguage.French:
                return LocalizedLanguage.French;

            case SystemLanguage.German:
                return LocalizedLanguage.German;

            // Generic Chinese is treated as Simplified.
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
                return LocalizedLanguage.Chinese;

            case SystemLanguage.ChineseTraditional:
                return LocalizedLanguage.TraditionalChinese;

            case SystemLanguage.Japanese:
                return LocalizedLanguage.Japanese;

            default:
                // SystemLanguages that are not supported.
                return LocalizedLanguage.English;
        }
    }
}
