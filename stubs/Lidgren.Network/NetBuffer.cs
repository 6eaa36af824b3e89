// Replaces Lidgren.Network, which no package registry serves: the message buffer.
// Byte-aligned values are encoded as BinaryWriter encodes them (little-endian, strings with a 7-bit length prefix and UTF-8),
// so a serializer taking `dynamic` writes the same bytes to a file and to a message; a bool takes one bit.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Lidgren.Network
{
	public class NetBuffer
	{
		byte[] mData;
		int miLengthBits;
		long mlPosition;

		public NetBuffer(int _iCapacity)
		{
			mData = new byte[Math.Max(_iCapacity, 16)];
		}

		internal NetBuffer(byte[] _data)
		{
			mData = _data;
			miLengthBits = _data.Length * 8;
		}

		internal byte[] Data { get { return mData; } }

		public int LengthBits { get { return miLengthBits; } }

		public int LengthBytes { get { return (miLengthBits + 7) >> 3; } }

		/// <summary>
		/// Read position in bits
		/// </summary>
		public long Position { get { return mlPosition; } set { mlPosition = value; } }

		public int PositionInBytes { get { return (int)(mlPosition >> 3); } }

		#region Writing

		internal void WriteBits(uint _uiValue, int _iBitCount)
		{
			int iNeededBytes = (miLengthBits + _iBitCount + 7) >> 3;
			if (iNeededBytes > mData.Length)
			{
				Array.Resize(ref mData, Math.Max(iNeededBytes, mData.Length * 2));
			}
			for (int i = 0; i < _iBitCount; i++, miLengthBits++)
			{
				int iMask = 1 << (miLengthBits & 7);
				if (((_uiValue >> i) & 1) != 0) mData[miLengthBits >> 3] |= (byte)iMask;
				else mData[miLengthBits >> 3] &= (byte)~iMask;
			}
		}

		public void Write(byte[] _source, int _iOffsetInBytes, int _iNumberOfBytes)
		{
			if ((miLengthBits & 7) != 0)
			{
				for (int i = 0; i < _iNumberOfBytes; i++) WriteBits(_source[_iOffsetInBytes + i], 8);
				return;
			}
			int iNeededBytes = (miLengthBits >> 3) + _iNumberOfBytes;
			if (iNeededBytes > mData.Length) Array.Resize(ref mData, Math.Max(iNeededBytes, mData.Length * 2));
			Array.Copy(_source, _iOffsetInBytes, mData, miLengthBits >> 3, _iNumberOfBytes);
			miLengthBits += _iNumberOfBytes * 8;
		}

		public void Write(byte[] _source) { Write(_source, 0, _source.Length); }
		public void Write(bool _bValue) { WriteBits(_bValue ? 1u : 0u, 1); }
		public void Write(byte _uiValue) { WriteBits(_uiValue, 8); }
		public void Write(ushort _uiValue) { Write(BitConverter.GetBytes(_uiValue)); }
		public void Write(uint _uiValue) { Write(BitConverter.GetBytes(_uiValue)); }
		public void Write(int _iValue) { Write(BitConverter.GetBytes(_iValue)); }
		public void Write(float _fValue) { Write(BitConverter.GetBytes(_fValue)); }
		public void Write(double _fValue) { Write(BitConverter.GetBytes(_fValue)); }

		/// <summary>
		/// A null string throws here, because BinaryWriter rejects null, whereas Lidgren writes a
		/// null string as an empty one.
		/// </summary>
		public void Write(string _strValue)
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
			{
				writer.Write(_strValue);
				writer.Flush();
				Write(stream.ToArray());
			}
		}

		public void Write(IPEndPoint _endPoint)
		{
			byte[] address = _endPoint.Address.GetAddressBytes();
			Write((byte)address.Length);
			Write(address);
			Write((ushort)_endPoint.Port);
		}

		/// <summary>
		/// Pads the buffer to the next byte boundary
		/// </summary>
		public void WritePadBits()
		{
			WriteBits(0, (8 - (miLengthBits & 7)) & 7);
		}

		#endregion

		#region Reading

		internal uint ReadBits(int _iBitCount)
		{
			if (mlPosition + _iBitCount > miLengthBits) throw new IndexOutOfRangeException("Reading past the end of the message");
			uint uiValue = 0;
			for (int i = 0; i < _iBitCount; i++, mlPosition++)
			{
				if ((mData[mlPosition >> 3] & (1 << (int)(mlPosition & 7))) != 0) uiValue |= 1u << i;
			}
			return uiValue;
		}

		public void ReadBits(byte[] _into, int _iOffset, int _iNumberOfBits)
		{
			if ((mlPosition & 7) == 0 && (_iNumberOfBits & 7) == 0)
			{
				if (mlPosition + _iNumberOfBits > miLengthBits) throw new IndexOutOfRangeException("Reading past the end of the message");
				Array.Copy(mData, (int)(mlPosition >> 3), _into, _iOffset, _iNumberOfBits >> 3);
				mlPosition += _iNumberOfBits;
				return;
			}
			for (int i = 0; i < _iNumberOfBits; i += 8)
			{
				_into[_iOffset + (i >> 3)] = (byte)ReadBits(Math.Min(8, _iNumberOfBits - i));
			}
		}

		public byte[] ReadBytes(int _iCount)
		{
			byte[] bytes = new byte[_iCount];
			ReadBits(bytes, 0, _iCount * 8);
			return bytes;
		}

		public bool ReadBoolean() { return ReadBits(1) != 0; }
		public byte ReadByte() { return (byte)ReadBits(8); }
		public ushort ReadUInt16() { return BitConverter.ToUInt16(ReadBytes(2), 0); }
		public uint ReadUInt32() { return BitConverter.ToUInt32(ReadBytes(4), 0); }
		public int ReadInt32() { return BitConverter.ToInt32(ReadBytes(4), 0); }
		public float ReadSingle() { return BitConverter.ToSingle(ReadBytes(4), 0); }
		public double ReadDouble() { return BitConverter.ToDouble(ReadBytes(8), 0); }

		public IPEndPoint ReadIPEndPoint()
		{
			byte[] address = ReadBytes(ReadByte());
			return new IPEndPoint(new IPAddress(address), ReadUInt16());
		}

		public string ReadString()
		{
			int iLength = 0;
			for (int iShift = 0; ; iShift += 7)
			{
				byte uiByte = ReadByte();
				iLength |= (uiByte & 0x7F) << iShift;
				if ((uiByte & 0x80) == 0) break;
			}
			return Encoding.UTF8.GetString(ReadBytes(iLength));
		}

		#endregion
	}

	public class NetOutgoingMessage : NetBuffer
	{
		internal NetOutgoingMessage(int _iCapacity) : base(_iCapacity) { }

		internal byte[] ToArray()
		{
			byte[] bytes = new byte[LengthBytes];
			Array.Copy(Data, bytes, bytes.Length);
			return bytes;
		}
	}

	public class NetIncomingMessage : NetBuffer
	{
		public NetIncomingMessageType MessageType { get; private set; }
		public NetConnection SenderConnection { get; private set; }

		internal NetIncomingMessage(NetIncomingMessageType _type, NetConnection _sender, byte[] _data) : base(_data)
		{
			MessageType = _type;
			SenderConnection = _sender;
		}
	}
}
