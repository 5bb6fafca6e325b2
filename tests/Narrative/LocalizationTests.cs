/*
 * Tests localization in three ways: a built prefab whose tester buttons switch the language while
 * a bound label and the string checker's talker follow it, a game string asset whose spreadsheet
 * cells are written and read back under each language, and the singletons scene loaded under
 * several system UI cultures. Language is global state in LocalizationManager.Instance, so each
 * test sets it up through Start or by loading the "Singletons" scene before it reads it.
 */
using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MelbeTiaGames.Tests.Narrative
{
    /// <summary>
    /// Job 36: localization — LocalizationManager.SetLanguage, GameStringInfo, GameStringTable, LocalizationTester,
    /// LocalizedStringChecker.
    /// </summary>
    public class LocalizationTests : NarrativeTest
    {
        /// <summary>
        /// The tester's buttons switch the language: a bound label follows at once, falling back to marked English
        /// where a translation is missing; the string checker's arrow keys step round its nodes, the talker saying
        /// each in the language of the moment.
        /// </summary>
        [Fact]
        public void TesterSwitchesLanguagesAndCheckerSpeaksEachNodeInIt()
        {
            // Start builds the economy's small game with the HUD and chat bubble that
            // WaitForBubble reads.
            this.Start();
            GameStringInfo hello = Text("Hello");
            // Only the French cell is filled; German stays empty, which later gives the marked
            // English fallback.
            hello.SetValueForHeaderValuePair("French", "Bonjour");
            SpeechDialogueNode bye = Line("Bye");
            // bye's own string gets a French cell too, so the checker can speak it as "Salut".
            bye.StringToSpeak.SetValueForHeaderValuePair("French", "Salut");
            GameObject ui = Object.Instantiate(Objects.Prefab("LocalizationTest", go =>
            {
                Objects.Add<TextMeshProUGUI>(go, "Label").gameObject.AddComponent<BindTextToGameString>().Set("gameString", hello).Set("usesTMPro", true);
                go.AddComponent<LocalizationTester>().languageText = Objects.Add<TextMeshProUGUI>(go, "Language");
                // The checker's node list is "Hi" (sharing hello's string) then bye; each right
                // arrow steps one node, and after bye it wraps back to "Hi" while the bracketed
                // debug number goes 1, then 2.
                go.AddComponent<LocalizedStringChecker>()
                    .SetItems("dialogueNodes", Line("Hi").Set("stringToSpeak", hello), bye)
                    .Set("debugText", Objects.Add<TextMeshProUGUI>(go, "Debug"))
                    .Set("talker", go.AddComponent<Talker>());
            }));
            var tester = ui.GetComponent<LocalizationTester>();
            TextMeshProUGUI label = ui.transform.Find("Label").GetComponent<TextMeshProUGUI>();
            // One frame lets the binding write its first text before the English check.
            EngineLoop.RunFrame();
            Assert.Equal("Hello", label.text);

            // No frame runs between the switch and the label check, so the bound label has to
            // update during SetLanguageFrench itself.
            tester.SetLanguageFrench();
            Assert.Equal(LocalizedLanguage.French, LocalizationManager.Instance.CurrentLanguage);
            Assert.Equal("French", tester.languageText.text);
            Assert.Equal("Bonjour", label.text);
            this.PressKey(KeyCode.RightArrow);
            this.WaitForBubble("Salut");
            Assert.Equal("Current DialogNode:\n[1] Bye", ui.transform.Find("Debug").GetComponent<TextMeshProUGUI>().text);

            tester.SetLanguageGerman();
            // German has no translation, so the English text comes back wrapped in the language's
            // name as a marker.
            Assert.Equal("[German]Hello[German]", label.text);
            this.PressKey(KeyCode.RightArrow);
            this.WaitForBubble("[German]Hello[German]");
            Assert.Equal("Current DialogNode:\n[2] Hi", ui.transform.Find("Debug").GetComponent<TextMeshProUGUI>().text);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A game string read from its spreadsheet row speaks each language from that language's column, goes out
        /// again as cells safe for the sheet (breaks dropped, commas quoted), keeps its status on an unknown one,
        /// and leaves its table when not to be translated; a dropdown's unknown value picks English.
        /// </summary>
        [Fact]
        public void GameStringsReadAndWriteTheirSpreadsheetRow()
        {
            // Only the singletons are loaded, since this test needs LocalizationManager and assets
            // but no hero or level.
            Objects.RegisterScene("Singletons", StartScenes.BuildSingletons);
            SceneManager.LoadScene("Singletons");
            EngineLoop.RunFrame();
            var table = Objects.Asset<GameStringTable>("GameStrings");
            GameStringInfo row = Objects.Asset<GameStringInfo>("Greeting");
            var columns = new Dictionary<string, LocalizedLanguage>
            {
                { "English (US)", LocalizedLanguage.English }, { "Spanish", LocalizedLanguage.Spanish }, { "French", LocalizedLanguage.French },
                { "German", LocalizedLanguage.German }, { "Chinese (Simplified)", LocalizedLanguage.Chinese },
                { "Traditional Chinese", LocalizedLanguage.TraditionalChinese }, { "Japanese", LocalizedLanguage.Japanese },
            };
            // Every header gets its own name plus a line break, for example "French\ntext", except
            // Comment, which gets a comma to test quoting.
            foreach (string header in row.GetHeaders())
            {
                row.SetValueForHeaderValuePair(header, header == "Comment" ? "Said at the door, twice" : header + "\ntext");
            }

            // For each column, UnformattedString gives the raw cell with its break, while the
            // sheet form drops it, so "French\ntext" comes out as "Frenchtext".
            foreach (KeyValuePair<string, LocalizedLanguage> column in columns)
            {
                LocalizationManager.Instance.SetLanguage(column.Value);
                Assert.Equal(column.Key + "\ntext", row.UnformattedString);
                Assert.Equal(column.Key + "text", row.GetStringValueForHeader(column.Key));
            }

            Assert.Equal("Greeting", row.GetStringValueForHeader("FileName (Read Only)"));
            // A value containing a comma goes out wrapped in double quotes so the sheet keeps it
            // in one cell.
            Assert.Equal("\"Said at the door, twice\"", row.GetStringValueForHeader("Comment"));
            row.SetValueForHeaderValuePair("Translation Status", "Translated");
            // "Done" is not a known status, so the row keeps "Translated".
            row.SetValueForHeaderValuePair("Translation Status", "Done");
            Assert.Equal("Translated", row.GetStringValueForHeader("Translation Status"));
            // The loop wrote neither Yes nor No here and the row reads No, so the table skips it
            // until Yes is set.
            Assert.Equal("No", row.GetStringValueForHeader("Should be Translated"));
            Assert.True(table.ShouldSkipEntry(row));
            row.SetValueForHeaderValuePair("Should be Translated", "Yes");
            Assert.False(table.ShouldSkipEntry(row));

            // 99 is outside the language values, so SetLanguageByValue falls back to English.
            LocalizationManager.Instance.SetLanguageByValue(99);
            Assert.Equal(LocalizedLanguage.English, LocalizationManager.Instance.CurrentLanguage);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The game starts in the language of the player's system, English when it offers no translation for it.
        /// </summary>
        [Theory]
        [InlineData("zh-TW", LocalizedLanguage.TraditionalChinese)]
        [InlineData("zh-CN", LocalizedLanguage.Chinese)]
        [InlineData("ja-JP", LocalizedLanguage.Japanese)]
        [InlineData("ko-KR", LocalizedLanguage.English)]
        public void GameStartsInTheSystemsLanguage(string culture, LocalizedLanguage expected)
        {
            // The culture is process state, so the old one is saved and restored in finally to
            // keep later tests in their own language.
            System.Globalization.CultureInfo before = System.Globalization.CultureInfo.CurrentUICulture;
            System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo(culture);
            try
            {
                // Loading the singletons makes LocalizationManager choose its start language from
                // CurrentUICulture; ko-KR has no translation and lands on English.
                Objects.RegisterScene("Singletons", StartScenes.BuildSingletons);
                SceneManager.LoadScene("Singletons");
                EngineLoop.RunFrame();
                Assert.Equal(expected, LocalizationManager.Instance.CurrentLanguage);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentUICulture = before;
            }
        }

        /// <summary>
        /// The key is held for one frame and released on the next, so the checker sees a single
        /// press.
        /// </summary>
        private void PressKey(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.RunFrame();
            Input.SetKey(key, false);
            EngineLoop.RunFrame();
        }
    }
}
