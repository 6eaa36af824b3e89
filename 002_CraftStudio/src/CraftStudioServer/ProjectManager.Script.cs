/*
 * Handles collaborative editing of script assets on the server. Incoming client messages are
 * checked for permission, parsed field by field, and sent to a handler per action. Each handler
 * changes the shared script state, then broadcasts the change to every connection subscribed to
 * that asset in maAssetChannels, and marks the project entry for saving to disk. Text edits go
 * through the asset's OTInstance from mOTInstances, so concurrent edits and caret positions from
 * different members are rebased before they are applied and rebroadcast. Node-creating requests
 * get a ticket reply sent only to the requesting connection.
 */
using System;
using System.Collections.Generic;
using CraftStudioCommon;
using Lidgren.Network;
using Lidgren.Network.Xna;
using CraftStudioCommon.ProjectData;
using static CraftStudioCommon.Network;
using CraftStudioMasterCommon;
using Ionic.Zip;
using NuclearOT;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CraftStudioServer {
    partial class ProjectManager {
        /// <summary>
        /// Runs a client's text transform through the asset's OT instance and applies the rebased
        /// result to the document's Content. _doc is dynamic, so LatestStateIndex and Content are
        /// resolved at run time and any asset object with those members can be passed. The OT call
        /// comes first, so a rejected transform throws before the state index or content change.
        /// The rebased transform is returned so the caller can broadcast it instead of the client's
        /// original.
        /// </summary>
        private DocTransform ApplyDocumentMutation(dynamic _doc, OTInstance _docInstance, ushort _uiMemberId, DocTransform _transform) {
            DocTransform newTransform;

            // First, transform doc using NuclearOT
            try {
                // The OT instance rebases the client's transform against edits it has not seen
                // yet, using the member id to tell authors apart; the returned transform is the
                // one to apply and rebroadcast.
                newTransform = _docInstance.ApplyClientTransform(_transform, _uiMemberId);
            } catch (InvalidOperationException) {
                // An InvalidOperationException from the OT instance is reported as an invalid
                // client transform, so the message handler rejects the request as a client error.
                throw new ProjectManagerException("Invalid document client transform");
            } catch (Exception x) {
                // Any other failure is wrapped too, keeping its text, so callers only need to
                // catch ProjectManagerException.
                throw new ProjectManagerException("Unexpected exception in ApplyDocumentMutation: " + x.Message);
            }

            // Increment state index
            _doc.LatestStateIndex = _doc.LatestStateIndex + 1;

            // Then apply the same transform to the doc itself
            _doc.Content = newTransform.Apply(_doc.Content);

            return newTransform;
        }

        /// <summary>
        /// Overload that also carries text block indices: looks up a Document asset, rebases the
        /// caret range against the OT history, and relays it with both block indices to the asset's
        /// subscribers. Unlike the Script overload, the block indices pass through unchanged; only
        /// the character offsets are transformed.
        /// </summary>
        private void UpdateAssetSubscriberCaret(ushort _uiAssetId, ushort _uiMemberId, int _iStateIndex, int _caretStart, int _caretEnd, int _startTextBlockIndex, int _endTextBlockIndex) {
            Document d;

            // Look up document
            if (!TryGetAsset(_uiAssetId, out d)) {
                // An unknown asset id fails before any network work, and the error names the id.
                throw new ProjectManagerException(string.Format("No such document: {0}", _uiAssetId));
            }

            // Get all the connections subscribed to the doc
            List<NetConnection> scopedConnections;
            // When no channel exists for the asset, or the channel is empty, nothing is
            // transformed or sent, and no error is raised.
            if (maAssetChannels.TryGetValue(_uiAssetId, out scopedConnections)) {
                if (scopedConnections.Count > 0) {
                    // Transform caret positions
                    OTInstance docInstance = mOTInstances[_uiAssetId];
                    // The caret offsets are passed by ref and adjusted in place from the client's
                    // state index to the current state, so the values written below are the
                    // transformed ones.
                    docInstance.TransformCaret(_iStateIndex, ref _caretStart, ref _caretEnd, _uiMemberId);

                    // Send it to each subscriber
                    NetOutgoingMessage msg = Server.CreateMessage();
                    // The field order here is the wire format subscribers expect: type byte, asset
                    // id, member id, caret start, caret end, start block, end block.
                    msg.Write((byte) ServerMessageType.UpdateAssetSubscriberCaret);
                    msg.Write(_uiAssetId);
                    msg.Write(_uiMemberId);
                    msg.Write(_caretStart);
                    msg.Write(_caretEnd);
                    msg.Write(_startTextBlockIndex);
                    msg.Write(_endTextBlockIndex);
                    // Reliable ordered delivery on channel 0 keeps caret updates in sequence with
                    // other asset messages sent on the same channel.
                    Server.SendMessage(msg, scopedConnections, NetDeliveryMethod.ReliableOrdered, 0);
                }
            }
        }

        /// <summary>
        /// Entry point for every script-related client message: first an access check, then a parse
        /// of the message body in a fixed field order, then a call to the matching handler. A parse
        /// failure throws before any state changes.
        /// </summary>
        private void HandleScriptMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg) {
            // Do access control for message
            switch (_msgType) {
                // Caret updates skip the permission checks, so members who cannot edit can still
                // share their cursor position.
                case ClientMessageType.UpdateAssetSubscriberCaret:
                    break;
                default:
                    // Every other script action needs a premium account and edit rights; the
                    // premium check runs first, so a non-premium user gets the premium message
                    // even if edit rights are also missing.
                    if (!Authentication.IsAccountTypePremium(_client.AccountType)) {
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action (must be premium)", _client.Member.Username));
                    }
                    if (!_client.Member.CanEditAssets) {
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
                    }
                    break;
            }

            // Handle message
            switch (_msgType) {
                // Text edit: asset id followed by a serialized DocTransform.
                case ClientMessageType.MutateScript:
                    {
                        ushort uiAssetId;
                        DocTransform transform;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            // Any read or deserialization failure, including a truncated message,
                            // is turned into a generic invalid-message error.
                            transform = DocTransform.Deserialize(_msg);
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // The member id comes from the authenticated client, not from the message,
                        // so a client cannot act as another member.
                        MutateScript(uiAssetId, _client.Member.Id, transform);
                    }
                    break;

                case ClientMessageType.AddScriptProperty:
                    {
                        ushort uiAssetId;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // The message carries only the asset id; the new property's id, name, type
                        // and default come from the script.
                        AddScriptProperty(uiAssetId, _client.Member.Id);
                    }
                    break;

                case ClientMessageType.RemoveScriptProperty:
                    {
                        ushort uiAssetId;
                        ushort uiPropertyId;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiPropertyId = _msg.ReadUInt16();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // Asset id and property id are both 16-bit; the handler checks that the
                        // property exists.
                        RemoveScriptProperty(uiAssetId, uiPropertyId, _client.Member.Id);
                    }
                    break;

                case ClientMessageType.SetScriptPropertyName:
                    {
                        ushort uiAssetId;
                        ushort uiPropertyId;
                        string strName;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiPropertyId = _msg.ReadUInt16();
                            strName = _msg.ReadString();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // The name string is read after the two ids, matching the client's write
                        // order.
                        SetScriptPropertyName(uiAssetId, uiPropertyId, strName, _client.Member.Id);
                    }
                    break;

                case ClientMessageType.SetScriptPropertyType:
                    {
                        ushort uiAssetId;
                        ushort uiPropertyId;
                        byte bScriptPropertyType;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiPropertyId = _msg.ReadUInt16();
                            bScriptPropertyType = _msg.ReadByte();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // The type arrives as a raw byte and is forwarded as read; the handler
                        // casts it to ScriptPropertyType.
                        SetScriptPropertyType(uiAssetId, uiPropertyId, bScriptPropertyType, _client.Member.Id);
                    }
                    break;

                case ClientMessageType.SetScriptPropertyDefaultValue:
                    {
                        // Only one of these three values is read from the message, depending on
                        // the type byte; the other two keep these defaults and are still passed to
                        // the handler.
                        bool bBoolValue = true;
                        string strStringValue = "";
                        double fNumberValue = 0;

                        ushort uiAssetId;
                        ushort uiPropertyId;
                        byte bScriptPropertyType;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiPropertyId = _msg.ReadUInt16();
                            bScriptPropertyType = _msg.ReadByte();
                            // The type byte decides how many bytes follow. For example, Number
                            // reads an 8-byte double, while Boolean reads one bool. An unknown
                            // type throws here, and because that throw happens inside the try, the
                            // catch below reports it as an invalid message.
                            switch ((ScriptProperty.ScriptPropertyType) bScriptPropertyType) {
                                case ScriptProperty.ScriptPropertyType.Boolean:
                                    bBoolValue = _msg.ReadBoolean();
                                    break;
                                case ScriptProperty.ScriptPropertyType.Number:
                                    fNumberValue = _msg.ReadDouble();
                                    break;
                                case ScriptProperty.ScriptPropertyType.String:
                                    strStringValue = _msg.ReadString();
                                    break;
                                default:
                                    throw new ProjectManagerException("Invalid script property type");
                            }
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // All three candidate values go to the handler together with the type
                        // byte, which tells it which one is meaningful.
                        SetScriptPropertyDefaultValue(uiAssetId, uiPropertyId, bScriptPropertyType, bBoolValue, fNumberValue, strStringValue, _client.Member.Id);
                    }
                    break;

                case ClientMessageType.CreateScriptNode:
                    {
                        // The node data is read from the message using the current script format
                        // version, so the client must serialize with that same version.
                        ScriptNodeData scriptNodeData = new ScriptNodeData();

                        ushort uiMessageId;
                        ushort uiAssetId;
                        Point ptLoc;
                        try {
                            // uiMessageId is the client's own request number; it is echoed back in
                            // the ticket so the client can match the server-assigned node id to
                            // its pending request.
                            uiMessageId = _msg.ReadUInt16();
                            uiAssetId = _msg.ReadUInt16();
                            ptLoc = _msg.ReadPoint();
                            scriptNodeData.Deserialize(_msg, Script.CurrentFormatVersion);
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // The server assigns the node id; no member id is passed, so this creation
                        // is not tied to a member here.
                        UInt32 uiAssignedScriptNodeId = CreateScriptNode(uiAssetId, ptLoc, scriptNodeData);

                        NetOutgoingMessage outMsg = Server.CreateMessage();
                        outMsg.Write((byte) ServerMessageType.ScriptNodeCreatedTicket);
                        outMsg.Write(uiMessageId);
                        outMsg.Write(uiAssetId);
                        outMsg.Write(uiAssignedScriptNodeId);
                        // The ticket goes only to the sending connection, not to the asset's
                        // subscribers.
                        _msg.SenderConnection.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered, 0);
                    }
                    break;

                case ClientMessageType.DuplicateScriptNodeString:
                    {
                        ushort uiMessageId;
                        UInt16 uiAssetId;
                        UInt32 uiInputScriptStringId;
                        UInt32 uiOutputScriptNodeId;
                        Point ptLocOffset;
                        try {
                            uiMessageId = _msg.ReadUInt16();
                            uiAssetId = _msg.ReadUInt16();
                            ptLocOffset = _msg.ReadPoint();
                            uiInputScriptStringId = _msg.ReadUInt32();
                            uiOutputScriptNodeId = _msg.ReadUInt32();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // The returned id is a script string id, and the ticket reply below reuses
                        // the node-created message type to carry it.
                        UInt32 uiAssignedScriptStringId = DuplicateScriptNodeString(uiAssetId, ptLocOffset, uiInputScriptStringId, uiOutputScriptNodeId);

                        // The layout matches the CreateScriptNode ticket: type, echoed request id,
                        // asset id, and a 32-bit assigned id.
                        NetOutgoingMessage outMsg = Server.CreateMessage();
                        outMsg.Write((byte) ServerMessageType.ScriptNodeCreatedTicket);
                        outMsg.Write(uiMessageId);
                        outMsg.Write(uiAssetId);
                        outMsg.Write(uiAssignedScriptStringId); // script string id
                        _msg.SenderConnection.SendMessage(outMsg, NetDeliveryMethod.ReliableOrdered, 0);
                    }
                    break;

                case ClientMessageType.DeleteScriptNodeString:
                    {
                        UInt16 uiAssetId;
                        UInt32 uiInputScriptStringId;
                        UInt32 uiOutputScriptNodeId;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiInputScriptStringId = _msg.ReadUInt32();
                            uiOutputScriptNodeId = _msg.ReadUInt32();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // The string is identified by its input id and the id of the node it
                        // outputs to; neither the member nor the connection is passed on.
                        DeleteScriptNodeString(uiAssetId, uiInputScriptStringId, uiOutputScriptNodeId);
                    }
                    break;

                case ClientMessageType.SetScriptNodePosition:
                    {
                        UInt16 uiAssetId;
                        UInt32 uiScriptNodeId;
                        Point ptLoc;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiScriptNodeId = _msg.ReadUInt32();
                            ptLoc = _msg.ReadPoint();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // Unlike the attach and detach cases, the position update passes the
                        // member id along with the node id and new location.
                        SetScriptNodePosition(uiAssetId, _client.Member.Id, uiScriptNodeId, ptLoc);
                    }
                    break;

                case ClientMessageType.AttachScriptNode:
                    {
                        UInt16 uiAssetId;
                        UInt32 uiScriptNodeId;
                        UInt32 uiUpNodeId;
                        bool bAsChild;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiScriptNodeId = _msg.ReadUInt32();
                            uiUpNodeId = _msg.ReadUInt32();
                            // The child flag travels as a byte; any non-zero value means attach as
                            // a child, and zero means attach after the up node.
                            bAsChild = _msg.ReadByte() != 0;
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        AttachScriptNode(uiAssetId, uiScriptNodeId, uiUpNodeId, bAsChild);
                    }
                    break;

                case ClientMessageType.DetachScriptNodeString:
                    {
                        UInt16 uiAssetId;
                        UInt32 uiInputScriptNodeId;
                        UInt32 uiOutputScriptNodeId;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiInputScriptNodeId = _msg.ReadUInt32();
                            uiOutputScriptNodeId = _msg.ReadUInt32();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }
                        // Takes the same three fields as DeleteScriptNodeString but detaches
                        // instead of deleting.
                        DetachScriptNodeString(uiAssetId, uiInputScriptNodeId, uiOutputScriptNodeId);
                    }
                    break;

                case ClientMessageType.AttachScriptNodePiece:
                    {
                        UInt16 uiAssetId;
                        UInt32 uiScriptPieceId;
                        UInt32 uiUpNodeId;
                        byte uiHoleIndex;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiScriptPieceId = _msg.ReadUInt32();
                            uiUpNodeId = _msg.ReadUInt32();
                            // The hole index is a single byte, so a node can address at most 256
                            // holes through this message.
                            uiHoleIndex = _msg.ReadByte();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        AttachScriptNodePiece(uiAssetId, uiScriptPieceId, uiUpNodeId, uiHoleIndex);
                    }
                    break;

                case ClientMessageType.DetachScriptNodePiece:
                    {
                        UInt16 uiAssetId;
                        UInt32 uiScriptPieceId;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiScriptPieceId = _msg.ReadUInt32();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        DetachScriptNodePiece(uiAssetId, uiScriptPieceId);
                    }
                    break;

                case ClientMessageType.SetScriptNodeHoleValue:
                    {
                        UInt16 uiAssetId;
                        UInt32 uiScriptNodeId;
                        byte uiHoleIndex;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            uiScriptNodeId = _msg.ReadUInt32();
                            uiHoleIndex = _msg.ReadByte();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // Only the fixed header is read here; the rest of the message is handed
                        // over, and SetScriptNodeHoleValue reads the hole's value from it.
                        SetScriptNodeHoleValue(uiAssetId, _client.Member.Id, uiScriptNodeId, uiHoleIndex, _msg);
                    }
                    break;

                // This case calls the five-argument Script overload, which has no text block
                // indices.
                case ClientMessageType.UpdateAssetSubscriberCaret:
                    {
                        UInt16 uiAssetId;
                        int iStateIndex;
                        int iCaretStart;
                        int iCaretEnd;
                        try {
                            uiAssetId = _msg.ReadUInt16();
                            iStateIndex = _msg.ReadInt32();
                            iCaretStart = _msg.ReadInt32();
                            iCaretEnd = _msg.ReadInt32();
                        } catch {
                            throw new ProjectManagerException("Invalid message");
                        }

                        UpdateAssetSubscriberCaret(uiAssetId, _client.Member.Id, iStateIndex, iCaretStart, iCaretEnd);
                    }
                    break;

                default:
                    // Reached when the message type is not one of the script cases above, meaning
                    // the caller routed a message here that this method does not handle.
                    throw new ProjectManagerException("HandleScriptMessage: Invalid message routing");
            }
        }

        #region Script
        /// <summary>
        /// Applies a client text edit to a script and broadcasts the rebased transform to the
        /// script's subscribers. The entry is marked for saving even when nobody is subscribed.
        /// </summary>
        private void MutateScript(ushort _uiAssetId, ushort _uiMemberId, DocTransform _transform) {
            // Look up script
            Script d;
            if (!TryGetAsset(_uiAssetId, out d)) {
                throw new ProjectManagerException(string.Format("No such script: {0}", _uiAssetId));
            }

            // The indexer throws if the script has no OT instance, so every script asset must have
            // an entry in mOTInstances before any edit reaches this point.
            OTInstance docInstance = mOTInstances[_uiAssetId];

            // Apply the client transform
            DocTransform newTransform = ApplyDocumentMutation(d, docInstance, _uiMemberId, _transform);

            // Get all the connections subscribed to the doc
            List<NetConnection> scopedConnections;
            if (maAssetChannels.TryGetValue(_uiAssetId, out scopedConnections)) {
                if (scopedConnections.Count > 0) {
                    // Serialize the transform for sending over network
                    NetOutgoingMessage msg = Server.CreateMessage(sizeof(byte) + sizeof(ushort) + sizeof(ushort) + sizeof(int) + sizeof(int) + (newTransform.OpCount * (sizeof(int) + sizeof(byte) + sizeof(int))));
                    msg.Write((byte) ServerMessageType.MutateScript);
                    msg.Write(_uiAssetId);
                    msg.Write(_uiMemberId);
                    // The rebased transform is sent, not the client's original, so every
                    // subscriber applies the same operations the server applied, including the
                    // author if their connection is in the channel.
                    newTransform.Serialize(msg);
                    Server.SendMessage(msg, scopedConnections, NetDeliveryMethod.ReliableOrdered, 0);
                }
            }

            // Flag as modified
            Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Script version of caret relaying: checks that the asset is a script, rebases the caret
        /// range through the OT instance, and sends only start and end offsets to all subscribers.
        /// It sends no block indices.
        /// </summary>
        private void UpdateAssetSubscriberCaret(ushort _uiAssetId, ushort _uiMemberId, int _iStateIndex, int _caretStart, int _caretEnd) {
            Script d;

            // Look up document
            if (!TryGetAsset(_uiAssetId, out d)) {
                throw new ProjectManagerException(string.Format("No such script: {0}", _uiAssetId));
            }

            // Get all the connections subscribed to the doc
            List<NetConnection> scopedConnections;
            if (maAssetChannels.TryGetValue(_uiAssetId, out scopedConnections)) {
                if (scopedConnections.Count > 0) {
                    // Transform caret positions
                    OTInstance docInstance = mOTInstances[_uiAssetId];
                    // The offsets are rebased from the state index the client reported, so a caret
                    // set before concurrent edits lands on the same text after them.
                    docInstance.TransformCaret(_iStateIndex, ref _caretStart, ref _caretEnd, _uiMemberId);

                    // Send it to each subscriber
                    NetOutgoingMessage msg = Server.CreateMessage();
                    msg.Write((byte) ServerMessageType.UpdateAssetSubscriberCaret);
                    msg.Write(_uiAssetId);
                    msg.Write(_uiMemberId);
                    msg.Write(_caretStart);
                    msg.Write(_caretEnd);
                    Server.SendMessage(msg, scopedConnections, NetDeliveryMethod.ReliableOrdered, 0);
                }
            }
        }

        /// <summary>
        /// Creates a new property on the script and announces it to the subscribers with its id,
        /// name, type and default value.
        /// </summary>
        private void AddScriptProperty(ushort _uiAssetId, ushort _uiMemberId) {
            // Look up script
            Script _script;
            if (!TryGetAsset(_uiAssetId, out _script)) {
                throw new ProjectManagerException(string.Format("No such script: {0}", _uiAssetId));
            }

            // The script chooses the id, name, type and default, so the client learns them only
            // from this broadcast.
            ScriptProperty _scriptProperty = _script.CreateScriptProperty();
            List<NetConnection> _scopedConnections;
            if (maAssetChannels.TryGetValue(_uiAssetId, out _scopedConnections)) {
                if (_scopedConnections.Count > 0) {
                    NetOutgoingMessage msg = Server.CreateMessage();
                    msg.Write((byte) ServerMessageType.AddPropertyToScript);
                    msg.Write(_uiAssetId);
                    msg.Write(_uiMemberId);
                    msg.Write(_scriptProperty.Id);
                    msg.Write(_scriptProperty.PropertyName);
                    msg.Write((byte) _scriptProperty.PropertyType);
                    // Only the default value matching the property type is written. For example, a
                    // Number property adds an 8-byte double after the type byte. A type outside
                    // these three cases adds no value bytes.
                    switch (_scriptProperty.PropertyType) {
                        case ScriptProperty.ScriptPropertyType.Boolean:
                            msg.Write(_scriptProperty.DefaultValue.BooleanValue);
                            break;
                        case ScriptProperty.ScriptPropertyType.Number:
                            msg.Write(_scriptProperty.DefaultValue.NumberValue);
                            break;
                        case ScriptProperty.ScriptPropertyType.String:
                            msg.Write(_scriptProperty.DefaultValue.StringValue);
                            break;
                    }
                    Server.SendMessage(msg, _scopedConnections, NetDeliveryMethod.ReliableOrdered, 0);
                }
            }

            // Flag as modified
            Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Removes a property from a script after checking that it exists, then tells subscribers
        /// which property id went away.
        /// </summary>
        private void RemoveScriptProperty(ushort _uiAssetId, ushort _uiPropertyId, ushort _uiMemberId) {
            // Look up script
            Script _script;
            if (!TryGetAsset(_uiAssetId, out _script)) {
                throw new ProjectManagerException(string.Format("No such script: {0}", _uiAssetId));
            }

            ScriptProperty _scriptProperty;
            // Checking existence first makes an unknown property id fail with an error that names
            // it, before the script is changed or anything is sent.
            if (!_script.ScriptPropertiesById.TryGetValue(_uiPropertyId, out _scriptProperty)) {
                throw new ProjectManagerException(string.Format("No such scriptProperty: {0}", _uiPropertyId));
            }

            // Do removal here
            _script.RemoveScriptProperty(_uiPropertyId);
            List<NetConnection> _scopedConnections;
            if (maAssetChannels.TryGetValue(_uiAssetId, out _scopedConnections)) {
                if (_scopedConnections.Count > 0) {
                    NetOutgoingMessage msg = Server.CreateMessage();
                    msg.Write((byte) ServerMessageType.RemovePropertyFromScript);
                    msg.Write(_uiAssetId);
                    msg.Write(_uiMemberId);
                    msg.Write(_uiPropertyId);
                    Server.SendMessage(msg, _scopedConnections, NetDeliveryMethod.ReliableOrdered, 0);
                }
            }

            // Flag as modified
            Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Renames a script property and relays the new name to the subscribers.
        /// </summary>
        private void SetScriptPropertyName(ushort _uiAssetId, ushort _uiPropertyId, string _strName, ushort _uiMemberId) {
            // Look up script
            Script _script;
            if (!TryGetAsset(_uiAssetId, out _script)) {
                throw new ProjectManagerException(string.Format("No such script: {0}", _uiAssetId));
            }

            // Renaming is done by the script itself by property id; no existence check is made at
            // this level before the broadcast.
            _script.SetScriptPropertyName(_uiPropertyId, _strName);
            List<NetConnection> _scopedConnections;
            if (maAssetChannels.TryGetValue(_uiAssetId, out _scopedConnections)) {
                if (_scopedConnections.Count > 0) {
                    NetOutgoingMessage msg = Server.CreateMessage();
                    msg.Write((byte) ServerMessageType.SetScriptPropertyName);
                    msg.Write(_uiAssetId);
                    msg.Write(_uiMemberId);
                    msg.Write(_uiPropertyId);
                    msg.Write(_strName);
                    Server.SendMessage(msg, _scopedConnections, NetDeliveryMethod.ReliableOrdered, 0);
                }
            }

            // Flag as modified
            Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Changes a script property's type and relays the raw type byte to the subscribers.
        /// </summary>
        private void SetScriptPropertyType(ushort _uiAssetId, ushort _uiPropertyId, byte _bScriptPropertyType, ushort _uiMemberId) {
            // Look up script
            Script _script;
            if (!TryGetAsset(_uiAssetId, out _script)) {
                throw new ProjectManagerException(string.Format("No such script: {0}", _uiAssetId));
            }

            // The byte is cast to the enum here without a range check, so any byte value reaches
            // the script as a ScriptPropertyType.
            _script.SetScriptPropertyType(_uiPropertyId, (ScriptProperty.ScriptPropertyType) _bScriptPropertyType);
            List<NetConnection> _scopedConnections;
            if (maAssetChannels.TryGetValue(_uiAssetId, out _scopedConnections)) {
                if (_scopedConnections.Count > 0) {
                    NetOutgoingMessage msg = Server.CreateMessage();
                    msg.Write((byte) ServerMessageType.SetScriptPropertyType);
                    msg.Write(_uiAssetId);
                    msg.Write(_uiMemberId);
                    msg.Write(_uiPropertyId);
                    // The original byte is rebroadcast, so subscribers receive exactly the value
                    // the requesting client sent.
                    msg.Write(_bScriptPropertyType);
                    Server.SendMessage(msg, _scopedConnections, NetDeliveryMethod.ReliableOrdered, 0);
                }
            }

            // Flag as modified
            Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        #endregion
    }
}
