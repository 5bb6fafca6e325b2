/*
 * Asset that holds the glyph mappings for input prompts. FindGlyphMapping scans them in array
 * order and returns the first mapping that matches a query, or the default glyph when none match.
 */
using System;
using MelbeTiaGames.Tools;
using Rewired;
using UnityEngine;

public class RewiredGlyphLibrary : ScriptableObject
{
    [SerializeField]
    private RewiredGlyphMapping defaultGlyph;

    [SerializeField]
    private RewiredGlyphMapping unmappedActionGlyph;

    [SerializeField]
    private RewiredGlyphMapping[] glyphMappings;

    public RewiredGlyphMapping DefaultGlyph { get { return this.defaultGlyph; } }

    public RewiredGlyphMapping UnmappedActionGlyph
    {
        get
        {
            return this.unmappedActionGlyph;
        }
    }

    public RewiredGlyphMapping FindGlyphMapping(GlyphQuery query)
    {
        for (int i = 0; i < this.glyphMappings.Length; ++i)
        {
            var mapping = this.glyphMappings[i];
            // Joysticks must share both the joystick GUID and the element identifier, keyboards
            // must share the KeyCode, and other controller types such as the mouse compare only
            // the element identifier. Example: a joystick query for element 4 skips a mapping with
            // the same GUID but element 5.
            if (mapping.ControllerType == query.ControllerType)
            {
                // Check if matching a joystick also compare the JoystickGuid
                if (query.ControllerType == ControllerType.Joystick)
                {
                    if (mapping.JoystickGUID != query.JoystickGUID)
                    {
                        continue;
                    }
                }

                if (query.ControllerType == ControllerType.Keyboard)
                {
                    if (mapping.KeyCode != query.KeyCode)
                    {
                        continue;
                    }
                }
                else if (mapping.ElementIdentifierId != query.ElementIdentifierID)
                {
                    continue;
                }

                return mapping;
            }
        }

        return this.defaultGlyph;
    }

    public struct GlyphQuery
    {
        public ControllerType ControllerType { get; set; }

        public Guid JoystickGUID { get; set; }

        public int ElementIdentifierID { get; set; }

        public KeyCode KeyCode { get; set; }

        /// <summary>
        /// AxisRange takes no part in matching; it can be passed to GetGlyphForAxisRange on the
        /// returned mapping.
        /// </summary>
        public AxisRange AxisRange { get; set; }
    }
}
