/*
 * Holds a scene as a tree of SceneNode. It is written as an entry-type byte, the format version,
 * the tree's next node id, the node count, and then every node in depth-first pre-order. Reading
 * depends on that order: each node's parent is already in NodesById when the node arrives, so the
 * node can be appended to the parent's Children, while parentless nodes go to RootNodes. A stream
 * that ends right after the type byte gives an empty scene. UpdateAssetReferences visits every
 * node so that each component can remap its asset ids.
 */
using CraftStudioCommon.ProjectData.Components;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
	public class Scene : Asset
	{
		public const ushort CurrentFormatVersion = 12;

		public NodeTree<SceneNode> NodeTree
		{
			get;
			private set;
		}

		public Scene(ushort _uiId) : base(_uiId)
		{
			NodeTree = new NodeTree<SceneNode>(0);
		}

		public override void Serialize(BinaryWriter _writer)
		{
			_writer.Write((byte)ProjectEntryType.Scene);
			_writer.Write(CurrentFormatVersion);
			_writer.Write(NodeTree.NextNodeId);
			// The count comes from NodesById, but the nodes are written by walking from RootNodes.
			// The reader reads exactly this many nodes, so both must cover the same set of nodes.
			_writer.Write((ushort)NodeTree.NodesById.Count);
			foreach (SceneNode node in NodeTree.RootNodes)
			{
				SerializeBranch(node, _writer);
			}
		}

		/// <summary>
		/// Writes the parent before its children, which lets Deserialize attach each child to a
		/// parent it has already read.
		/// </summary>
		private void SerializeBranch(SceneNode _node, BinaryWriter _writer)
		{
			_node.Serialize(_writer);
			foreach (SceneNode c in _node.Children)
			{
				SerializeBranch(c, _writer);
			}
		}

		public new static Scene Deserialize(ushort _uiId, BinaryReader _reader)
		{
			ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
			if (entryType != ProjectEntryType.Scene)
			{
				throw new InvalidDataException();
			}

			Scene scene = new Scene(_uiId);

			// Empty scenes which are not yet populated with tree data should just directly return.
			if (_reader.BaseStream.Position == _reader.BaseStream.Length)
			{
				return scene;
			}

			ushort uiFormatVersion = _reader.ReadUInt16();

			if (uiFormatVersion > CurrentFormatVersion)
			{
				throw new System.NotSupportedException();
			}

			// Restores the tree's saved next-id counter before any loaded nodes are added.
			scene.NodeTree.SetNextNodeId(_reader.ReadUInt16());

			// i is the stored node count, read once; j counts the nodes read so far.
			for (ushort i = _reader.ReadUInt16(), j = 0; j < i; ++j)
			{
				SceneNode node = SceneNode.Deserialize(scene.NodeTree, _reader, uiFormatVersion);

				scene.NodeTree.NodesById[node.NodeId] = node;
				if (node.ParentNodeId != ushort.MaxValue)
				{
					// This lookup needs the parent to have been read already, which the pre-order
					// written by SerializeBranch ensures.
					scene.NodeTree.NodesById[node.ParentNodeId].Children.Add(node);
				}
				else
				{
					scene.NodeTree.RootNodes.Add(node);
				}
			}

			return scene;
		}

		public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
		{
			// Give the components the chance to patch their asset references with the new ID-s.
			NodeTree.Walk((SceneNode _node) =>
			{
				foreach (Component c in _node.AllComponents)
				{
					c.UpdateAssetReferences(_aEntryMapping);
				}
			});
		}
	}
}
