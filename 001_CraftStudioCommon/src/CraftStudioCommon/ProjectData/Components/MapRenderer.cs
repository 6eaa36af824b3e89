/*
 * Holds a map renderer's map id and opacity and carries them through binary storage, network
 * messages and copies. Serialize writes the tag byte 3, then the map id, a fixed 65535 in the
 * revision slot and the opacity, 9 bytes in all. Deserialize reads the same layout, starting at
 * the map id. UpdateAssetReferences remaps the id through a dictionary, and ApplyMessage changes
 * one field per message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components
{
    public class MapRenderer : Component
    {
        public enum MessageType : int
        {
            SetMapId = 0,
            SetRevisionId = 1,
            SetOpacity = 2
        }

        /// <summary>
        /// 65535 is the no-map value that UpdateAssetReferences falls back to.
        /// </summary>
        public ushort MapId = UInt16.MaxValue;
        public float Opacity = 1.0f;

        public override Component Clone()
        {
            return new MapRenderer() { MapId = this.MapId, Opacity = this.Opacity };
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)GameObjectComponentType.MapRenderer);

            _writer.Write(this.MapId);
            _writer.Write(UInt16.MaxValue);     // Revision id

            _writer.Write(this.Opacity);
        }

        /// <summary>
        /// The revision ushort is read and discarded. Data below format version 10 has no opacity
        /// field, so Opacity stays at 1.0.
        /// </summary>
        public static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            MapRenderer component = new MapRenderer();

            component.MapId = _reader.ReadUInt16();
            _reader.ReadUInt16();

            if (_uiFormatVersion >= 10)
            {
                component.Opacity = _reader.ReadSingle();
            }

            return component;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // On a miss, TryGetValue writes 0 into MapId, so the fallback puts back 65535. With
            // the mapping {5→12}, an id of 5 becomes 12 and an id of 7 becomes 65535.
            if (!_aEntryMapping.TryGetValue(this.MapId, out this.MapId))
                this.MapId = UInt16.MaxValue;
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType messageType;

            try
            {
                // Any exception from reading, here or in the payload reads below, is replaced by
                // GameObjectComponentInvalidMessageException.
                messageType = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException("Invalid MapRenderer message");
            }

            switch (messageType)
            {
                case MessageType.SetMapId:
                    try
                    {
                        this.MapId = _msg.ReadUInt16();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid MapRenderer SetMapId message");
                    }
                    break;

                case MessageType.SetOpacity:
                    try
                    {
                        this.Opacity = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid MapRenderer SetOpacity message");
                    }
                    break;

                // Any type byte other than 0 or 2 lands here and throws.
                default:
                    throw new GameObjectComponentInvalidMessageException("Invalid MapRenderer message type");
            }
        }
    }
}
