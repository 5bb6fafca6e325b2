using System;
using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tests.Combat;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MelbeTiaGames.Tests.Menus
{
    /// <summary>
    /// The pause menu, its options pages and the system message dialog as their prefab files would hold them (art
    /// left out; menus not yet opened are inactive), and the arena level they are opened in.
    /// </summary>
    internal static class Screens
    {
        /// <summary>
        /// Loads the arena with the hero (and the companion, when given) and the "Singletons" scene; the application manager holds the pause menu
        /// and system message prefabs and the event system its input module, as the scene file holds them.
        /// </summary>
        public static Hero Arena(Companion companion = null, Hero heroPrefab = null)
        {
            EngineLoop.FrameDeltaTime = 0.05f;
            Hero hero = Combat.Arena.Level(heroPrefab ?? Combat.Arena.Hero(), companion).LastSpawnedHero;
            EventSystem.current.gameObject.AddComponent<RewiredStandaloneInputModule>();
            ApplicationManager.Instance.Set("pauseMenuPrefab", Screens.PauseMenu()).Set("systemMessageMenuPrefab", Screens.SystemMessage());
            return hero;
        }

        /// <summary>
        /// Presses the button of <paramref name="action"/> for a frame, submitting the selection on a submit.
        /// </summary>
        public static void Press(int action)
        {
            Economy.Menus.Press(action);
        }

        /// <summary>
        /// Runs frames for <paramref name="seconds"/> of real time.
        /// </summary>
        public static void Wait(float seconds)
        {
            EngineLoop.RunFrames(Mathf.CeilToInt(seconds / EngineLoop.FrameDeltaTime));
        }

        /// <summary>
        /// The text of a button, or the value an option row shows in text (null when its text is inactive).
        /// </summary>
        public static string TextOf(Component widget)
        {
            Transform value = widget is OptionView ? widget.transform.Find("Value") : widget.transform;
            return value.gameObject.activeInHierarchy ? value.GetComponent<TextMeshProUGUI>().text : null;
        }

        /// <summary>
        /// A text asset reading <paramref name="text"/> in every language.
        /// </summary>
        public static GameStringInfo String(string text)
        {
            GameStringInfo info = Objects.Asset<GameStringInfo>(text);
            info.SetAllStringsTo(text);
            return info;
        }

        private static PauseMenu PauseMenu()
        {
            return Objects.Prefab(
                "PauseMenu",
                go =>
                {
                    go.AddComponent<Canvas>();
                    PauseMenu menu = go.AddComponent<PauseMenu>()
                        .Set("pausesGame", true)
                        .Set("gearsBG", Screens.Graphic(go, "GearsBG"))
                        .Set("gearsLeft", Screens.Widget(go, "GearsLeft"))
                        .Set("gearsRight", Screens.Widget(go, "GearsRight"))
                        .Set("cursorAnchor", Screens.UI(go, "CursorAnchor").transform)
                        .Set("cursor", Screens.Graphic(go, "Cursor"))
                        .Set("pauseMenuWidgets", Serialized.New(typeof(PauseMenu), "pauseMenuWidgets", "ResumeButton", Screens.Button(go, "Resume"), "OptionsButton", Screens.Button(go, "Options"), "CoOpButton", Screens.Button(go, "CoOp"), "QuitButton", Screens.Button(go, "Quit")))
                        .Set("optionsMenu", Screens.OptionsMenu(go))
                        .Set("bindSecondPlayerMenu", Screens.BindSecondPlayerMenu(go));
                    foreach (string text in new[] { "coopString", "singlePlayerString", "coOpLockedTitle", "coOpLockedDescription", "quitConfirmTitle", "quitConfirmDescription", "quitConfirmButtonLabel", "quitCancelButtonLabel" })
                    {
                        menu.Set(text, Screens.String(text));
                    }
                }).GetComponent<PauseMenu>();
        }

        private static OptionsMenu OptionsMenu(GameObject parent)
        {
            OptionsMenu menu = Screens.Menu<OptionsMenu>(parent, "OptionsMenu");
            GameObject go = menu.gameObject;
            menu.Set("cursorAnchor", Screens.UI(go, "CursorAnchor").transform)
                .Set("cursor", Screens.Graphic(go, "Cursor"))
                .Set("titleText", Screens.Widget(go, "Title"))
                .Set("backButton", Screens.Button(go, "Back"));
            foreach (string button in new[] { "gameOptionsButton", "audioOptionsButton", "videoOptionsButton", "controlsOptionsButton", "creditsButton" })
            {
                menu.Set(button, Screens.Button(go, button));
            }

            GameObject game = Screens.Page<GameOptionsMenu>(parent, "GameOptions", out GameOptionsMenu gameOptions);
            gameOptions.Set("languageView", Screens.Option(game, "Language", "English"))
                .Set("achievementsView", Screens.Option(game, "Achievements", "Off", "On"))
                .Set("vibrationView", Screens.Option(game, "Vibration", "Off", "On"))
                .Set("screenshakeView", Screens.Option(game, "ScreenShake", "Off", "On"))
                .Set("textSpeedView", Screens.Option(game, "TextSpeed", "Slow", "Normal", "Fast"));
            GameObject audio = Screens.Page<AudioOptionsMenu>(parent, "AudioOptions", out AudioOptionsMenu audioOptions);
            foreach (string volume in new[] { "masterVolumeView", "sfxVolumeView", "musicVolumeView", "uiVolumeView" })
            {
                audioOptions.Set(volume, Screens.Option(audio, volume));
            }

            GameObject video = Screens.Page<VideoOptionsMenu>(parent, "VideoOptions", out VideoOptionsMenu videoOptions);
            videoOptions.Set("fullscreenView", Screens.Option(video, "Fullscreen", "Off", "On"))
                .Set("resolutionView", Screens.Option(video, "Resolution", "Any"))
                .Set("resolutionApplyPrompt", Screens.Graphic(video, "ApplyPrompt"))
                .Set("resolutionApplyButton", Screens.Button(video, "Apply"))
                .Set("brightnessView", Screens.Option(video, "Brightness"))
                .Set("bloomView", Screens.Option(video, "Bloom"))
                .Set("confirmScreen", Screens.Widget(parent, "ConfirmResolution"))
                .Set("confirmPrompt", Screens.Text(parent, "ConfirmPrompt"))
                .Set("confirmYesButton", Screens.Button(parent, "Yes"))
                .Set("confirmNoButton", Screens.Button(parent, "No"));
            GameObject controls = Screens.Page<ControlsOptionsMenu>(parent, "ControlsOptions", out ControlsOptionsMenu controlsOptions);
            PatternedText controllerName = Screens.Text(controls, "ControllerName");
            controllerName.gameObject.AddComponent<UIWidget>();
            controlsOptions.Set("controllerName", controllerName);
            return menu.Set("gameOptionsMenu", gameOptions).Set("audioOptionsMenu", audioOptions).Set("videoOptionsMenu", videoOptions).Set("controlsOptionsMenu", controlsOptions);
        }

        private static BindSecondPlayerMenu BindSecondPlayerMenu(GameObject parent)
        {
            BindSecondPlayerMenu menu = Screens.Menu<BindSecondPlayerMenu>(parent, "BindSecondPlayer");
            GameObject go = menu.gameObject;
            return menu.Set("cursorAnchor", Screens.UI(go, "CursorAnchor").transform)
                .Set("cursor", Screens.Graphic(go, "Cursor"))
                .Set("titleText", Screens.Widget(go, "Title"))
                .Set("tooltipText", Screens.Graphic(Screens.Text(go, "Tooltip").gameObject))
                .Set("backButton", Screens.Button(go, "Back"));
        }

        /// <summary>
        /// An options page: its cursor, title and back button.
        /// </summary>
        private static GameObject Page<T>(GameObject parent, string name, out T page)
            where T : UIWidget
        {
            page = Screens.Menu<T>(parent, name);
            GameObject go = page.gameObject;
            page.Set("cursorAnchor", Screens.UI(go, "CursorAnchor").transform)
                .Set("cursor", Screens.UI(go, "Cursor").transform)
                .Set("titleText", Screens.Widget(go, "Title"))
                .Set("backButton", Screens.Button(go, "Back"));
            return page.gameObject;
        }

        /// <summary>
        /// An option row: a ten-tick meter when no <paramref name="values"/> are given, else its values as text.
        /// </summary>
        private static OptionView Option(GameObject parent, string name, params string[] values)
        {
            GameObject row = Screens.UI(parent, name);
            OptionView view = row.AddComponent<OptionView>();
            PatternedText title = Screens.Text(row, "Title");
            PatternedText tooltip = Screens.Text(row, "Tooltip");
            PatternedText value = Screens.Text(row, "Value");
            UIWidget meter = Screens.Widget(row, "Meter");
            Image[] ticks = Enumerable.Range(0, 10).Select(i => Screens.Image(meter.gameObject, "Tick" + i)).ToArray();
            row.GetComponent<OptionViewSelectable>()
                .Set("titleText", title)
                .Set("tooltipText", tooltip)
                .Set("valueText", value)
                .Set("valueMeterBGTicks", ticks)
                .Set("valueMeterFGTicks", ticks);
            return view.Set("useMeter", values.Length == 0)
                .Set("titleText", title.gameObject.AddComponent<UIWidget>())
                .Set("tooltipText", Screens.Graphic(tooltip.gameObject))
                .Set("leftArrow", Screens.Arrow(Screens.Image(row, "Left").gameObject))
                .Set("rightArrow", Screens.Arrow(Screens.Image(row, "Right").gameObject))
                .Set("valueText", value.gameObject.AddComponent<UIWidget>())
                .Set("possibleValues", values.Select(Screens.String).ToArray())
                .Set("valueMeter", meter)
                .Set("meterTicks", ticks.Select(t => Screens.Arrow(t.gameObject)).ToArray());
        }

        private static SystemMessageDialog SystemMessage()
        {
            return Objects.Prefab(
                "SystemMessageDialog",
                go =>
                {
                    go.AddComponent<Canvas>();
                    go.AddComponent<SystemMessageDialog>()
                        .Set("background", Screens.UI(go, "Background").transform)
                        .Set("cursorAnchor", Screens.UI(go, "CursorAnchor").transform)
                        .Set("cursor", Screens.Graphic(go, "Cursor"))
                        .Set("title", Screens.Graphic(Screens.Text(go, "Title").gameObject))
                        .Set("description", Screens.Graphic(Screens.Text(go, "Description").gameObject))
                        .Set("buttons", new[] { Screens.Button(go, "ButtonA"), Screens.Button(go, "ButtonB") })
                        .Set("gameStringOK", Screens.String("OK"))
                        .Set("gameStringYes", Screens.String("Yes"))
                        .Set("gameStringNo", Screens.String("No"));
                }).GetComponent<SystemMessageDialog>();
        }

        private static T Menu<T>(GameObject parent, string name)
            where T : UIWidget
        {
            GameObject menu = Screens.UI(parent, name);
            menu.SetActive(false);
            return menu.AddComponent<T>();
        }

        /// <summary>
        /// A child widget that shows and hides as a whole.
        /// </summary>
        public static UIWidget Widget(GameObject parent, string name)
        {
            return Screens.UI(parent, name).AddComponent<UIWidget>();
        }

        /// <summary>
        /// A button with its label.
        /// </summary>
        public static UIWidget Button(GameObject parent, string name)
        {
            GameObject button = Screens.Text(parent, name).gameObject;
            button.AddComponent<ButtonWithSelectCallbacks>();
            return button.AddComponent<UIWidget>();
        }

        /// <summary>
        /// A child image that shows and hides.
        /// </summary>
        public static ShowableGraphic Graphic(GameObject parent, string name)
        {
            return Screens.Graphic(Screens.Image(parent, name).gameObject);
        }

        /// <summary>
        /// Lets the graphic on <paramref name="graphic"/> show and hide.
        /// </summary>
        public static ShowableGraphic Graphic(GameObject graphic)
        {
            return graphic.AddComponent<ShowableGraphic>();
        }

        private static ShowableGraphic Arrow(GameObject graphic)
        {
            graphic.AddComponent<ButtonUnselectable>();
            return Screens.Graphic(graphic);
        }

        /// <summary>
        /// A child image without art.
        /// </summary>
        public static Image Image(GameObject parent, string name)
        {
            return Screens.UI(parent, name, typeof(Image)).GetComponent<Image>();
        }

        /// <summary>
        /// A child text in the game's one-layer font pattern.
        /// </summary>
        public static PatternedText Text(GameObject parent, string name)
        {
            FontPattern pattern = Objects.Asset<FontPattern>("Font").Set("english", new[] { new FontPattern.FontLayer() });
            return Screens.UI(parent, name, typeof(TextMeshProUGUI)).AddComponent<PatternedText>().Set("pattern", pattern);
        }

        /// <summary>
        /// A child interface object holding <paramref name="components"/>.
        /// </summary>
        public static GameObject UI(GameObject parent, string name, params Type[] components)
        {
            GameObject child = Objects.Child(parent, name, typeof(RectTransform));
            foreach (Type component in components)
            {
                child.AddComponent(component);
            }

            return child;
        }
    }
}
