using MelbeTiaGames.Host;
using MelbeTiaGames.Tools;
using TMPro;
using UnityEngine;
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
            this.Start();
            GameStringInfo hello = Text("Hello");
            hello.SetValueForHeaderValuePair("French", "Bonjour");
            SpeechDialogueNode bye = Line("Bye");
            bye.StringToSpeak.SetValueForHeaderValuePair("French", "Salut");
            GameObject ui = Object.Instantiate(Objects.Prefab("LocalizationTest", go =>
            {
                Objects.Add<TextMeshProUGUI>(go, "Label").gameObject.AddComponent<BindTextToGameString>().Set("gameString", hello).Set("usesTMPro", true);
                go.AddComponent<LocalizationTester>().languageText = Objects.Add<TextMeshProUGUI>(go, "Language");
                go.AddComponent<LocalizedStringChecker>()
                    .SetItems("dialogueNodes", Line("Hi").Set("stringToSpeak", hello), bye)
                    .Set("debugText", Objects.Add<TextMeshProUGUI>(go, "Debug"))
                    .Set("talker", go.AddComponent<Talker>());
            }));
            var tester = ui.GetComponent<LocalizationTester>();
            TextMeshProUGUI label = ui.transform.Find("Label").GetComponent<TextMeshProUGUI>();
            EngineLoop.RunFrame();
            Assert.Equal("Hello", label.text);

            tester.SetLanguageFrench();
            Assert.Equal(LocalizedLanguage.French, LocalizationManager.Instance.CurrentLanguage);
            Assert.Equal("French", tester.languageText.text);
            Assert.Equal("Bonjour", label.text);
            this.PressKey(KeyCode.RightArrow);
            this.WaitForBubble("Salut");
            Assert.Equal("Current DialogNode:\n[1] Bye", ui.transform.Find("Debug").GetComponent<TextMeshProUGUI>().text);

            tester.SetLanguageGerman();
            Assert.Equal("[German]Hello[German]", label.text);
            this.PressKey(KeyCode.RightArrow);
            this.WaitForBubble("[German]Hello[German]");
            Assert.Equal("Current DialogNode:\n[2] Hi", ui.transform.Find("Debug").GetComponent<TextMeshProUGUI>().text);
            Assert.Empty(EngineLoop.Exceptions);
        }

        private void PressKey(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.RunFrame();
            Input.SetKey(key, false);
            EngineLoop.RunFrame();
        }
    }
}
