/*
 * A sprite asset with no stored data. Serialize writes only the entry-type byte, Deserialize
 * throws InvalidDataException when that byte differs, and there are no asset references to remap.
 */
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
	public class Sprite : Asset
	{
		public Sprite(ushort _uiId) : base(_uiId)
		{
		}

		public override void Serialize(BinaryWriter _writer)
		{
			_writer.Write((byte)ProjectEntryType.Sprite);
		}

		public new static Sprite Deserialize(ushort _uiId, BinaryReader _reader)
		{
			ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
			if (entryType != ProjectEntryType.Sprite)
			{
				throw new InvalidDataException();
			}

			Sprite sprite = new Sprite(_uiId);
			return sprite;
		}

		public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
		{
		}
	}
}
