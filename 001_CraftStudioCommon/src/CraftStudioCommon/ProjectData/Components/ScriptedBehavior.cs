/*
 * Binds a game object to a script by id and keeps per-property values (boolean, number, string)
 * keyed by script property id. The component round-trips through a binary stream, with Deserialize
 * skipping fields that older format versions lack. UpdateAssetReferences remaps the script id when
 * entry ids change. ApplyMessage edits it from network messages: it reads one type byte and then
 * that message's payload, and turns any read failure into
 * GameObjectComponentInvalidMessageException. Setting the script id drops every stored property
 * value.
 */
using System.Collections.Generic;
using System.IO;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components
{
    public class ScriptedBehavior : Component
    {
        public enum MessageType
        {
            SetScriptId,
            SetRevisionId,
            AddScriptPropertyReference,
            RemoveScriptPropertyReference,
            SetScriptPropertyReferenceValue
        };

        /// <summary>
        /// A new component refers to no script until SetScriptId or Deserialize sets one.
        /// </summary>
        public ushort ScriptId = Script.NullEntryId;

        public Dictionary<ushort, ScriptPropertyValue> ScriptPropertyValuesById { get; private set; }

        public ScriptedBehavior()
        {
            ScriptPropertyValuesById = new Dictionary<ushort, ScriptPropertyValue>();
        }

        /// <summary>
        /// Each value is copied through its own Clone rather than by sharing the stored
        /// ScriptPropertyValue objects.
        /// </summary>
        public override Component Clone()
        {
            var clone = new ScriptedBehavior();
            clone.ScriptId = ScriptId;
            foreach (var keyValuePair in ScriptPropertyValuesById)
            {
                clone.ScriptPropertyValuesById[keyValuePair.Key] = keyValuePair.Value.Clone();
            }
            return clone;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            // The type byte comes first, and Deserialize below starts reading after it.
            _writer.Write((byte)GameObjectComponentType.ScriptedBehavior);
            _writer.Write(ScriptId);
            // This second ushort is always Script.NullEntryId; it fills the slot that Deserialize
            // reads and discards.
            _writer.Write(Script.NullEntryId);

            _writer.Write((ushort)ScriptPropertyValuesById.Count);
            // All three fields are written for every property whatever its type, so each record is
            // id, bool, double, string in the order the read loop expects.
            foreach (var keyValuePair in ScriptPropertyValuesById)
            {
                _writer.Write(keyValuePair.Key);
                _writer.Write(keyValuePair.Value.BooleanValue);
                _writer.Write(keyValuePair.Value.NumberValue);
                _writer.Write(keyValuePair.Value.StringValue);
            }
        }

        public static Component Deserialize( BinaryReader _reader, ushort _uiFormatVersion)
        {
            ScriptedBehavior scriptedBehavior = new ScriptedBehavior();
            // Streams before version 5 carry no script id, which then stays NullEntryId, and
            // streams before version 11 carry no property values.
            if (_uiFormatVersion >= 5)
            {
                scriptedBehavior.ScriptId = _reader.ReadUInt16();
                _reader.ReadUInt16();
            }
            if (_uiFormatVersion >= 11)
            {
                ushort uiScriptPropertyCount = _reader.ReadUInt16();
                for (int i = 0; i < uiScriptPropertyCount; i++)
                {
                    var valueByScriptPropertyId = _reader.ReadUInt16();
                    var booleanValue = _reader.ReadBoolean();
                    var numberValue = _reader.ReadDouble();
                    var stringValue = _reader.ReadString();
                    // Add throws ArgumentException if the stream repeats a property id.
                    scriptedBehavior.ScriptPropertyValuesById.Add(valueByScriptPropertyId, new ScriptPropertyValue());
                    scriptedBehavior.ScriptPropertyValuesById[valueByScriptPropertyId].BooleanValue = booleanValue;
                    scriptedBehavior.ScriptPropertyValuesById[valueByScriptPropertyId].NumberValue = numberValue;
                    scriptedBehavior.ScriptPropertyValuesById[valueByScriptPropertyId].StringValue = stringValue;
                }
            }
            return scriptedBehavior;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
            // TryGetValue writes straight into ScriptId and sets it to 0 on a miss, so it must
            // then be reset. For example, with mapping {4→9}, a ScriptId of 4 becomes 9, and a
            // ScriptId of 7 becomes NullEntryId.
            if( !_aEntryMapping.TryGetValue(ScriptId, out ScriptId) )
            {
                ScriptId = Script.NullEntryId;
            }
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType eMessageType;
            try
            {
                // The cast does not check the range, so an unknown byte reaches the default case;
                // the catch only covers a failed read, such as an exhausted buffer.
                eMessageType = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior message");
            }

            switch (eMessageType)
            {
                case MessageType.SetScriptId:
                    {
                        ushort uiNewScriptId;
                        try
                        {
                            uiNewScriptId = _msg.ReadUInt16();

                            ScriptId = uiNewScriptId;
                            // Every stored property value is discarded, even when the new id
                            // equals the current one.
                            ScriptPropertyValuesById.Clear();
                        }
                        catch
                        {
                            throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior SetScriptId message");
                        }
                    }
                    break;

                case MessageType.AddScriptPropertyReference:
                    {
                        ushort uiScriptPropertyId;
                        ScriptProperty.ScriptPropertyType scriptPropertyType;
                        ScriptPropertyValue value;
                        try
                        {
                            uiScriptPropertyId = _msg.ReadUInt16();
                            scriptPropertyType = (ScriptProperty.ScriptPropertyType)_msg.ReadByte();

                            value = new ScriptPropertyValue();
                            // The value is stored before its payload is read, so an existing entry
                            // with this id is replaced. A failed payload read leaves a default
                            // value in place before the exception is thrown, and an unknown
                            // property type reads no payload at all.
                            ScriptPropertyValuesById[uiScriptPropertyId] = value;

                            switch (scriptPropertyType)
                            {
                                case ScriptProperty.ScriptPropertyType.Boolean:
                                    value.BooleanValue = _msg.ReadBoolean();
                                    break;

                                case ScriptProperty.ScriptPropertyType.Number:
                                    value.NumberValue = _msg.ReadDouble();
                                    break;

                                case ScriptProperty.ScriptPropertyType.String:
                                    value.StringValue = _msg.ReadString();
                                    break;
                            }
                        }
                        catch
                        {
                            throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior AddScriptPropertyReference message");
                        }
                    }
                    break;

                case MessageType.RemoveScriptPropertyReference:
                    {
                        ushort uiScriptPropertyId;

                        try
                        {
                            uiScriptPropertyId = _msg.ReadUInt16();
                            // Removing an id that is not present does nothing.
                            ScriptPropertyValuesById.Remove(uiScriptPropertyId);
                        }
                        catch
                        {
                            throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior RemoveScriptPropertyReference message");
                        }
                    }
                    break;

                case MessageType.SetScriptPropertyReferenceValue:
                    {
                        ushort uiScriptPropertyId;
                        ScriptProperty.ScriptPropertyType scriptPropertyType;
                        ScriptPropertyValue value;

                        try
                        {
                            uiScriptPropertyId = _msg.ReadUInt16();
                            scriptPropertyType = (ScriptProperty.ScriptPropertyType)_msg.ReadByte();

                            // For an unknown property id the payload is left unread and the
                            // message has no effect.
                            if (ScriptPropertyValuesById.TryGetValue(uiScriptPropertyId, out value))
                            {
                                switch (scriptPropertyType)
                                {
                                    case ScriptProperty.ScriptPropertyType.Boolean:
                                        value.BooleanValue = _msg.ReadBoolean();
                                        break;

                                    case ScriptProperty.ScriptPropertyType.Number:
                                        value.NumberValue = _msg.ReadDouble();
                                        break;

                                    case ScriptProperty.ScriptPropertyType.String:
                                        value.StringValue = _msg.ReadString();
                                        break;
                                }
                            }

                        }
                        catch
                        {
                            throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior RemoveScriptPropertyReference message");
                        }
                    }
                    break;

                default:
                    // SetRevisionId has no case of its own, so it also ends up here and throws.
                    throw new GameObjectComponentInvalidMessageException("Invalid ScriptedBehavior message type");
            }
        }
    }
}
