/*
 * Server-side edit operations for script, sound and font assets: each method looks the asset up by
 * id with TryGetAsset, changes the in-memory model, rebroadcasts the change to the connections
 * listed for that asset in maAssetChannels, and then sets NeedsWriteToDisk on the project entry.
 * If finding or changing the asset fails, a ProjectManagerException is thrown before anything is
 * sent or flagged, so receivers only see edits the server accepted. HandleSoundMessage and
 * HandleFontMessage decode client messages field by field and pass the values to the matching
 * setter. Each broadcast starts with a ServerMessageType byte and the asset id, and goes out
 * ReliableOrdered on sequence channel 0, so clients apply edits in the order the server made them.
 */
using System;
using System.Collections.Generic;

using CraftStudioCommon;
using static CraftStudioCommon.Network;
using CraftStudioCommon.ProjectData;

using Lidgren.Network;
using Lidgren.Network.Xna;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Color = Microsoft.Xna.Framework.Color;

namespace CraftStudioServer
{
    partial class ProjectManager
    {
        /// <summary>
        /// Stores a new default for one script property and broadcasts it. The message carries the
        /// type byte, asset id, member id, property id and property type byte, then one value
        /// chosen by the type: a bool, a double or a string. The member id is only forwarded to
        /// clients and is not passed to the model.
        /// </summary>
        void SetScriptPropertyDefaultValue(ushort _uiAssetId,ushort _uiPropertyId,byte _bScriptPropertyType,bool _bScriptPropertyDefaultBoolValue,double _fScriptPropertyDefaultNumberValue,string _strScriptPropertyDefaultStringValue,ushort _uiMemberId)
        {
            Script script;
            if(!TryGetAsset(_uiAssetId,out script))
                throw new ProjectManagerException(string.Format("No such script: {0}",_uiAssetId));

            // The model receives all three candidate values but not the type byte, so choosing
            // among them is left to Script.
            script.SetScriptPropertyDefaultValue(_uiPropertyId,_bScriptPropertyDefaultBoolValue,_fScriptPropertyDefaultNumberValue,_strScriptPropertyDefaultStringValue);

            List<NetConnection> loChannels;
            // The message is built only when the asset has a non-empty connection list; without
            // listeners the model change and the dirty flag still happen.
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage();

                loMessage.Write((byte)ServerMessageType.SetScriptPropertyDefaultValue);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_uiMemberId);
                loMessage.Write(_uiPropertyId);
                loMessage.Write(_bScriptPropertyType);

                // A type byte outside the three known values writes no value at all, so the
                // message ends right after the type byte.
                switch((ScriptProperty.ScriptPropertyType)_bScriptPropertyType)
                {
                    case ScriptProperty.ScriptPropertyType.Boolean:
                        loMessage.Write(_bScriptPropertyDefaultBoolValue);
                        break;

                    case ScriptProperty.ScriptPropertyType.Number:
                        loMessage.Write(_fScriptPropertyDefaultNumberValue);
                        break;

                    case ScriptProperty.ScriptPropertyType.String:
                        loMessage.Write(_strScriptPropertyDefaultStringValue);
                        break;
                }

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }

        /// <summary>
        /// Adds a node to a visual script and returns the id the script assigned to it. Clients
        /// receive the asset id, the new node id, the position and the node's serialized data, so
        /// they create the node under the server's id instead of allocating their own.
        /// </summary>
        uint CreateScriptNode(ushort _uiAssetId,Point _pPosition,ScriptNodeData _nodeData)
        {
            Script script;
            if(!TryGetAsset(_uiAssetId,out script))
                throw new ProjectManagerException(string.Format("No such script: {0}",_uiAssetId));
            // Node editing is allowed only on visual scripts, and every node method below repeats
            // this check.
            if(!script.IsVisual)
                throw new ProjectManagerException(string.Format("Script isn't visual: {0}",_uiAssetId));

            ScriptNode loNewNode=script.CreateNode(_pPosition,_nodeData);

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage();

                loMessage.Write((byte)ServerMessageType.CreateScriptNode);

                loMessage.Write(_uiAssetId);
                loMessage.Write(loNewNode.NodeId);
                loMessage.Write(_pPosition);

                // This serializes the data held by the created node, not the _nodeData argument,
                // so clients get exactly what CreateNode stored.
                loNewNode.Data.Serialize(loMessage);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
            return loNewNode.NodeId;
        }

        /// <summary>
        /// Copies the chain of nodes from _uiStartNodeId to _uiEndNodeId to a new position and
        /// returns the id of the node that DuplicateNodeString returns. The broadcast carries only
        /// the position and the two source ids, not the new ids, so each client repeats the
        /// duplication itself. Later messages that use those new ids only match if every copy of
        /// the script hands out the same ids.
        /// </summary>
        uint DuplicateScriptNodeString(ushort _uiAssetId,Point _pPosition,uint _uiStartNodeId,uint _uiEndNodeId)
        {
            Script script;
            if(!TryGetAsset(_uiAssetId,out script))
                throw new ProjectManagerException(string.Format("No such script: {0}",_uiAssetId));
            if(!script.IsVisual)
                throw new ProjectManagerException(string.Format("Script isn't visual: {0}",_uiAssetId));

            ScriptNode loDuplicatedNodeString;
            // Any exception from the script, such as an id that is not in it, is replaced by a
            // ProjectManagerException naming the range, and the original exception is dropped.
            try
            {
                loDuplicatedNodeString=script.DuplicateNodeString(_pPosition,_uiStartNodeId,_uiEndNodeId);
            }
            catch
            {
                throw new ProjectManagerException(string.Format("Cannot duplicate nodes {0} to {1} in script {2}",_uiStartNodeId,_uiEndNodeId,_uiAssetId));
            }

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                // The argument is Lidgren's initial buffer size in bytes; the buffer is enlarged
                // when the writes need more.
                NetOutgoingMessage loMessage=Server.CreateMessage(11);

                loMessage.Write((byte)ServerMessageType.DuplicateScriptNodeString);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_pPosition);
                loMessage.Write(_uiStartNodeId);
                loMessage.Write(_uiEndNodeId);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
            return loDuplicatedNodeString.NodeId;
        }

        /// <summary>
        /// Removes the chain of nodes from start to end and sends the same two ids, so clients
        /// delete the same chain. The layout is a type byte, the asset id (2 bytes), then the start
        /// and end ids (4 bytes each), 11 bytes in all, which matches the capacity requested below.
        /// </summary>
        void DeleteScriptNodeString(ushort _uiAssetId,uint _uiStartNodeId,uint _uiEndNodeId)
        {
            Script script;
            if(!TryGetAsset(_uiAssetId,out script))
                throw new ProjectManagerException(string.Format("No such script: {0}",_uiAssetId));
            if(!script.IsVisual)
                throw new ProjectManagerException(string.Format("Script isn't visual: {0}",_uiAssetId));

            try
            {
                script.DeleteNodeString(_uiStartNodeId,_uiEndNodeId);
            }
            catch
            {
                throw new ProjectManagerException(string.Format("Cannot delete nodes {0} to {1} in script {2}",_uiStartNodeId,_uiEndNodeId,_uiAssetId));
            }

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage(11);

                loMessage.Write((byte)ServerMessageType.DeleteScriptNodeString);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_uiStartNodeId);
                loMessage.Write(_uiEndNodeId);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }

        /// <summary>
        /// Moves one node. The member id is not used by the server model; it is only written into
        /// the broadcast between the asset id and the node id, before the position.
        /// </summary>
        void SetScriptNodePosition(ushort _uiAssetId,ushort _uiMemberId,uint _uiNodeId,Point _pPosition)
        {
            Script script;
            if(!TryGetAsset(_uiAssetId,out script))
                throw new ProjectManagerException(string.Format("No such script: {0}",_uiAssetId));
            if(!script.IsVisual)
                throw new ProjectManagerException(string.Format("Script isn't visual: {0}",_uiAssetId));

            // The lookup sits inside the try, so if NodesById throws for an unknown id, the caller
            // sees a ProjectManagerException instead.
            try
            {
                ScriptNode loNode=script.NodesById[_uiNodeId];
                loNode.Position=_pPosition;
            }
            catch
            {
                throw new ProjectManagerException(string.Format("Cannot set position for node {0} in script {1}",_uiNodeId,_uiAssetId));
            }

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage(17);

                loMessage.Write((byte)ServerMessageType.SetScriptNodePosition);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_uiMemberId);
                loMessage.Write(_uiNodeId);
                loMessage.Write(_pPosition);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }

        /// <summary>
        /// Links a node to _uiUpNodeId, as a child or not according to _bAsChild, using the rules
        /// in Script.AttachNode. The bool goes out as one byte, 1 or 0, so the message is 1 + 2 + 4
        /// + 4 + 1 = 12 bytes, matching the capacity below.
        /// </summary>
        void AttachScriptNode(ushort _uiAssetId,uint _uiNodeId,uint _uiUpNodeId,bool _bAsChild)
        {
            Script script;
            if(!TryGetAsset(_uiAssetId,out script))
                throw new ProjectManagerException(string.Format("No such script: {0}",_uiAssetId));
            if(!script.IsVisual)
                throw new ProjectManagerException(string.Format("Script isn't visual: {0}",_uiAssetId));

            try
            {
                script.AttachNode(_uiNodeId,_uiUpNodeId,_bAsChild);
            }
            catch
            {
                throw new ProjectManagerException(string.Format("Cannot attach node {0} to {1} in script {2}",_uiNodeId,_uiUpNodeId,_uiAssetId));
            }

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage(12);

                loMessage.Write((byte)ServerMessageType.AttachScriptNode);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_uiNodeId);
                loMessage.Write(_uiUpNodeId);
                loMessage.Write(_bAsChild?(byte)1:(byte)0);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }

        /// <summary>
        /// Detaches the chain from start to end as Script.DetachNodeString defines it. The
        /// broadcast uses the same 11-byte layout as DeleteScriptNodeString, with a different type
        /// byte.
        /// </summary>
        void DetachScriptNodeString(ushort _uiAssetId,uint _uiStartNodeId,uint _uiEndNodeId)
        {
            Script script;
            if(!TryGetAsset(_uiAssetId,out script))
                throw new ProjectManagerException(string.Format("No such script: {0}",_uiAssetId));
            if(!script.IsVisual)
                throw new ProjectManagerException(string.Format("Script isn't visual: {0}",_uiAssetId));

            try
            {
                script.DetachNodeString(_uiStartNodeId,_uiEndNodeId);
            }
            catch
            {
                throw new ProjectManagerException(string.Format("Cannot detach nodes {0} to {1} in script {2}",_uiStartNodeId,_uiEndNodeId,_uiAssetId));
            }

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage(11);

                loMessage.Write((byte)ServerMessageType.DetachScriptNodeString);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_uiStartNodeId);
                loMessage.Write(_uiEndNodeId);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }

        /// <summary>
        /// Plugs a node into hole _uiHoleIndex of node _uiUpNodeId. The layout is a type byte,
        /// asset id, node id, up node id and hole index byte: 12 bytes.
        /// </summary>
        void AttachScriptNodePiece(ushort _uiAssetId,uint _uiNodeId,uint _uiUpNodeId,byte _uiHoleIndex)
        {
            Script script;
            if(!TryGetAsset(_uiAssetId,out script))
                throw new ProjectManagerException(string.Format("No such script: {0}",_uiAssetId));
            if(!script.IsVisual)
                throw new ProjectManagerException(string.Format("Script isn't visual: {0}",_uiAssetId));

            try
            {
                script.AttachNodePiece(_uiNodeId,_uiUpNodeId,_uiHoleIndex);
            }
            catch
            {
                throw new ProjectManagerException(string.Format("Cannot attach node piece {0} to {1} in script {2}",_uiNodeId,_uiUpNodeId,_uiAssetId));
            }

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage(12);

                loMessage.Write((byte)ServerMessageType.AttachScriptNodePiece);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_uiNodeId);
                loMessage.Write(_uiUpNodeId);
                loMessage.Write(_uiHoleIndex);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }

        /// <summary>
        /// Removes a node from the hole it is plugged into. Only the node id is needed, so the
        /// message is the type byte, asset id and node id, 7 bytes, within the 12-byte capacity
        /// requested.
        /// </summary>
        void DetachScriptNodePiece(ushort _uiAssetId,uint _uiNodeId)
        {
            Script script;
            if(!TryGetAsset(_uiAssetId,out script))
                throw new ProjectManagerException(string.Format("No such script: {0}",_uiAssetId));
            if(!script.IsVisual)
                throw new ProjectManagerException(string.Format("Script isn't visual: {0}",_uiAssetId));

            try
            {
                script.DetachNodePiece(_uiNodeId);
            }
            catch
            {
                throw new ProjectManagerException(string.Format("Cannot detach node piece {0}",_uiNodeId));
            }

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage(12);

                loMessage.Write((byte)ServerMessageType.DetachScriptNodePiece);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_uiNodeId);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }

        /// <summary>
        /// Sets a literal value in one hole of a node, reading that value from _reader in the
        /// format the hole's type requires. Because _reader is dynamic, the DeserializeHoleValue
        /// overload is picked at run time from the reader's actual type.
        /// </summary>
        void SetScriptNodeHoleValue(ushort _uiAssetId,ushort _uiMemberId,uint _uiNodeId,byte _uiHoleIndex,dynamic _reader)
        {
            Script script;
            if(!TryGetAsset(_uiAssetId,out script))
                throw new ProjectManagerException(string.Format("No such script: {0}",_uiAssetId));
            if(!script.IsVisual)
                throw new ProjectManagerException(string.Format("Script isn't visual: {0}",_uiAssetId));

            ScriptNode loNode;
            ScriptNodeHoleType loHoleType;
            object loHoleValue;
            try
            {
                loNode=script.NodesById[_uiNodeId];
                // The hole type comes from the static type table for the node's NodeType, indexed
                // by the hole index. If either indexer throws, for an unknown node id or a hole
                // index beyond that node type's holes, the catch below reports it.
                loHoleType=ScriptNodeData.sNodeTypeInfos[loNode.Data.NodeType].HoleTypes[_uiHoleIndex];
                loHoleValue=ScriptNodeData.DeserializeHoleValue(_reader,loHoleType);
            }
            catch
            {
                throw new ProjectManagerException(string.Format("Cannot set hole value for node {0} in script {1}",_uiNodeId,_uiAssetId));
            }

            // A hole that holds a ScriptNodeHolePluggable whose NodeId is not uint.MaxValue has a
            // node plugged into it, and a literal may not replace it; uint.MaxValue marks an empty
            // pluggable hole. This check runs after deserialization, so a malformed value is
            // reported first even when the hole is occupied.
            ScriptNodeHolePluggable loPluggableHoleValue=loNode.Data.HoleValues[_uiHoleIndex] as ScriptNodeHolePluggable;
            if(loPluggableHoleValue!=null && loPluggableHoleValue.NodeId!=uint.MaxValue)
                throw new ProjectManagerException(string.Format("Cannot set hole value for node {0} in script {1}: it already holds a node",_uiNodeId,_uiAssetId));

            loNode.Data.HoleValues[_uiHoleIndex]=loHoleValue;

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage(17);

                loMessage.Write((byte)ServerMessageType.SetScriptNodeHoleValue);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_uiMemberId);
                loMessage.Write(_uiNodeId);
                loMessage.Write(_uiHoleIndex);

                // The value is written again with the same hole type rather than forwarding the
                // client's bytes, so clients read it back with the matching DeserializeHoleValue.
                ScriptNodeData.SerializeHoleValue(loMessage,loHoleType,loHoleValue);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }

        /// <summary>
        /// Decodes sound-related client messages. SetSoundRawData carries the asset id (ushort), a
        /// byte count (uint) and the bytes; any other message type routed here is rejected.
        /// </summary>
        void HandleSoundMessage(ClientManager _client,ClientMessageType _msgType,NetIncomingMessage _msg)
        {
            switch(_msgType)
            {
                case ClientMessageType.SetSoundRawData:
                    {
                        ushort luiAssetId;
                        byte[] lrawData;
                        try
                        {
                            luiAssetId=_msg.ReadUInt16();
                            uint luiLength=_msg.ReadUInt32();
                            // Position and LengthBits are in bits, so this gives the number of
                            // whole bytes left. For example, LengthBits 800 and Position 48 leave
                            // 94 bytes, so a claimed length of 100 is refused before ReadBytes.
                            // Passing this check also keeps the count within the int cast below.
                            if(luiLength>(_msg.LengthBits-_msg.Position)/8)
                                throw new ProjectManagerException("Invalid message");
                            lrawData=_msg.ReadBytes((int)luiLength);
                        }
                        catch
                        {
                            // The explicit length check and any read past the end of the message
                            // both end here as the same "Invalid message" error.
                            throw new ProjectManagerException("Invalid message");
                        }

                        SetSoundRawData(luiAssetId,lrawData);
                    }
                    break;

                default:
                    throw new ProjectManagerException("HandleSoundMessage: Invalid message routing");
            }
        }

        /// <summary>
        /// Replaces a sound's whole data and forwards the same bytes behind a uint length prefix,
        /// the same layout HandleSoundMessage reads. No capacity hint is passed, since the payload
        /// size varies.
        /// </summary>
        void SetSoundRawData(ushort _uiAssetId,byte[] _rawData)
        {
            Sound sound;
            if(!TryGetAsset(_uiAssetId,out sound))
                throw new ProjectManagerException(string.Format("No such sound: {0}",_uiAssetId));

            sound.ReplaceRawData(_rawData);

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage();

                loMessage.Write((byte)ServerMessageType.SetSoundRawData);

                loMessage.Write(_uiAssetId);
                loMessage.Write((uint)_rawData.Length);
                loMessage.Write(_rawData);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }

        /// <summary>
        /// Decodes font client messages. SetFontBaseCharacterSize carries the asset id, width and
        /// height as ushorts; SetFontCharacterOffset carries the asset id, a uint character index,
        /// a flag byte and a ushort offset.
        /// </summary>
        void HandleFontMessage(ClientManager _client,ClientMessageType _msgType,NetIncomingMessage _msg)
        {
            switch(_msgType)
            {
                case ClientMessageType.SetFontBaseCharacterSize:
                    {
                        ushort luiAssetId;
                        ushort luiWidth;
                        ushort luiHeight;
                        try
                        {
                            luiAssetId=_msg.ReadUInt16();
                            luiWidth=_msg.ReadUInt16();
                            luiHeight=_msg.ReadUInt16();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        SetFontBaseCharacterSize(luiAssetId,luiWidth,luiHeight);
                    }
                    break;

                case ClientMessageType.SetFontCharacterOffset:
                    {
                        ushort luiAssetId;
                        uint luiCharacterIndex;
                        bool lbStartOffset;
                        ushort luiOffsetValue;
                        try
                        {
                            luiAssetId=_msg.ReadUInt16();
                            luiCharacterIndex=_msg.ReadUInt32();
                            // Any nonzero byte counts as true; when the server echoes the flag it
                            // writes 1 or 0.
                            lbStartOffset=_msg.ReadByte()!=0;
                            luiOffsetValue=_msg.ReadUInt16();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        SetFontCharacterOffset(luiAssetId,luiCharacterIndex,lbStartOffset,luiOffsetValue);
                    }
                    break;

                default:
                    throw new ProjectManagerException("HandleFontMessage: Invalid message routing");
            }
        }

        /// <summary>
        /// Sets width and height together. The shown code accepts any ushort, 0 included, and
        /// echoes both values in the order they were received.
        /// </summary>
        void SetFontBaseCharacterSize(ushort _uiAssetId,ushort _uiWidth,ushort _uiHeight)
        {
            Font font;
            if(!TryGetAsset(_uiAssetId,out font))
                throw new ProjectManagerException(string.Format("No such font: {0}",_uiAssetId));

            font.BaseCharacterWidth=_uiWidth;
            font.BaseCharacterHeight=_uiHeight;

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage();

                loMessage.Write((byte)ServerMessageType.SetFontBaseCharacterSize);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_uiWidth);
                loMessage.Write(_uiHeight);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }

        /// <summary>
        /// Changes either the start or the end offset of one character, chosen by _bStartOffset;
        /// the other offset stays as it was.
        /// </summary>
        void SetFontCharacterOffset(ushort _uiAssetId,uint _uiCharacterIndex,bool _bStartOffset,ushort _uiOffsetValue)
        {
            Font font;
            if(!TryGetAsset(_uiAssetId,out font))
                throw new ProjectManagerException(string.Format("No such font: {0}",_uiAssetId));

            // No try wraps this call, unlike the node methods, so whatever GetCharacterInfoAtIndex
            // throws for a bad index propagates unchanged, before any broadcast or dirty flag.
            Font.CharacterInfo characterInfo=font.GetCharacterInfoAtIndex(_uiCharacterIndex);
            if(_bStartOffset)
                characterInfo.StartOffset=_uiOffsetValue;
            else
                characterInfo.EndOffset=_uiOffsetValue;

            List<NetConnection> loChannels;
            if(maAssetChannels.TryGetValue(_uiAssetId,out loChannels) && loChannels.Count != 0)
            {
                NetOutgoingMessage loMessage=Server.CreateMessage();

                loMessage.Write((byte)ServerMessageType.SetFontCharacterOffset);

                loMessage.Write(_uiAssetId);
                loMessage.Write(_uiCharacterIndex);
                loMessage.Write(_bStartOffset?(byte)1:(byte)0);
                loMessage.Write(_uiOffsetValue);

                Server.SendMessage(loMessage,loChannels,NetDeliveryMethod.ReliableOrdered,0);
            }

            (Project.EntriesById[_uiAssetId]).NeedsWriteToDisk=true;
        }
    }
}
