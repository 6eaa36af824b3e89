/*
 * Edits the server's project model (the entry tree, asset revisions, and model and scene nodes)
 * and sends each change to the connected clients. Each operation first looks up its entry through
 * GetUpdatableEntry or GetUpdatableAssetEntry and checks its input, throwing
 * ProjectManagerException on bad input. It then updates the shared state in Project.EntriesById,
 * Project.RootEntriesByType, folder Children, Assets, maAssetRevisions, maAssetChannels and
 * mOTInstances. Finally it sends a ReliableOrdered message on channel 0 whose first byte is the
 * ServerMessageType. Tree-wide changes go to every connection in mlConnections, while changes to
 * one asset's content go only to that asset's clients in maAssetChannels. ushort.MaxValue stands
 * for "root / no parent", "no startup scene" and the head revision path.
 */
using CraftStudioCommon;
using static CraftStudioCommon.Network;
using CraftStudioCommon.ProjectData;
using Ionic.Zip;
using Lidgren.Network;
using Lidgren.Network.Xna;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;

namespace CraftStudioServer
{
    internal partial class ProjectManager
    {
        /// <summary>
        /// Permanently removes an asset or an empty folder. For an asset, it drops the asset data
        /// and its revision cache keys, then runs cleanup, unlinks the entry from its folder or
        /// root list, removes it from EntriesById and tells every client.
        /// </summary>
        private void DeleteProjectEntry(ushort _uiEntryId)
        {
            ProjectEntry entry = GetUpdatableEntry(_uiEntryId, true);

            ProjectAssetEntry assetEntry = entry as ProjectAssetEntry;
            if (assetEntry != null)
            {
                // Remove asset
                Assets.Remove(_uiEntryId);

                // Revision cache keys are (asset id, revision id) pairs, so each one is removed by
                // rebuilding its pair. For example, asset 7 with revisions 0 and 1 removes (7,0)
                // and (7,1).
                foreach (ushort uiRevisionId in assetEntry.Revisions.Keys)
                {
                    maAssetRevisions.Remove(new KeyValuePair<ushort, ushort>(_uiEntryId, uiRevisionId));
                }

                Project.TrashedAssetEntries.Remove(assetEntry);
            }
            else
            {
                // Only remove empty folders
                if (((ProjectFolderEntry)entry).Children.Count > 0)
                {
                    // The folder check throws before anything has been changed, so a rejected
                    // folder delete leaves the project as it was.
                    throw new ProjectManagerException(string.Format("Folder {0} is not empty", _uiEntryId));
                }
            }

            // Do type specific cleanup
            CleanUpProjectEntryForRemoval(entry, true);

            // Remove from entry tree
            if (entry.ParentId != ushort.MaxValue)
            {
                ProjectEntry parentEntry;
                // If the parent id is no longer in EntriesById, no folder list is touched, but the
                // entry is still removed from EntriesById below.
                if (Project.EntriesById.TryGetValue(entry.ParentId, out parentEntry))
                {
                    ((ProjectFolderEntry)parentEntry).Children.Remove(entry);
                }
            }
            else
            {
                // Root-level entries are kept in one list per entry type, so the entry's Type
                // picks the list to remove from.
                Project.RootEntriesByType[entry.Type].Remove(entry);
            }

            // Remove from entry list
            Project.EntriesById.Remove(_uiEntryId);

            // Send delete message to clients
            if (mlConnections.Count > 0)
            {
                // The message holds the type byte followed by the deleted entry id.
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.DeleteProjectEntry);
                msg.Write(_uiEntryId);
                Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }

        /// <summary>
        /// Does nothing for folders. For an asset, it resets the startup scene if needed and drops
        /// the asset's client channel list. Only when _bPermanentDeletion is true and the asset is
        /// a ModelAnimation does it also strip that animation from every model that references it,
        /// notify those models' clients and mark the models for writing.
        /// </summary>
        private void CleanUpProjectEntryForRemoval(ProjectEntry _entry, bool _bPermanentDeletion)
        {
            ProjectAssetEntry assetEntry = _entry as ProjectAssetEntry;
            if (assetEntry != null)
            {
                // Delete animations only on permanent delete
                if (_bPermanentDeletion && assetEntry.Type == ProjectEntryType.ModelAnimation)
                {
                    foreach (ProjectEntry entry in Project.EntriesById.Values)
                    {
                        // Find referencing models
                        Model model;
                        // TryGetAsset fails for entries that are not models, and Animations.Remove
                        // is true only when the reference was present. Together they mean only
                        // models that actually used the animation are changed.
                        if (TryGetAsset(entry.Id, out model) && model.Animations.Remove(assetEntry.Id))
                        {
                            // Delete animations in connected clients
                            List<NetConnection> clients;
                            // Only clients subscribed to that model's channel are told, and only
                            // if there is at least one.
                            if (maAssetChannels.TryGetValue(model.Id, out clients) && clients.Count > 0)
                            {
                                NetOutgoingMessage msg = Server.CreateMessage();
                                msg.Write((byte)ServerMessageType.RemoveAnimationFromModel);
                                msg.Write(model.Id);
                                msg.Write(assetEntry.Id);
                                Server.SendMessage(msg, clients, NetDeliveryMethod.ReliableOrdered, 0);
                            }

                            // Mark model as needing a save
                            ((ProjectAssetEntry)entry).NeedsWriteToDisk = true;
                        }
                    }
                }

                // Reset startup asset id
                if (assetEntry.Id == Project.StartupSceneId)
                {
                    // ushort.MaxValue means no startup scene is set.
                    SetStartupSceneId(ushort.MaxValue);
                }

                // Remove connected clients
                maAssetChannels.Remove(assetEntry.Id);
            }
        }

        /// <summary>
        /// Both the entry lookup and the name check can throw before the name is changed. The
        /// broadcast carries the entry id and the new name.
        /// </summary>
        private void SetProjectEntryName(ushort _uiEntryId, string _strName)
        {
            ProjectEntry entry = GetUpdatableEntry(_uiEntryId, false);
            EnsureValidProjectEntryName(_strName);

            entry.Name = _strName;

            if (mlConnections.Count > 0)
            {
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.SetProjectEntryName);
                msg.Write(entry.Id);
                msg.Write(entry.Name);
                Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }

        /// <summary>
        /// Moves an entry under a folder, or to its type's root list when _uiParentFolderId is
        /// ushort.MaxValue, at a clamped index. The order is: validate self-parenting, that the
        /// parent exists and is a folder, and that no cycle forms; then detach, reattach and
        /// broadcast.
        /// </summary>
        private void SetProjectEntryParent(ushort _uiEntryId, ushort _uiParentFolderId, ushort _uiInsertIndex)
        {
            ProjectEntry entry = GetUpdatableEntry(_uiEntryId, false);

            // An entry becoming its own parent is caught here, because the ancestor walk below
            // starts above the new parent and would never compare the parent itself.
            if (_uiParentFolderId == _uiEntryId)
            {
                throw new ProjectManagerException(string.Format("Cannot make entry {0} its own parent", _uiEntryId));
            }

            // Check for ring
            if (ushort.MaxValue != _uiParentFolderId)
            {
                ProjectEntry parentFolder;
                if (!Project.EntriesById.TryGetValue(_uiParentFolderId, out parentFolder) || !(parentFolder is ProjectFolderEntry))
                {
                    throw new ProjectManagerException(string.Format("The parent node {0} doesn't exist or is not a folder", _uiParentFolderId));
                }

                // Go up the ancestry path to check for a loop
                ProjectEntry ancestor = parentFolder;
                // Walks from the new parent up to the root, looking for the moved entry. For
                // example, with A(1) containing B(2) containing C(3), moving A into C visits B and
                // then A; id 1 matches the moved entry, so the move is refused.
                while (ancestor.ParentId != ushort.MaxValue)
                {
                    ancestor = Project.EntriesById[ancestor.ParentId];

                    if (ancestor.Id == entry.Id)
                    {
                        throw new ProjectManagerException(string.Format("Cannot make entry {0} a child of its descendants", _uiEntryId));
                    }
                }
            }

            // The entry is detached using its old ParentId before that field is overwritten,
            // because the old value decides which list holds it.
            if (entry.ParentId != ushort.MaxValue)
            {
                ((ProjectFolderEntry)Project.EntriesById[entry.ParentId]).Children.Remove(entry);
            }
            else
            {
                Project.RootEntriesByType[entry.Type].Remove(entry);
            }

            entry.ParentId = _uiParentFolderId;

            if (_uiParentFolderId != ushort.MaxValue)
            {
                List<ProjectEntry> lNewChildren = ((ProjectFolderEntry)Project.EntriesById[_uiParentFolderId]).Children;
                // Because the entry was already removed, a move within the same folder counts
                // positions without it. For example, a folder with 3 other children and a
                // requested index of 10 gets index 3, which appends the entry.
                _uiInsertIndex = Math.Min(_uiInsertIndex, (ushort)lNewChildren.Count);
                lNewChildren.Insert(_uiInsertIndex, entry);
            }
            else
            {
                _uiInsertIndex = Math.Min(_uiInsertIndex, (ushort)Project.RootEntriesByType[entry.Type].Count);
                Project.RootEntriesByType[entry.Type].Insert(_uiInsertIndex, entry);
            }

            if (mlConnections.Count > 0)
            {
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.SetProjectEntryParent);
                msg.Write(_uiEntryId);
                msg.Write(_uiParentFolderId);
                // The clamped index is sent, not the requested one, so clients insert at the same
                // position as the server.
                msg.Write(_uiInsertIndex);
                Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }

        /// <summary>
        /// Sets the lock flag with no further checks and tells every client the new value.
        /// </summary>
        private void SetProjectEntryLock(ushort _uiEntryId, bool _bIsLocked)
        {
            ProjectEntry entry = GetUpdatableEntry(_uiEntryId, false);
            entry.IsLocked = _bIsLocked;

            if (mlConnections.Count > 0)
            {
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.SetProjectEntryLock);
                msg.Write(_uiEntryId);
                msg.Write(_bIsLocked);
                Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }

        /// <summary>
        /// The asset must currently be trashed. The method clears the flag, takes the asset off the
        /// trash list and puts it back in its old folder if that folder still exists. Otherwise it
        /// moves the asset to its type's root list and first tells clients about the parent change.
        /// </summary>
        private void UntrashAsset(ushort _uiAssetId)
        {
            ProjectAssetEntry entry = GetUpdatableAssetEntry(_uiAssetId, true);

            if (!entry.IsTrashed)
            {
                throw new ProjectManagerException(string.Format("Asset {0} isn't trashed, can't untrash", _uiAssetId));
            }

            entry.IsTrashed = false;

            Project.TrashedAssetEntries.Remove(entry);

            // Becomes true when the stored parent id is missing or now names something other than
            // a folder.
            bool bParentNotFound = false;
            if (entry.ParentId != ushort.MaxValue)
            {
                ProjectEntry parentEntry;
                if (Project.EntriesById.TryGetValue(entry.ParentId, out parentEntry))
                {
                    ProjectFolderEntry parentFolder = parentEntry as ProjectFolderEntry;
                    if (parentFolder != null)
                    {
                        // A restored asset is appended to the end of its folder's children.
                        parentFolder.Children.Add(entry);
                    }
                    else
                    {
                        bParentNotFound = true;
                    }
                }
                else
                {
                    bParentNotFound = true;
                }
            }

            if (bParentNotFound)
            {
                // Folder no longer exists, add to root
                entry.ParentId = ushort.MaxValue;

                if (mlConnections.Count > 0)
                {
                    // Notify everyone of parent folder change
                    NetOutgoingMessage msg = Server.CreateMessage();
                    msg.Write((byte)ServerMessageType.SetProjectEntryParent);
                    msg.Write(entry.Id);
                    msg.Write(entry.ParentId);
                    // The root count is read before the Add below, so it equals the index the
                    // appended entry will get. For example, 4 root entries give index 4, making
                    // the asset the fifth.
                    msg.Write((ushort)Project.RootEntriesByType[entry.Type].Count);
                    Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
                }
            }

            // This covers both assets that were at the root already and those just moved there
            // because their folder was gone.
            if (entry.ParentId == ushort.MaxValue)
            {
                Project.RootEntriesByType[entry.Type].Add(entry);
            }

            if (mlConnections.Count > 0)
            {
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.UntrashAsset);
                msg.Write(_uiAssetId);
                Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }

        /// <summary>
        /// Creates a new asset entry with the next free id, the same parent and type and the given
        /// name. It copies the content by serializing the old asset to memory and deserializing it
        /// under the new id, and returns the new entry.
        /// </summary>
        private ProjectAssetEntry DuplicateAsset(ushort _uiAssetToDuplicateId, string _strNewName)
        {
            ProjectAssetEntry oldAssetEntry = GetUpdatableAssetEntry(_uiAssetToDuplicateId, false);
            EnsureValidProjectEntryName(_strNewName);

            ushort uiDuplicatedEntryId;
            try
            {
                // Any failure of GetNextEntryId is turned into a ProjectManagerException. Nothing
                // has been changed yet at that point.
                uiDuplicatedEntryId = Project.GetNextEntryId();
            }
            catch
            {
                throw new ProjectManagerException("Maximum entry count has been reached. Can't duplicate asset.");
            }

            // Create new entry
            ProjectAssetEntry newAssetEntry = new ProjectAssetEntry(uiDuplicatedEntryId, oldAssetEntry.ParentId, _strNewName, oldAssetEntry.Type, false);
            // The copy exists only in memory, so it is marked to be written to disk.
            newAssetEntry.NeedsWriteToDisk = true;

            Project.EntriesById[uiDuplicatedEntryId] = newAssetEntry;

            if (oldAssetEntry.ParentId != ushort.MaxValue)
            {
                ((ProjectFolderEntry)Project.EntriesById[oldAssetEntry.ParentId]).Children.Add(newAssetEntry);
            }
            else
            {
                Project.RootEntriesByType[newAssetEntry.Type].Add(newAssetEntry);
            }

            // Create asset by serializing the old one
            Asset oldAsset = Assets[_uiAssetToDuplicateId];
            // The writer and reader share one stream, starting at 10 KB and growing as needed.
            // Position is reset to 0 between writing and reading so the reader sees the serialized
            // old asset.
            using (MemoryStream ms = new MemoryStream(10 * 1024))
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        oldAsset.Serialize(writer);

                        ms.Position = 0;

                        // Each asset type has its own static Deserialize that takes the new id, so
                        // the copy carries the new id rather than the old one.
                        switch (oldAssetEntry.Type)
                        {
                            case ProjectEntryType.Model:
                                Assets[uiDuplicatedEntryId] = Model.Deserialize(uiDuplicatedEntryId, reader);
                                break;
                            case ProjectEntryType.ModelAnimation:
                                Assets[uiDuplicatedEntryId] = ModelAnimation.Deserialize(uiDuplicatedEntryId, reader);
                                break;
                            case ProjectEntryType.Map:
                                Map oldMap = (Map)oldAsset;
                                Map newMap = Map.Deserialize(uiDuplicatedEntryId, reader);
                                Assets[uiDuplicatedEntryId] = newMap;
                                // Map chunks are serialized separately from the map itself. The
                                // stream is rewound and the chunks are written over the start of
                                // it, then rewound again so the new map reads back only the chunk
                                // data.
                                ms.Position = 0;

                                // If the old map's chunks are not in memory, they are first loaded
                                // from the head revision path (ushort.MaxValue) plus the "chunks"
                                // suffix.
                                if (oldMap.Chunks == null)
                                {
                                    SetupProjectDirectory();
                                    oldMap.LoadChunksFromFile(GetPathForAssetAtRevision(oldMap.Id, ushort.MaxValue) + "chunks");
                                }

                                oldMap.Chunks.Serialize(writer);

                                ms.Position = 0;
                                newMap.DeserializeChunks(reader);
                                break;
                            case ProjectEntryType.TileSet:
                                Assets[uiDuplicatedEntryId] = TileSet.Deserialize(uiDuplicatedEntryId, reader);
                                break;
                            case ProjectEntryType.Scene:
                                Assets[uiDuplicatedEntryId] = Scene.Deserialize(uiDuplicatedEntryId, reader);
                                break;
                            case ProjectEntryType.Script:
                                bool bIsScriptTypeCompatible = false;
                                Script newScript = Script.Deserialize(uiDuplicatedEntryId, reader, bIsScriptTypeCompatible);
                                Assets[uiDuplicatedEntryId] = newScript;
                                // Script and document copies each get a fresh OTInstance stored
                                // under the new id.
                                mOTInstances[uiDuplicatedEntryId] = new OTInstance();
                                break;
                            case ProjectEntryType.Document:
                                bool bIsDocumentTypeCompatible = false;
                                Document newDocument = Document.Deserialize(uiDuplicatedEntryId, reader, bIsDocumentTypeCompatible);
                                Assets[uiDuplicatedEntryId] = newDocument;
                                mOTInstances[uiDuplicatedEntryId] = new OTInstance();
                                break;
                            case ProjectEntryType.Sprite:
                                Assets[uiDuplicatedEntryId] = Sprite.Deserialize(uiDuplicatedEntryId, reader);
                                break;
                            case ProjectEntryType.Sound:
                                Assets[uiDuplicatedEntryId] = Sound.Deserialize(uiDuplicatedEntryId, reader);
                                break;
                            case ProjectEntryType.Font:
                                Assets[uiDuplicatedEntryId] = Font.Deserialize(uiDuplicatedEntryId, reader);
                                break;
                        }
                    }
                }
            }

            // Send info to client
            if (mlConnections.Count > 0)
            {
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.CreateProjectEntry);
                // Clients receive the new entry's serialized form under CreateProjectEntry.
                newAssetEntry.Serialize(msg, false);
                Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }

            return newAssetEntry;
        }

        #region Revisions

        /// <summary>
        /// Takes the next revision id and saves the asset's current in-memory state to that
        /// revision's path. It records the revision name, adds a null revision cache slot and, for
        /// maps, also writes the chunks. Every client is then told the asset id, revision id and
        /// name.
        /// </summary>
        private void CreateAssetRevision(ushort _uiAssetId, string _strRevisionName)
        {
            ProjectAssetEntry assetEntry = GetUpdatableAssetEntry(_uiAssetId, false);

            ushort uiRevisionId = assetEntry.GetNextRevisionID();

            // This should never trigger. It's only here to ensure we don't update the head revision id
            if (uiRevisionId == ushort.MaxValue)
            {
                throw new ProjectManagerException("Maximum revision count has been reached for asset " + _uiAssetId + ". Can't create new revision.");
            }

            SetupProjectDirectory();

            // Get and create asset dir
            string strFileName = GetPathForAssetAtRevision(assetEntry.Id, uiRevisionId);
            // The revision's directory is created before SaveToFile so the save has a folder to
            // write into.
            Directory.CreateDirectory(Path.GetDirectoryName(strFileName));

            // Save to file
            Asset asset = Assets[assetEntry.Id];
            asset.SaveToFile(strFileName);

            assetEntry.Revisions[uiRevisionId] = _strRevisionName;

            // The revision cache slot for (asset id, revision id) starts out as null.
            maAssetRevisions[new KeyValuePair<ushort, ushort>(assetEntry.Id, uiRevisionId)] = null;

            // Write chunks. This makes sure we have the latest data for the revision
            Map map = asset as Map;
            if (map != null)
            {
                // If the map's chunks are not in memory, they are loaded from the head revision
                // first, so the revision always gets chunk data saved beside it.
                if (map.Chunks == null)
                {
                    SetupProjectDirectory();
                    map.LoadChunksFromFile(GetPathForAssetAtRevision(map.Id, ushort.MaxValue) + "chunks");
                }

                map.SaveChunksToFile(strFileName + "chunks");
            }

            if (mlConnections.Count > 0)
            {
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.CreateAssetRevision);
                msg.Write(_uiAssetId);
                msg.Write(uiRevisionId);
                msg.Write(_strRevisionName);
                Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }

        /// <summary>
        /// Replaces the in-memory asset with the contents of an existing revision, loading map
        /// chunks as well. Only the asset's own channel clients are told, and the asset is then
        /// marked so the head data gets rewritten.
        /// </summary>
        private void RestoreAssetRevision(ushort _uiAssetId, ushort _uiRevisionId)
        {
            ProjectAssetEntry assetEntry = GetUpdatableAssetEntry(_uiAssetId, false);

            if (!assetEntry.Revisions.ContainsKey(_uiRevisionId))
            {
                throw new ProjectManagerException(string.Format("No such revision {0} in asset {1}", _uiRevisionId, _uiAssetId));
            }

            SetupProjectDirectory();

            // Get asset dir for given asset
            string strPath = GetPathForAssetAtRevision(_uiAssetId, _uiRevisionId);

            try
            {
                // true: Load chunks too for maps
                Asset asset = Asset.LoadFromFile(assetEntry.Id, assetEntry.Type, strPath, true);
                Assets[assetEntry.Id] = asset;

                switch (assetEntry.Type)
                {
                    case ProjectEntryType.Document:
                    case ProjectEntryType.Script:
                        // Documents and scripts get a fresh OTInstance because their content was
                        // just replaced.
                        mOTInstances[assetEntry.Id] = new OTInstance();
                        break;
                }
            }
            catch
            {
                throw new ProjectManagerException(string.Format("Could not restore revision {0} for asset {1}. Loading failed", _uiRevisionId, _uiAssetId));
            }

            List<NetConnection> clients;
            if (maAssetChannels.TryGetValue(_uiAssetId, out clients) && clients.Count > 0)
            {
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.RestoreAssetRevision);
                msg.Write(_uiAssetId);
                msg.Write(_uiRevisionId);
                Server.SendMessage(msg, clients, NetDeliveryMethod.ReliableOrdered, 0);
            }

            // This is reached only after a successful load, so a failed restore does not mark the
            // asset for writing.
            assetEntry.NeedsWriteToDisk = true;
        }
        #endregion

        #region Model

        /// <summary>
        /// Adds a node to a model or a scene; the model lookup is tried first, so an id that is
        /// neither throws. The node name is checked before the asset is looked up. The generated
        /// node id is returned but not sent, since clients get the parent id, name and position.
        /// </summary>
        private ushort CreateNode(ushort _uiAssetId, ushort _uiParentNodeId, string _strNodeName, Vector3 _vPos)
        {
            EnsureValidAssetNodeName(_strNodeName);

            ushort uiNodeId;

            Model model;
            Scene scene;
            if (TryGetAsset(_uiAssetId, out model))
            {
                ModelNode newNode = new ModelNode(model.NodeTree, model.NodeTree.GenerateNextNodeId(), _uiParentNodeId, _strNodeName);
                // For a model node, the anchor position is set before the node is added to the
                // tree.
                newNode.SetGlobalAnchorPosition(_vPos);
                model.NodeTree.AddNode(newNode);
                uiNodeId = newNode.NodeId;
            }
            else if (TryGetAsset(_uiAssetId, out scene))
            {
                SceneNode newNode = new SceneNode(scene.NodeTree, scene.NodeTree.GenerateNextNodeId(), _uiParentNodeId, _strNodeName, true);
                // For a scene node, the order is reversed: the node is added to the tree before
                // its global position is set.
                scene.NodeTree.AddNode(newNode);
                newNode.SetGlobalPosition(_vPos);
                uiNodeId = newNode.NodeId;
            }
            else
            {
                throw new ProjectManagerException(string.Format("No such model or scene: {0}", _uiAssetId));
            }

            List<NetConnection> clients;
            if (maAssetChannels.TryGetValue(_uiAssetId, out clients) && clients.Count > 0)
            {
                // Send this change to all clients associated with given model
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.CreateNode);
                msg.Write(_uiAssetId);                   // Model asset id to create node on
                msg.Write(_uiParentNodeId);            // parent node id
                msg.Write(_strNodeName);                 // node name
                msg.Write(_vPos);                        // pos

                Server.SendMessage(msg, clients, NetDeliveryMethod.ReliableOrdered, 0);
            }

            ((ProjectAssetEntry)Project.EntriesById[_uiAssetId]).NeedsWriteToDisk = true;

            // The asset entry has already been marked for writing, so this returns the id chosen
            // by GenerateNextNodeId.
            return uiNodeId;
        }

        /// <summary>
        /// Only for models. It copies a node, with its children when _bRecursive is true, under the
        /// new name. It then mirrors the copy on the chosen axes with the same recursive flag, and
        /// sends both the new and source node ids so clients can repeat the steps.
        /// </summary>
        private ushort DuplicateModelNode(ushort _uiAssetId, ushort _uiNodeToDuplicateId, string _strNodeName, bool _bRecursive, bool _bMirrorX, bool _bMirrorY, bool _bMirrorZ)
        {
            EnsureValidAssetNodeName(_strNodeName);

            ushort uiNewNodeId;

            Model model;
            if (TryGetAsset(_uiAssetId, out model))
            {
                ModelNode nodeToDuplicate = GetModelNode(_uiAssetId, _uiNodeToDuplicateId);
                ModelNode newNode = model.NodeTree.DuplicateNode(nodeToDuplicate, _strNodeName, _bRecursive);
                // Mirroring uses _bRecursive again, so it reaches exactly the nodes that were
                // duplicated.
                newNode.Mirror(_bMirrorX, _bMirrorY, _bMirrorZ, _bRecursive);
                uiNewNodeId = newNode.NodeId;
            }
            else
            {
                throw new ProjectManagerException(string.Format("No such model: {0}", _uiAssetId));
            }

            List<NetConnection> clients;
            if (maAssetChannels.TryGetValue(_uiAssetId, out clients) && clients.Count > 0)
            {
                // Send this change to all clients associated with given model
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.DuplicateModelNode);
                msg.Write(_uiAssetId);                   // Model asset id to duplicate node on
                msg.Write(uiNewNodeId);                 // duplicate node id
                msg.Write(_uiNodeToDuplicateId);       // node to duplicate id
                msg.Write(_strNodeName);                 // new node name
                msg.Write(_bRecursive);                  // duplicate children
                msg.Write(_bMirrorX);                    // mirror on X
                msg.Write(_bMirrorY);                    // mirror on Y
                msg.Write(_bMirrorZ);                    // mirror on Z

                Server.SendMessage(msg, clients, NetDeliveryMethod.ReliableOrdered, 0);
            }

            ((ProjectAssetEntry)Project.EntriesById[_uiAssetId]).NeedsWriteToDisk = true;

            return uiNewNodeId;
        }
        #endregion

        #region Scene

        /// <summary>
        /// The scene version of node duplication: it copies the node, with its children when
        /// _bRecursive is true, but does no mirroring. It sends the new id, the source id, the name
        /// and the flag to the scene's clients, then marks the scene for writing.
        /// </summary>
        private ushort DuplicateSceneNode(ushort _uiAssetId, ushort _uiNodeToDuplicateId, string _strNodeName, bool _bRecursive)
        {
            EnsureValidAssetNodeName(_strNodeName);

            ushort uiNewNodeId;

            Scene scene;
            if (TryGetAsset(_uiAssetId, out scene))
            {
                // GetSceneNode looks up the source node inside the scene that TryGetAsset just
                // found.
                SceneNode nodeToDuplicate = GetSceneNode(_uiAssetId, _uiNodeToDuplicateId);
                SceneNode newNode = scene.NodeTree.DuplicateNode(nodeToDuplicate, _strNodeName, _bRecursive);
                
                uiNewNodeId = newNode.NodeId;
            }
            else
            {
                throw new ProjectManagerException(string.Format("No such scene: {0}", _uiAssetId));
            }

            List<NetConnection> clients;
            if (maAssetChannels.TryGetValue(_uiAssetId, out clients) && clients.Count > 0)
            {
                // Send this change to all clients associated with given scene
                NetOutgoingMessage msg = Server.CreateMessage();
                msg.Write((byte)ServerMessageType.DuplicateSceneNode);
                msg.Write(_uiAssetId);                   // Scene asset id to duplicate node on
                msg.Write(uiNewNodeId);                 // duplicate node id
                msg.Write(_uiNodeToDuplicateId);       // node to duplicate id
                msg.Write(_strNodeName);                 // new node name
                msg.Write(_bRecursive);                  // duplicate children

                Server.SendMessage(msg, clients, NetDeliveryMethod.ReliableOrdered, 0);
            }

            ((ProjectAssetEntry)Project.EntriesById[_uiAssetId]).NeedsWriteToDisk = true;

            return uiNewNodeId;
        }
        #endregion
    }
}
