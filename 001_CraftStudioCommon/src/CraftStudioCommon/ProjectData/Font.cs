/*
 * Describes a bitmap font asset made of a character grid size, a list of Unicode code point ranges
 * and a texture. Each character in those ranges has a pair of offsets. Serialize and Deserialize
 * share a versioned layout that ends with the texture's own data. GetCharacterInfoAtIndex numbers
 * the characters of all ranges in one flat sequence, in list order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// This class represents a Font asset.
    /// </summary>
    public class Font : Asset, ITextureAsset
    {
        #region Constants

        public const UInt16 CurrentFormatVersion = 3;

        public const UInt16 DefaultTextureWidth = 256;
        public const UInt16 DefaultTextureHeight = 256;

        #endregion

        #region Variables

        public UInt16 BaseCharacterWidth = 16;
        public UInt16 BaseCharacterHeight = 16;

        public Texture Texture { get; set; }

        public List<CharacterRange> CharacterRanges = new List<CharacterRange>();

        #endregion

        #region Lifetime Functions

        /// <summary>
        /// Only a new font gets a default white 256×256 texture and the printable ASCII range
        /// 0x20–0x7f. A font built for loading starts empty and is filled by Deserialize.
        /// </summary>
        public Font(UInt16 _uiId, Boolean _bNew)
            : base(_uiId)
        {
            if (_bNew)
            {
                Texture = new Texture(Font.DefaultTextureWidth, Font.DefaultTextureHeight);

                CharacterRanges.Add(new CharacterRange(0x20, 0x7f));
            }
        }

        #endregion

        #region Class Function Overrides

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((Byte)ProjectEntryType.Font);
            _writer.Write(Font.CurrentFormatVersion);

            _writer.Write(BaseCharacterWidth);
            _writer.Write(BaseCharacterHeight);

            // Each range is written as its start and end followed by one offset pair per
            // character. The reader rebuilds the pair count from start and end, so no count is
            // written.
            _writer.Write((UInt16)CharacterRanges.Count);
            foreach (CharacterRange characterRange in CharacterRanges)
            {
                _writer.Write(characterRange.StartCharacter);
                _writer.Write(characterRange.EndCharacter);

                foreach (CharacterInfo characterInfo in characterRange.CharacterInfos)
                {
                    _writer.Write(characterInfo.StartOffset);
                    _writer.Write(characterInfo.EndOffset);
                }
            }

            Texture.Serialize(_writer);
        }

        public static Font Deserialize(UInt16 _uiId, BinaryReader _reader)
        {
            // Type
            ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
            if (entryType != ProjectEntryType.Font)
            {
                throw new InvalidDataException();
            }

            Font newFont = new Font(_uiId, false);

            // Version
            UInt16 uiVersion = _reader.ReadUInt16();
            // Data from a newer format is refused; older versions are read with fallbacks below.
            if (uiVersion > Font.CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }

            newFont.BaseCharacterWidth = _reader.ReadUInt16();
            newFont.BaseCharacterHeight = _reader.ReadUInt16();

            // Version 1 stores no ranges, so it gets the same default ASCII range that a new font
            // has. Version 2 stores ranges but no offsets, so every offset stays 0.
            if (uiVersion >= 2)
            {
                UInt16 uiCharacterRangeCount = _reader.ReadUInt16();
                for (UInt16 ui = 0; ui < uiCharacterRangeCount; ui++)
                {
                    CharacterRange characterRange = new CharacterRange(_reader.ReadUInt32(), _reader.ReadUInt32());
                    newFont.CharacterRanges.Add(characterRange);

                    if (uiVersion >= 3)
                    {
                        foreach (CharacterInfo characterInfo in characterRange.CharacterInfos)
                        {
                            characterInfo.StartOffset = _reader.ReadUInt16();
                            characterInfo.EndOffset = _reader.ReadUInt16();
                        }
                    }
                }
            }
            else
            {
                newFont.CharacterRanges.Add(new CharacterRange(0x20, 0x7f));
            }

            newFont.Texture = Texture.Deserialize(_reader);

            return newFont;
        }

        public override void UpdateAssetReferences(Dictionary<UInt16, UInt16> _aEntryMapping)
        {
        }

        #endregion

        /// <summary>
        /// Walks the ranges, keeping a running count of the characters already passed. For example,
        /// with ranges 0x20–0x7f (96 characters) and 0xa0–0xff, index 100 is past the first 96 and
        /// returns entry 4 of the second range, which is character 0xa4. An index past the last
        /// character gives null.
        /// </summary>
        public CharacterInfo GetCharacterInfoAtIndex(UInt32 _uiIndex)
        {
            UInt32 uiStartIndex = 0;
            foreach (CharacterRange characterRange in CharacterRanges)
            {
                if (_uiIndex < uiStartIndex + characterRange.CharacterInfos.Length)
                {
                    return characterRange.CharacterInfos[_uiIndex - uiStartIndex];
                }
                uiStartIndex += (UInt32)characterRange.CharacterInfos.Length;
            }

            return null;
        }

        public class CharacterRange
        {
            public UInt32 StartCharacter { get; private set; }
            public UInt32 EndCharacter { get; private set; }

            public CharacterInfo[] CharacterInfos { get; private set; }

            /// <summary>
            /// Allocates one CharacterInfo per code point, both ends included. For example,
            /// 0x20–0x7f gives 0x7f − 0x20 + 1 = 96 entries, all with zero offsets.
            /// </summary>
            public CharacterRange(UInt32 _uiStartCharacter, UInt32 _uiEndCharacter)
            {
                StartCharacter = _uiStartCharacter;
                EndCharacter = _uiEndCharacter;

                CharacterInfos = new CharacterInfo[EndCharacter - StartCharacter + 1];
                for (int iCounter = 0; iCounter < CharacterInfos.Length; iCounter++)
                {
                    CharacterInfos[iCounter] = new CharacterInfo();
                }
            }
        }

        public class CharacterInfo
        {
            public UInt16 StartOffset;
            public UInt16 EndOffset;
        }
    }
}
