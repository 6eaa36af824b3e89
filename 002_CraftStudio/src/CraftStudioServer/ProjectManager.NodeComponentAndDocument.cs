/*
 * Applies edits from connected members to the node trees of models and scenes, to the components
 * on scene nodes, and to documents and the shared whiteboard, then relays each applied change to
 * other clients. Node edits look up the asset id as a Model first and then as a Scene, and check
 * the node before the tree is changed, throwing ProjectManagerException when the lookup fails.
 * After a change, if the asset's entry in maAssetChannels has subscribers, a message is built that
 * starts with a ServerMessageType byte and the asset id, and it is sent ReliableOrdered on channel
 * 0. Asset edits then flag the project entry with NeedsWriteToDisk so the change is saved later.
 * Document edits go through ApplyDocumentMutation with the document's OT instance, and the
 * transform it returns is what gets broadcast. Whiteboard edits go to every connection and are not
 * flagged for writing.
 */
using System;
using System.Collections.Generic;
using CraftStudioCommon;
using static CraftStudioCommon.Network;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using Lidgren.Network;
using Lidgren.Network.Xna;
using Microsoft.Xna.Framework;
using NuclearOT;

namespace CraftStudioServer
{
    internal partial class ProjectManager
    {
        /// <summary>
        /// Moves a node under a new parent, or to the root level when the parent id is NullNodeId,
        /// at a given position among its siblings. Cycles and self-parenting are rejected before
        /// the tree changes. When _bKeepLocalTransform is false, the node keeps its world placement
        /// rather than its local values.
        /// </summary>
        private void SetNodeParent(ushort _uiAssetId, ushort _uiNodeId, ushort _uiParentNodeId, ushort _uiInsertIndex, bool _bKeepLocalTransform)
        {
            // This check is needed on its own because the ancestor walk below starts from the
            // parent's parent. Without it, a node named as its own parent would never be matched.
            if (_uiParentNodeId == _uiNodeId)
            {
                throw new ProjectManagerException("A node cannot be its own parent");
            }
            Model model;
            Scene scene;
            if (this.TryGetAsset<Model>(_uiAssetId, out model))
            {
                ModelNode modelNode = this.GetModelNode(_uiAssetId, _uiNodeId);
                if (_uiParentNodeId != ModelNode.NullNodeId)
                {
                    ModelNode parentNode = this.GetModelNode(_uiAssetId, _uiParentNodeId);
                    // An index past the end is clamped to the child count, so it appends. For
                    // example, with 3 children a requested index of 10 becomes 3.
                    _uiInsertIndex = Math.Min(_uiInsertIndex, (ushort)parentNode.Children.Count);
                    ModelNode ancestorNode = parentNode;
                    // Walks from the new parent up to a root. Meeting the moved node means the new
                    // parent is one of its descendants. For example, in the chain A→B→C, moving A
                    // under C visits B and then A, and throws.
                    while (ancestorNode.ParentNodeId != ModelNode.NullNodeId)
                    {
                        ancestorNode = model.NodeTree.NodesById[ancestorNode.ParentNodeId];
                        if (ancestorNode.NodeId == _uiNodeId)
                        {
                            throw new ProjectManagerException(string.Format("Cannot make node {0} a child of its descendants", _uiNodeId));
                        }
                    }
                }
                else
                {
                    // At root level the clamp uses the number of root nodes instead of a parent's
                    // children.
                    _uiInsertIndex = Math.Min(_uiInsertIndex, (ushort)model.NodeTree.RootNodes.Count);
                }
                // Identity is only a placeholder here. It is read only when the world matrix is
                // captured below.
                Matrix globalMatrix = MonoHelpers.MatrixIdentity;
                if (!_bKeepLocalTransform)
                {
                    // The world anchor matrix must be captured before reparenting. Afterwards, the
                    // same local values would be measured from the new parent and the node would
                    // jump in world space.
                    globalMatrix = modelNode.ComputeGlobalAnchorMatrix();
                }
                model.NodeTree.SetNodeParent(_uiNodeId, _uiParentNodeId, _uiInsertIndex);
                if (!_bKeepLocalTransform)
                {
                    // Rebuilds the local position, orientation and scale from the captured world
                    // matrix, now relative to the new parent, so the node stays where it was.
                    modelNode.SetupFromGlobalAnchorMatrix(globalMatrix);
                }
            }
            else if (this.TryGetAsset<Scene>(_uiAssetId, out scene))
            {
                // Mirrors the model branch. For scenes, the world matrix comes from
                // ComputeGlobalMatrix and is restored with SetupFromGlobalMatrix.
                SceneNode sceneNode = this.GetSceneNode(_uiAssetId, _uiNodeId);
                if (_uiParentNodeId != SceneNode.NullNodeId)
                {
                    SceneNode parentNode = this.GetSceneNode(_uiAssetId, _uiParentNodeId);
                    _uiInsertIndex = Math.Min(_uiInsertIndex, (ushort)parentNode.Children.Count);
                    SceneNode ancestorNode = parentNode;
                    while (ancestorNode.ParentNodeId != SceneNode.NullNodeId)
                    {
                        ancestorNode = scene.NodeTree.NodesById[ancestorNode.ParentNodeId];
                        if (ancestorNode.NodeId == _uiNodeId)
                        {
                            throw new ProjectManagerException(string.Format("Cannot make node {0} a child of its descendants", _uiNodeId));
                        }
                    }
                }
                else
                {
                    _uiInsertIndex = Math.Min(_uiInsertIndex, (ushort)scene.NodeTree.RootNodes.Count);
                }
                Matrix globalMatrix = MonoHelpers.MatrixIdentity;
                if (!_bKeepLocalTransform)
                {
                    globalMatrix = sceneNode.ComputeGlobalMatrix();
                }
                scene.NodeTree.SetNodeParent(_uiNodeId, _uiParentNodeId, _uiInsertIndex);
                if (!_bKeepLocalTransform)
                {
                    sceneNode.SetupFromGlobalMatrix(globalMatrix);
                }
            }
            else
            {
                // The id resolved to neither a model nor a scene, so nothing was changed.
                throw new ProjectManagerException("No such model or scene: " + _uiAssetId);
            }
            List<NetConnection> subscribers;
            // The message carries the clamped insert index, so clients replay the index actually
            // applied rather than the one requested.
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out subscribers) && subscribers.Count > 0)
            {
                NetOutgoingMessage msg = this.Server.CreateMessage();
                msg.Write((byte)ServerMessageType.SetNodeParent);
                msg.Write(_uiAssetId);
                msg.Write(_uiNodeId);
                msg.Write(_uiParentNodeId);
                msg.Write(_uiInsertIndex);
                // The flag is forwarded so clients apply the same choice between keeping local
                // values and keeping world placement.
                msg.Write(_bKeepLocalTransform);
                this.Server.SendMessage(msg, subscribers, NetDeliveryMethod.ReliableOrdered, 0);
            }
            // Only reached after a successful change, because every failure path above throws
            // first.
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Renames a node in a model or scene. The name is validated by EnsureValidAssetNodeName
        /// before any asset lookup, so a bad name fails even when the asset or node id is also
        /// wrong.
        /// </summary>
        private void SetNodeName(ushort _uiAssetId, ushort _uiNodeId, string _strNewName)
        {
            EnsureValidAssetNodeName(_strNewName);
            Model model;
            Scene scene;
            if (this.TryGetAsset<Model>(_uiAssetId, out model))
            {
                // An explicit existence check gives a message naming both ids before the tree's
                // own rename is called.
                if (!model.NodeTree.NodesById.ContainsKey(_uiNodeId))
                {
                    throw new ProjectManagerException(string.Format("There is no node with id {0} in model {1}", _uiNodeId, _uiAssetId));
                }
                model.NodeTree.SetNodeName(_uiNodeId, _strNewName);
            }
            else if (this.TryGetAsset<Scene>(_uiAssetId, out scene))
            {
                if (!scene.NodeTree.NodesById.ContainsKey(_uiNodeId))
                {
                    throw new ProjectManagerException(string.Format("There is no node with id {0} in scene {1}", _uiNodeId, _uiAssetId));
                }
                // The scene branch applies the same check and rename to the scene's tree.
                scene.NodeTree.SetNodeName(_uiNodeId, _strNewName);
            }
            else
            {
                throw new ProjectManagerException("No such model or scene: " + _uiAssetId);
            }
            List<NetConnection> subscribers;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out subscribers) && subscribers.Count > 0)
            {
                NetOutgoingMessage msg = this.Server.CreateMessage();
                msg.Write((byte)ServerMessageType.SetNodeName);
                msg.Write(_uiAssetId);
                msg.Write(_uiNodeId);
                // The new name is sent as given, after validation succeeded.
                msg.Write(_strNewName);
                this.Server.SendMessage(msg, subscribers, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Removes a node from a model or scene after confirming it exists. Unknown ids throw
        /// rather than being ignored.
        /// </summary>
        private void DeleteNode(ushort _uiAssetId, ushort _uiNodeId)
        {
            Model model;
            Scene scene;
            if (this.TryGetAsset<Model>(_uiAssetId, out model))
            {
                if (!model.NodeTree.NodesById.ContainsKey(_uiNodeId))
                {
                    throw new ProjectManagerException(string.Format("There is no node with id {0} in model {1}", _uiNodeId, _uiAssetId));
                }
                model.NodeTree.DeleteNode(_uiNodeId);
            }
            else if (this.TryGetAsset<Scene>(_uiAssetId, out scene))
            {
                if (!scene.NodeTree.NodesById.ContainsKey(_uiNodeId))
                {
                    throw new ProjectManagerException(string.Format("There is no node with id {0} in scene {1}", _uiNodeId, _uiAssetId));
                }
                scene.NodeTree.DeleteNode(_uiNodeId);
            }
            else
            {
                throw new ProjectManagerException("No such model or scene: " + _uiAssetId);
            }
            List<NetConnection> subscribers;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out subscribers) && subscribers.Count > 0)
            {
                // The initial capacity of 5 bytes fits the payload exactly: 1 type byte plus two
                // 2-byte ushort ids.
                NetOutgoingMessage msg = this.Server.CreateMessage(5);
                msg.Write((byte)ServerMessageType.DeleteNode);
                msg.Write(_uiAssetId);
                msg.Write(_uiNodeId);
                this.Server.SendMessage(msg, subscribers, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Sets a node's local position. The member id plays no part in the change itself; it is
        /// only forwarded so clients can tell who made the edit.
        /// </summary>
        private void SetNodePosition(ushort _uiAssetId, ushort _uiMemberId, ushort _uiNodeId, Vector3 _vPosition)
        {
            Model model;
            Scene scene;
            if (this.TryGetAsset<Model>(_uiAssetId, out model))
            {
                ModelNode modelNode;
                if (!model.NodeTree.NodesById.TryGetValue(_uiNodeId, out modelNode))
                {
                    throw new ProjectManagerException(string.Format("There is no node with id {0} in model {1}", _uiNodeId, _uiAssetId));
                }
                // Model nodes hold the position directly, while scene nodes (below) keep it in
                // their Transform.
                modelNode.Position = _vPosition;
            }
            else if (this.TryGetAsset<Scene>(_uiAssetId, out scene))
            {
                SceneNode sceneNode;
                if (!scene.NodeTree.NodesById.TryGetValue(_uiNodeId, out sceneNode))
                {
                    throw new ProjectManagerException(string.Format("There is no node with id {0} in scene {1}", _uiNodeId, _uiAssetId));
                }
                sceneNode.Transform.Position = _vPosition;
            }
            else
            {
                throw new ProjectManagerException("No such model or scene: " + _uiAssetId);
            }
            List<NetConnection> subscribers;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out subscribers) && subscribers.Count > 0)
            {
                // The capacity of 19 bytes matches 1 type byte, three 2-byte ids and a Vector3
                // written as three 4-byte floats.
                NetOutgoingMessage msg = this.Server.CreateMessage(19);
                msg.Write((byte)ServerMessageType.SetNodePosition);
                msg.Write(_uiAssetId);
                // In the transform messages the member id comes before the node id. The component
                // message further down orders them differently.
                msg.Write(_uiMemberId);
                msg.Write(_uiNodeId);
                msg.Write(_vPosition);
                this.Server.SendMessage(msg, subscribers, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Sets a node's local orientation. It follows the same lookup, broadcast and dirty-flag
        /// pattern as the position handler.
        /// </summary>
        private void SetNodeOrientation(ushort _uiAssetId, ushort _uiMemberId, ushort _uiNodeId, Quaternion _qOrientation)
        {
            Model model;
            Scene scene;
            if (this.TryGetAsset<Model>(_uiAssetId, out model))
            {
                ModelNode modelNode;
                if (!model.NodeTree.NodesById.TryGetValue(_uiNodeId, out modelNode))
                {
                    throw new ProjectManagerException(string.Format("There is no node with id {0} in model {1}", _uiNodeId, _uiAssetId));
                }
                modelNode.Orientation = _qOrientation;
            }
            else if (this.TryGetAsset<Scene>(_uiAssetId, out scene))
            {
                SceneNode sceneNode;
                if (!scene.NodeTree.NodesById.TryGetValue(_uiNodeId, out sceneNode))
                {
                    throw new ProjectManagerException(string.Format("There is no node with id {0} in scene {1}", _uiNodeId, _uiAssetId));
                }
                sceneNode.Transform.Orientation = _qOrientation;
            }
            else
            {
                throw new ProjectManagerException("No such model or scene: " + _uiAssetId);
            }
            List<NetConnection> subscribers;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out subscribers) && subscribers.Count > 0)
            {
                NetOutgoingMessage msg = this.Server.CreateMessage(17);
                msg.Write((byte)ServerMessageType.SetNodeOrientation);
                msg.Write(_uiAssetId);
                msg.Write(_uiMemberId);
                msg.Write(_uiNodeId);
                // The call is made as a static method, which selects the CraftStudioCommon
                // serializer for the quaternion even though Lidgren.Network.Xna is also imported.
                CraftStudioCommon.Serialization.XNAExtensions.Write(msg, _qOrientation);
                this.Server.SendMessage(msg, subscribers, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Sets a node's local scale. It follows the same pattern as the position handler, with the
        /// vector stored as Scale.
        /// </summary>
        private void SetNodeScale(ushort _uiAssetId, ushort _uiMemberId, ushort _uiNodeId, Vector3 _vScale)
        {
            Model model;
            Scene scene;
            if (this.TryGetAsset<Model>(_uiAssetId, out model))
            {
                ModelNode modelNode;
                if (!model.NodeTree.NodesById.TryGetValue(_uiNodeId, out modelNode))
                {
                    throw new ProjectManagerException(string.Format("There is no node with id {0} in model {1}", _uiNodeId, _uiAssetId));
                }
                modelNode.Scale = _vScale;
            }
            else if (this.TryGetAsset<Scene>(_uiAssetId, out scene))
            {
                SceneNode sceneNode;
                if (!scene.NodeTree.NodesById.TryGetValue(_uiNodeId, out sceneNode))
                {
                    throw new ProjectManagerException(string.Format("There is no node with id {0} in scene {1}", _uiNodeId, _uiAssetId));
                }
                sceneNode.Transform.Scale = _vScale;
            }
            else
            {
                throw new ProjectManagerException("No such model or scene: " + _uiAssetId);
            }
            List<NetConnection> subscribers;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out subscribers) && subscribers.Count > 0)
            {
                NetOutgoingMessage msg = this.Server.CreateMessage(17);
                msg.Write((byte)ServerMessageType.SetNodeScale);
                msg.Write(_uiAssetId);
                msg.Write(_uiMemberId);
                msg.Write(_uiNodeId);
                msg.Write(_vScale);
                this.Server.SendMessage(msg, subscribers, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Resolves a model node by asset id and node id. Separate messages distinguish a missing
        /// model from a missing node. SetNodeParent uses it for both the moved node and its new
        /// parent.
        /// </summary>
        private ModelNode GetModelNode(ushort _uiAssetId, ushort _uiNodeId)
        {
            Model model;
            if (!this.TryGetAsset<Model>(_uiAssetId, out model))
            {
                throw new ProjectManagerException("No such model: " + _uiAssetId);
            }
            ModelNode modelNode;
            if (!model.NodeTree.NodesById.TryGetValue(_uiNodeId, out modelNode))
            {
                throw new ProjectManagerException(string.Format("There is no node with id {0} in model {1}", _uiNodeId, _uiAssetId));
            }
            return modelNode;
        }

        /// <summary>
        /// Scene counterpart of GetModelNode. The component handlers below rely on it, so they only
        /// accept scene assets and throw for a model id.
        /// </summary>
        private SceneNode GetSceneNode(ushort _uiAssetId, ushort _uiNodeId)
        {
            Scene scene;
            if (!this.TryGetAsset<Scene>(_uiAssetId, out scene))
            {
                throw new ProjectManagerException("No such scene: " + _uiAssetId);
            }
            SceneNode sceneNode;
            if (!scene.NodeTree.NodesById.TryGetValue(_uiNodeId, out sceneNode))
            {
                throw new ProjectManagerException(string.Format("There is no node with id {0} in scene {1}", _uiNodeId, _uiAssetId));
            }
            return sceneNode;
        }

        /// <summary>
        /// Adds a component of the given type to a scene node and announces the type to
        /// subscribers. Only the type is sent, not a component id.
        /// </summary>
        private void CreateGameObjectComponent(ushort _uiAssetId, ushort _uiNodeId, GameObjectComponentType _type)
        {
            SceneNode sceneNode = this.GetSceneNode(_uiAssetId, _uiNodeId);
            try
            {
                sceneNode.AddComponent(_type);
            }
            catch (NotSupportedException)
            {
                // A type that AddComponent rejects is turned into ProjectManagerException, so
                // callers see it like any other invalid request.
                throw new ProjectManagerException(string.Format("Unsupported component type: {0}", _type));
            }
            List<NetConnection> subscribers;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out subscribers) && subscribers.Count > 0)
            {
                NetOutgoingMessage msg = this.Server.CreateMessage();
                msg.Write((byte)ServerMessageType.AddGameObjectComponent);
                msg.Write(_uiAssetId);
                msg.Write(_uiNodeId);
                // The type is sent as a single byte, the same width the enum is cast to here.
                msg.Write((byte)_type);
                this.Server.SendMessage(msg, subscribers, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Removes a component by id from a scene node. If DeleteComponent returns false, nothing
        /// is sent and the asset is not marked dirty, so an unknown component id is a silent no-op.
        /// That differs from node deletion, which throws.
        /// </summary>
        private void DeleteGameObjectComponent(ushort _uiAssetId, ushort _uiNodeId, ushort _uiComponentId)
        {
            SceneNode sceneNode = this.GetSceneNode(_uiAssetId, _uiNodeId);
            if (sceneNode.DeleteComponent(_uiComponentId))
            {
                List<NetConnection> subscribers;
                if (this.maAssetChannels.TryGetValue(_uiAssetId, out subscribers) && subscribers.Count > 0)
                {
                    NetOutgoingMessage msg = this.Server.CreateMessage();
                    msg.Write((byte)ServerMessageType.DeleteGameObjectComponent);
                    msg.Write(_uiAssetId);
                    msg.Write(_uiNodeId);
                    msg.Write(_uiComponentId);
                    this.Server.SendMessage(msg, subscribers, NetDeliveryMethod.ReliableOrdered, 0);
                }
                this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
            }
        }

        /// <summary>
        /// Lets the component read its own edit from the rest of the incoming message. The same
        /// payload is then forwarded to subscribers, tagged with the member who sent it. An unknown
        /// component id is ignored without a reply or an error.
        /// </summary>
        private void ApplyGameObjectComponentMessage(ushort _uiMemberId, ushort _uiAssetId, ushort _uiNodeId, ushort _uiComponentId, NetIncomingMessage _msg)
        {
            SceneNode sceneNode = this.GetSceneNode(_uiAssetId, _uiNodeId);
            Component component;
            if (sceneNode.TryGetComponentById(_uiComponentId, out component))
            {
                // ApplyMessage advances the read position through the payload. The starting
                // position is saved so the same bits can be re-read for forwarding.
                long position = _msg.Position;
                try
                {
                    component.ApplyMessage(_msg);
                }
                catch (GameObjectComponentInvalidMessageException ex)
                {
                    // A payload the component rejects is reported as ProjectManagerException, and
                    // in that case nothing is forwarded or marked dirty.
                    throw new ProjectManagerException("ApplyGameObjectComponentMessage: " + ex.Message);
                }
                // Rewinds to the start of the component payload so the forwarding below reads it
                // again.
                _msg.Position = position;
                List<NetConnection> subscribers;
                if (this.maAssetChannels.TryGetValue(_uiAssetId, out subscribers) && subscribers.Count > 0)
                {
                    NetOutgoingMessage msg = this.Server.CreateMessage();
                    msg.Write((byte)ServerMessageType.GameObjectComponentMessage);
                    msg.Write(_uiAssetId);
                    msg.Write(_uiNodeId);
                    msg.Write(_uiComponentId);
                    // Here the member id follows the component id, unlike the node transform
                    // messages.
                    msg.Write(_uiMemberId);
                    // Counts the bits left from the rewound position to the end of the message;
                    // these are the component payload. For example, a 160-bit message rewound to
                    // bit 72 leaves 88 bits.
                    int iBitCount = (int)(_msg.LengthBits - _msg.Position);
                    byte[] data = new byte[_msg.LengthBytes];
                    _msg.ReadBits(data, 0, iBitCount);
                    msg.Write(data, 0, data.Length);
                    this.Server.SendMessage(msg, subscribers, NetDeliveryMethod.ReliableOrdered, 0);
                }
                // Marked dirty only when the component was found and accepted the payload.
                this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
            }
        }

        /// <summary>
        /// Applies an edit to a document asset. The OT instance is taken from mOTInstances under
        /// the same asset id as the document. The transform returned by ApplyDocumentMutation, not
        /// the one the client sent, is serialized to subscribers.
        /// </summary>
        private void MutateDocument(ushort _uiAssetId, ushort _uiMemberId, DocTransform _transform)
        {
            Document document;
            if (!this.TryGetAsset<Document>(_uiAssetId, out document))
            {
                throw new ProjectManagerException("No such document: " + _uiAssetId);
            }
            OTInstance docInstance = this.mOTInstances[_uiAssetId];
            // The returned transform is the version that was actually applied. Broadcasting it
            // keeps other clients in step with the server's copy.
            DocTransform state = ApplyDocumentMutation(document, docInstance, _uiMemberId, _transform);
            List<NetConnection> subscribers;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out subscribers) && subscribers.Count > 0)
            {
                NetOutgoingMessage msg = this.Server.CreateMessage();
                msg.Write((byte)ServerMessageType.MutateDocument);
                msg.Write(_uiAssetId);
                msg.Write(_uiMemberId);
                state.Serialize(msg);
                this.Server.SendMessage(msg, subscribers, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        /// <summary>
        /// Applies an edit to the single shared whiteboard through the same ApplyDocumentMutation
        /// path. The message has no asset id, goes to every connection in mlConnections rather than
        /// an asset channel, and the whiteboard is not flagged for writing to disk.
        /// </summary>
        private void MutateWhiteboard(ushort _uiMemberId, DocTransform _transform)
        {
            DocTransform docTransform = ApplyDocumentMutation(this.mWhiteboard, this.mWhiteboardInstance, _uiMemberId, _transform);
            // With no connections, the edit is still applied to the whiteboard but nothing is
            // sent.
            if (this.mlConnections.Count > 0)
            {
                NetOutgoingMessage msg = this.Server.CreateMessage();
                msg.Write((byte)ServerMessageType.MutateWhiteboard);
                msg.Write(_uiMemberId);
                docTransform.Serialize(msg);
                this.Server.SendMessage(msg, this.mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }
    }
}
