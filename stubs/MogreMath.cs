// Stand-in for the engine's math types (Mogre, the .NET binding of a 3D renderer, is not served
// by any registry): plain values that keep what they are given.

namespace Mogre
{
    public struct Vector2
    {
        public static readonly Vector2 ZERO = new Vector2(0f, 0f);
        public static readonly Vector2 UNIT_SCALE = new Vector2(1f, 1f);

        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator *(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }
    }

    public struct Vector4 : IEquatable<Vector4>
    {
        public static readonly Vector4 ZERO = new Vector4(0f, 0f, 0f, 0f);

        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float this[int index]
        {
            get { return index == 0 ? x : index == 1 ? y : index == 2 ? z : index == 3 ? w : throw new IndexOutOfRangeException(); }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    case 3: w = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public bool Equals(Vector4 other)
        {
            return x == other.x && y == other.y && z == other.z && w == other.w;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector4 && Equals((Vector4)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z, w);
        }

        public static bool operator ==(Vector4 a, Vector4 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Vector4 a, Vector4 b)
        {
            return !a.Equals(b);
        }
    }

    /// <summary>
    /// A 4x4 matrix, given row by row.
    /// </summary>
    public class Matrix4
    {
        public static readonly Matrix4 IDENTITY = new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        private readonly float[] values;

        public Matrix4(float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13,
            float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
        {
            values = new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
        }

        /// <summary>
        /// Only reads are offered, and entries are set only by the constructor; the engine's matrix
        /// also lets entries be written by index.
        /// </summary>
        public float this[int row, int col]
        {
            get { return values[row * 4 + col]; }
        }
    }

    public struct ColourValue
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public ColourValue(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}
