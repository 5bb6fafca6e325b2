using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace MelbeTiaGames.Host
{
    /// <summary>
    /// The scenes of the shipped start, as their scene files would hold them: "Logos" (the first
    /// scene), "Singletons" (the application-wide managers), "Title" and "Loading" (the loading
    /// screen SceneLoader shows between scenes).
    /// </summary>
    public static class StartScenes
    {
        /// <summary>
        /// The number of save slots the title screen offers.
        /// </summary>
        public const int SaveSlotCount = 3;

        /// <summary>
        /// Registers the builders of the start's scenes with the engine.
        /// </summary>
        public static void Register()
        {
            Objects.RegisterScene("Logos", StartScenes.BuildLogos);
            Objects.RegisterScene("Singletons", StartScenes.BuildSingletons);
            Objects.RegisterScene("Title", StartScenes.BuildTitle);
            Objects.RegisterScene("Loading", StartScenes.BuildLoading);
        }

        /// <summary>
        /// "Logos": LogosManager and the dialog fading two logos in and out.
        /// </summary>
        public static void BuildLogos()
        {
            GameObject canvas = Objects.Child(null, "LogosCanvas", typeof(Canvas));
            LogosDialogSimple dialog = Objects.Add<LogosDialogSimple>(canvas, "LogosDialog");
            dialog.gameObject.SetActive(false);
            dialog.SetItems(
                    "logos",
                    Serialized.New(typeof(LogosDialogSimple), "logos", "Logo", Objects.Image(dialog.gameObject, "PublisherLogo"), "ShowTime", 1.0f),
                    Serialized.New(typeof(LogosDialogSimple), "logos", "Logo", Objects.Image(dialog.gameObject, "StudioLogo"), "ShowTime", 1.0f))
                .Set("loadingIconHider", Objects.Image(dialog.gameObject, "LoadingIconHider"));

            Objects.Child(null, "LogosManager").AddComponent<LogosManager>().Set("logosDialog", dialog);
        }

        /// <summary>
        /// "Singletons": the application manager, the item library, the save and data managers, the
        /// world generator's data, the surface, camera, sound, music, time, localization and rumble
        /// managers, the loot banker, the libraries levels fill, the event system with its input
        /// module, the scene creator and the gear fade.
        /// </summary>
        public static void BuildSingletons()
        {
            ItemLibrary items = SingletonAssets.BuildItemLibrary();
            SingletonAssets.BuildApplicationManager(items);

            Objects.Child(null, "SaveGameManager").AddComponent<SaveGameManager>()
                .Set("initialSaveGame", StartScenes.InitialSaveGame());
            Objects.Child(null, "SaveGameKeyLibrary").AddComponent<SaveGameKeyLibrary>()
                .Set("hasPickedUpBeatKey", SaveGameKey.Create("HasPickedUpBeat"))
                .Set("hasCrashLandedInTutorial", SaveGameKey.Create("HasCrashLandedInTutorial"))
                .Set("hasLeftVaultInTutorial", SaveGameKey.Create("HasLeftVaultInTutorial"))
                .Set("hasEnteredDigsiteInTutorial", SaveGameKey.Create("HasEnteredDigsiteInTutorial"))
                .Set("hasCompletedTutorial", SaveGameKey.Create("HasCompletedTutorial"));
            WorldAssets.BuildSingletons();
            SingletonAssets.BuildSurfaceManager();
            SingletonAssets.BuildManagers(items.Currencies.Scrap);

            GameObject cameraManager = Objects.Child(null, "CameraManager");
            GameObject mainCamera = Objects.Child(
                cameraManager,
                "Main Camera",
                typeof(Camera),
                typeof(PostProcessingBehaviour),
                typeof(ProCamera2D),
                typeof(ProCamera2DPixelPerfect),
                typeof(ProCamera2DForwardFocus),
                typeof(ProCamera2DNumericBoundaries),
                typeof(ProCamera2DRooms),
                typeof(ProCamera2DCinematics),
                typeof(ProCamera2DTransitionsFX),
                typeof(ProCamera2DShake));
            mainCamera.tag = "MainCamera";
            mainCamera.GetComponent<PostProcessingBehaviour>().profile = Objects.Asset<PostProcessingProfile>("MainCameraProfile");
            cameraManager.AddComponent<CameraManager>()
                .Set("lightmapCamera", Objects.Add<Camera>(cameraManager, "LightmapCamera"))
                .Set("darknessOverlay", Objects.Child(cameraManager, "DarknessOverlay"));

            GameObject soundManager = Objects.Child(null, "SoundManager");
            Objects.Add<AudioListener>(soundManager, "AudioListener");
            soundManager.AddComponent<SoundManager>().Set("audioMixer", new UnityEngine.Audio.AudioMixer());
            Objects.Child(null, "MusicManager").AddComponent<MusicManager>();
            Objects.Child(null, "TimeManager").AddComponent<TimeManager>();
            Objects.Child(null, "LocalizationManager").AddComponent<LocalizationManager>();
            Objects.Child(null, "EventSystem", typeof(EventSystem)).AddComponent<RewiredStandaloneInputModule>();
            Objects.Child(null, "SceneCreator").AddComponent<SceneCreator>();

            GameObject gearFade = Objects.Child(null, "GearFade", typeof(Canvas));
            gearFade.AddComponent<GearFade>().Set("canvasGroup", Objects.Add<CanvasGroup>(gearFade, "Gears"));
        }

        /// <summary>
        /// "Title": TitleLevelManager with the title screen dialog it shows.
        /// </summary>
        public static void BuildTitle()
        {
            Objects.Child(null, "TitleLevelManager").AddComponent<TitleLevelManager>()
                .Set("titleScreenDialog", StartScenes.TitleScreenDialogPrefab())
                .Set("titleMusic", Objects.Asset<MusicTrack>("TitleMusic"));
        }

        /// <summary>
        /// "Loading": the loading screen, with the companion's picture and the loading icon.
        /// </summary>
        public static void BuildLoading()
        {
            GameObject canvas = Objects.Child(null, "LoadScreenCanvas", typeof(Canvas));
            canvas.AddComponent<LoadScreen>().Set("companionImage", Objects.Image(canvas, "CompanionImage").gameObject);

            AnimTemplate template = Objects.Asset<AnimTemplate>("LoadingIconAnims");
            template.AddAnimationSet(typeof(Character.AnimID));
            template.AssignAnimToBestLabel(Objects.Asset<Anim>("Idle").Set("animatorState", "Idle"));
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.AddState("Idle", 1.0f, true);
            template.Set("generatedController", controller);
            Objects.Child(canvas, "LoadingIcon", typeof(Animator), typeof(SpriteRenderer)).AddComponent<LoadingIcon>()
                .Set("animTemplate", template)
                .Set("animToPlay", (EnumerationEntry)Character.AnimID.Idle);
        }

        private static SaveGameData InitialSaveGame()
        {
            // The asset holds a level, zero, for every town upgrade, an empty entry for each of the hero's two
            // item slots and his health and energy, 10 of 10.
            SaveGameData save = Objects.Asset<SaveGameData>("InitialSaveGame").Set("equippedItems", new SaveableGUID[2])
                .Set("savedHealthPoints", new ClampedValue(10, 10)).Set("savedEnergyPoints", new ClampedValue(10, 10));
            save.Get<EnumKeyedListInt>("townUpgradeLevels")[System.Enum.GetValues(typeof(TownUpgrade.ID)).Length - 1] = 0;
            return save;
        }

        private static UIDialog TitleScreenDialogPrefab()
        {
            return Objects.Prefab(
                "TitleScreenDialog",
                go =>
                {
                    go.AddComponent<Canvas>();
                    TitleScreenDialog dialog = go.AddComponent<TitleScreenDialog>();
                    SaveGameSelectMenu menu = Objects.Add<SaveGameSelectMenu>(go, "SaveGameSelectMenu");
                    object[] slots = new object[StartScenes.SaveSlotCount];
                    for (int i = 0; i < slots.Length; i++)
                    {
                        GameObject slot = Objects.Child(menu.gameObject, "SaveSlot" + i, typeof(Button));
                        slots[i] = slot.AddComponent<SaveSlotView>()
                            .Set("emptySlotView", Objects.Child(slot, "Empty"))
                            .Set("savedGameView", Objects.Child(slot, "Saved"))
                            .Set("deleteButton", Objects.Add<Button>(slot, "Delete"));
                    }

                    menu.SetItems("saveSlots", slots)
                        .Set("confirmationPromptString", Objects.Asset<GameStringInfo>("ConfirmDeleteSave"));
                    menu.gameObject.AddComponent<CanvasGroup>().alpha = 0.0f;
                    dialog.Set("saveGameSelectMenu", menu)
                        .Set("pressButtonPrompt", Objects.Child(go, "PressButtonPrompt"));
                }).GetComponent<UIDialog>();
        }
    }
}
