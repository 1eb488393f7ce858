// Stand-in for the engine's Matrix4x4: column-vector 4x4 maths (mRC = row R, column C), TRS, inverse, projection.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        // Declared column by column, as the engine lays them out in memory.
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

        // index = row + column * 4
        float this[int index]
        {
            get => index switch
            {
                0 => m00, 1 => m10, 2 => m20, 3 => m30, 4 => m01, 5 => m11, 6 => m21, 7 => m31,
                8 => m02, 9 => m12, 10 => m22, 11 => m32, 12 => m03, 13 => m13, 14 => m23, 15 => m33,
                _ => throw new IndexOutOfRangeException("Invalid matrix index!")
            };
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        /// <summary>
        /// Both indexers are private in this stub, whereas Unity's are public, so outside code
        /// reads entries through the mRC fields or GetColumn.
        /// </summary>
        float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        public Vector4 GetColumn(int i) => new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]);

        // Translation * Rotation * Scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            q = Quaternion.Normalize(q);
            float x2 = q.x * 2, y2 = q.y * 2, z2 = q.z * 2;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            return new Matrix4x4
            {
                m00 = (1 - yy - zz) * s.x, m01 = (xy - wz) * s.y, m02 = (xz + wy) * s.z, m03 = pos.x,
                m10 = (xy + wz) * s.x, m11 = (1 - xx - zz) * s.y, m12 = (yz - wx) * s.z, m13 = pos.y,
                m20 = (xz - wy) * s.x, m21 = (yz + wx) * s.y, m22 = (1 - xx - yy) * s.z, m23 = pos.z,
                m33 = 1
            };
        }

        // OpenGL-style projection: camera looks down -z, depth mapped to [-1, 1].
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            var cot = 1f / (float)Math.Tan(fov * Math.PI / 360.0);
            var d = zNear - zFar;
            return new Matrix4x4
            {
                m00 = cot / aspect, m11 = cot, m22 = (zFar + zNear) / d, m23 = 2f * zFar * zNear / d, m32 = -1f
            };
        }

        // General inverse by cofactors; a singular matrix gives the zero matrix.
        public Matrix4x4 inverse
        {
            get
            {
                var m = this;
                float s0 = m.m00 * m.m11 - m.m10 * m.m01, s1 = m.m00 * m.m12 - m.m10 * m.m02, s2 = m.m00 * m.m13 - m.m10 * m.m03;
                float s3 = m.m01 * m.m12 - m.m11 * m.m02, s4 = m.m01 * m.m13 - m.m11 * m.m03, s5 = m.m02 * m.m13 - m.m12 * m.m03;
                float c5 = m.m22 * m.m33 - m.m32 * m.m23, c4 = m.m21 * m.m33 - m.m31 * m.m23, c3 = m.m21 * m.m32 - m.m31 * m.m22;
                float c2 = m.m20 * m.m33 - m.m30 * m.m23, c1 = m.m20 * m.m32 - m.m30 * m.m22, c0 = m.m20 * m.m31 - m.m30 * m.m21;
                var det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
                if (det == 0f) return new Matrix4x4();
                var k = 1f / det;
                return new Matrix4x4
                {
                    m00 = (m.m11 * c5 - m.m12 * c4 + m.m13 * c3) * k,
                    m01 = (-m.m01 * c5 + m.m02 * c4 - m.m03 * c3) * k,
                    m02 = (m.m31 * s5 - m.m32 * s4 + m.m33 * s3) * k,
                    m03 = (-m.m21 * s5 + m.m22 * s4 - m.m23 * s3) * k,
                    m10 = (-m.m10 * c5 + m.m12 * c2 - m.m13 * c1) * k,
                    m11 = (m.m00 * c5 - m.m02 * c2 + m.m03 * c1) * k,
                    m12 = (-m.m30 * s5 + m.m32 * s2 - m.m33 * s1) * k,
                    m13 = (m.m20 * s5 - m.m22 * s2 + m.m23 * s1) * k,
                    m20 = (m.m10 * c4 - m.m11 * c2 + m.m13 * c0) * k,
                    m21 = (-m.m00 * c4 + m.m01 * c2 - m.m03 * c0) * k,
                    m22 = (m.m30 * s4 - m.m31 * s2 + m.m33 * s0) * k,
                    m23 = (-m.m20 * s4 + m.m21 * s2 - m.m23 * s0) * k,
                    m30 = (-m.m10 * c3 + m.m11 * c1 - m.m12 * c0) * k,
                    m31 = (m.m00 * c3 - m.m01 * c1 + m.m02 * c0) * k,
                    m32 = (-m.m30 * s3 + m.m31 * s1 - m.m32 * s0) * k,
                    m33 = (m.m20 * s3 - m.m21 * s1 + m.m22 * s0) * k,
                };
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (var i = 0; i < 4; i++)
            for (var j = 0; j < 4; j++)
                r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }

        // Full projective transform of a point (divides by w).
        public Vector3 MultiplyPoint(Vector3 p)
        {
            var w = 1f / (m30 * p.x + m31 * p.y + m32 * p.z + m33);
            return MultiplyPoint3x4(p) * w;
        }

        // Affine transform of a point (ignores the bottom row).
        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        // Direction transform (no translation).
        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        public static bool operator ==(Matrix4x4 a, Matrix4x4 b) =>
            a.GetColumn(0) == b.GetColumn(0) && a.GetColumn(1) == b.GetColumn(1) &&
            a.GetColumn(2) == b.GetColumn(2) && a.GetColumn(3) == b.GetColumn(3);
        public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !(a == b);

        public bool Equals(Matrix4x4 o) =>
            GetColumn(0).Equals(o.GetColumn(0)) && GetColumn(1).Equals(o.GetColumn(1)) &&
            GetColumn(2).Equals(o.GetColumn(2)) && GetColumn(3).Equals(o.GetColumn(3));
        public override bool Equals(object o) => o is Matrix4x4 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(GetColumn(0), GetColumn(1), GetColumn(2), GetColumn(3));
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture,
                "{0:F5}\t{1:F5}\t{2:F5}\t{3:F5}\n{4:F5}\t{5:F5}\t{6:F5}\t{7:F5}\n{8:F5}\t{9:F5}\t{10:F5}\t{11:F5}\n{12:F5}\t{13:F5}\t{14:F5}\t{15:F5}\n",
                m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
    }
}
