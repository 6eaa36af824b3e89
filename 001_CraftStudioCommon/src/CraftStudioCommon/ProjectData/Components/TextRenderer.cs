/*
 * Draws a text string with a font id, an alignment and an opacity. The component clones itself
 * field by field and writes those fields to a binary stream in a fixed order; Deserialize reads
 * them back, taking the alignment byte only from format version 12. The font id is remapped when
 * entry ids change. ApplyMessage sets one field per network message and wraps failed reads in
 * GameObjectComponentInvalidMessageException.
 */
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon.ProjectData;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components
{
    public class TextRenderer : Component
    {
        public enum MessageType
        {
            SetFontId,
            SetText,
            SetAlignment,
            SetOpacity
        };

        /// <summary>
        /// These defaults apply to new components and to any field that an older stream omits, such
        /// as Alignment before version 12.
        /// </summary>
        public ushort FontId = Font.NullEntryId;
        public string Text = "Text";
        public TextAlignment Alignment = TextAlignment.Center;
        public float Opacity = 1f;

        public override Component Clone()
        {
            TextRenderer clone = new TextRenderer();
            clone.FontId = FontId;
            clone.Text = Text;
            clone.Alignment = Alignment;
            clone.Opacity = Opacity;
            return clone;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            // Layout: type byte, font id, text, alignment byte, opacity float. Deserialize starts
            // after the type byte.
            _writer.Write((byte)GameObjectComponentType.TextRenderer);
            _writer.Write(FontId);
            _writer.Write(Text);
            _writer.Write((byte)Alignment);
            _writer.Write(Opacity);
        }

        public static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            TextRenderer textRenderer = new TextRenderer();
            textRenderer.FontId = _reader.ReadUInt16();
            textRenderer.Text = _reader.ReadString();
            // Streams before version 12 have no alignment byte, and reading one anyway would shift
            // the opacity read by a byte.
            if (_uiFormatVersion >= 12)
            {
                textRenderer.Alignment = (TextAlignment)_reader.ReadByte();
            }
            textRenderer.Opacity = _reader.ReadSingle();
            return textRenderer;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // A font id that is missing from the mapping is reset to Project.NullEntryId, after
            // TryGetValue has written 0 into it.
            if( !_aEntryMapping.TryGetValue(FontId, out FontId) )
            {
                FontId = Project.NullEntryId;
            }
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType eMessageType;
            try
            {
                // Any byte casts without error; values outside the enum fall through to the
                // default case.
                eMessageType = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer message");
            }

            switch (eMessageType)
            {
                case MessageType.SetFontId:
                    {
                        try
                        {
                            FontId = _msg.ReadUInt16();
                        }
                        catch
                        {
                            throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer SetFontId message");
                        }
                    }
                    break;

                case MessageType.SetText:
                    {
                        try
                        {
                            Text = _msg.ReadString();
                        }
                        catch
                        {
                            throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer SetText message");
                        }
                    }
                    break;

                case MessageType.SetAlignment:
                    {
                        try
                        {
                            // The byte is cast without checking that it names a defined
                            // TextAlignment value.
                            Alignment = (TextAlignment)_msg.ReadByte();
                        }
                        catch
                        {
                            throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer SetAlignment message");
                        }
                    }
                    break;

                case MessageType.SetOpacity:
                    {
                        try
                        {
                            // The value is stored as received, without clamping.
                            Opacity = _msg.ReadSingle();
                        }
                        catch
                        {
                            throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer SetOpacity message");
                        }
                    }
                    break;

                default:
                    throw new GameObjectComponentInvalidMessageException("Invalid TextRenderer message type");
            }
        }
    }
}
