// Stand-in for the Unity engine's Application: a running player on this machine.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// Facts about the running player.
    /// </summary>
    public static class Application
    {
        private static string dataPath;

        /// <summary>True: the game is running.</summary>
        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>False: this is a player, not the editor.</summary>
        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>The player platform of this operating system.</summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return RuntimePlatform.WindowsPlayer;
                }

                return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>The language of the user interface culture.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                switch (culture.TwoLetterISOLanguageName)
                {
                    case "iv":
                    case "en":
                        return SystemLanguage.English;
                    case "fr":
                        return SystemLanguage.French;
                    case "de":
                        return SystemLanguage.German;
                    case "es":
                        return SystemLanguage.Spanish;
                    case "ja":
                        return SystemLanguage.Japanese;
                    case "zh":
                        return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK")
                            ? SystemLanguage.ChineseTraditional
                            : SystemLanguage.ChineseSimplified;
                    default:
                        return SystemLanguage.Unknown;
                }
            }
        }

        /// <summary>
        /// A folder for saved data (created on demand): by default "MelbeTiaGames" under the user's local
        /// application data (or the temp folder). The host or a test may set another folder.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (Application.dataPath == null)
                {
                    string baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    Application.dataPath = Path.Combine(string.IsNullOrEmpty(baseFolder) ? Path.GetTempPath() : baseFolder, "MelbeTiaGames");
                }

                Directory.CreateDirectory(Application.dataPath);
                return Application.dataPath;
            }

            set
            {
                Application.dataPath = value;
            }
        }
    }

    /// <summary>The platforms a player runs on.</summary>
    public enum RuntimePlatform
    {
        /// <summary>macOS player.</summary>
        OSXPlayer = 1,

        /// <summary>Windows player.</summary>
        WindowsPlayer = 2,

        /// <summary>Linux player.</summary>
        LinuxPlayer = 13,
    }

    /// <summary>The languages the operating system may report.</summary>
    public enum SystemLanguage
    {
        /// <summary>Chinese.</summary>
        Chinese = 6,

        /// <summary>English.</summary>
        English = 10,

        /// <summary>French.</summary>
        French = 14,

        /// <summary>German.</summary>
        German = 15,

        /// <summary>Japanese.</summary>
        Japanese = 22,

        /// <summary>Spanish.</summary>
        Spanish = 34,

        /// <summary>Simplified Chinese.</summary>
        ChineseSimplified = 40,

        /// <summary>Traditional Chinese.</summary>
        ChineseTraditional = 41,

        /// <summary>Unknown.</summary>
        Unknown = 42,
    }
}
