// Stand-in for the Unity engine's Color32: an RGBA colour of bytes.
using System;

namespace UnityEngine
{
    /// <summary>
    /// An RGBA colour with components in [0, 255].
    /// </summary>
    [Serializable]
    public struct Color32
    {
        /// <summary>Red.</summary>
        public byte r;

        /// <summary>Green.</summary>
        public byte g;

        /// <summary>Blue.</summary>
        public byte b;

        /// <summary>Alpha (opacity).</summary>
        public byte a;

        /// <summary>Creates a colour from its components.</summary>
        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        private static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        /// <summary>"RGBA(r, g, b, a)".</summary>
        public override string ToString() => FormattableString.Invariant($"RGBA({this.r}, {this.g}, {this.b}, {this.a})");
    }
}
