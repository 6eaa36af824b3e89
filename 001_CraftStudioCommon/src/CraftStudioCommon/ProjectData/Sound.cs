/*
 * A sound asset that holds its audio as an opaque byte array. It writes a type byte, a format
 * version, a length and the bytes, and reading checks the type and refuses versions newer than it
 * knows.
 */
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
	public class Sound : Asset
	{
		/// <summary>
		/// Readers accept this version and any lower one.
		/// </summary>
		public const ushort CurrentFormatVersion = 1;

		public byte[] RawData { get; private set; }

		public Sound(ushort _uiId, bool _bNew) : base(_uiId)
		{
			if (_bNew)
			{
				// A new sound starts empty; the loading path leaves RawData unset until
				// Deserialize fills it.
				RawData = new byte[0];
			}
		}

		public void ReplaceRawData(byte[] _rawData)
		{
			// Stores the given array itself, so later changes to it by the caller show up here.
			RawData = _rawData;
		}

		public override void Serialize(BinaryWriter _writer)
		{
			_writer.Write((byte)ProjectEntryType.Sound);
			_writer.Write(CurrentFormatVersion);
			// The Int32 length prefix lets Deserialize know how many bytes to read.
			_writer.Write(RawData.Length);
			_writer.Write(RawData);
		}

		public static Sound Deserialize(ushort _uiId, BinaryReader _reader)
		{
			ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();

			if (entryType != ProjectEntryType.Sound)
			{
				// The first byte must be the Sound entry type written by Serialize.
				throw new InvalidDataException();
			}

			ushort uiFormatVersion = _reader.ReadUInt16();

			// Newer versions are rejected; older ones are read with the same layout.
			if (uiFormatVersion > CurrentFormatVersion)
			{
				throw new System.NotSupportedException();
			}

			Sound sound = new Sound(_uiId, false);
			// BinaryReader.ReadBytes returns fewer bytes than asked when the stream ends early, so
			// a truncated file gives shorter data instead of an error.
			sound.RawData = _reader.ReadBytes(_reader.ReadInt32());

			return sound;
		}

		public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
		{
		}
	}
}
