/*
 * Keeps a text asset's content and a state index, and writes them as a tagged, versioned binary
 * record. Deserialize checks the entry-type byte, refuses format versions newer than the one
 * written here, and then reads the fields in the same order that Serialize writes them.
 */
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
	public class Document : Asset
	{
		public const ushort CurrentFormatVersion = 1;

		public string Content;
		public int LatestStateIndex;

		public Document(ushort _uiId, bool _bNew) : base(_uiId)
		{
			if (_bNew)
			{
				// A new document's content starts as a three-character string whose last character
				// is the format version cast to a char; loaded documents take Content from the
				// stream instead.
				Content = "\0p" + ((char)CurrentFormatVersion);
			}
		}

		public override void Serialize(BinaryWriter _writer)
		{
			_writer.Write((byte)ProjectEntryType.Document);
			_writer.Write(CurrentFormatVersion);
			_writer.Write(LatestStateIndex);
			_writer.Write(Content);
		}

		public static Document Deserialize(ushort _uiId, BinaryReader _reader, bool _bKeepTransientState)
		{
			ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();

			if (entryType != ProjectEntryType.Document)
			{
				throw new InvalidDataException();
			}

			ushort uiFormatVersion = _reader.ReadUInt16();

			if (uiFormatVersion > CurrentFormatVersion)
			{
				throw new System.NotSupportedException();
			}

			Document document = new Document(_uiId, false);
			document.LatestStateIndex = _reader.ReadInt32();
			// The stored index is still read so the stream stays aligned for the string that
			// follows. It is then reset to 0 when the caller drops transient state.
			if (!_bKeepTransientState)
			{
				document.LatestStateIndex = 0;
			}
			document.Content = _reader.ReadString();

			return document;
		}

		public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
		{
		}
	}
}
