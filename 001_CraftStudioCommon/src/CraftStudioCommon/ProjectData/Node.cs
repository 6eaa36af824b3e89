/*
 * Base for tree nodes with ushort ids. A node refers to its parent by id, and ushort.MaxValue
 * (NullNodeId) means it has no parent. Children are held as direct references, and subclasses
 * supply Clone to copy a node into a tree under a new id.
 */
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData
{
	public abstract class Node<T> where T : Node<T>
	{
		public const ushort NullNodeId = ushort.MaxValue;

		public NodeTree<T> NodeTree { get; internal set; }

		public ushort NodeId;
		/// <summary>
		/// Nodes built with the short constructor keep this default, so they count as roots until a
		/// parent id is assigned.
		/// </summary>
		public ushort ParentNodeId = ushort.MaxValue;
		public List<T> Children;
		public string Name;

		public Node(NodeTree<T> _nodeTree, ushort _uiNodeId, ushort _uiParentNodeId, string _strName)
		{
			NodeTree = _nodeTree;
			NodeId = _uiNodeId;
			ParentNodeId = _uiParentNodeId;
			Children = new List<T>();
			Name = _strName;
		}

		/// <summary>
		/// This constructor leaves NodeId and Name unset so that deserializers can fill them in
		/// from the stream.
		/// </summary>
		public Node(NodeTree<T> _nodeTree)
		{
			NodeTree = _nodeTree;
			Children = new List<T>();
		}

		public abstract T Clone(NodeTree<T> _nodeTree, ushort _uiNewNodeId);
	}
}
