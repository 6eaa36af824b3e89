// Replaces Lidgren.Network.Xna, which no package registry serves: XNA types written to and read from a message.
using System;
using Microsoft.Xna.Framework;

namespace Lidgren.Network.Xna
{
	public static class XNAExtensions
	{
		public static void Write(this NetBuffer _message, Vector3 _vector)
		{
			_message.Write(_vector.X);
			_message.Write(_vector.Y);
			_message.Write(_vector.Z);
		}

		public static Vector3 ReadVector3(this NetBuffer _message)
		{
			return new Vector3(_message.ReadSingle(), _message.ReadSingle(), _message.ReadSingle());
		}

		public static void Write(this NetBuffer _message, Point _point)
		{
			_message.Write(_point.X);
			_message.Write(_point.Y);
		}

		public static Point ReadPoint(this NetBuffer _message)
		{
			return new Point(_message.ReadInt32(), _message.ReadInt32());
		}

		public static Vector2 ReadVector2(this NetBuffer _message)
		{
			return new Vector2(_message.ReadSingle(), _message.ReadSingle());
		}

		/// <summary>
		/// Writes a unit quaternion with each of its X, Y, Z and W in [-1, 1] on _iBitsPerElement bits
		/// </summary>
		public static void WriteRotation(this NetBuffer _message, Quaternion _quaternion, int _iBitsPerElement)
		{
			uint uiMax = (1u << _iBitsPerElement) - 1;
			foreach (float fValue in new float[] { _quaternion.X, _quaternion.Y, _quaternion.Z, _quaternion.W })
			{
				_message.WriteBits((uint)Math.Round((MathHelper.Clamp(fValue, -1f, 1f) + 1f) * 0.5f * uiMax), _iBitsPerElement);
			}
		}
	}
}
