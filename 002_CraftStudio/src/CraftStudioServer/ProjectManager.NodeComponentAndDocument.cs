using System;
using System.Collections.Generic;
using CraftStudioCommon;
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
        private void SetNodeParent(ushort _uiAssetId, ushort _uiNodeId, ushort _uiParentNodeId, ushort _uiInsertIndex, bool _bKeepLocalTransform)
        {
            if (_uiParentNodeId == _uiNodeId)
            {
                throw new ProjectManagerException("A node cannot be its own parent");
            }
            Model model;
            Scene scene;
            if (this.TryGetAsset<Model>(_uiAssetId, out model))
            {
                ModelNode modelNode = this.GetModelNode(_uiAssetId, _uiNodeId);
                if (_uiParentNodeId != 65535)
                {
                    ModelNode modelNode2 = this.GetModelNode(_uiAssetId, _uiParentNodeId);
                    _uiInsertIndex = Math.Min(_uiInsertIndex, (ushort)modelNode2.Children.Count);
                    ModelNode modelNode3 = modelNode2;
                    while (modelNode3.ParentNodeId != 65535)
                    {
                        modelNode3 = model.NodeTree.NodesById[modelNode3.ParentNodeId];
                        if (modelNode3.NodeId == _uiNodeId)
                        {
                            throw new ProjectManagerException(string.Format("Cannot make node {0} a child of its descendants", _uiNodeId));
                        }
                    }
                }
                else
                {
                    _uiInsertIndex = Math.Min(_uiInsertIndex, (ushort)model.NodeTree.RootNodes.Count);
                }
                Matrix xform = MonoHelpers.MatrixIdentity;
                if (!_bKeepLocalTransform)
                {
                    xform = modelNode.ComputeGlobalAnchorMatrix();
                }
                model.NodeTree.SetNodeParent(_uiNodeId, _uiParentNodeId, _uiInsertIndex);
                if (!_bKeepLocalTransform)
                {
                    modelNode.SetupFromGlobalAnchorMatrix(xform);
                }
            }
            else if (this.TryGetAsset<Scene>(_uiAssetId, out scene))
            {
                SceneNode sceneNode = this.GetSceneNode(_uiAssetId, _uiNodeId);
                if (_uiParentNodeId != 65535)
                {
                    SceneNode sceneNode2 = this.GetSceneNode(_uiAssetId, _uiParentNodeId);
                    _uiInsertIndex = Math.Min(_uiInsertIndex, (ushort)sceneNode2.Children.Count);
                    SceneNode sceneNode3 = sceneNode2;
                    while (sceneNode3.ParentNodeId != 65535)
                    {
                        sceneNode3 = scene.NodeTree.NodesById[sceneNode3.ParentNodeId];
                        if (sceneNode3.NodeId == _uiNodeId)
                        {
                            throw new ProjectManagerException(string.Format("Cannot make node {0} a child of its descendants", _uiNodeId));
                        }
                    }
                }
                else
                {
                    _uiInsertIndex = Math.Min(_uiInsertIndex, (ushort)scene.NodeTree.RootNodes.Count);
                }
                Matrix xform2 = MonoHelpers.MatrixIdentity;
                if (!_bKeepLocalTransform)
                {
                    xform2 = sceneNode.ComputeGlobalMatrix();
                }
                scene.NodeTree.SetNodeParent(_uiNodeId, _uiParentNodeId, _uiInsertIndex);
                if (!_bKeepLocalTransform)
                {
                    sceneNode.SetupFromGlobalMatrix(xform2);
                }
            }
            else
            {
                ProjectManagerException exception = new ProjectManagerException("No such model or scene: " + _uiAssetId);
                throw exception;
            }
            List<NetConnection> list2;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out list2) && list2.Count > 0)
            {
                NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage();
                netOutgoingMessage.Write((byte)64);
                netOutgoingMessage.Write(_uiAssetId);
                netOutgoingMessage.Write(_uiNodeId);
                netOutgoingMessage.Write(_uiParentNodeId);
                netOutgoingMessage.Write(_uiInsertIndex);
                netOutgoingMessage.Write(_bKeepLocalTransform);
                this.Server.SendMessage(netOutgoingMessage, list2, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        private void SetNodeName(ushort _uiAssetId, ushort _uiNodeId, string _strNewName)
        {
            EnsureValidAssetNodeName(_strNewName);
            Model model;
            Scene scene;
            if (this.TryGetAsset<Model>(_uiAssetId, out model))
            {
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
                scene.NodeTree.SetNodeName(_uiNodeId, _strNewName);
            }
            else
            {
                ProjectManagerException exception = new ProjectManagerException("No such model or scene: " + _uiAssetId);
                throw exception;
            }
            List<NetConnection> list2;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out list2) && list2.Count > 0)
            {
                NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage();
                netOutgoingMessage.Write((byte)63);
                netOutgoingMessage.Write(_uiAssetId);
                netOutgoingMessage.Write(_uiNodeId);
                netOutgoingMessage.Write(_strNewName);
                this.Server.SendMessage(netOutgoingMessage, list2, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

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
                ProjectManagerException exception = new ProjectManagerException("No such model or scene: " + _uiAssetId);
                throw exception;
            }
            List<NetConnection> list2;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out list2) && list2.Count > 0)
            {
                NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage(5);
                netOutgoingMessage.Write((byte)65);
                netOutgoingMessage.Write(_uiAssetId);
                netOutgoingMessage.Write(_uiNodeId);
                this.Server.SendMessage(netOutgoingMessage, list2, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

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
                ProjectManagerException exception = new ProjectManagerException("No such model or scene: " + _uiAssetId);
                throw exception;
            }
            List<NetConnection> list2;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out list2) && list2.Count > 0)
            {
                NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage(19);
                netOutgoingMessage.Write((byte)66);
                netOutgoingMessage.Write(_uiAssetId);
                netOutgoingMessage.Write(_uiMemberId);
                netOutgoingMessage.Write(_uiNodeId);
                netOutgoingMessage.Write(_vPosition);
                this.Server.SendMessage(netOutgoingMessage, list2, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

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
                ProjectManagerException exception = new ProjectManagerException("No such model or scene: " + _uiAssetId);
                throw exception;
            }
            List<NetConnection> list2;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out list2) && list2.Count > 0)
            {
                NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage(17);
                netOutgoingMessage.Write((byte)68);
                netOutgoingMessage.Write(_uiAssetId);
                netOutgoingMessage.Write(_uiMemberId);
                netOutgoingMessage.Write(_uiNodeId);
                CraftStudioCommon.Serialization.XNAExtensions.Write(netOutgoingMessage, _qOrientation);
                this.Server.SendMessage(netOutgoingMessage, list2, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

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
                ProjectManagerException exception = new ProjectManagerException("No such model or scene: " + _uiAssetId);
                throw exception;
            }
            List<NetConnection> list2;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out list2) && list2.Count > 0)
            {
                NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage(17);
                netOutgoingMessage.Write((byte)67);
                netOutgoingMessage.Write(_uiAssetId);
                netOutgoingMessage.Write(_uiMemberId);
                netOutgoingMessage.Write(_uiNodeId);
                netOutgoingMessage.Write(_vScale);
                this.Server.SendMessage(netOutgoingMessage, list2, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        private ModelNode GetModelNode(ushort _uiAssetId, ushort _uiNodeId)
        {
            Model model;
            if (!this.TryGetAsset<Model>(_uiAssetId, out model))
            {
                ProjectManagerException exception = new ProjectManagerException("No such model: " + _uiAssetId);
                throw exception;
            }
            ModelNode modelNode;
            if (!model.NodeTree.NodesById.TryGetValue(_uiNodeId, out modelNode))
            {
                throw new ProjectManagerException(string.Format("There is no node with id {0} in model {1}", _uiNodeId, _uiAssetId));
            }
            return modelNode;
        }

        private SceneNode GetSceneNode(ushort _uiAssetId, ushort _uiNodeId)
        {
            Scene scene;
            if (!this.TryGetAsset<Scene>(_uiAssetId, out scene))
            {
                ProjectManagerException exception = new ProjectManagerException("No such scene: " + _uiAssetId);
                throw exception;
            }
            SceneNode sceneNode;
            if (!scene.NodeTree.NodesById.TryGetValue(_uiNodeId, out sceneNode))
            {
                throw new ProjectManagerException(string.Format("There is no node with id {0} in scene {1}", _uiNodeId, _uiAssetId));
            }
            return sceneNode;
        }

        private void CreateGameObjectComponent(ushort _uiAssetId, ushort _uiNodeId, GameObjectComponentType _type)
        {
            SceneNode sceneNode = this.GetSceneNode(_uiAssetId, _uiNodeId);
            try
            {
                sceneNode.AddComponent(_type);
            }
            catch (NotSupportedException)
            {
                throw new ProjectManagerException(string.Format("Unsupported component type: {0}", _type));
            }
            List<NetConnection> list2;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out list2) && list2.Count > 0)
            {
                NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage();
                netOutgoingMessage.Write((byte)94);
                netOutgoingMessage.Write(_uiAssetId);
                netOutgoingMessage.Write(_uiNodeId);
                netOutgoingMessage.Write((byte)_type);
                this.Server.SendMessage(netOutgoingMessage, list2, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        private void DeleteGameObjectComponent(ushort _uiAssetId, ushort _uiNodeId, ushort _uiComponentId)
        {
            SceneNode sceneNode = this.GetSceneNode(_uiAssetId, _uiNodeId);
            if (sceneNode.DeleteComponent(_uiComponentId))
            {
                List<NetConnection> list2;
                if (this.maAssetChannels.TryGetValue(_uiAssetId, out list2) && list2.Count > 0)
                {
                    NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage();
                    netOutgoingMessage.Write((byte)95);
                    netOutgoingMessage.Write(_uiAssetId);
                    netOutgoingMessage.Write(_uiNodeId);
                    netOutgoingMessage.Write(_uiComponentId);
                    this.Server.SendMessage(netOutgoingMessage, list2, NetDeliveryMethod.ReliableOrdered, 0);
                }
                this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
            }
        }

        private void ApplyGameObjectComponentMessage(ushort _uiMemberId, ushort _uiAssetId, ushort _uiNodeId, ushort _uiComponentId, NetIncomingMessage _msg)
        {
            SceneNode sceneNode = this.GetSceneNode(_uiAssetId, _uiNodeId);
            Component component;
            if (sceneNode.TryGetComponentById(_uiComponentId, out component))
            {
                long position = (long)_msg.Position;
                try
                {
                    component.ApplyMessage(_msg);
                }
                catch (GameObjectComponentInvalidMessageException ex)
                {
                    throw new ProjectManagerException("ApplyGameObjectComponentMessage: " + ex.Message);
                }
                _msg.Position = position;
                List<NetConnection> list2;
                if (this.maAssetChannels.TryGetValue(_uiAssetId, out list2) && list2.Count > 0)
                {
                    NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage();
                    netOutgoingMessage.Write((byte)96);
                    netOutgoingMessage.Write(_uiAssetId);
                    netOutgoingMessage.Write(_uiNodeId);
                    netOutgoingMessage.Write(_uiComponentId);
                    netOutgoingMessage.Write(_uiMemberId);
                    int numberOfBits = (int)(_msg.LengthBits - _msg.Position);
                    byte[] array = new byte[_msg.LengthBytes];
                    _msg.ReadBits(array, 0, numberOfBits);
                    netOutgoingMessage.Write(array, 0, array.Length);
                    this.Server.SendMessage(netOutgoingMessage, list2, NetDeliveryMethod.ReliableOrdered, 0);
                }
                this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
            }
        }

        private void MutateDocument(ushort _uiAssetId, ushort _uiMemberId, DocTransform _transform)
        {
            Document document;
            if (!this.TryGetAsset<Document>(_uiAssetId, out document))
            {
                throw new ProjectManagerException("No such document: " + _uiAssetId);
            }
            OTInstance oTInstance = this.mOTInstances[_uiAssetId];
            DocTransform state = ApplyDocumentMutation(document, oTInstance, _uiMemberId, _transform);
            List<NetConnection> list2;
            if (this.maAssetChannels.TryGetValue(_uiAssetId, out list2) && list2.Count > 0)
            {
                NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage();
                netOutgoingMessage.Write((byte)97);
                netOutgoingMessage.Write(_uiAssetId);
                netOutgoingMessage.Write(_uiMemberId);
                state.Serialize(netOutgoingMessage);
                this.Server.SendMessage(netOutgoingMessage, list2, NetDeliveryMethod.ReliableOrdered, 0);
            }
            this.Project.EntriesById[_uiAssetId].NeedsWriteToDisk = true;
        }

        private void MutateWhiteboard(ushort _uiMemberId, DocTransform _transform)
        {
            DocTransform docTransform = ApplyDocumentMutation(this.mWhiteboard, this.mWhiteboardInstance, _uiMemberId, _transform);
            if (this.mlConnections.Count > 0)
            {
                NetOutgoingMessage netOutgoingMessage = this.Server.CreateMessage();
                netOutgoingMessage.Write((byte)39);
                netOutgoingMessage.Write(_uiMemberId);
                docTransform.Serialize(netOutgoingMessage);
                this.Server.SendMessage(netOutgoingMessage, this.mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }
    }
}
