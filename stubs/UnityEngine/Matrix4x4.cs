// Stand-in for the Unity engine's Matrix4x4: 4x4 float transformation matrices (translate, rotate, scale).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A 4x4 transformation matrix; mRC is the element in row R, column C.
    /// </summary>
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        /// <summary>Column 0.</summary>
        public float m00, m10, m20, m30;

        /// <summary>Column 1.</summary>
        public float m01, m11, m21, m31;

        /// <summary>Column 2.</summary>
        public float m02, m12, m22, m32;

        /// <summary>Column 3.</summary>
        public float m03, m13, m23, m33;

        /// <summary>The identity matrix.</summary>
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        /// <summary>The rotation part of a translate-rotate-scale matrix.</summary>
        public Quaternion rotation
        {
            get
            {
                float sx = MathF.Sqrt(this.m00 * this.m00 + this.m10 * this.m10 + this.m20 * this.m20);
                float sy = MathF.Sqrt(this.m01 * this.m01 + this.m11 * this.m11 + this.m21 * this.m21);
                float sz = MathF.Sqrt(this.m02 * this.m02 + this.m12 * this.m12 + this.m22 * this.m22);
                if (sx == 0f || sy == 0f || sz == 0f)
                {
                    return Quaternion.identity;
                }

                return Quaternion.FromRotationMatrix(
                    this.m00 / sx, this.m01 / sy, this.m02 / sz,
                    this.m10 / sx, this.m11 / sy, this.m12 / sz,
                    this.m20 / sx, this.m21 / sy, this.m22 / sz);
            }
        }

        /// <summary>The inverse of this affine matrix (zero when it cannot be inverted).</summary>
        public Matrix4x4 inverse
        {
            // This stub inverts only the upper 3x3 block and the translation column: it ignores
            // m30, m31 and m32 and always sets m33 to 1. Unity's inverse instead inverts the full
            // 4x4 matrix, so a projection matrix or any matrix with a non-zero bottom row gives a
            // different result here.
            get
            {
                float c00 = this.m11 * this.m22 - this.m12 * this.m21;
                float c01 = this.m12 * this.m20 - this.m10 * this.m22;
                float c02 = this.m10 * this.m21 - this.m11 * this.m20;
                float det = this.m00 * c00 + this.m01 * c01 + this.m02 * c02;
                if (det == 0f)
                {
                    return default;
                }

                float d = 1f / det;
                var r = new Matrix4x4
                {
                    m00 = c00 * d,
                    m01 = (this.m02 * this.m21 - this.m01 * this.m22) * d,
                    m02 = (this.m01 * this.m12 - this.m02 * this.m11) * d,
                    m10 = c01 * d,
                    m11 = (this.m00 * this.m22 - this.m02 * this.m20) * d,
                    m12 = (this.m02 * this.m10 - this.m00 * this.m12) * d,
                    m20 = c02 * d,
                    m21 = (this.m01 * this.m20 - this.m00 * this.m21) * d,
                    m22 = (this.m00 * this.m11 - this.m01 * this.m10) * d,
                    m33 = 1f,
                };
                Vector3 t = -r.MultiplyVector(new Vector3(this.m03, this.m13, this.m23));
                r.m03 = t.x;
                r.m13 = t.y;
                r.m23 = t.z;
                return r;
            }
        }

        /// <summary>The matrix that scales by s, then rotates by q, then moves by pos.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 cx = q * new Vector3(s.x, 0f, 0f);
            Vector3 cy = q * new Vector3(0f, s.y, 0f);
            Vector3 cz = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = cx.x, m10 = cx.y, m20 = cx.z,
                m01 = cy.x, m11 = cy.y, m21 = cy.z,
                m02 = cz.x, m12 = cz.y, m22 = cz.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z,
                m33 = 1f,
            };
        }

        /// <summary>The point transformed by the affine part (rotation, scale and translation).</summary>
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return this.MultiplyVector(point) + new Vector3(this.m03, this.m13, this.m23);
        }

        /// <summary>The direction transformed by the rotation and scale only.</summary>
        public Vector3 MultiplyVector(Vector3 vector)
        {
            return new Vector3(
                this.m00 * vector.x + this.m01 * vector.y + this.m02 * vector.z,
                this.m10 * vector.x + this.m11 * vector.y + this.m12 * vector.z,
                this.m20 * vector.x + this.m21 * vector.y + this.m22 * vector.z);
        }

        /// <summary>Approximate equality of the columns.</summary>
        public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            return Near(lhs.m00, lhs.m10, lhs.m20, lhs.m30, rhs.m00, rhs.m10, rhs.m20, rhs.m30)
                && Near(lhs.m01, lhs.m11, lhs.m21, lhs.m31, rhs.m01, rhs.m11, rhs.m21, rhs.m31)
                && Near(lhs.m02, lhs.m12, lhs.m22, lhs.m32, rhs.m02, rhs.m12, rhs.m22, rhs.m32)
                && Near(lhs.m03, lhs.m13, lhs.m23, lhs.m33, rhs.m03, rhs.m13, rhs.m23, rhs.m33);
        }

        public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) => !(lhs == rhs);

        private static bool Near(float a0, float a1, float a2, float a3, float b0, float b1, float b2, float b3)
        {
            float d0 = a0 - b0;
            float d1 = a1 - b1;
            float d2 = a2 - b2;
            float d3 = a3 - b3;
            return d0 * d0 + d1 * d1 + d2 * d2 + d3 * d3 < 1e-10f;
        }

        /// <summary>Exact equality of the elements.</summary>
        public bool Equals(Matrix4x4 other)
        {
            return this.m00.Equals(other.m00) && this.m10.Equals(other.m10) && this.m20.Equals(other.m20) && this.m30.Equals(other.m30)
                && this.m01.Equals(other.m01) && this.m11.Equals(other.m11) && this.m21.Equals(other.m21) && this.m31.Equals(other.m31)
                && this.m02.Equals(other.m02) && this.m12.Equals(other.m12) && this.m22.Equals(other.m22) && this.m32.Equals(other.m32)
                && this.m03.Equals(other.m03) && this.m13.Equals(other.m13) && this.m23.Equals(other.m23) && this.m33.Equals(other.m33);
        }

        /// <inheritdoc/>
        public override bool Equals(object other) => other is Matrix4x4 m && this.Equals(m);

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return HashCode.Combine(
                HashCode.Combine(this.m00, this.m10, this.m20, this.m30),
                HashCode.Combine(this.m01, this.m11, this.m21, this.m31),
                HashCode.Combine(this.m02, this.m12, this.m22, this.m32),
                HashCode.Combine(this.m03, this.m13, this.m23, this.m33));
        }
    }
}
