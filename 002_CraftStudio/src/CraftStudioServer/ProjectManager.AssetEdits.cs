/*
 * Server handlers that apply clients' edits to project assets in memory: model nodes, textures,
 * animations, tilesets and maps. Each edit is checked for permission and valid fields, applied,
 * copied from the original field bytes to the asset's subscribers in maAssetChannels, and marks
 * the asset for writing to disk. Map streaming channel messages are passed on to the
 * ClientManager, and camera updates go to the other subscribers of an asset. The small helpers
 * look up assets, block types, quads and key frames and turn every bad id or value into a
 * ProjectManagerException, which is the error the callers see.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Lidgren.Network.Xna;
using Microsoft.Xna.Framework;
using static CraftStudioCommon.Network;

namespace CraftStudioServer
{
    partial class ProjectManager
    {
        // Edits of models, textures, model animations, tilesets and maps. Each is broadcast to the asset's subscribers
        // with the fields the client sent, as the server message of the same name.
        void HandleAssetEditMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            // Checked before reading any field, so a member without the right changes nothing and
            // nothing is sent.
            if (!_client.Member.CanEditAssets)
            {
                throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
            }

            // Bit position of the first field, saved so the same field bytes can be read again for
            // the broadcast after the switch has used them.
            long lFieldsPosition = _msg.Position;
            ushort uiAssetId;
            try
            {
                // The asset id comes first in every edit message; the broadcast lookup and the
                // dirty flag below both use it.
                uiAssetId = _msg.ReadUInt16();
                switch (_msgType)
                {
                    case ClientMessageType.SetModelNodePivotOffset:
                        GetModelNode(uiAssetId, _msg.ReadUInt16()).PivotOffset = _msg.ReadVector3();
                        break;

                    case ClientMessageType.SetModelBlockSize:
                        {
                            ModelNode node = GetModelNode(uiAssetId, _msg.ReadUInt16());
                            IntVector3 size = _msg.ReadIntVector3();
                            // Zero is allowed in any axis; only negative sizes are refused.
                            if (size.X < 0 || size.Y < 0 || size.Z < 0)
                                throw new ProjectManagerException(string.Format("Invalid block size: {0}, {1}, {2}", size.X, size.Y, size.Z));
                            node.Size = size;
                            // The UV quads are rebuilt for the new size, keeping the node's unwrap
                            // mode and its first quad offset.
                            node.SetupUVQuads(node.UVUnwrapMode, node.UVQuadOffsets[0], false);
                        }
                        break;

                    case ClientMessageType.SetModelBlockUVUnwrapMode:
                        {
                            ModelNode node = GetModelNode(uiAssetId, _msg.ReadUInt16());
                            // The unwrap mode byte is checked against the enum before SetupUVQuads
                            // uses it.
                            node.SetupUVQuads(ReadUVUnwrapMode(_msg), node.UVQuadOffsets[0], true);
                        }
                        break;

                    case ClientMessageType.SetModelBlockUVQuadOffset:
                        {
                            ModelNode node = GetModelNode(uiAssetId, _msg.ReadUInt16());
                            int iQuad = ReadQuadIndex(_msg, node.UVQuadOffsets.Length);
                            Point offset = _msg.ReadPoint();
                            // Only Custom mode uses the quad index to set one offset; in other
                            // modes the offset is passed to SetupUVQuads where the other cases
                            // pass UVQuadOffsets[0], and the index is read and checked but not
                            // used.
                            if (node.UVUnwrapMode == BlockUVUnwrapMode.Custom)
                                node.UVQuadOffsets[iQuad] = offset;
                            else
                                node.SetupUVQuads(node.UVUnwrapMode, offset, false);
                        }
                        break;

                    case ClientMessageType.SetModelBlockUVQuadTransform:
                        {
                            ModelNode node = GetModelNode(uiAssetId, _msg.ReadUInt16());
                            // The quad index is checked against the transform array's own length.
                            node.UVQuadTransforms[ReadQuadIndex(_msg, node.UVQuadTransforms.Length)] = (BlockUVQuadTransform)_msg.ReadByte();
                        }
                        break;

                    case ClientMessageType.AddAnimationToModel:
                        {
                            Model model = GetAsset<Model>(uiAssetId);
                            // GetAsset makes sure the id names an existing ModelAnimation before
                            // it is added to the model.
                            ushort uiAnimationId = GetAsset<ModelAnimation>(_msg.ReadUInt16()).Id;
                            // An animation can be listed only once per model.
                            if (model.Animations.Contains(uiAnimationId))
                                throw new ProjectManagerException(string.Format("Model {0} already has animation {1}", uiAssetId, uiAnimationId));
                            model.Animations.Add(uiAnimationId);
                        }
                        break;

                    case ClientMessageType.RemoveAnimationFromModel:
                        {
                            ushort uiAnimationId = _msg.ReadUInt16();
                            // List.Remove returns false when the id is absent, which is reported
                            // as an error.
                            if (!GetAsset<Model>(uiAssetId).Animations.Remove(uiAnimationId))
                                throw new ProjectManagerException(string.Format("Model {0} has no animation {1}", uiAssetId, uiAnimationId));
                        }
                        break;

                    case ClientMessageType.SetTextureSize:
                        {
                            // Works for any asset that exposes a Texture through ITextureAsset.
                            Texture texture = GetAsset<ITextureAsset>(uiAssetId).Texture;
                            ushort uiWidth = _msg.ReadUInt16();
                            ushort uiHeight = _msg.ReadUInt16();
                            // Both sides must pass IsPowerOfTwo and fall within the Texture
                            // minimum and maximum; one bad side refuses the whole change.
                            if (!IsPowerOfTwo(uiWidth) || !IsPowerOfTwo(uiHeight) || uiWidth < Texture.MinimumWidth || uiWidth > Texture.MaximumWidth || uiHeight < Texture.MinimumHeight || uiHeight > Texture.MaximumHeight)
                                throw new ProjectManagerException(string.Format("Invalid texture size: {0}x{1}", uiWidth, uiHeight));
                            texture.SetSize(uiWidth, uiHeight);
                        }
                        break;

                    case ClientMessageType.SetTexelRect:
                        {
                            Texture texture = GetAsset<ITextureAsset>(uiAssetId).Texture;
                            // Fields are x, y, width and height; as ushorts they cannot be
                            // negative, so only the right and bottom edges need checking.
                            Rectangle rect = new Rectangle(_msg.ReadUInt16(), _msg.ReadUInt16(), _msg.ReadUInt16(), _msg.ReadUInt16());
                            System.Drawing.Color color = System.Drawing.Color.FromArgb(_msg.ReadInt32());
                            // Right is X + Width: on a 16-texel-wide texture, x 10 with width 6
                            // ends at 16 and is accepted, width 7 ends at 17 and is refused.
                            if (rect.Right > texture.Image.Width || rect.Bottom > texture.Image.Height)
                                throw new ProjectManagerException(string.Format("Texel rect {0} is outside the texture", rect));
                            // Fills the half-open rectangle, so a zero width or height changes no
                            // texel.
                            for (int y = rect.Top; y < rect.Bottom; y++)
                                for (int x = rect.Left; x < rect.Right; x++)
                                    texture.SetPixel((ushort)x, (ushort)y, color);
                        }
                        break;

                    case ClientMessageType.SetTexelDataRect:
                        {
                            Texture texture = GetAsset<ITextureAsset>(uiAssetId).Texture;
                            ushort uiX = _msg.ReadUInt16();
                            ushort uiY = _msg.ReadUInt16();
                            // The PNG bytes are prefixed with their length as a UInt32.
                            byte[] pngData = _msg.ReadBytes((int)_msg.ReadUInt32());
                            try
                            {
                                texture.SetRect(uiX, uiY, pngData);
                            }
                            catch (ArgumentException)
                            {
                                // An ArgumentException from SetRect is reported as bad image data
                                // so the client gets the usual error type.
                                throw new ProjectManagerException("Texel data is not a PNG image");
                            }
                        }
                        break;

                    case ClientMessageType.SetModelAnimationDuration:
                        {
                            ushort uiDuration = _msg.ReadUInt16();
                            // Durations below ModelAnimation.MinimumDuration are refused.
                            if (uiDuration < ModelAnimation.MinimumDuration)
                                throw new ProjectManagerException(string.Format("Invalid animation duration: {0}", uiDuration));
                            GetAsset<ModelAnimation>(uiAssetId).Duration = uiDuration;
                        }
                        break;

                    case ClientMessageType.SetModelAnimationHoldLastKeyframe:
                        GetAsset<ModelAnimation>(uiAssetId).HoldLastKeyframe = _msg.ReadBoolean();
                        break;

                    case ClientMessageType.SetModelAnimationNodeKeyFrame:
                        {
                            ModelAnimation animation = GetAsset<ModelAnimation>(uiAssetId);
                            string strNodeName = _msg.ReadString();
                            ushort uiFrame = _msg.ReadUInt16();
                            TransformMode mode = (TransformMode)_msg.ReadByte();
                            ModelNodeAnimation nodeAnimation;
                            // A node with no animation yet gets a new one, which is stored at the
                            // end of this case only if the key frame was set.
                            if (!animation.NodeAnimationByNodeNames.TryGetValue(strNodeName, out nodeAnimation))
                                nodeAnimation = new ModelNodeAnimation();
                            // The value read after the frame depends on the mode; an unknown mode
                            // throws before anything is stored.
                            switch (mode)
                            {
                                case TransformMode.Position: nodeAnimation.SetPositionKeyFrame(uiFrame, _msg.ReadVector3()); break;
                                case TransformMode.Orientation: nodeAnimation.SetOrientationKeyFrame(uiFrame, _msg.ReadQuaternion()); break;
                                case TransformMode.BlockSize: nodeAnimation.SetBlockSizeKeyFrame(uiFrame, _msg.ReadIntVector3()); break;
                                case TransformMode.PivotOffset: nodeAnimation.SetPivotOffsetKeyFrame(uiFrame, _msg.ReadVector3()); break;
                                case TransformMode.Scale: nodeAnimation.SetScaleKeyFrame(uiFrame, _msg.ReadVector3()); break;
                                default: throw new ProjectManagerException(string.Format("Invalid transform mode: {0}", mode));
                            }
                            // Needed to add a new node animation; for an existing one it stores
                            // the same object again.
                            animation.NodeAnimationByNodeNames[strNodeName] = nodeAnimation;
                        }
                        break;

                    case ClientMessageType.SetModelAnimationNodeKeyFrameInterpolationMode:
                        {
                            // Field order: node name, transform mode, frame, then interpolation
                            // mode; GetKeyFrames refuses unknown nodes and modes.
                            IDictionary keyFrames = GetKeyFrames(GetAsset<ModelAnimation>(uiAssetId), _msg.ReadString(), (TransformMode)_msg.ReadByte());
                            ModelNodeKeyFrame keyFrame = GetKeyFrame(keyFrames, _msg.ReadUInt16());
                            InterpolationMode interpolationMode = (InterpolationMode)_msg.ReadByte();
                            // A byte outside the enum's defined values is refused.
                            if (!Enum.IsDefined(typeof(InterpolationMode), interpolationMode))
                                throw new ProjectManagerException(string.Format("Invalid interpolation mode: {0}", interpolationMode));
                            keyFrame.InterpolationMode = interpolationMode;
                        }
                        break;

                    case ClientMessageType.RemoveModelAnimationNodeKeyFrame:
                        {
                            IDictionary keyFrames = GetKeyFrames(GetAsset<ModelAnimation>(uiAssetId), _msg.ReadString(), (TransformMode)_msg.ReadByte());
                            ushort uiFrame = _msg.ReadUInt16();
                            // Called only for its check that a key frame exists at this frame.
                            GetKeyFrame(keyFrames, uiFrame);
                            keyFrames.Remove(uiFrame);
                        }
                        break;

                    case ClientMessageType.MoveModelAnimationNodeKeyFrame:
                        {
                            IDictionary keyFrames = GetKeyFrames(GetAsset<ModelAnimation>(uiAssetId), _msg.ReadString(), (TransformMode)_msg.ReadByte());
                            ushort uiFrame = _msg.ReadUInt16();
                            ushort uiNewFrame = _msg.ReadUInt16();
                            ModelNodeKeyFrame keyFrame = GetKeyFrame(keyFrames, uiFrame);
                            // Moving a key frame onto its own frame is also refused, since that
                            // frame already holds it.
                            if (keyFrames.Contains(uiNewFrame))
                                throw new ProjectManagerException(string.Format("There is already a key frame at frame {0}", uiNewFrame));
                            // The old entry is removed before the same key frame object is stored
                            // under the new frame.
                            keyFrames.Remove(uiFrame);
                            keyFrames[uiNewFrame] = keyFrame;
                        }
                        break;

                    case ClientMessageType.SetTileSetTileSize:
                        {
                            TileSet tileSet = GetAsset<TileSet>(uiAssetId);
                            ushort uiTileSize = _msg.ReadUInt16();
                            // The tile size must pass IsPowerOfTwo and fall within the TileSet
                            // minimum and maximum.
                            if (!IsPowerOfTwo(uiTileSize) || uiTileSize < TileSet.MinimumTileSize || uiTileSize > TileSet.MaximumTileSize)
                                throw new ProjectManagerException(string.Format("Invalid tile size: {0}", uiTileSize));
                            tileSet.TileSize = uiTileSize;
                        }
                        break;

                    case ClientMessageType.SetBlockTypeShape:
                        {
                            TileSet tileSet = GetAsset<TileSet>(uiAssetId);
                            BlockType blockType = GetBlockType(tileSet, _msg.ReadByte());
                            BlockShape shape = (BlockShape)_msg.ReadByte();
                            // A shape is accepted only if it is a key of
                            // BlockLayout.QuadsPerShape.
                            if (!BlockLayout.QuadsPerShape.ContainsKey(shape))
                                throw new ProjectManagerException(string.Format("Invalid block shape: {0}", shape));
                            blockType.Shape = shape;
                            // UV quads are rebuilt after a shape change, keeping the mode, the
                            // first quad offset and the tileset's tile size.
                            blockType.SetupUVQuads(blockType.UVUnwrapMode, blockType.UVQuadOffsets[0], tileSet.TileSize);
                        }
                        break;

                    case ClientMessageType.SetBlockTypeUVUnwrapMode:
                        {
                            TileSet tileSet = GetAsset<TileSet>(uiAssetId);
                            BlockType blockType = GetBlockType(tileSet, _msg.ReadByte());
                            blockType.SetupUVQuads(ReadUVUnwrapMode(_msg), blockType.UVQuadOffsets[0], tileSet.TileSize);
                        }
                        break;

                    case ClientMessageType.SetBlockTypeUVQuadOffset:
                        {
                            TileSet tileSet = GetAsset<TileSet>(uiAssetId);
                            BlockType blockType = GetBlockType(tileSet, _msg.ReadByte());
                            int iQuad = ReadQuadIndex(_msg, blockType.UVQuadOffsets.Length);
                            Point offset = _msg.ReadPoint();
                            // Same rule as for model blocks: Custom mode sets one quad, other
                            // modes pass the offset to SetupUVQuads.
                            if (blockType.UVUnwrapMode == BlockUVUnwrapMode.Custom)
                                blockType.UVQuadOffsets[iQuad] = offset;
                            else
                                blockType.SetupUVQuads(blockType.UVUnwrapMode, offset, tileSet.TileSize);
                        }
                        break;

                    case ClientMessageType.SetBlockTypeUVQuadTransform:
                        {
                            BlockType blockType = GetBlockType(GetAsset<TileSet>(uiAssetId), _msg.ReadByte());
                            blockType.UVQuadTransforms[ReadQuadIndex(_msg, blockType.UVQuadTransforms.Length)] = (BlockUVQuadTransform)_msg.ReadByte();
                        }
                        break;

                    case ClientMessageType.SetMapTileSetId:
                        {
                            Map map = GetAsset<Map>(uiAssetId);
                            // GetAsset checks that the id names an existing TileSet before the map
                            // points to it.
                            map.TileSetId = GetAsset<TileSet>(_msg.ReadUInt16()).Id;
                        }
                        break;

                    case ClientMessageType.SetMapBlockCuboidAt:
                        {
                            Map map = GetAsset<Map>(uiAssetId);
                            IntVector3 start = _msg.ReadIntVector3();
                            IntVector3 end = _msg.ReadIntVector3();
                            byte uiBlockType = _msg.ReadByte();
                            BlockOrientation orientation = (BlockOrientation)_msg.ReadByte();
                            // Chunks are loaded on demand, before the block change needs them.
                            LoadMapChunks(map);
                            map.SetBlockCuboidAt(start, end, uiBlockType, orientation);
                        }
                        break;

                    // Reached only if the caller routes a message type this switch does not
                    // handle.
                    default:
                        throw new ProjectManagerException("HandleAssetEditMessage: Invalid message routing");
                }
            }
            catch (IndexOutOfRangeException)
            {
                throw new ProjectManagerException("Invalid message");
            }

            // Back to the asset id, so the broadcast copies the fields exactly as the client sent
            // them.
            _msg.Position = lFieldsPosition;

            ServerMessageType broadcastType;
            List<NetConnection> lSubscribers;
            // The server message type is found by name, so a client type is broadcast only if
            // ServerMessageType has a member of the same name; either way the asset is still
            // marked for writing.
            if (Enum.TryParse(_msgType.ToString(), out broadcastType) && maAssetChannels.TryGetValue(uiAssetId, out lSubscribers) && lSubscribers.Count > 0)
            {
                NetOutgoingMessage msgEdit = Server.CreateMessage();
                msgEdit.Write((byte)broadcastType);
                // Copies the asset id and every field byte after it; all subscribers get it, the
                // sender too if it is subscribed.
                msgEdit.Write(_msg.ReadBytes(_msg.LengthBytes - _msg.PositionInBytes));
                // Reliable ordered delivery on channel 0 keeps each connection's edits in the
                // order the server applied them.
                Server.SendMessage(msgEdit, lSubscribers, NetDeliveryMethod.ReliableOrdered, 0);
            }

            // Asks for the asset to be written to disk later, not at once.
            Project.EntriesById[uiAssetId].NeedsWriteToDisk = true;
        }

        void HandleMapStreamingMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            try
            {
                // The channel id is the first field of every streaming message.
                ushort uiChannelId = _msg.ReadUInt16();
                switch (_msgType)
                {
                    case ClientMessageType.CreateMapStreamingChannel:
                        {
                            ushort uiMapId = _msg.ReadUInt16();
                            ushort uiRevisionId = _msg.ReadUInt16();
                            IntVector3 cubeCenterChunk = _msg.ReadIntVector3();
                            IntVector3 cubeChunkDistance = _msg.ReadIntVector3();

                            // The current revision of a map is loaded without its chunks
                            Map map;
                            // ushort.MaxValue as revision means the current one; if no map has
                            // this id, nothing is loaded and the channel is still created.
                            if (uiRevisionId == ushort.MaxValue && TryGetAsset(uiMapId, out map))
                                LoadMapChunks(map);

                            _client.CreateMapStreamingChannel(uiChannelId, uiMapId, uiRevisionId, cubeCenterChunk, cubeChunkDistance);
                        }
                        break;

                    case ClientMessageType.UpdateMapStreamingChannel:
                        // Fields in order: new center chunk, then chunk distance.
                        _client.UpdateMapStreamingChannel(uiChannelId, _msg.ReadIntVector3(), _msg.ReadIntVector3());
                        break;

                    case ClientMessageType.CancelMapStreamingChannel:
                        _client.CancelMapStreamingChannel(uiChannelId);
                        break;

                    default:
                        throw new ProjectManagerException("HandleMapStreamingMessage: Invalid message routing");
                }
            }
            catch (IndexOutOfRangeException)
            {
                throw new ProjectManagerException("Invalid message");
            }
        }

        // Relays a subscriber's camera to the asset's other subscribers
        void HandleAssetSubscriberCameraMessage(ClientManager _client, NetIncomingMessage _msg)
        {
            ushort uiAssetId;
            byte[] camera;
            try
            {
                uiAssetId = _msg.ReadUInt16();
                // The camera bytes are passed on as they are, without being parsed.
                camera = _msg.ReadBytes(_msg.LengthBytes - _msg.PositionInBytes);
            }
            catch
            {
                throw new ProjectManagerException("Invalid message");
            }

            List<NetConnection> lSubscribers;
            // Only a subscriber of the asset may send its camera.
            if (!maAssetChannels.TryGetValue(uiAssetId, out lSubscribers) || !lSubscribers.Contains(_client.Connection))
            {
                throw new ProjectManagerException(string.Format("User \"{0}\" is not subscribed to asset {1}", _client.Member.Username, uiAssetId));
            }

            NetOutgoingMessage msgCamera = Server.CreateMessage();
            msgCamera.Write((byte)ServerMessageType.UpdateAssetSubscriberCamera);
            msgCamera.Write(uiAssetId);
            // The member id tells receivers whose camera this is.
            msgCamera.Write(_client.Member.Id);
            msgCamera.Write(camera);
            // The sender is left out; if no one else is subscribed, the message is built but not
            // sent.
            List<NetConnection> lOtherSubscribers = lSubscribers.Where(connection => connection != _client.Connection).ToList();
            if (lOtherSubscribers.Count > 0)
            {
                Server.SendMessage(msgCamera, lOtherSubscribers, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }

        T GetAsset<T>(ushort _uiAssetId) where T : class
        {
            T asset;
            if (!TryGetAsset(_uiAssetId, out asset))
            {
                // The message names the expected type, e.g. "No such Map: 7".
                throw new ProjectManagerException(string.Format("No such {0}: {1}", typeof(T).Name, _uiAssetId));
            }
            return asset;
        }

        void LoadMapChunks(Map _map)
        {
            // Null Chunks means not loaded yet; once loaded they are not read again.
            if (_map.Chunks == null)
            {
                SetupProjectDirectory();
                // Chunks come from the "chunks" file of the asset's current revision,
                // ushort.MaxValue.
                _map.LoadChunksFromFile(GetPathForAssetAtRevision(_map.Id, ushort.MaxValue) + "chunks");
            }
        }

        static BlockUVUnwrapMode ReadUVUnwrapMode(NetIncomingMessage _msg)
        {
            BlockUVUnwrapMode unwrapMode = (BlockUVUnwrapMode)_msg.ReadByte();
            // Any byte that is not a defined BlockUVUnwrapMode is refused.
            if (!Enum.IsDefined(typeof(BlockUVUnwrapMode), unwrapMode))
            {
                throw new ProjectManagerException(string.Format("Invalid UV unwrap mode: {0}", unwrapMode));
            }
            return unwrapMode;
        }

        static int ReadQuadIndex(NetIncomingMessage _msg, int _iQuadCount)
        {
            byte uiQuad = _msg.ReadByte();
            // Valid indices are 0 to count - 1: with 6 quads, 6 is refused.
            if (uiQuad >= _iQuadCount)
            {
                throw new ProjectManagerException(string.Format("No such quad: {0}", uiQuad));
            }
            return uiQuad;
        }

        static BlockType GetBlockType(TileSet _tileSet, byte _uiBlockTypeIndex)
        {
            // Valid indices are 0 to BlockTypes.Length - 1.
            if (_uiBlockTypeIndex >= _tileSet.BlockTypes.Length)
            {
                throw new ProjectManagerException(string.Format("No such block type: {0}", _uiBlockTypeIndex));
            }
            return _tileSet.BlockTypes[_uiBlockTypeIndex];
        }

        // The key frames of one transform of a node, by frame
        static IDictionary GetKeyFrames(ModelAnimation _animation, string _strNodeName, TransformMode _mode)
        {
            ModelNodeAnimation nodeAnimation;
            if (!_animation.NodeAnimationByNodeNames.TryGetValue(_strNodeName, out nodeAnimation))
            {
                throw new ProjectManagerException(string.Format("Animation {0} has no node named \"{1}\"", _animation.Id, _strNodeName));
            }

            // Each transform mode has its own key frame dictionary in the node animation.
            switch (_mode)
            {
                case TransformMode.Position: return nodeAnimation.PositionKeyFrames;
                case TransformMode.Orientation: return nodeAnimation.OrientationKeyFrames;
                case TransformMode.BlockSize: return nodeAnimation.BlockSizeKeyFrames;
                case TransformMode.PivotOffset: return nodeAnimation.PivotOffsetKeyFrames;
                case TransformMode.Scale: return nodeAnimation.ScaleKeyFrames;
                default: throw new ProjectManagerException(string.Format("Invalid transform mode: {0}", _mode));
            }
        }

        static ModelNodeKeyFrame GetKeyFrame(IDictionary _keyFrames, ushort _uiFrame)
        {
            // The frame is boxed as a ushort, so it only matches dictionary keys of that same
            // type.
            if (!_keyFrames.Contains(_uiFrame))
            {
                throw new ProjectManagerException(string.Format("There is no key frame at frame {0}", _uiFrame));
            }
            return (ModelNodeKeyFrame)_keyFrames[_uiFrame];
        }
    }
}
