// Stand-in for the Unity engine's Color: an RGBA colour of floats.
using System;

namespace UnityEngine
{
    /// <summary>
    /// An RGBA colour with components usually in [0, 1].
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        /// <summary>Red.</summary>
        public float r;

        /// <summary>Green.</summary>
        public float g;

        /// <summary>Blue.</summary>
        public float b;

        /// <summary>Alpha (opacity).</summary>
        public float a;

        /// <summary>Creates a colour from its components.</summary>
        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>Creates an opaque colour.</summary>
        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        /// <summary>(1, 1, 1, 1).</summary>
        public static Color white => new Color(1f, 1f, 1f, 1f);

        /// <summary>(0, 0, 0, 1).</summary>
        public static Color black => new Color(0f, 0f, 0f, 1f);

        /// <summary>(0, 0, 0, 0).</summary>
        public static Color clear => new Color(0f, 0f, 0f, 0f);

        /// <summary>(1, 0, 0, 1).</summary>
        public static Color red => new Color(1f, 0f, 0f, 1f);

        /// <summary>(0, 1, 0, 1).</summary>
        public static Color green => new Color(0f, 1f, 0f, 1f);

        /// <summary>(0, 0, 1, 1).</summary>
        public static Color blue => new Color(0f, 0f, 1f, 1f);

        /// <summary>(0, 1, 1, 1).</summary>
        public static Color cyan => new Color(0f, 1f, 1f, 1f);

        /// <summary>(1, 0, 1, 1).</summary>
        public static Color magenta => new Color(1f, 0f, 1f, 1f);

        /// <summary>(1, 0.92, 0.016, 1).</summary>
        public static Color yellow => new Color(1f, 235f / 255f, 4f / 255f, 1f);

        /// <summary>(0.5, 0.5, 0.5, 1).</summary>
        public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1f);

        /// <summary>An opaque colour from hue, saturation and value, each in [0, 1].</summary>
        public static Color HSVToRGB(float H, float S, float V)
        {
            if (S == 0f)
            {
                return new Color(V, V, V);
            }

            float h6 = (H - MathF.Floor(H)) * 6f;
            int sector = (int)MathF.Floor(h6);
            float f = h6 - sector;
            float p = V * (1f - S);
            float q = V * (1f - S * f);
            float t = V * (1f - S * (1f - f));
            switch (sector)
            {
                case 0: return new Color(V, t, p);
                case 1: return new Color(q, V, p);
                case 2: return new Color(p, V, t);
                case 3: return new Color(p, q, V);
                case 4: return new Color(t, p, V);
                default: return new Color(V, p, q);
            }
        }

        public static Color operator *(Color lhs, Color rhs) => new Color(lhs.r * rhs.r, lhs.g * rhs.g, lhs.b * rhs.b, lhs.a * rhs.a);

        /// <summary>Approximate equality, as for vectors.</summary>
        public static bool operator ==(Color lhs, Color rhs)
        {
            float dr = lhs.r - rhs.r;
            float dg = lhs.g - rhs.g;
            float db = lhs.b - rhs.b;
            float da = lhs.a - rhs.a;
            return dr * dr + dg * dg + db * db + da * da < 1e-10f;
        }

        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);

        /// <summary>Exact equality of the components.</summary>
        public bool Equals(Color other) => this.r.Equals(other.r) && this.g.Equals(other.g) && this.b.Equals(other.b) && this.a.Equals(other.a);

        /// <inheritdoc/>
        public override bool Equals(object other) => other is Color c && this.Equals(c);

        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(this.r, this.g, this.b, this.a);

        /// <summary>"RGBA(r, g, b, a)" with three decimals.</summary>
        public override string ToString() => FormattableString.Invariant($"RGBA({this.r:F3}, {this.g:F3}, {this.b:F3}, {this.a:F3})");
    }
}
