// Stand-in for the Unity engine's Mathf: float maths helpers with the engine's semantics.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Float maths helpers.
    /// </summary>
    public static class Mathf
    {
        /// <summary>The number pi.</summary>
        public const float PI = MathF.PI;

        /// <summary>Positive infinity.</summary>
        public const float Infinity = float.PositiveInfinity;

        /// <summary>Negative infinity.</summary>
        public const float NegativeInfinity = float.NegativeInfinity;

        /// <summary>Degrees to radians factor.</summary>
        public const float Deg2Rad = PI / 180f;

        /// <summary>Radians to degrees factor.</summary>
        public const float Rad2Deg = 180f / PI;

        /// <summary>Sine of an angle in radians.</summary>
        public static float Sin(float f) => MathF.Sin(f);

        /// <summary>Cosine of an angle in radians.</summary>
        public static float Cos(float f) => MathF.Cos(f);

        /// <summary>Tangent of an angle in radians.</summary>
        public static float Tan(float f) => MathF.Tan(f);

        /// <summary>Arc-sine in radians.</summary>
        public static float Asin(float f) => MathF.Asin(f);


        /// <summary>Arc-tangent in radians.</summary>
        public static float Atan(float f) => MathF.Atan(f);

        /// <summary>Angle in radians whose tangent is y/x.</summary>
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);

        /// <summary>Square root.</summary>
        public static float Sqrt(float f) => MathF.Sqrt(f);

        /// <summary>Absolute value.</summary>
        public static float Abs(float f) => Math.Abs(f);

        /// <summary>Absolute value.</summary>
        public static int Abs(int value) => Math.Abs(value);

        /// <summary>Smaller of two values.</summary>
        public static float Min(float a, float b) => a < b ? a : b;

        /// <summary>Smaller of two values.</summary>
        public static int Min(int a, int b) => a < b ? a : b;

        /// <summary>Larger of two values.</summary>
        public static float Max(float a, float b) => a > b ? a : b;

        /// <summary>Larger of two values.</summary>
        public static int Max(int a, int b) => a > b ? a : b;

        /// <summary>Largest of the values (0 when none).</summary>
        public static float Max(params float[] values)
        {
            if (values.Length == 0)
            {
                return 0f;
            }

            float max = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > max)
                {
                    max = values[i];
                }
            }

            return max;
        }

        /// <summary>Largest of the values (0 when none).</summary>
        public static int Max(params int[] values)
        {
            if (values.Length == 0)
            {
                return 0;
            }

            int max = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > max)
                {
                    max = values[i];
                }
            }

            return max;
        }

        /// <summary>f raised to the power p.</summary>
        public static float Pow(float f, float p) => MathF.Pow(f, p);

        /// <summary>Smallest integer value not below f.</summary>
        public static float Ceil(float f) => MathF.Ceiling(f);



        /// <summary>Smallest integer not below f.</summary>
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);

        /// <summary>Largest integer not above f.</summary>
        public static int FloorToInt(float f) => (int)Math.Floor(f);

        /// <summary>f rounded to the nearest integer (halves to even).</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f);

        /// <summary>1 when f is zero or positive, -1 otherwise.</summary>
        public static float Sign(float f) => f >= 0f ? 1f : -1f;

        /// <summary>value limited to [min, max].</summary>
        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        /// <summary>value limited to [min, max].</summary>
        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        /// <summary>value limited to [0, 1].</summary>
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        /// <summary>Interpolates from a to b by t clamped to [0, 1].</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        /// <summary>Interpolates from a to b by t, not clamped.</summary>
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;

        /// <summary>Where value lies between a and b, clamped to [0, 1] (0 when a equals b).</summary>
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        /// <summary>Moves current towards target by at most maxDelta.</summary>
        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta)
            {
                return target;
            }

            return current + Sign(target - current) * maxDelta;
        }

        /// <summary>Loops t into [0, length).</summary>
        public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);

        /// <summary>Shortest signed difference from one angle to another, in degrees.</summary>
        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            return delta > 180f ? delta - 360f : delta;
        }

        /// <summary>Whether two floats are equal within a relative tolerance.</summary>
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        }

        /// <summary>
        /// Moves current towards target as a critically damped spring that takes about smoothTime to arrive.
        /// </summary>
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            smoothTime = Math.Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float x = omega * deltaTime;
            float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float maxChange = maxSpeed * smoothTime;
            float change = Clamp(current - target, -maxChange, maxChange);
            float goal = current - change;
            float temp = (currentVelocity + omega * change) * deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * decay;
            float output = goal + (change + temp) * decay;
            if ((target - current > 0f) == (output > target))
            {
                output = target;
                currentVelocity = deltaTime > 0f ? (output - target) / deltaTime : 0f;
            }

            return output;
        }
    }
}
