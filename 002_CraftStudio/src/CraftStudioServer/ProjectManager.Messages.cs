/*
 * Dispatches messages from clients that have a project open to handlers in this ProjectManager
 * partial class, which decode each payload and call the matching project operation.
 * ProcessClientMessage picks a handler by message type and returns false only for the
 * project-list, template, create, delete, load, open and membership-request types, leaving those
 * to its caller. The handlers here share one pattern: check the sending member's role flag where
 * one applies, read fields in a fixed wire order, turn any read failure into a
 * ProjectManagerException reading "Invalid message", then call an operation. ProcessClientMessage
 * catches ProjectManagerException, logs it to the console and still reports the message as
 * handled. Node creation and duplication answer the sender with a ticket that maps its request to
 * the new node id.
 */
using System;
using System.IO;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Lidgren.Network.Xna;
using Microsoft.Xna.Framework;
using NuclearOT;
using static CraftStudioCommon.Network;

namespace CraftStudioServer
{
    partial class ProjectManager
    {
        /// <summary>
        /// Handles a message from a client that has this project open. Returns false for the messages the server handles itself.
        /// </summary>
        public bool ProcessClientMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            // Wrapping the whole switch means a ProjectManagerException from any handler, whether
            // a permission refusal, a short or malformed payload or a failed lookup, stops
            // processing of this one message and is logged; other exception types are not caught
            // here and reach the caller.
            try
            {
                // Handlers read the payload from _msg's current read position; where several types
                // share a handler, it branches on _msgType again and throws "Invalid message
                // routing" for any type this switch does not send it.
                switch (_msgType)
                {
                    case ClientMessageType.QueryProjectList:
                    case ClientMessageType.GetTemplateList:
                    case ClientMessageType.CreateProject:
                    case ClientMessageType.DeleteProject:
                    case ClientMessageType.LoadProjects:
                    case ClientMessageType.OpenProject:
                    case ClientMessageType.RequestProjectMembership:
                        // Returning false hands these types back to the caller to process; every
                        // other path, including one that ended in a logged error, returns true.
                        return false;

                    case ClientMessageType.SetProjectType:
                    case ClientMessageType.SetProjectName:
                    case ClientMessageType.SetProjectDescription:
                    case ClientMessageType.SetProjectStartupScene:
                    case ClientMessageType.SetProjectScriptAPIVersion:
                    case ClientMessageType.SetProjectMembershipPolicy:
                    case ClientMessageType.SetProjectDefaultMemberRole:
                        // The seven metadata setters share one handler that receives _msgType to
                        // tell them apart; the member-list, game-control and later groups are
                        // routed the same way.
                        HandleProjectMetadataMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.SetProjectMemberRole:
                    case ClientMessageType.WhitelistProjectMember:
                    case ClientMessageType.RemoveProjectMember:
                    case ClientMessageType.BlacklistProjectMember:
                        HandleProjectMemberListMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.AddGameControl:
                    case ClientMessageType.RemoveGameControl:
                    case ClientMessageType.ReorderGameControl:
                    case ClientMessageType.SetGameControlName:
                    case ClientMessageType.SetGameControlType:
                    case ClientMessageType.SetGameControlSource:
                    case ClientMessageType.SetGameControlKey:
                    case ClientMessageType.SetGameControlButtonIndex:
                    case ClientMessageType.SetGameControlJoystickIndex:
                    case ClientMessageType.SetGameControlJoystickAxisIndex:
                    case ClientMessageType.SetGameControlJoystickAxisDeadZone:
                    case ClientMessageType.SetGameControlAxisSensitivity:
                    case ClientMessageType.SetGameControlAxisGravity:
                    case ClientMessageType.SetGameControlAxisSnap:
                        HandleGameControlsMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.MutateWhiteboard:
                        HandleWhiteboardMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.SubscribeToRoom:
                    case ClientMessageType.UnsubscribeFromRoom:
                        HandleRoomSubscriptionMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.RoomChatMessage:
                        HandleRoomChatMessage(_client, _msg);
                        break;

                    case ClientMessageType.CreateProjectEntry:
                    case ClientMessageType.DeleteProjectEntry:
                    case ClientMessageType.SetProjectEntryName:
                    case ClientMessageType.SetProjectEntryParent:
                    case ClientMessageType.SetProjectEntryLock:
                    case ClientMessageType.DuplicateAsset:
                    case ClientMessageType.TrashAsset:
                    case ClientMessageType.UntrashAsset:
                    case ClientMessageType.CreateAssetForUpload:
                    case ClientMessageType.StartAssetUpload:
                    case ClientMessageType.AssetUploadChunk:
                    case ClientMessageType.CancelAllAssetUploads:
                        HandleProjectEntryListMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.CreateAssetRevision:
                    case ClientMessageType.RestoreAssetRevision:
                        HandleAssetRevisionMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.DownloadAsset:
                    case ClientMessageType.CancelAssetDownload:
                        HandleAssetDownloadMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.UpdateAssetSubscriberCamera:
                        HandleAssetSubscriberCameraMessage(_client, _msg);
                        break;

                    case ClientMessageType.CreateNode:
                    case ClientMessageType.SetNodeName:
                    case ClientMessageType.SetNodeParent:
                    case ClientMessageType.DeleteNode:
                    case ClientMessageType.SetNodePosition:
                    case ClientMessageType.SetNodeScale:
                    case ClientMessageType.SetNodeOrientation:
                    case ClientMessageType.DuplicateModelNode:
                    case ClientMessageType.DuplicateSceneNode:
                        HandleNodeMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.SetModelNodePivotOffset:
                    case ClientMessageType.SetModelBlockSize:
                    case ClientMessageType.SetModelBlockUVUnwrapMode:
                    case ClientMessageType.SetModelBlockUVQuadOffset:
                    case ClientMessageType.SetModelBlockUVQuadTransform:
                    case ClientMessageType.AddAnimationToModel:
                    case ClientMessageType.RemoveAnimationFromModel:
                    case ClientMessageType.SetTextureSize:
                    case ClientMessageType.SetTexelRect:
                    case ClientMessageType.SetTexelDataRect:
                    case ClientMessageType.SetModelAnimationDuration:
                    case ClientMessageType.SetModelAnimationHoldLastKeyframe:
                    case ClientMessageType.SetModelAnimationNodeKeyFrame:
                    case ClientMessageType.SetModelAnimationNodeKeyFrameInterpolationMode:
                    case ClientMessageType.RemoveModelAnimationNodeKeyFrame:
                    case ClientMessageType.MoveModelAnimationNodeKeyFrame:
                    case ClientMessageType.SetTileSetTileSize:
                    case ClientMessageType.SetBlockTypeShape:
                    case ClientMessageType.SetBlockTypeUVUnwrapMode:
                    case ClientMessageType.SetBlockTypeUVQuadOffset:
                    case ClientMessageType.SetBlockTypeUVQuadTransform:
                    case ClientMessageType.SetMapTileSetId:
                    case ClientMessageType.SetMapBlockCuboidAt:
                        HandleAssetEditMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.CreateMapStreamingChannel:
                    case ClientMessageType.UpdateMapStreamingChannel:
                    case ClientMessageType.CancelMapStreamingChannel:
                        HandleMapStreamingMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.CreateGameObjectComponent:
                    case ClientMessageType.DeleteGameObjectComponent:
                    case ClientMessageType.GameObjectComponentMessage:
                        HandleGameObjectComponentMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.MutateDocument:
                        HandleDocumentMessage(_client, _msgType, _msg);
                        break;

                    // Both document and script assets use UpdateAssetSubscriberCaret, so the asset
                    // id is peeked to choose the handler before either one reads the payload.
                    case ClientMessageType.UpdateAssetSubscriberCaret:
                        {
                            // The caret of a document carries its text block indices, the caret of a script does not
                            long lPosition = _msg.Position;
                            // Any asset that is not a Document fails the type test below, so the
                            // message goes to the script handler.
                            Asset asset = null;
                            try
                            {
                                Assets.TryGetValue(_msg.ReadUInt16(), out asset);
                            }
                            catch
                            {
                                // A payload too short to hold the asset id is reported as an
                                // invalid message before either handler runs.
                                throw new ProjectManagerException("Invalid message");
                            }
                            // The rewind is required because both handlers read the asset id again
                            // as their first field; HandleDocumentMessage, for one, would
                            // otherwise take the following bytes as the id and misread every later
                            // field.
                            _msg.Position = lPosition;

                            if (asset is Document)
                                HandleDocumentMessage(_client, _msgType, _msg);
                            else
                                HandleScriptMessage(_client, _msgType, _msg);
                        }
                        break;

                    case ClientMessageType.MutateScript:
                    case ClientMessageType.AddScriptProperty:
                    case ClientMessageType.RemoveScriptProperty:
                    case ClientMessageType.SetScriptPropertyName:
                    case ClientMessageType.SetScriptPropertyType:
                    case ClientMessageType.SetScriptPropertyDefaultValue:
                    case ClientMessageType.CreateScriptNode:
                    case ClientMessageType.DuplicateScriptNodeString:
                    case ClientMessageType.DeleteScriptNodeString:
                    case ClientMessageType.SetScriptNodePosition:
                    case ClientMessageType.AttachScriptNode:
                    case ClientMessageType.DetachScriptNodeString:
                    case ClientMessageType.AttachScriptNodePiece:
                    case ClientMessageType.DetachScriptNodePiece:
                    case ClientMessageType.SetScriptNodeHoleValue:
                        HandleScriptMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.SetSoundRawData:
                        HandleSoundMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.SetFontBaseCharacterSize:
                    case ClientMessageType.SetFontCharacterOffset:
                        HandleFontMessage(_client, _msgType, _msg);
                        break;

                    // A type with no case is logged through the catch below as having no handler,
                    // and the method still returns true.
                    default:
                        throw new ProjectManagerException(string.Format("No handler for message type {0}", _msgType));
                }
            }
            catch (ProjectManagerException e)
            {
                // The log line carries the local time, the client's username, its remote IP
                // address and the exception text; nothing is sent back to the client from here.
                Console.WriteLine("{0} - {1} ({2}): {3}", DateTime.Now, _client.Username, _client.Connection.RemoteEndPoint.Address, e.Message);
            }

            return true;
        }

        /// <summary>
        /// Requires CanEditProjectWhiteboard on the sender's member entry, then deserializes one
        /// DocTransform from the rest of the message and applies it under the sender's member id.
        /// </summary>
        void HandleWhiteboardMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            // The permission check comes before any payload read, so a refused message is logged
            // without its contents being decoded; the other handlers with a role check follow the
            // same order.
            if (!_client.Member.CanEditProjectWhiteboard)
            {
                throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
            }

            DocTransform transform;
            try
            {
                // Any exception from deserialization becomes an invalid message, and since
                // transform is only assigned when Deserialize returns, a partly read transform is
                // never passed on.
                transform = DocTransform.Deserialize(_msg);
            }
            catch
            {
                throw new ProjectManagerException("Invalid message");
            }

            MutateWhiteboard(_client.Member.Id, transform);
        }

        /// <summary>
        /// Both directions use the same payload, a room type byte followed by a ushort channel id,
        /// and subscribe or unsubscribe is chosen from _msgType alone.
        /// </summary>
        void HandleRoomSubscriptionMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            MessageRoomType room;
            ushort uiChannelId;
            try
            {
                // The byte is cast straight to MessageRoomType, so its value is passed on exactly
                // as read.
                room = (MessageRoomType)_msg.ReadByte();
                uiChannelId = _msg.ReadUInt16();
            }
            catch
            {
                throw new ProjectManagerException("Invalid message");
            }

            // Any type other than SubscribeToRoom takes the unsubscribe branch; the dispatcher
            // routes only SubscribeToRoom and UnsubscribeFromRoom here.
            if (_msgType == ClientMessageType.SubscribeToRoom)
                SubscribeClientToRoom(_client, room, uiChannelId);
            else
                UnsubscribeClientFromRoom(_client, room, uiChannelId);
        }

        /// <summary>
        /// Both revision operations need CanEditAssets. CreateAssetRevision reads a ushort asset id
        /// and a revision name string; RestoreAssetRevision reads a ushort asset id and a ushort
        /// revision id.
        /// </summary>
        void HandleAssetRevisionMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            if (!_client.Member.CanEditAssets)
            {
                throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
            }

            switch (_msgType)
            {
                case ClientMessageType.CreateAssetRevision:
                    {
                        ushort uiAssetId;
                        string strRevisionName;
                        try
                        {
                            uiAssetId = _msg.ReadUInt16();
                            strRevisionName = _msg.ReadString();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        CreateAssetRevision(uiAssetId, strRevisionName);
                    }
                    break;

                case ClientMessageType.RestoreAssetRevision:
                    {
                        ushort uiAssetId;
                        ushort uiRevisionId;
                        try
                        {
                            uiAssetId = _msg.ReadUInt16();
                            uiRevisionId = _msg.ReadUInt16();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        RestoreAssetRevision(uiAssetId, uiRevisionId);
                    }
                    break;

                default:
                    throw new ProjectManagerException("HandleAssetRevisionMessage: Invalid message routing");
            }
        }

        /// <summary>
        /// A DownloadAsset request serializes the requested asset at once and queues the bytes on
        /// the client under the ticket id the client chose; CancelAssetDownload drops queued
        /// entries by that ticket.
        /// </summary>
        void HandleAssetDownloadMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            switch (_msgType)
            {
                case ClientMessageType.DownloadAsset:
                    {
                        ushort uiTicketId;
                        ushort uiAssetId;
                        ushort uiRevisionId;
                        try
                        {
                            // The three ushort fields arrive as ticket, asset and revision, in
                            // that order.
                            uiTicketId = _msg.ReadUInt16();
                            uiAssetId = _msg.ReadUInt16();
                            uiRevisionId = _msg.ReadUInt16();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // ushort.MaxValue is the special revision id "latest"
                        Asset asset;
                        // For example, revision id 65535 looks up the current asset through
                        // TryGetAsset, while revision id 3 looks up stored revision 3 through
                        // TryGetAssetRevision; a failed lookup in either case ends the request
                        // with an error naming both ids.
                        if (uiRevisionId == ushort.MaxValue ? !TryGetAsset(uiAssetId, out asset) : !TryGetAssetRevision(uiAssetId, uiRevisionId, out asset))
                        {
                            throw new ProjectManagerException(string.Format("No such asset revision: asset {0} at revision {1}", uiAssetId, uiRevisionId));
                        }

                        // MemoryStream.ToArray copies the serialized bytes, so the queued download
                        // holds a snapshot taken now and later edits to the asset do not change
                        // the bytes held for this ticket.
                        using (MemoryStream stream = new MemoryStream())
                        using (BinaryWriter writer = new BinaryWriter(stream))
                        {
                            asset.Serialize(writer);
                            // The entry keeps the ticket, asset and revision ids along with the
                            // bytes, so CancelAssetDownload can find it by ticket.
                            _client.AssetDownloads.Add(new AssetDownload(uiTicketId, uiAssetId, uiRevisionId, stream.ToArray()));
                        }
                    }
                    break;

                case ClientMessageType.CancelAssetDownload:
                    {
                        ushort uiTicketId;
                        try
                        {
                            uiTicketId = _msg.ReadUInt16();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // RemoveAll drops every queued download carrying this ticket id, so a
                        // ticket used twice is cancelled in full and an unknown ticket removes
                        // nothing without raising an error.
                        _client.AssetDownloads.RemoveAll(download => download.TicketId == uiTicketId);
                    }
                    break;

                default:
                    throw new ProjectManagerException("HandleAssetDownloadMessage: Invalid message routing");
            }
        }

        /// <summary>
        /// Every node operation needs CanEditAssets. A shared header is read first: a ticket id
        /// only for the three creating types, then the asset id, then a node id for every type
        /// except CreateNode. For example, DuplicateSceneNode reads ticket, asset, node, name and
        /// recursive flag, while SetNodeName reads asset, node and name.
        /// </summary>
        void HandleNodeMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            if (!_client.Member.CanEditAssets)
            {
                throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
            }

            // The ticket and node ids start at 0 because each is read only for some types, and
            // definite assignment needs a value on every path.
            ushort uiTicketId = 0;
            ushort uiAssetId;
            ushort uiNodeId = 0;
            try
            {
                if (_msgType == ClientMessageType.CreateNode || _msgType == ClientMessageType.DuplicateModelNode || _msgType == ClientMessageType.DuplicateSceneNode)
                    uiTicketId = _msg.ReadUInt16();
                uiAssetId = _msg.ReadUInt16();
                // CreateNode names a parent node instead of an existing node, so its header stops
                // after the asset id.
                if (_msgType != ClientMessageType.CreateNode)
                    uiNodeId = _msg.ReadUInt16();
            }
            catch
            {
                throw new ProjectManagerException("Invalid message");
            }

            switch (_msgType)
            {
                case ClientMessageType.CreateNode:
                    {
                        ushort uiParentNodeId;
                        string strName;
                        Vector3 vPosition;
                        try
                        {
                            uiParentNodeId = _msg.ReadUInt16();
                            strName = _msg.ReadString();
                            vPosition = _msg.ReadVector3();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // The id returned by CreateNode is sent back as the ticket's node id,
                        // letting the sender match the reply to its request by ticket id.
                        SendNodeCreatedTicket(_msg.SenderConnection, uiTicketId, uiAssetId, CreateNode(uiAssetId, uiParentNodeId, strName, vPosition));
                    }
                    break;

                case ClientMessageType.SetNodeName:
                    {
                        string strName;
                        try
                        {
                            strName = _msg.ReadString();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        SetNodeName(uiAssetId, uiNodeId, strName);
                    }
                    break;

                case ClientMessageType.SetNodeParent:
                    {
                        ushort uiParentNodeId;
                        ushort uiInsertIndex;
                        bool bKeepLocalTransform;
                        try
                        {
                            uiParentNodeId = _msg.ReadUInt16();
                            uiInsertIndex = _msg.ReadUInt16();
                            bKeepLocalTransform = _msg.ReadBoolean();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        SetNodeParent(uiAssetId, uiNodeId, uiParentNodeId, uiInsertIndex, bKeepLocalTransform);
                    }
                    break;

                // Deletion reads nothing beyond the shared header.
                case ClientMessageType.DeleteNode:
                    DeleteNode(uiAssetId, uiNodeId);
                    break;

                case ClientMessageType.SetNodePosition:
                case ClientMessageType.SetNodeScale:
                    {
                        Vector3 vValue;
                        try
                        {
                            vValue = _msg.ReadVector3();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // Position and scale share one payload, a single Vector3, and differ only
                        // in the setter called; both pass the sender's member id, as orientation
                        // does below.
                        if (_msgType == ClientMessageType.SetNodePosition)
                            SetNodePosition(uiAssetId, _client.Member.Id, uiNodeId, vValue);
                        else
                            SetNodeScale(uiAssetId, _client.Member.Id, uiNodeId, vValue);
                    }
                    break;

                case ClientMessageType.SetNodeOrientation:
                    {
                        Quaternion qOrientation;
                        try
                        {
                            qOrientation = _msg.ReadQuaternion();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        SetNodeOrientation(uiAssetId, _client.Member.Id, uiNodeId, qOrientation);
                    }
                    break;

                // Duplicating a model node reads a name, a recursive flag and one mirror flag per
                // axis, in X, Y, Z order.
                case ClientMessageType.DuplicateModelNode:
                    {
                        string strName;
                        bool bRecursive;
                        bool bMirrorX;
                        bool bMirrorY;
                        bool bMirrorZ;
                        try
                        {
                            strName = _msg.ReadString();
                            bRecursive = _msg.ReadBoolean();
                            bMirrorX = _msg.ReadBoolean();
                            bMirrorY = _msg.ReadBoolean();
                            bMirrorZ = _msg.ReadBoolean();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        SendNodeCreatedTicket(_msg.SenderConnection, uiTicketId, uiAssetId, DuplicateModelNode(uiAssetId, uiNodeId, strName, bRecursive, bMirrorX, bMirrorY, bMirrorZ));
                    }
                    break;

                // Scene node duplication reads only a name and a recursive flag, with no mirror
                // flags.
                case ClientMessageType.DuplicateSceneNode:
                    {
                        string strName;
                        bool bRecursive;
                        try
                        {
                            strName = _msg.ReadString();
                            bRecursive = _msg.ReadBoolean();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // The duplicate's id goes back in a ticket reply, as for CreateNode.
                        SendNodeCreatedTicket(_msg.SenderConnection, uiTicketId, uiAssetId, DuplicateSceneNode(uiAssetId, uiNodeId, strName, bRecursive));
                    }
                    break;

                default:
                    throw new ProjectManagerException("HandleNodeMessage: Invalid message routing");
            }
        }

        /// <summary>
        /// Writes the reply as a message type byte followed by the ticket, asset and node ids, and
        /// sends it only to the given connection, reliably and in order on channel 0.
        /// </summary>
        void SendNodeCreatedTicket(NetConnection _connection, ushort _uiTicketId, ushort _uiAssetId, ushort _uiNodeId)
        {
            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.NodeCreatedTicket);
            msg.Write(_uiTicketId);
            msg.Write(_uiAssetId);
            msg.Write(_uiNodeId);
            _connection.SendMessage(msg, NetDeliveryMethod.ReliableOrdered, 0);
        }

        /// <summary>
        /// Needs CanEditAssets. After the shared asset and node ids, CreateGameObjectComponent
        /// reads a component type byte, while DeleteGameObjectComponent and
        /// GameObjectComponentMessage read a ushort component id.
        /// </summary>
        void HandleGameObjectComponentMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            if (!_client.Member.CanEditAssets)
            {
                throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
            }

            ushort uiAssetId;
            ushort uiNodeId;
            try
            {
                uiAssetId = _msg.ReadUInt16();
                uiNodeId = _msg.ReadUInt16();
            }
            catch
            {
                throw new ProjectManagerException("Invalid message");
            }

            switch (_msgType)
            {
                case ClientMessageType.CreateGameObjectComponent:
                    {
                        GameObjectComponentType componentType;
                        try
                        {
                            componentType = (GameObjectComponentType)_msg.ReadByte();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        CreateGameObjectComponent(uiAssetId, uiNodeId, componentType);
                    }
                    break;

                case ClientMessageType.DeleteGameObjectComponent:
                case ClientMessageType.GameObjectComponentMessage:
                    {
                        ushort uiComponentId;
                        try
                        {
                            uiComponentId = _msg.ReadUInt16();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // For GameObjectComponentMessage, _msg is handed on positioned just after
                        // the component id, so ApplyGameObjectComponentMessage reads the
                        // component-specific rest of the payload itself, outside this method's try
                        // blocks.
                        if (_msgType == ClientMessageType.DeleteGameObjectComponent)
                            DeleteGameObjectComponent(uiAssetId, uiNodeId, uiComponentId);
                        else
                            ApplyGameObjectComponentMessage(_client.Member.Id, uiAssetId, uiNodeId, uiComponentId, _msg);
                    }
                    break;

                default:
                    throw new ProjectManagerException("HandleGameObjectComponentMessage: Invalid message routing");
            }
        }

        /// <summary>
        /// Only the MutateDocument branch checks CanEditAssets; caret updates go to
        /// UpdateAssetSubscriberCaret without a role check.
        /// </summary>
        void HandleDocumentMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            switch (_msgType)
            {
                case ClientMessageType.MutateDocument:
                    {
                        if (!_client.Member.CanEditAssets)
                        {
                            throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
                        }

                        ushort uiAssetId;
                        DocTransform transform;
                        try
                        {
                            uiAssetId = _msg.ReadUInt16();
                            // The DocTransform follows the asset id directly, in the same form the
                            // whiteboard handler reads without an asset id in front.
                            transform = DocTransform.Deserialize(_msg);
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        MutateDocument(uiAssetId, _client.Member.Id, transform);
                    }
                    break;

                // The caret payload is the asset id followed by five Int32 values: state index,
                // caret start and end, then start and end text block indices, all passed on with
                // the sender's member id.
                case ClientMessageType.UpdateAssetSubscriberCaret:
                    {
                        ushort uiAssetId;
                        int iStateIndex;
                        int iCaretStart;
                        int iCaretEnd;
                        int iStartTextBlockIndex;
                        int iEndTextBlockIndex;
                        try
                        {
                            uiAssetId = _msg.ReadUInt16();
                            iStateIndex = _msg.ReadInt32();
                            iCaretStart = _msg.ReadInt32();
                            iCaretEnd = _msg.ReadInt32();
                            iStartTextBlockIndex = _msg.ReadInt32();
                            iEndTextBlockIndex = _msg.ReadInt32();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        UpdateAssetSubscriberCaret(uiAssetId, _client.Member.Id, iStateIndex, iCaretStart, iCaretEnd, iStartTextBlockIndex, iEndTextBlockIndex);
                    }
                    break;

                default:
                    throw new ProjectManagerException("HandleDocumentMessage: Invalid message routing");
            }
        }
    }
}
