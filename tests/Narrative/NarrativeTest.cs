using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tests.Economy;
using MelbeTiaGames.Tools.Fungus;
using MelbeTiaGames.Tools.TextTyper;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MelbeTiaGames.Tests.Narrative
{
    /// <summary>
    /// Base of the narrative tests: the economy's small game (Singletons, the save, the hero in "Town"),
    /// its level showing the HUD prefab with the chat bubble, and a hero who can speak over the radio.
    /// </summary>
    public abstract class NarrativeTest : EconomyTest
    {
        /// <summary>Whether the level spawns the combat tests' companion, who can talk, beside the hero.</summary>
        protected bool WithCompanion { get; set; }

        /// <summary>The HUD the level spawned.</summary>
        protected HUD Hud
        {
            get { return (HUD)LevelManager.Instance.SpawnedHUD; }
        }

        /// <summary>The chat bubble of the HUD.</summary>
        protected DialogueNodeView Bubble
        {
            get { return this.Hud.GetDialogueNodeView(); }
        }

        /// <summary>The text the chat bubble has typed in full; null while it types or measures.</summary>
        protected string BubbleText
        {
            get
            {
                TextTyper typer = this.Bubble.GetComponentInChildren<TextTyper>(true);
                return typer.IsTyping || typer.TextComponent.maxVisibleCharacters == 0 ? null : typer.TextComponent.text;
            }
        }

        /// <summary>
        /// A speech node saying <paramref name="text"/> (in English), leading to <paramref name="next"/>.
        /// </summary>
        protected static SpeechDialogueNode Line(string text, DialogueNode next = null, params TalkEvent[] events)
        {
            SpeechDialogueNode node = Objects.Asset<SpeechDialogueNode>(text).Set("stringToSpeak", Text(text)).Set("defaultNode", next);
            foreach (TalkEvent talkEvent in events)
            {
                node.AddTalkEvent(talkEvent);
            }

            return node;
        }

        /// <summary>
        /// A game string reading <paramref name="english"/> in English and nothing in the other languages.
        /// </summary>
        protected static GameStringInfo Text(string english)
        {
            GameStringInfo text = Objects.Asset<GameStringInfo>(english);
            text.SetValueForHeaderValuePair("English (US)", english);
            return text;
        }

        /// <summary>
        /// A response giving <paramref name="prompt"/> and leading to <paramref name="next"/>.
        /// </summary>
        protected static object Response(string prompt, DialogueNode next)
        {
            return Serialized.New(typeof(SpeechDialogueNode), "yes", "prompt", Text(prompt), "nextNode", next);
        }

        /// <summary>
        /// Presses the submit button of the primary player for a frame.
        /// </summary>
        protected static void Submit()
        {
            Rewired.ReInput.players.GetPlayer(0).SetButton(RBAction.Submit, true);
            EngineLoop.RunFrame();
            Rewired.ReInput.players.GetPlayer(0).SetButton(RBAction.Submit, false);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Runs frames until the chat bubble has typed all of <paramref name="text"/>.
        /// </summary>
        protected void WaitForBubble(string text)
        {
            RunUntil(() => this.BubbleText == text, 200);
        }

        /// <summary>
        /// Clicks the response button <paramref name="index"/> of the chat bubble.
        /// </summary>
        protected void Answer(int index)
        {
            Button button = this.Bubble.GetComponentsInChildren<DialogueButton>(true)[index].ButtonComponent;
            button.OnPointerClick(new PointerEventData(EventSystem.current));
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// The economy's level with the HUD prefab, and its hero given buffs and a radio: a talker and the
        /// radio emote's animations; the talking companion when asked for.
        /// </summary>
        protected override GameLevelManager BuildLevel()
        {
            GameLevelManager level = base.BuildLevel();
            Hero hero = level.Get<Hero>("heroPrefab");
            hero.gameObject.AddComponent<BuffUser>();
            hero.Set("radioTalker", hero.gameObject.AddComponent<Talker>());
            AnimTemplate anims = hero.Get<AnimTemplate>("currentAnimTemplate");
            foreach (string state in new[] { "EmoteRadioStart", "EmoteRadioLoop" })
            {
                anims.AssignAnimToBestLabel(Objects.Asset<Anim>(state).Set("animatorState", state));
                anims.Get<RuntimeAnimatorController>("generatedController").AddState(state, 0.3f, state.EndsWith("Loop"));
            }

            if (this.WithCompanion)
            {
                level.Set("companionPrefab", Combat.Arena.Companion()).Set("alwaysSpawnCompanion", true);
            }

            return level.Set("hudPrefab", HudPrefab());
        }

        private static UIDialog HudPrefab()
        {
            return Objects.Prefab(
                "HUD",
                go =>
                {
                    go.AddComponent<RectTransform>();
                    go.AddComponent<Canvas>();
                    HUD hud = go.AddComponent<HUD>()
                        .Set("mainCanvasGroup", Objects.Add<CanvasGroup>(go, "Main"))
                        .Set("healthBar", Objects.Add<SegmentedFillBar>(go, "HealthBar"))
                        .Set("energyBar", Objects.Add<SegmentedFillBar>(go, "EnergyBar"))
                        .Set("heroEquipsHUD", Objects.Add<UIWidget>(go, "HeroEquips"))
                        .Set("robotEquipsHUD", Objects.Add<UIWidget>(go, "RobotEquips"))
                        .Set("widgetUseView", Objects.Child(go, "WidgetUse", typeof(RectTransform)).AddComponent<WidgetUseView>())
                        .Set("debugRoomText", Objects.Add<Text>(go, "RoomText"))
                        .Set("interactView", Objects.Add<InteractView>(go, "InteractView")
                            .Set("interactableDisplay", Objects.Add<UIWidget>(go, "InteractableDisplay"))
                            .Set("interactButton", Objects.Add<UIWidget>(go, "InteractButton")));
                    foreach (string display in new[] { "energyHPContainer", "gadgetDisplay", "gunDisplay", "widgetDisplay", "useCompanionDisplay" })
                    {
                        hud.Set(display, Objects.Child(go, display, typeof(RectTransform)).transform);
                    }

                    DialogueNodeViewIn(go);
                }).GetComponent<UIDialog>();
        }

        private static void DialogueNodeViewIn(GameObject hud)
        {
            GameObject view = Objects.Child(hud, "DialogueNodeView", typeof(RectTransform));
            GameObject bubble = Objects.Child(view, "ChatBubble", typeof(RectTransform), typeof(Image), typeof(HorizontalLayoutGroup));
            GameObject text = Objects.Child(bubble, "ChatText", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(TextTyper));
            GameObject tooltip = Objects.Child(view, "Tooltip", typeof(RectTransform), typeof(UIWidget), typeof(RewiredActionGlyphView));
            Sprite sprite = Objects.Image(view, "Arrow").sprite;
            view.AddComponent<DialogueNodeView>()
                .Set("dialogueNode", Line("..."))
                .Set("chatBubble", bubble.transform)
                .Set("chatArrowImage", view.transform.Find("Arrow").GetComponent<Image>())
                .Set("chatArrowNormalStyle", sprite)
                .Set("chatArrowZapStyle", sprite)
                .Set("chatTextTyper", text.GetComponent<TextTyper>())
                .Set("tooltipGlyph", tooltip.AddComponent<RewiredActionGlyphViewBinder>())
                .Set("pageIndicator", Objects.Image(view, "PageIndicator"))
                .Set("nextPageIndicatorSprite", Objects.Image(view, "NextPage").sprite)
                .Set("endPageIndicatorSprite", Objects.Image(view, "EndPage").sprite)
                .SetItems("responseWidgets", Enumerable.Range(0, 2).Select(i => (object)ResponseButton(view, i)).ToArray());
        }

        private static DialogueButton ResponseButton(GameObject view, int index)
        {
            GameObject button = Objects.Child(view, "Response" + index, typeof(RectTransform), typeof(Button));
            return button.AddComponent<DialogueButton>()
                .Set("buttonComponent", button.GetComponent<Button>())
                .Set("responseTextComponent", Objects.Add<TextMeshProUGUI>(button, "Text"));
        }
    }
}
