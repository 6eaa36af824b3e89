/*
 * Binary write and read extension methods for XNA Vector2, Vector3, Vector4, Quaternion and Point,
 * and for IntVector3. They target BinaryWriter and BinaryReader, plus Lidgren's NetBuffer for
 * quaternions and IntVector3. Each value goes out as a fixed sequence of components, and each Read
 * must consume them in the same order as its Write, or every later field in the stream shifts.
 * Quaternion and Vector4 put W first; the other types go X, Y, then Z.
 */
using Microsoft.Xna.Framework;
using System.IO;
using Lidgren.Network;

namespace CraftStudioCommon.Serialization
{
    public static class XNAExtensions
    {
        public static void Write(this BinaryWriter _writer, Vector2 _vector)
        {
            _writer.Write(_vector.X);
            _writer.Write(_vector.Y);
        }

        public static Vector2 ReadVector2(this BinaryReader _reader)
        {
            // v starts unassigned, and C# allows returning it only because every field is assigned
            // first; the reads take X, then Y, four bytes each, as Write produced them.
            Vector2 v;

            v.X = _reader.ReadSingle();
            v.Y = _reader.ReadSingle();

            return v;
        }

        public static void Write(this BinaryWriter _writer, Vector3 _vector)
        {
            _writer.Write(_vector.X);
            _writer.Write(_vector.Y);
            _writer.Write(_vector.Z);
        }

        public static Vector3 ReadVector3(this BinaryReader _reader)
        {
            Vector3 v;

            v.X = _reader.ReadSingle();
            v.Y = _reader.ReadSingle();
            v.Z = _reader.ReadSingle();

            return v;
        }

        public static void Write(this BinaryWriter _writer, Quaternion _quat)
        {
            // W leads, so a reader expecting X, Y, Z, W would get scrambled components;
            // ReadQuaternion mirrors this order.
            _writer.Write(_quat.W);
            _writer.Write(_quat.X);
            _writer.Write(_quat.Y);
            _writer.Write(_quat.Z);
        }

        public static Quaternion ReadQuaternion(this BinaryReader _reader)
        {
            Quaternion q;

            q.W = _reader.ReadSingle();
            q.X = _reader.ReadSingle();
            q.Y = _reader.ReadSingle();
            q.Z = _reader.ReadSingle();

            return q;
        }
        
        /// <summary>
        /// The NetBuffer form uses the same W-first order, so the file and network encodings agree
        /// on component order.
        /// </summary>
        public static void Write(this NetBuffer _writer, Quaternion _quat)
        {
            _writer.Write(_quat.W);
            _writer.Write(_quat.X);
            _writer.Write(_quat.Y);
            _writer.Write(_quat.Z);
        }

        public static Quaternion ReadQuaternion( this NetBuffer _reader )
        {
            Quaternion q;

            q.W = _reader.ReadSingle();
            q.X = _reader.ReadSingle();
            q.Y = _reader.ReadSingle();
            q.Z = _reader.ReadSingle();

            return q;
        }

        public static void Write(this BinaryWriter _writer, Vector4 _vec)
        {
            _writer.Write(_vec.W);
            _writer.Write(_vec.X);
            _writer.Write(_vec.Y);
            _writer.Write(_vec.Z);
        }

        public static Vector4 ReadVector4(this BinaryReader _reader)
        {
            Vector4 v;

            v.W = _reader.ReadSingle();
            v.X = _reader.ReadSingle();
            v.Y = _reader.ReadSingle();
            v.Z = _reader.ReadSingle();

            return v;
        }

        public static void Write(this BinaryWriter _writer, Point _point)
        {
            // Point components are ints, so each goes through Write(int) as four bytes, matching
            // the ReadInt32 calls in ReadPoint.
            _writer.Write(_point.X);
            _writer.Write(_point.Y);
        }

        public static Point ReadPoint(this BinaryReader _reader)
        {
            Point p;

            p.X = _reader.ReadInt32();
            p.Y = _reader.ReadInt32();

            return p;
        }

        /// <summary>
        /// Each component uses whichever Write overload matches its type, while ReadIntVector3
        /// reads Int32, so the two formats agree only while the components are int.
        /// </summary>
        public static void Write(this BinaryWriter _writer, IntVector3 _intVector)
        {
            _writer.Write(_intVector.X);
            _writer.Write(_intVector.Y);
            _writer.Write(_intVector.Z);
        }

        public static IntVector3 ReadIntVector3(this BinaryReader _reader)
        {
            // C# evaluates arguments left to right, so the three reads fill X, Y and Z in stream
            // order.
            return new IntVector3(_reader.ReadInt32(), _reader.ReadInt32(), _reader.ReadInt32());
        }

        public static void Write(this NetBuffer _writer, IntVector3 _intVector)
        {
            _writer.Write(_intVector.X);
            _writer.Write(_intVector.Y);
            _writer.Write(_intVector.Z);
        }

        public static IntVector3 ReadIntVector3(this NetBuffer _reader)
        {
            return new IntVector3(_reader.ReadInt32(), _reader.ReadInt32(), _reader.ReadInt32());
        }
    }
}
