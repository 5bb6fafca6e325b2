/*
 * Checks that the glyph tester scene names the held action and its binding, and that its glyph
 * view shows the matching sprite from a glyph library. The sprite fields are distinct one-pixel
 * sprites, so the assertions compare them by reference with Assert.Same. The test binds Submit and
 * Cancel on the first player's keyboard and on a gamepad. LoadTesterScene then builds a library
 * from assets made by Mapping, and registers and loads a scene that wires the tester, the glyph
 * view binder and four labels to it. Each step presses one action on one controller, runs frames,
 * and reads the labels through Label.
 */
using MelbeTiaGames.Host;
using MelbeTiaGames.Sparklite.UI;
using Rewired;
using Rewired.Data.Mapping;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.Menus
{
    /// <summary>
    /// Job 39: input glyphs: the glyph library and its tester scene, on the first player's keyboard and gamepad.
    /// </summary>
    public class GlyphTests : EngineTest
    {
        private readonly Sprite spaceKey = Glyph("SpaceKey");
        private readonly Sprite padA = Glyph("PadA");
        private readonly Sprite proA = Glyph("ProA");
        private readonly Sprite unknown = Glyph("Unknown");
        private readonly Sprite unmapped = Glyph("Unmapped");
        /// <summary>
        /// Model map for one controller model. The ProA mapping and the spoofed hardware both
        /// reference this same object.
        /// </summary>
        private readonly HardwareJoystickMap pro = Objects.Asset<HardwareJoystickMap>("ProController");

        /// <summary>
        /// The tester names the action held and the key or button bound to it on the controller last used, and its
        /// glyph view shows the library's glyph for that binding: the key's, the gamepad button's (the model's own
        /// once a model is spoofed), the default glyph for a button the library lacks, and the unmapped glyph for an
        /// action the controller has no binding for.
        /// </summary>
        [Fact]
        public void TheTesterShowsTheBindingAndGlyphOfTheActionHeld()
        {
            // The model map is given a new Guid before the library and the spoof use it.
            this.pro.Guid = System.Guid.NewGuid();
            Rewired.Player input = ReInput.players.GetPlayer(0);
            Keyboard keyboard = ReInput.controllers.Keyboard;
            // The joystick is named like the model, yet it shows the generic PadA glyph until the
            // hardware is spoofed. The name alone therefore does not select the model's glyph.
            Joystick pad = ReInput.controllers.AddJoystick("Pro Controller");
            input.controllers.AddController(keyboard, true);
            input.controllers.AddController(pad, true);
            ReInput.mapping.AddAction(RewiredConsts.Action.UI_Submit, "UISubmit");
            ReInput.mapping.AddAction(RewiredConsts.Action.UI_Cancel, "UICancel");
            // Keyboard Space uses element id 40. The library's Minus mapping also has element 40
            // but KeyCode Minus, while the Space mapping has element 0 and KeyCode Space. The
            // Space glyph wins, so keyboard glyphs are matched by key code, not element id.
            input.controllers.maps.AddElementMap(new ActionElementMap(keyboard, RewiredConsts.Action.UI_Submit, 40, "Space", KeyCode.Space));
            input.controllers.maps.AddElementMap(new ActionElementMap(pad, RewiredConsts.Action.UI_Submit, 4, "A"));
            // Pad B is element 5, and the library has no mapping for it. The keyboard has no
            // Cancel binding at all. These two gaps give the default glyph and the unmapped glyph
            // later in the test.
            input.controllers.maps.AddElementMap(new ActionElementMap(pad, RewiredConsts.Action.UI_Cancel, 5, "B"));
            RewiredGlyphsTester tester = this.LoadTesterScene();
            RewiredActionGlyphView view = tester.Get<RewiredActionGlyphViewBinder>("glyphView").GetComponent<RewiredActionGlyphView>();

            // Passing the controller makes it the one last used. Two frames are run before the
            // labels and the sprite are read.
            input.SetButton(RewiredConsts.Action.UI_Submit, true, keyboard);
            EngineLoop.RunFrames(2);
            Assert.Equal("Action: UISubmit", Label(tester, "actionLabel"));
            Assert.Equal("Action Element Identifier (name): Space", Label(tester, "actionElementLabel"));
            Assert.Equal("ActionElementID: 40", Label(tester, "actionElementIDLabel"));
            Assert.Equal("KeyCode: Space", Label(tester, "keyCodeLabel"));
            Assert.Same(this.spaceKey, view.GlyphImage.sprite);

            // Each step releases the previous action before pressing the next, so only one action
            // is held at a time.
            input.SetButton(RewiredConsts.Action.UI_Submit, false);
            input.SetButton(RewiredConsts.Action.UI_Submit, true, pad);
            EngineLoop.RunFrames(2);
            Assert.Equal("Action Element Identifier (name): A", Label(tester, "actionElementLabel"));
            Assert.Same(this.padA, view.GlyphImage.sprite);
            // Both ProA and PadA list element 4, but with this model spoofed the view shows ProA.
            // Clearing the spoof afterwards returns later steps to the generic lookup.
            tester.Get<RewiredActionGlyphViewBinder>("glyphView").SpoofHardware(this.pro);
            EngineLoop.RunFrame();
            Assert.Same(this.proA, view.GlyphImage.sprite);
            tester.Get<RewiredActionGlyphViewBinder>("glyphView").SpoofHardware(null);

            input.SetButton(RewiredConsts.Action.UI_Submit, false);
            input.SetButton(RewiredConsts.Action.UI_Cancel, true, pad);
            EngineLoop.RunFrames(2);
            Assert.Equal("Action: UICancel", Label(tester, "actionLabel"));
            Assert.Equal("ActionElementID: 5", Label(tester, "actionElementIDLabel"));
            // Pad element 5 matches no mapping, so the view falls back to the library's default
            // glyph.
            Assert.Same(this.unknown, view.GlyphImage.sprite);

            input.SetButton(RewiredConsts.Action.UI_Cancel, false);
            input.SetButton(RewiredConsts.Action.UI_Cancel, true, keyboard);
            EngineLoop.RunFrames(2);
            // The element label still names B, while the glyph becomes the unmapped one, because
            // the keyboard, now the controller last used, has no Cancel binding.
            Assert.Equal("Action Element Identifier (name): B", Label(tester, "actionElementLabel"));
            Assert.Same(this.unmapped, view.GlyphImage.sprite);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Builds a sprite from a fresh 1x1 texture. Only its name and object identity matter to
        /// the assertions.
        /// </summary>
        private static Sprite Glyph(string name)
        {
            Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        private static string Label(RewiredGlyphsTester tester, string field)
        {
            return tester.Get<Text>(field).text;
        }

        /// <summary>
        /// Fills a new mapping asset. The default arguments (element 0, KeyCode.None, no model)
        /// leave those criteria unset.
        /// </summary>
        private RewiredGlyphMapping Mapping(string name, ControllerType type, Sprite glyph, int element = 0, KeyCode key = KeyCode.None, HardwareJoystickMap model = null)
        {
            RewiredGlyphMapping mapping = Objects.Asset<RewiredGlyphMapping>(name);
            mapping.ControllerType = type;
            mapping.ElementIdentifierId = element;
            mapping.KeyCode = key;
            mapping.JoystickMap = model;
            mapping.Glyph = glyph;
            return mapping;
        }

        /// <summary>
        /// Builds the library, registers a scene builder under the tester's name, loads that scene
        /// and returns its tester.
        /// </summary>
        private RewiredGlyphsTester LoadTesterScene()
        {
            RewiredGlyphLibrary library = Objects.Asset<RewiredGlyphLibrary>("GlyphLibrary")
                .Set("defaultGlyph", this.Mapping("Default", ControllerType.Joystick, this.unknown))
                .Set("unmappedActionGlyph", this.Mapping("Unmapped", ControllerType.Keyboard, this.unmapped))
                .Set("glyphMappings", new[]
                {
                    this.Mapping("Minus", ControllerType.Keyboard, this.unknown, 40, KeyCode.Minus),
                    this.Mapping("Space", ControllerType.Keyboard, this.spaceKey, 0, KeyCode.Space),
                    this.Mapping("ProA", ControllerType.Joystick, this.proA, 4, KeyCode.None, this.pro),
                    this.Mapping("PadA", ControllerType.Joystick, this.padA, 4),
                });
            Objects.RegisterScene(
                "RewiredGlyphsTester",
                () =>
                {
                    GameObject canvas = Objects.Child(null, "Canvas", typeof(Canvas));
                    GameObject glyph = Objects.Child(canvas, "Glyph", typeof(RectTransform));
                    glyph.AddComponent<RewiredActionGlyphView>().Set("glyphImage", Objects.Image(glyph, "GlyphImage"));
                    RewiredGlyphsTester tester = canvas.AddComponent<RewiredGlyphsTester>()
                        .Set("glyphLibrary", library)
                        .Set("glyphView", glyph.AddComponent<RewiredActionGlyphViewBinder>().Set("glyphLibrary", library))
                        .Set("glyphImage", Objects.Image(canvas, "Image"));
                    foreach (string label in new[] { "actionLabel", "actionElementLabel", "actionElementIDLabel", "keyCodeLabel" })
                    {
                        tester.Set(label, Objects.Add<Text>(canvas, label));
                    }
                });
            SceneManager.LoadScene("RewiredGlyphsTester");
            // A scene loaded with LoadScene is in place only from the next frame, so one frame
            // runs before FindObjectOfType.
            EngineLoop.RunFrame();
            return Object.FindObjectOfType<RewiredGlyphsTester>();
        }
    }
}
