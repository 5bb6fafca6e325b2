using System.Collections.Generic;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.TextTyper;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.Narrative
{
    /// <summary>
    /// Job 34: dialogue and talking — the DialogueNode graph, TalkEvent kinds, Talker, TalkInteractable, DialogueNodeView.
    /// </summary>
    public class DialogueTests : NarrativeTest
    {
        /// <summary>
        /// Talking to a mechanic through the HUD's chat bubble: the greeting is said once, the player pays with a
        /// Yes button while they have the scrap and is turned away when they no longer do; the talk events set
        /// the save's flag (past a deleted event) and take the scrap, and the HUD fades out while talking.
        /// </summary>
        [Fact]
        public void TalkingToANpcWalksItsGraphThroughTheChatBubble()
        {
            this.Start();
            SaveGameKey met = SaveGameKey.Create("MetMechanic");
            var price = new CurrencyAmount(this.Scrap, 5);
            SpeechDialogueNode paid = Line("Done!", null, Objects.Asset<TakeCurrencyTalkEvent>("Pay").Set("amountToTake", price));
            var canPay = Objects.Asset<CurrencyCheckDecisionNode>("CanPay?").Set("currencyAmountToCheck", price)
                .Set("trueNode", paid).Set("falseNode", Line("Come back with scrap."));
            SpeechDialogueNode offer = Line("Fix your gear for 5 scrap?")
                .Set("possibleResponses", SpeechDialogueNode.ResponseSet.YesNo)
                .Set("yes", Response("Sure", canPay))
                .Set("no", Response("No thanks", Line("Suit yourself.")));
            SpeechDialogueNode greeting = Line("Hi there!", offer, null, Objects.Asset<SetSaveGameBoolTalkEvent>("Met").Set("saveGameKey", met));
            var root = Objects.Asset<SpokenNodeDecision>("Greeted?").Set("spokenNode", greeting).Set("trueNode", offer).Set("falseNode", greeting);
            var mechanic = Object.Instantiate(Objects.Prefab("Mechanic", go => go.AddComponent<TalkInteractable>().Set("rootDialogueNode", root))).GetComponent<TalkInteractable>();
            this.Save.SetRewardSeen(this.Scrap, true);
            this.Inventory.AddCurrencyAmount(new CurrencyAmount(this.Scrap, 7));
            EngineLoop.RunFrame();

            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(mechanic);
            this.WaitForBubble("Hi there!");
            Assert.False(mechanic.IsAvailable);
            Assert.True(this.Save.GenericProgression.GetBool(met, false));
            Submit();
            this.WaitForBubble("Fix your gear for 5 scrap?");
            Assert.Equal(0f, this.Hud.Get<CanvasGroup>("mainCanvasGroup").alpha);
            Assert.Equal(new[] { "Sure", "No thanks" }, System.Array.ConvertAll(this.Bubble.GetComponentsInChildren<MelbeTiaGames.Sparklite.UI.DialogueButton>(true), b => b.ResponseText));
            this.Answer(0);
            this.WaitForBubble("Done!");
            Assert.Equal(2, this.Inventory.GetAmountOfCurrency(this.Scrap));
            Submit();
            RunUntil(() => mechanic.IsAvailable);

            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(mechanic);
            this.WaitForBubble("Fix your gear for 5 scrap?");
            this.Answer(0);
            this.WaitForBubble("Come back with scrap.");
            Submit();
            RunUntil(() => mechanic.IsAvailable);
            Assert.Equal(2, this.Inventory.GetAmountOfCurrency(this.Scrap));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The widget merchant asks for his kit, takes it once the hero has it and, the talk ending on the turn-in
        /// line, hands over his widget bag; he then keeps to his thanks, and the save holds how far his quest got.
        /// </summary>
        [Fact]
        public void WidgetMerchantTradesHisBagForHisKit()
        {
            this.Start();
            Gear kit = Objects.Asset<Gear>("WidgetMakersKit");
            Gear bag = Objects.Asset<Gear>("WidgetBag");
            SpeechDialogueNode turnIn = Line("My kit! Take my bag.");
            var merchant = Object.Instantiate(Objects.Prefab("WidgetMerchant", go => go.AddComponent<WidgetMerchantTalkInteractable>()
                .Set("widgetMakersKitGear", kit).Set("widgetBag", bag)
                .Set("introDialogueBeforeQuest", Line("Find my kit!"))
                .Set("introDialogueDuringQuest", Line("Still no kit?"))
                .Set("introDialogueQuestTurnIn", turnIn)
                .Set("introDialogueQuestTurnInRepeat", Line("Enjoy the bag."))
                .Set("dialogueToGiveBagAfter", turnIn))).GetComponent<WidgetMerchantTalkInteractable>();
            this.Save.SetRewardSeen(kit, true);
            this.Save.SetRewardSeen(bag, true);
            EngineLoop.RunFrame();

            foreach (string line in new[] { "Find my kit!", "Still no kit?" })
            {
                this.Talk(merchant, line);
            }

            Assert.Equal(SaveGameData.NPCProgression.OldWidgetBagHawk.TalkedToQuestPending, this.Save.GenericProgression.OldWidgetBagHawkProgression);
            this.Inventory.AddInvention(kit, Invention.Progress.Prototyped);
            this.Talk(merchant, "My kit! Take my bag.");
            Assert.DoesNotContain(kit, this.Inventory.Gear);
            Assert.True(this.Inventory.HasInvention(bag));
            Assert.Equal(SaveGameData.NPCProgression.OldWidgetBagHawk.QuestComplete, this.Save.GenericProgression.OldWidgetBagHawkProgression);
            this.Talk(merchant, "Enjoy the bag.");
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A guard's talk runs its callbacks for the lines spoken, once each, and the talk finished; ending on the line that
        /// sends the hero on, it hands him straight to the captain, who starts from the chained line.
        /// </summary>
        [Fact]
        public void TalkEndingOnItsChainedLineHandsTheHeroToTheNextSpeaker()
        {
            this.Start();
            var heard = new List<string>();
            SpeechDialogueNode send = Line("See the captain.");
            SpeechDialogueNode halt = Line("Halt!", send);
            var captain = Object.Instantiate(Objects.Prefab("Captain", go => go.AddComponent<TalkInteractable>().Set("rootDialogueNode", Line("Who are you?"))))
                .GetComponent<TalkInteractable>();
            var guard = Object.Instantiate(Objects.Prefab("Guard", go =>
            {
                go.AddComponent<TalkInteractable>().Set("rootDialogueNode", halt)
                    .SetItems("onNodeSpokenEvents", NodeEvent("onNodeSpokenEvents", halt, heard, "halt"), NodeEvent("onNodeSpokenEvents", send, heard, "send"))
                    .SetItems("onDialgoueTreeFinishedEvents", NodeEvent("onDialgoueTreeFinishedEvents", halt, heard, "ended on halt"), NodeEvent("onDialgoueTreeFinishedEvents", send, heard, "ended on send"));
                go.AddComponent<ChainTalkInteractions>().Set("finishedRootNode", send).Set("chainedTalker", captain).Set("nextNode", Line("At ease."));
            })).GetComponent<TalkInteractable>();
            guard.Get<UnityEvent>("rootDialogueCompleteCallback").AddListener(() => heard.Add("complete"));
            EngineLoop.RunFrame();

            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(guard);
            this.WaitForBubble("Halt!");
            Submit();
            this.WaitForBubble("See the captain.");
            Submit();
            this.WaitForBubble("At ease.");
            Assert.True(guard.IsAvailable);
            Assert.False(captain.IsAvailable);
            Assert.Equal(new[] { "halt", "send", "complete", "ended on send" }, heard);
            Submit();
            RunUntil(() => captain.IsAvailable);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The chat bubble's first press shows the rest of a line at once and only the next goes on; once a line is
        /// typed its page marker shows, telling a line with more to come from the last.
        /// </summary>
        [Fact]
        public void ChatBubbleFinishesTypingBeforeGoingOnAndMarksTheLastLine()
        {
            this.Start();
            const string First = "Listen well, for this is a long story about the old days.";
            var elder = Object.Instantiate(Objects.Prefab("Elder", go => go.AddComponent<TalkInteractable>().Set("rootDialogueNode", Line(First, Line("The end.")))))
                .GetComponent<TalkInteractable>();
            Image marker = this.Bubble.Get<Image>("pageIndicator");
            EngineLoop.RunFrame();

            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(elder);
            RunUntil(() => this.Bubble.GetComponentInChildren<TextTyper>().IsTyping, 20);
            Assert.False(marker.gameObject.activeSelf);
            Submit();
            Assert.Equal(First, this.BubbleText);
            Assert.True(marker.gameObject.activeSelf);
            Assert.Same(this.Bubble.Get<Sprite>("nextPageIndicatorSprite"), marker.sprite);
            Submit();
            this.WaitForBubble("The end.");
            Assert.Same(this.Bubble.Get<Sprite>("endPageIndicatorSprite"), marker.sprite);
            Submit();
            RunUntil(() => elder.IsAvailable);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The architects' dialog opening on a node with nothing to say goes straight on to the line after it.
        /// </summary>
        [Fact]
        public void ArchitectsDialogOpeningOnANodeWithoutTextGoesOnToTheNextLine()
        {
            this.Start();
            TextTyper typer = null;
            UIDialog prefab = Objects.Prefab("ArchitectsDialog", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Canvas>();
                GameObject view = Objects.Child(go, "DialogueView", typeof(RectTransform));
                typer = Objects.Child(view, "ChatText", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(TextTyper)).GetComponent<TextTyper>();
                go.AddComponent<ArchitectsDialog>().Set("dialogueView", view.AddComponent<DialogueNodeViewBase>().Set("chatTextTyper", typer).SetItems("responseWidgets"));
            }).GetComponent<UIDialog>();
            var dialog = (ArchitectsDialog)prefab.ShowAsOverlay(Player.FromGameObject(this.Hero.gameObject));
            typer = dialog.GetComponentInChildren<TextTyper>(true);
            EngineLoop.RunFrame();

            dialog.ShowDialogueNode(Objects.Asset<SpeechDialogueNode>("Silent").Set("defaultNode", Line("Welcome.")));
            RunUntil(() => !typer.IsTyping && typer.TextComponent.text == "Welcome.", 200);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A talk set to be voiced by the companion has the hero's companion say it; with no companion about, the
        /// speaker voices it itself.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CompanionVoicesTheTalksGivenToItWhenThere(bool withCompanion)
        {
            this.WithCompanion = withCompanion;
            this.Start();
            var sign = Object.Instantiate(Objects.Prefab("Sign", go => go.AddComponent<TalkInteractable>().Set("useCompanionAsTalker", true).Set("rootDialogueNode", Line("Beep boop."))))
                .GetComponent<TalkInteractable>();
            EngineLoop.RunFrame();

            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(sign);
            this.WaitForBubble("Beep boop.");
            Talker speaker = withCompanion ? this.Hero.Companion.GetComponent<Talker>() : sign.GetComponent<Talker>();
            Assert.True(speaker.IsSpeaking);
            Assert.Equal(withCompanion, sign.GetComponent<Talker>() == null);
            Submit();
            RunUntil(() => sign.IsAvailable);
            Assert.False(speaker.IsSpeaking);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A BioLab statue of an enemy the hero has beaten fills its lines with that enemy's name, description and
        /// kills; answering yes to its question makes the enemy the most hated, lighting the statue's rune.
        /// </summary>
        [Fact]
        public void BioLabStatueNamesItsEnemyAndTakesItAsMostHated()
        {
            this.Start();
            for (int i = 0; i < 3; i++)
            {
                this.Save.IncrementKillsAgainstEnemyID("MoleHog");
            }

            var info = Objects.Asset<BioLabStatueInfo>("MoleHogStatue")
                .Set("health", Combat.Arena.Health(3, "MoleHog")).Set("enemyName", Text("Mole Hog")).Set("enemyDescription", Text("Digs."));
            SpeechDialogueNode confirm = Line("Marked.");
            SpeechDialogueNode question = Line("Hate the {0}?")
                .Set("possibleResponses", SpeechDialogueNode.ResponseSet.YesNo).Set("yes", Response("Yes", confirm)).Set("no", Response("No", null));
            SpeechDialogueNode stats = Line("{0}: {1} ({2} beaten)", question);
            GameObject statue = Object.Instantiate(Objects.Prefab("Statue", go =>
            {
                go.AddComponent<Node>();
                var talk = go.AddComponent<BioLabStatueTalkInteractable>().Set("rootDialogueNode", stats).Set("statsNode", stats)
                    .Set("questionNode", question).Set("confirmNode", confirm).Set("interactTrigger", go.AddComponent<CircleCollider2D>());
                go.AddComponent<BioLabStatue>().Set("sourceInfo", info).Set("talkInteractable", talk)
                    .Set("statueSpriteRenderer", Objects.Add<SpriteRenderer>(go, "Statue")).Set("runeSpriteRenderer", Objects.Add<SpriteRenderer>(go, "Rune"));
            }));
            EngineLoop.RunFrame();
            Assert.False(statue.transform.Find("Rune").gameObject.activeSelf);

            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(statue.GetComponent<BioLabStatueTalkInteractable>());
            this.WaitForBubble("Mole Hog: Digs. (3 beaten)");
            Submit();
            this.WaitForBubble("Hate the Mole Hog?");
            this.Answer(0);
            this.WaitForBubble("Marked.");
            Assert.Equal("MoleHog", this.Save.FavoredEnemyOffenseID);
            Assert.True(statue.transform.Find("Rune").gameObject.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A schematic challenge statue asks whether the hero takes its trial: a no leaves its talk as it was, a
        /// yes begins the trial, and later talks open on the line after accepting.
        /// </summary>
        [Fact]
        public void SchematicChallengeStatueBeginsItsTrialOnlyOnYes()
        {
            this.Start();
            SpeechDialogueNode prompt = Line("Take the trial?").Set("possibleResponses", SpeechDialogueNode.ResponseSet.YesNo)
                .Set("yes", Response("Yes", Line("Good luck."))).Set("no", Response("No", Line("Come back later.")));
            var statue = Object.Instantiate(Objects.Prefab("ChallengeStatue", go =>
            {
                go.AddComponent<Node>();
                go.AddComponent<SchematicChallengeStatueTalkInteractable>().Set("rootDialogueNode", prompt).Set("yesNoPrompt", prompt)
                    .Set("supplementNodeAfterAccept", Line("The trial is on.")).Set("interactTrigger", go.AddComponent<CircleCollider2D>());
            })).GetComponent<SchematicChallengeStatueTalkInteractable>();
            EngineLoop.RunFrame();

            foreach (int answer in new[] { 1, 0 })
            {
                this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(statue);
                this.WaitForBubble("Take the trial?");
                this.Answer(answer);
                this.WaitForBubble(answer == 0 ? "Good luck." : "Come back later.");
                Submit();
                RunUntil(() => statue.IsAvailable);
            }

            this.Talk(statue, "The trial is on.");
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static object NodeEvent(string field, DialogueNode node, List<string> heard, string name)
        {
            var callback = new UnityEvent();
            callback.AddListener(() => heard.Add(name));
            return Serialized.New(typeof(TalkInteractable), field, "node", node, "callback", callback);
        }

        private void Talk(TalkInteractable npc, string line)
        {
            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(npc);
            this.WaitForBubble(line);
            Submit();
            RunUntil(() => npc.IsAvailable);
        }
    }
}
