/*
 * An integer 3D vector used as a value type: it holds three mutable int components and offers
 * componentwise arithmetic, value equality and conversion to the XNA float Vector3. Equals, the
 * operators and GetHashCode all compare or combine X, Y and Z, so equal vectors hash alike and
 * work as dictionary keys.
 */
using System;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon
{
    public struct IntVector3 : IEquatable<IntVector3>
    {
        /// <summary>
        /// Shared all-zero vector; as a readonly struct field, callers get copies and cannot change
        /// it through this field.
        /// </summary>
        public static readonly IntVector3 Zero = new IntVector3(0);

        public int X;
        public int Y;
        public int Z;

        public IntVector3(int _iX, int _iY, int _iZ)
        {
            X = _iX;
            Y = _iY;
            Z = _iZ;
        }

        /// <summary>
        /// Fills all three components with one value, e.g. new IntVector3(5) is (5, 5, 5).
        /// </summary>
        public IntVector3(int _iValue) : this(_iValue, _iValue, _iValue)
        {
        }

        public Vector3 ToVector3()
        {
            // Each int becomes a float, so values beyond 2^24 in magnitude can lose precision.
            return new Vector3(X, Y, Z);
        }

        public static IntVector3 operator +(IntVector3 _a, IntVector3 _b)
        {
            // Componentwise; in the default unchecked context an overflowing component wraps
            // instead of throwing.
            return new IntVector3(_a.X + _b.X, _a.Y + _b.Y, _a.Z + _b.Z);
        }

        public static IntVector3 operator -(IntVector3 _a, IntVector3 _b)
        {
            return new IntVector3(_a.X - _b.X, _a.Y - _b.Y, _a.Z - _b.Z);
        }

        public static IntVector3 operator *(IntVector3 _a, IntVector3 _b)
        {
            // Componentwise product, not a dot or cross product: (1, 2, 3) * (4, 5, 6) is (4, 10,
            // 18).
            return new IntVector3(_a.X * _b.X, _a.Y * _b.Y, _a.Z * _b.Z);
        }

        public static bool operator ==(IntVector3 _a, IntVector3 _b)
        {
            return _a.X == _b.X && _a.Y == _b.Y && _a.Z == _b.Z;
        }

        public static bool operator !=(IntVector3 _a, IntVector3 _b)
        {
            return !(_a == _b);
        }

        public bool Equals(IntVector3 _other)
        {
            return this == _other;
        }

        public override bool Equals(object _obj)
        {
            // Boxed values of any other type, and null, compare unequal.
            return _obj is IntVector3 && this == (IntVector3)_obj;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y, Z);
        }
    }
}
