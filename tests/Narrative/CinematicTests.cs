using System.Collections.Generic;
using System.Reflection;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.Narrative
{
    /// <summary>
    /// Job 35: cinematics — CinematicManager and the *Cinematic classes, RadioMoment.
    /// </summary>
    public class CinematicTests : NarrativeTest
    {
        /// <summary>
        /// Using the med bay starts its intro cinematic: the hero's brain and the camera are taken and the HUD fades
        /// out; a second in, the med tech shouts in the chat bubble, which closes by itself and ends the cinematic,
        /// giving everything back; the finished cinematic cannot be played again from the med bay.
        /// </summary>
        [Fact]
        public void MedBayIntroTakesTheHeroWhileTheMedTechShoutsThenGivesHimBack()
        {
            this.Start();
            Talker medTech = Object.Instantiate(Objects.Prefab("MedTech", go => go.AddComponent<Talker>())).GetComponent<Talker>();
            CinematicInteractable medBay = Object.Instantiate(Objects.Prefab("MedBay", go =>
            {
                var cinematic = go.AddComponent<MedBayIntroCinematic>()
                    .Set("medTech", medTech).Set("medTechShoutNode", Line("Checkup time!")).Set("autoAdvanceTime", 1.5f);
                go.AddComponent<CinematicInteractable>().Set("cinematic", cinematic);
            })).GetComponent<CinematicInteractable>();
            var cinematic = medBay.GetComponent<MedBayIntroCinematic>();
            var heard = new List<object>();
            cinematic.NotificationListeners.AddListener(new Listener(heard.Add));
            Brain brain = this.Hero.GetComponentInChildren<Brain>();
            EngineLoop.RunFrame();

            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(medBay);
            RunUntil(() => cinematic.IsRunning, 10);
            Assert.True(brain.IsInExternalControl);
            Assert.True(CameraManager.Instance.IsInCinematicMode);
            EngineLoop.RunFrames(5);
            Assert.False(medTech.IsSpeaking);
            this.WaitForBubble("Checkup time!");
            Assert.Equal(0f, this.Hud.Get<CanvasGroup>("mainCanvasGroup").alpha);
            Assert.True(cinematic.IsRunning);

            RunUntil(() => !cinematic.IsRunning, 60);
            EngineLoop.RunFrames(10);
            Assert.False(brain.IsInExternalControl);
            Assert.False(CameraManager.Instance.IsInCinematicMode);
            Assert.Equal(1f, this.Hud.Get<CanvasGroup>("mainCanvasGroup").alpha);
            Assert.Equal(new[] { "CinematicStarted", "CinematicEnded" }, heard.ConvertAll(m => m.GetType().Name));
            Assert.False(medBay.IsUsable());
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A building's upgrade cinematic started by its trigger action holds the companion and pans the camera to the
        /// building over a second and holds two more, a second start and a late change of length making no
        /// difference; it lets the companion go, and a replayable interactable can then play it again.
        /// </summary>
        [Fact]
        public void UpgradeCinematicPansToTheBuildingForItsSetTimeAndReplays()
        {
            this.WithCompanion = true;
            this.Start();
            Brain companion = this.Hero.Companion.GetComponentInChildren<Brain>();
            Transform building = new GameObject("Building").transform;
            building.position = new Vector3(300f, 200f, 0f);
            GameObject stage = Object.Instantiate(Objects.Prefab("UpgradeCinematic", go =>
            {
                var cinematic = go.AddComponent<UpgradeTownBuildingCinematic>().Set("buildingCameraTarget", building);
                go.AddComponent<StartCinematic>().Set("cinematic", cinematic);
                go.AddComponent<CinematicInteractable>().Set("cinematic", cinematic).Set("canBeReplayed", true);
            }));
            var upgrade = stage.GetComponent<UpgradeTownBuildingCinematic>();
            EngineLoop.RunFrame();

            stage.GetComponent<StartCinematic>().ExecuteEvent();
            float started = Time.time;
            Assert.True(upgrade.IsRunning);
            Assert.True(companion.IsInExternalControl);
            EngineLoop.RunFrames(12);
            Assert.Equal(building.position, stage.transform.Find("UpgradeCinematic(Clone)_CameraMarker").position);
            upgrade.SetDuration(10f);
            stage.GetComponent<StartCinematic>().ExecuteEvent();
            RunUntil(() => !upgrade.IsRunning, 40);
            Assert.InRange(Time.time - started, 2.9f, 3.2f);
            EngineLoop.RunFrame();
            Assert.Null(stage.transform.Find("UpgradeCinematic(Clone)_CameraMarker"));
            Assert.False(companion.IsInExternalControl);

            var replay = stage.GetComponent<CinematicInteractable>();
            Assert.True(replay.IsUsable());
            this.Hero.GetComponent<InteractableUser>().StartUsingInteractableWhenAble(replay);
            RunUntil(() => upgrade.IsRunning, 10);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A cinematic whose actor was set past an empty slot takes that actor's brain for its run and gives it back.
        /// </summary>
        [Fact]
        public void CinematicWithAnEmptyActorSlotTakesAndReleasesItsActor()
        {
            this.Start();
            Grunt grunt = Combat.Arena.Spawn(Combat.Arena.Grunt("Grunt", Team.Badguys, 3), 240f, 60f);
            var upgrade = Object.Instantiate(Objects.Prefab("UpgradeCinematic", go => go.AddComponent<UpgradeTownBuildingCinematic>()))
                .GetComponent<UpgradeTownBuildingCinematic>();
            EngineLoop.RunFrame();
            Brain brain = grunt.GetComponentInChildren<Brain>();

            upgrade.SetActor(grunt.gameObject, 1);
            upgrade.StartCinematic();
            Assert.True(upgrade.IsRunning);
            Assert.True(brain.IsInExternalControl);
            RunUntil(() => !upgrade.IsRunning, 240);
            Assert.False(brain.IsInExternalControl);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Walking into a radio moment makes the hero talk over the radio in a radio-coloured bubble; the moment's
        /// callback runs once the player closes it, and the save remembers it so walking in again says nothing.
        /// </summary>
        [Fact]
        public void RadioMomentSpeaksOnceASave()
        {
            this.Start();
            SaveGameKey heard = SaveGameKey.Create("HeardRadio");
            int completed = 0;
            RadioMoment moment = Object.Instantiate(Objects.Prefab("Radio", go => go.AddComponent<RadioMoment>()
                .Set("saveGameKey", heard).Set("nodeToSpeak", Line("Come in, over!")))).GetComponent<RadioMoment>();
            moment.Get<UnityEvent>("onComplete").AddListener(() => completed++);
            moment.GetComponent<Trigger>().EnterEvent.AddListener(moment.HandleTriggerEnter);
            EngineLoop.RunFrame();

            this.Enter(moment);
            RunUntil(() => this.Hero.IsEmoting, 10);
            this.WaitForBubble("Come in, over!");
            Assert.Equal((Color32)Consts.RadioChatBubbleColor, (Color32)this.Bubble.transform.Find("ChatBubble").GetComponent<Image>().color);
            Assert.True(this.Save.GenericProgression.GetBool(heard, false));
            Assert.Equal(0, completed);
            Submit();
            RunUntil(() => !this.Hero.IsEmoting, 30);
            Assert.Equal(1, completed);

            this.Enter(moment);
            EngineLoop.RunFrames(10);
            Assert.False(this.Hero.IsEmoting);
            Assert.Equal(1, completed);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The physics contact of the hero's body with <paramref name="moment"/>'s trigger: the stand-in's physics
        /// finds no contacts, so the engine's trigger message is sent here.
        /// </summary>
        private void Enter(RadioMoment moment)
        {
            Collider2D body = this.Hero.GetComponentInChildren<Collider2D>();
            typeof(Trigger).GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(moment.GetComponent<Trigger>(), new object[] { body });
        }
    }
}
