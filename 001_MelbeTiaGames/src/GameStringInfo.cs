/*
 * Holds one localizable game string as a table row: a comment, a translate flag, a triage status
 * and one text per supported language, kept in the nested AllLanguageStrings struct. The header
 * methods let the SOTables base class export and import the row by column name. GetHeaders
 * supplies the column names from the Headers map, GetStringValueForHeader reads one cell, and
 * SetValueForHeaderValuePair writes one back, with unknown headers passed to the base class. At
 * runtime UnformattedString picks the LocalizationManager's current language and falls back to
 * English, and both GetFormattedString and the implicit string conversion build on it.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Information about a string in the game that can be localized.
/// </summary>
public class GameStringInfo : MelbeTiaGames.Tools.SOTables.ScriptableObjectTableRow
{
    /// <summary>
    /// Backing field for Empty. It is created on first read and then reused for the life of the
    /// program.
    /// </summary>
    private static GameStringInfo empty;

    /// <summary>
    /// Exported with ToString and imported by matching Enum.GetNames, so renaming a member changes
    /// the exported text and stops sheet values that use the old name from matching.
    /// </summary>
    private enum TranslationStatus
    {
        Placeholder,
        WorkInProgress,
        ReadyForTranslation,
        WaitingForTranslation,
        Translated
    }

    [TextArea]
    [SerializeField]
    [Tooltip("Comment for a translator or programmer about the intended use for this string.")]
    private string comment;

    [SerializeField]
    [Tooltip("Flag whether or not this string should be translated.")]
    private bool shouldBeTranslated = true;
    /// <summary>
    /// GameStringTable skips any row where this is false.
    /// </summary>
    public bool ShouldBeTranslated
    {
        get { return this.shouldBeTranslated; }
    }

    [SerializeField]
    [ConditionalShow("shouldBeTranslated")]
    [Tooltip("The status of this text, mainly to help us triage text.")]
    private TranslationStatus translationStatus;

    /// <summary>
    /// Holds the texts read both by UnformattedString at runtime and by the header methods during
    /// export and import.
    /// </summary>
    [SerializeField]
    [ConditionalShow("translationStatus", false, (int)TranslationStatus.Placeholder, (int)TranslationStatus.WorkInProgress, (int)TranslationStatus.ReadyForTranslation)]
    private AllLanguageStrings allLanguageStrings;

    // Add new Headers to the Headers dictionary
    private enum HeaderID
    {
        Comment,
        FileName,
        ShouldBeTranslated,
        TranslationStatus,
        English,
        Spanish,
        French,
        German,
        Chinese,
        TraditionalChinese,
        Japanese
    }
    /// <summary>
    /// The values are the column names that both header methods compare against with exact,
    /// case-sensitive equality. Changing a value renames the column, and a sheet that still uses
    /// the old name falls through to the base class.
    /// </summary>
    private static readonly Dictionary<HeaderID, string> Headers = new Dictionary<HeaderID, string>
    {
        { HeaderID.FileName, "FileName (Read Only)" },
        { HeaderID.Comment, "Comment" },
        { HeaderID.ShouldBeTranslated, "Should be Translated" },
        { HeaderID.TranslationStatus, "Translation Status" },
        { HeaderID.English, "English (US)" },
        { HeaderID.Spanish, "Spanish" },
        { HeaderID.French, "French" },
        { HeaderID.German, "German" },
        { HeaderID.Chinese, "Chinese (Simplified)" },
        { HeaderID.TraditionalChinese, "Traditional Chinese" },
        { HeaderID.Japanese, "Japanese" }
    };

    /// <summary>
    /// Copies the values into a new array on each call, so a caller can change the result without
    /// touching Headers.
    /// </summary>
    public override string[] GetHeaders()
    {
        string[] headersArray = new string[Headers.Values.Count];
        Headers.Values.CopyTo(headersArray, 0);
        return headersArray;
    }

    /// <summary>
    /// Maps one column name to this row's cell text, then strips line feeds and passes the result
    /// through SanitizeStringForCSV. Headers not in the map are handled by the base class.
    /// </summary>
    public override string GetStringValueForHeader(string header)
    {
        string retString = string.Empty;
        if (header == Headers[HeaderID.Comment])
        {
            retString = this.comment;
        }
        else if (header == Headers[HeaderID.FileName])
        {
            retString = this.name;
        }
        else if (header == Headers[HeaderID.ShouldBeTranslated])
        {
            // Written as Yes or No to match the import side, which treats only the exact text Yes
            // as true.
            retString = this.shouldBeTranslated ? "Yes" : "No";
        }
        else if (header == Headers[HeaderID.TranslationStatus])
        {
            retString = this.translationStatus.ToString();
        }
        else if (header == Headers[HeaderID.English])
        {
            // Reads the stored field directly, with no English fallback, so an untranslated cell
            // exports as whatever is stored.
            retString = this.allLanguageStrings.GetStringForLanguage(LocalizedLanguage.English);
        }
        else if (header == Headers[HeaderID.French])
        {
            retString = this.allLanguageStrings.GetStringForLanguage(LocalizedLanguage.French);
        }
        else if (header == Headers[HeaderID.Spanish])
        {
            retString = this.allLanguageStrings.GetStringForLanguage(LocalizedLanguage.Spanish);
        }
        else if (header == Headers[HeaderID.German])
        {
            retString = this.allLanguageStrings.GetStringForLanguage(LocalizedLanguage.German);
        }
        else if (header == Headers[HeaderID.Chinese])
        {
            retString = this.allLanguageStrings.GetStringForLanguage(LocalizedLanguage.Chinese);
        }
        else if (header == Headers[HeaderID.TraditionalChinese])
        {
            retString = this.allLanguageStrings.GetStringForLanguage(LocalizedLanguage.TraditionalChinese);
        }
        else if (header == Headers[HeaderID.Japanese])
        {
            retString = this.allLanguageStrings.GetStringForLanguage(LocalizedLanguage.Japanese);
        }
        else
        {
            retString = base.GetStringValueForHeader(header);
        }

        // Validate string. Right now we only remove new line characters since it breaks
        // the TSV read
        if (retString.Contains("\n"))
        {
            // Some files have a trailing new line, while others are in CRLF. The GameStringImporter has a check that will
            // only update the string if the string sans new line is different.
            // Work around it by just removing all new lines and not worry about CRLF and the string being different.
            // (Some file still will have been saved in an ambiguous state until they are all saved out and set to CRLF)
            retString = retString.Replace("\n", "");
        }

        // Only line feeds are removed and carriage returns stay, so "a\r\nb" becomes "a\rb" before
        // sanitizing.
        return SanitizeStringForCSV(retString);
    }

    /// <summary>
    /// Inverse of GetStringValueForHeader. It writes one imported cell into the matching field and
    /// passes unknown headers to the base class.
    /// </summary>
    public override void SetValueForHeaderValuePair(string header, string value)
    {
        if (header == Headers[HeaderID.Comment])
        {
            this.comment = value;
        }
        else if (header == Headers[HeaderID.FileName])
        {
            // Can't set filename
        }
        else if (header == Headers[HeaderID.ShouldBeTranslated])
        {
            // Any text other than exactly Yes, including yes or an empty cell, sets the flag to
            // false.
            this.shouldBeTranslated = value.Equals("Yes");
        }
        else if (header == Headers[HeaderID.TranslationStatus])
        {
            // Compares the cell with each member name. A value with no match leaves the current
            // status unchanged, so Translated sets it but translated does not.
            var enumNames = Enum.GetNames(typeof(TranslationStatus));
            var enumValues = Enum.GetValues(typeof(TranslationStatus));
            for (int i = 0; i < enumNames.Length; i++)
            {
                if (value == (string)enumNames.GetValue(i))
                {
                    this.translationStatus = (TranslationStatus)enumValues.GetValue(i);
                }
            }
        }
        else if (header == Headers[HeaderID.English])
        {
            // allLanguageStrings is a field, so calling the struct's setter on it updates this
            // row's stored texts in place.
            this.allLanguageStrings.SetStringForLanguage(LocalizedLanguage.English, value);
        }
        else if (header == Headers[HeaderID.French])
        {
            this.allLanguageStrings.SetStringForLanguage(LocalizedLanguage.French, value);
        }
        else if (header == Headers[HeaderID.Spanish])
        {
            this.allLanguageStrings.SetStringForLanguage(LocalizedLanguage.Spanish, value);
        }
        else if (header == Headers[HeaderID.German])
        {
            this.allLanguageStrings.SetStringForLanguage(LocalizedLanguage.German, value);
        }
        else if (header == Headers[HeaderID.Chinese])
        {
            this.allLanguageStrings.SetStringForLanguage(LocalizedLanguage.Chinese, value);
        }
        else if (header == Headers[HeaderID.TraditionalChinese])
        {
            this.allLanguageStrings.SetStringForLanguage(LocalizedLanguage.TraditionalChinese, value);
        }
        else if (header == Headers[HeaderID.Japanese])
        {
            this.allLanguageStrings.SetStringForLanguage(LocalizedLanguage.Japanese, value);
        }
        else
        {
            base.SetValueForHeaderValuePair(header, value);
        }
    }
    /// <summary>
    /// Lets a GameStringInfo be used where a string is expected. The result is the current-language
    /// text, with the English fallback applied.
    /// </summary>
    public static implicit operator string(GameStringInfo gsi)
    {
        return gsi.UnformattedString;
    }

    /// <summary>
    /// Every caller gets the same object, so a change made to it, for example through
    /// SetAllStringsTo, is seen by all of them.
    /// </summary>
    public static GameStringInfo Empty
    {
        get
        {
            if (empty == null)
            {
                empty = CreateEmptyGameString();
            }

            return empty;
        }
    }

    public string UnformattedString
    {        
        get
        {
            // English is used when no LocalizationManager instance exists.
            LocalizedLanguage language = MelbeTiaGames.Tools.Singleton<LocalizationManager>.Instance != null ? MelbeTiaGames.Tools.Singleton<LocalizationManager>.Instance.CurrentLanguage : LocalizedLanguage.English;
            return GetStringForLanguageOrFallback(language);
        }
    }

    /// <summary>
    /// Returns the text for language if it is non-empty. Otherwise it returns the English text
    /// wrapped in the language name, or an empty string when English is also unset. Example: with
    /// French unset and English set to Hello, French gives [French]Hello[French].
    /// </summary>
    private string GetStringForLanguageOrFallback(LocalizedLanguage language)
    {
        string retString = this.allLanguageStrings[language];

        // If string is empty for this language, then default to English, but show what language we attempted
        // to get and what the fallback language is, so translators know what region is missing data
        string fallbackString = string.Empty;
        if (string.IsNullOrEmpty(retString))
        {
            // We now have to fallback!
            fallbackString = this.allLanguageStrings[LocalizedLanguage.English];
            if (string.IsNullOrEmpty(fallbackString))
            {
                return string.Empty;
            }
            else
            {
                return string.Concat("[", language, "]", fallbackString, "[", language, "]");
            }
        }

        return retString;
    }

    /// <summary>
    /// With no parameters the text is returned as is, so its braces are not processed. With
    /// parameters, string.Format fills the placeholders: Take {0} with sword gives Take sword.
    /// Fallback-wrapped text is formatted the same way.
    /// </summary>
    public string GetFormattedString(params object[] stringParams)
    {
        // This can be used when a string correspond to a template, for dialog for instance, we can name an object
        // that will be displayed instead of the one written in the dialog tree
        if (stringParams == null || stringParams.Length == 0)
        {
            return this.UnformattedString;
        }
        else
        {
            return string.Format(this.UnformattedString, stringParams);
        }
    }
    
    /// <summary>
    /// Writes the same text to all seven language fields, so every language then returns it without
    /// the fallback wrapper unless the text is empty.
    /// </summary>
    public void SetAllStringsTo(string unlocalizedText)
    {
        // Changes the text into an explicit string.  This can be useful at runtime to set the text of the
        // GameStringInfo.
        allLanguageStrings[LocalizedLanguage.English] = unlocalizedText;
        allLanguageStrings[LocalizedLanguage.Spanish] = unlocalizedText;
        allLanguageStrings[LocalizedLanguage.French] = unlocalizedText;
        allLanguageStrings[LocalizedLanguage.German] = unlocalizedText;
        allLanguageStrings[LocalizedLanguage.Chinese] = unlocalizedText;
        allLanguageStrings[LocalizedLanguage.TraditionalChinese] = unlocalizedText;
        allLanguageStrings[LocalizedLanguage.Japanese] = unlocalizedText;
    }

    /// <summary>
    /// The new struct leaves all seven texts null. Reading the result through UnformattedString
    /// therefore returns an empty string through the English check in the fallback.
    /// </summary>
    private static GameStringInfo CreateEmptyGameString()
    {
        GameStringInfo emptyGSI = GameStringInfo.CreateInstance<GameStringInfo>();
        emptyGSI.allLanguageStrings = new AllLanguageStrings();

        return emptyGSI;
    }

    /// <summary>
    /// One serialized text per supported language. The indexer and both methods rely on the same
    /// switch, and a language without a case throws ArgumentException. Adding a LocalizedLanguage
    /// member therefore needs a field and a case in both methods.
    /// </summary>
    [System.Serializable]
    private struct AllLanguageStrings
    {
        public string this[LocalizedLanguage key]
        {
            get { return this.GetStringForLanguage(key); }
            set { this.SetStringForLanguage(key, value); }
        }

        [TextArea]
        [SerializeField]
        private string english;

        [TextArea]
        [SerializeField]
        private string spanish;

        [TextArea]
        [SerializeField]
        private string french;

        [TextArea]
        [SerializeField]
        private string german;

        [TextArea]
        [SerializeField]
        private string chinese;

        [TextArea]
        [SerializeField]
        private string traditionalChinese;

        [TextArea]
        [SerializeField]
        private string japanese;

        public string GetStringForLanguage(LocalizedLanguage language)
        {
            switch (language)
            {
                case LocalizedLanguage.English:
                    return this.english;

                case LocalizedLanguage.French:
                    return this.french;

                case LocalizedLanguage.German:
                    return this.german;

                case LocalizedLanguage.Spanish:
                    return this.spanish;

                case LocalizedLanguage.Chinese:
                    return this.chinese;

                case LocalizedLanguage.TraditionalChinese:
                    return this.traditionalChinese;

                case LocalizedLanguage.Japanese:
                    return this.japanese;

                default:
                    throw new System.ArgumentException(string.Format(string.Format("Trying to GetStringForLanguage [{0}] but language does not exist in AllLanguagesStrings", language)));
            }
        }

        public void SetStringForLanguage(LocalizedLanguage language, string value)
        {
            switch (language)
            {
                case LocalizedLanguage.English:
                    this.english = value;
                    break;

                case LocalizedLanguage.French:
                    this.french = value;
                    break;

                case LocalizedLanguage.German:
                    this.german = value;
                    break;

                case LocalizedLanguage.Spanish:
                    this.spanish = value;
                    break;

                case LocalizedLanguage.Chinese:
                    this.chinese = value;
                    break;

                case LocalizedLanguage.TraditionalChinese:
                    this.traditionalChinese = value;
                    break;

                case LocalizedLanguage.Japanese:
                    this.japanese = value;
                    break;

                default:
                    throw new System.ArgumentException(string.Format("Trying to SetString [{1}] ForLanguage [{0}] but language does not exist in AllLanguagesStrings", value, language));
            }
        }
    }
}
