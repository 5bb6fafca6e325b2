/*
 * Asset describing one on-screen input glyph: the controller type and button it stands for, plus
 * sprites for the plain, positive-axis and negative-axis cases and a frame. RewiredGlyphLibrary
 * compares its controller type, joystick GUID, key code and element identifier against a query.
 * GetGlyphForAxisRange then picks which sprite to show.
 */
using System;
using MelbeTiaGames.Tools;
using Rewired;
using UnityEngine;

public class RewiredGlyphMapping : ScriptableObject
{
    [SerializeField, Tooltip("The ControllerType this button is associated with")]
    private ControllerType controllerType;

    /// <summary>
    /// RewiredGlyphLibrary compares this for every non-keyboard controller type, while keyboard
    /// mappings are matched by keyCode instead.
    /// </summary>
    [SerializeField]
    [ConditionalShow("controllerType", true, new int[] { (int)ControllerType.Joystick, (int)ControllerType.Mouse }), Tooltip("The ElementIdentifier for the button. These are unique to each controller GUID. This can be found on Rewired's website.")]
    private int elementIdentifierId;

    [SerializeField]
    [ConditionalShow("controllerType", true, new int[] { (int)ControllerType.Joystick }), Tooltip("The Joystick type this button is exclusive to.")]
    private Rewired.Data.Mapping.HardwareJoystickMap joystickMap;

    [SerializeField]
    [ConditionalShow("controllerType", true, new int[] { (int)ControllerType.Keyboard }), Tooltip("The keycode for this button, if a keyboard button.")]
    private KeyCode keyCode;

    [SerializeField, Tooltip("The sprite to use if no axis is specified.")] private Sprite glyph;

    [SerializeField, Tooltip("The sprite to use if for positive axis input.")]
    private Sprite glyphPositive;

    [SerializeField, Tooltip("The sprite to use if for negative axis input.")]
    private Sprite glyphNegative;

    [SerializeField, Tooltip("The sprite to use for framing this glyph")]
    private Sprite frame;

    /// <summary>
    /// The getter is private, so outside code sees the map only through JoystickGUID.
    /// </summary>
    public Rewired.Data.Mapping.HardwareJoystickMap JoystickMap
    {
        private get { return this.joystickMap; }
        set { this.joystickMap = value; }
    }

    public int ElementIdentifierId { get { return this.elementIdentifierId; } set { this.elementIdentifierId = value; } }

    public Sprite Glyph { get { return this.glyph; } set { this.glyph = value; } }

    public Sprite GlyphPositive { get { return this.glyphPositive; } set { this.glyphPositive = value; } }

    public Sprite GlyphNegative { get { return this.glyphNegative; } set { this.glyphNegative = value; } }

    public ControllerType ControllerType { get { return this.controllerType; } set { this.controllerType = value; } }

    public Sprite Frame { get { return this.frame; } set { this.frame = value; } }

    /// <summary>
    /// Returns Guid.Empty when no joystick map is assigned, so such a joystick mapping matches only
    /// queries whose JoystickGUID is also Guid.Empty.
    /// </summary>
    public Guid JoystickGUID
    {
        get
        {
            if (this.JoystickMap == null)
            {
                return System.Guid.Empty;
            }

            return this.JoystickMap.Guid;
        }
    }

    public KeyCode KeyCode { get { return this.keyCode; } set { this.keyCode = value; } }

    /// <summary>
    /// Uses the axis-specific sprite only when it is assigned and otherwise returns Glyph, as it
    /// does for any other AxisRange value. Example: Negative with glyphNegative unset returns
    /// Glyph.
    /// </summary>
    public Sprite GetGlyphForAxisRange(AxisRange axisRange)
    {
        if (axisRange == AxisRange.Positive && this.GlyphPositive != null)
        {
            return this.GlyphPositive;
        }
        else if (axisRange == AxisRange.Negative && this.GlyphNegative != null)
        {
            return this.GlyphNegative;
        }

        return this.Glyph;
    }
}
