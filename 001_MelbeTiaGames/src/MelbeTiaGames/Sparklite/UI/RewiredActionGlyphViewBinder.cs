namespace MelbeTiaGames.Sparklite.UI
{
    using System;
    using Rewired;
    using Rewired.Data.Mapping;
    using UnityEngine;

    /// <summary>
    /// Keeps a <see cref="RewiredActionGlyphView"/> on the glyph of the button or key the first
    /// player has bound to an action on the controller they last used (or on a spoofed gamepad).
    /// </summary>
    [RequireComponent(typeof(RewiredActionGlyphView))]
    public class RewiredActionGlyphViewBinder : RBMonoBehaviour
    {
        [SerializeField]
        [Tooltip("The glyphs to pick from.")]
        private RewiredGlyphLibrary glyphLibrary;

        [SerializeField]
        [Tooltip("The Rewired action whose binding is shown.")]
        private int actionID;

        private HardwareJoystickMap spoofedHardware;

        /// <summary>
        /// Gets or sets the Rewired action whose binding is shown.
        /// </summary>
        public int ActionID
        {
            get
            {
                return this.actionID;
            }

            set
            {
                this.actionID = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Shows the glyphs of <paramref name="hardware"/>, a gamepad model, instead of those of
        /// the controller in use; null goes back to the controller in use.
        /// </summary>
        public void SpoofHardware(HardwareJoystickMap hardware)
        {
            this.spoofedHardware = hardware;
            this.Refresh();
        }

        protected override void LateInitialize()
        {
            base.LateInitialize();
            this.Refresh();
        }

        private void Update()
        {
            this.Refresh();
        }

        private void Refresh()
        {
            if (this.glyphLibrary == null || !ReInput.isReady)
            {
                return;
            }

            Rewired.Player player = ReInput.players.GetPlayer(0);
            Controller controller;
            if (this.spoofedHardware != null)
            {
                controller = player.controllers.joystickCount > 0 ? player.controllers.Joysticks[0] : null;
            }
            else
            {
                controller = player.controllers.GetLastActiveController();
                if (controller == null)
                {
                    controller = player.controllers.joystickCount > 0 ? (Controller)player.controllers.Joysticks[0] : player.controllers.Keyboard;
                }
            }

            ActionElementMap elementMap = controller != null
                ? player.controllers.maps.GetFirstElementMapWithAction(controller, this.actionID, true)
                : null;
            RewiredGlyphMapping glyph;
            if (elementMap == null)
            {
                glyph = this.glyphLibrary.UnmappedActionGlyph;
            }
            else
            {
                glyph = this.glyphLibrary.FindGlyphMapping(new RewiredGlyphLibrary.GlyphQuery
                {
                    ControllerType = controller.type,
                    JoystickGUID = this.spoofedHardware != null ? this.spoofedHardware.Guid : Guid.Empty,
                    ElementIdentifierID = elementMap.elementIdentifierId,
                    KeyCode = elementMap.keyCode,
                });
            }

            this.GetComponent<RewiredActionGlyphView>().GlyphToView = glyph;
        }
    }
}
