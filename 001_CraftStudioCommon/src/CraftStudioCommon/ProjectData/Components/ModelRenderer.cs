/*
 * Component that tells a game object which model and which model animation to show, each as a
 * ushort asset id where UInt16.MaxValue means none. It writes a type byte and both ids to a binary
 * stream and reads the ids back, remaps the ids when asset ids change, and applies network
 * messages that set one id at a time. Any malformed or unknown network message ends in
 * GameObjectComponentInvalidMessageException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components
{
    public class ModelRenderer : Component
    {
        /// <summary>
        /// Values of the first byte of a network message to ApplyMessage.
        /// </summary>
        public enum MessageType : int
        {
            SetModelId = 0,
            SetAnimationId = 1
        }

        /// <summary>
        /// UInt16.MaxValue is the "no model" value; it is also the fallback in
        /// UpdateAssetReferences.
        /// </summary>
        public ushort ModelId = UInt16.MaxValue;
        public ushort AnimationId = UInt16.MaxValue;

        public override Component Clone()
        {
            return new ModelRenderer() { ModelId = this.ModelId, AnimationId = this.AnimationId };
        }

        public override void Serialize(BinaryWriter _writer)
        {
            // The type byte comes first so a reader can choose which component to build before the
            // ids.
            _writer.Write((byte)GameObjectComponentType.ModelRenderer);

            _writer.Write(this.ModelId);
            _writer.Write(this.AnimationId);
        }

        /// <summary>
        /// Reads only the two ids, not the type byte Serialize writes, so the reader must already
        /// stand after that byte.
        /// </summary>
        public static new Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            ModelRenderer component = new ModelRenderer();

            component.ModelId = _reader.ReadUInt16();
            component.AnimationId = _reader.ReadUInt16();

            return component;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // On a miss TryGetValue writes 0 into the out field, so the id is reset to
            // UInt16.MaxValue rather than left pointing at asset 0.
            if (!_aEntryMapping.TryGetValue(this.ModelId, out this.ModelId))
                this.ModelId = UInt16.MaxValue;
            if (!_aEntryMapping.TryGetValue(this.AnimationId, out this.AnimationId))
                this.AnimationId = UInt16.MaxValue;
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType messageType;

            try
            {
                // Any byte is cast without a range check here; values outside MessageType reach
                // the default case below.
                messageType = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException("Invalid ModelRenderer message");
            }

            switch (messageType)
            {
                case MessageType.SetModelId:
                    try
                    {
                        // Each failed read is rethrown with a message naming the message type, so
                        // the caller sees one exception type for every bad input.
                        this.ModelId = _msg.ReadUInt16();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid ModelRenderer SetModelId message");
                    }
                    break;

                case MessageType.SetAnimationId:
                    try
                    {
                        this.AnimationId = _msg.ReadUInt16();
                    }
                    catch
                    {
                        throw new GameObjectComponentInvalidMessageException("Invalid ModelRenderer SetAnimationId message");
                    }
                    break;

                default:
                    throw new GameObjectComponentInvalidMessageException("Invalid ModelRenderer message type");
            }
        }
    }
}
