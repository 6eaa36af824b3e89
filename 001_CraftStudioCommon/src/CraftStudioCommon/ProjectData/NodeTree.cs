using System;
using System.Collections.Generic;
using System.Linq;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Every node is in NodesById and also in exactly one list: RootNodes when ParentNodeId is
    /// NullNodeId, otherwise its parent's Children.
    /// </summary>
    public class NodeTree<T> where T : Node<T>
    {
        /// <summary>
        /// Gets all the root node of the tree.
        /// </summary>
        public List<T> RootNodes { get; private set;}

        /// <summary>
        /// Gets all the node of the tree, indexed by their id.
        /// </summary>
        public Dictionary<ushort, T> NodesById { get; private set; }

        /// <summary>
        /// Gets the value of the next node id to assign.
        /// </summary>
        public ushort NextNodeId { get; private set; }

        /// <summary>
        /// Gets an auto incremented node id.
        /// </summary>
        public ushort GenerateNextNodeId()
        {
            // Returns the current value, then increments. After 65535 the counter wraps to 0 and
            // ids can repeat.
            return NextNodeId++;
        }

        /// <summary>
        /// Sets the value of the next node id to assign..
        /// </summary>
        /// <param name="_uiNextNodeId">New node id.</param>
        public void SetNextNodeId(ushort _uiNextNodeId)
        {
            // Not checked against ids already in NodesById.
            NextNodeId = _uiNextNodeId;
        }

        /// <summary>
        /// Builds a new node tree.
        /// </summary>
        public NodeTree(ushort _uiNextNodeId)
        {
            RootNodes = new List<T>();
            NodesById = new Dictionary<ushort, T>();
            NextNodeId = _uiNextNodeId;
        }

        /// <summary>
        /// Execute an action on each node.
        /// </summary>
        /// <param name="_action">Action to execute on each node.</param>
        public void Walk(Action<T> _action)
        {
            Walk(RootNodes, _action);
        }

        /// <summary>
        /// Execute an action on each node in an array of nodes and their children.
        /// </summary>
        /// <param name="_nodes">Nodes to exploit.</param>
        /// <param name="_action">Action to execute on each node.</param>
        public void Walk(List<T> _nodes, Action<T> _action)
        {
            foreach (var node in _nodes)
            {
                _action(node);
                // Depth-first, parent before children. The action must not add or remove nodes in
                // a list being walked, or foreach throws InvalidOperationException.
                if ( node.Children.Count > 0 )
                {
                    Walk(node.Children, _action);
                }
            }
        }

        /// <summary>
        /// Removes all the nodes from the tree.
        /// </summary>
        public void Clear()
        {
            Clear(RootNodes);
            NodesById.Clear();
        }

        /// <summary>
        /// Removes all nodes from a node array.
        /// </summary>
        /// <param name="_nodes">Node array to clear.</param>
        private void Clear(List<T> _nodes)
        {
            // Descendants are cleared first, and every node has NodeTree set to null before the
            // lists are emptied.
            foreach(var node in _nodes)
            {
                Clear(node.Children);
                node.NodeTree = null;
            }
            _nodes.Clear();
        }

        /// <summary>
        /// Adds a node to the tree.
        /// </summary>
        /// <param name="_node">Node to add.</param>
        public void AddNode(T _node)
        {
            // The parent must already be in NodesById, or this throws KeyNotFoundException.
            // Re-adding an id replaces the dictionary entry but adds the node to a list again.
            NodesById[_node.NodeId] = _node;
            if (_node.ParentNodeId != Node<T>.NullNodeId)
            {
                NodesById[_node.ParentNodeId].Children.Add(_node);
            }
            else
            {
                RootNodes.Add(_node);
            }
        }

        /// <summary>
        /// Duplicates a node.
        /// </summary>
        /// <param name="_nodeToDuplicate">Node to duplicate.</param>
        /// <param name="_strNodeName">New name of the duplicated node.</param>
        /// <param name="_bRecursive">Duplicates the node and all his descendant.</param>
        public T DuplicateNode(T _nodeToDuplicate, string _strNodeName, bool _bRecursive)
        {
            // The copy gets a fresh id from the counter. In recursive mode each descendant also
            // gets a fresh id and is attached under its new copied parent.
            T newNode = _nodeToDuplicate.Clone(this, GenerateNextNodeId());
            newNode.Name = _strNodeName;
            AddNode(newNode);

            if(_bRecursive)
            {
                foreach(T child in _nodeToDuplicate.Children)
                {
                    DuplicateNodeRecurse(child, newNode);
                }
            }
            return newNode;
        }

        /// <summary>
        /// Duplicates a node and add it to the target parent.
        /// </summary>
        /// <param name="_nodeToDuplicate">Node to duplicate.</param>
        /// <param name="_newParent">Target parent of the duplicated node.</param>
        private void DuplicateNodeRecurse(T _nodeToDuplicate, T _newParent)
        {
            T newNode = _nodeToDuplicate.Clone(this, GenerateNextNodeId());
            // The parent is set before AddNode so the copy lands in the new parent's Children and
            // not among the roots.
            newNode.ParentNodeId = _newParent.NodeId;
            AddNode(newNode);

            foreach (T child in _nodeToDuplicate.Children)
            {
                DuplicateNodeRecurse(child, newNode);
            }
        }

        /// <summary>
        /// Sets the parent of a node.
        /// </summary>
        /// <param name="_uiNodeId">Node id.</param>
        /// <param name="_uiParentNodeId">New parent node id, or Node.NullNodeId.</param>
        /// <param name="_uiInsertIndex">Index in parent's list of child.</param>
        public void SetNodeParent(ushort _uiNodeId, ushort _uiParentNodeId, ushort _uiInsertIndex)
        {
            // The node is removed first, so the insert index counts positions after removal.
            // Moving the first of three siblings to index 2 under the same parent puts it last. An
            // index past the end throws ArgumentOutOfRangeException after the node has already
            // been removed.
            T nodeToMove = NodesById[_uiNodeId];

            if (nodeToMove.ParentNodeId != Node<T>.NullNodeId)
            {
                NodesById[nodeToMove.ParentNodeId].Children.Remove(nodeToMove);
            }
            else
            {
                RootNodes.Remove(nodeToMove);
            }

            nodeToMove.ParentNodeId = _uiParentNodeId;

            if (nodeToMove.ParentNodeId != Node<T>.NullNodeId)
            {
                NodesById[nodeToMove.ParentNodeId].Children.Insert(_uiInsertIndex, nodeToMove);
            }
            else
            {
                RootNodes.Insert(_uiInsertIndex, nodeToMove);
            }
        }

        /// <summary>
        /// Sets the name of a node.
        /// </summary>
        /// <param name="_uiNodeId">Node id.</param>
        /// <param name="_strNewName">New name</param>
        public void SetNodeName(ushort _uiNodeId, string _strNewName)
        {
            T node = NodesById[_uiNodeId];
            node.Name = _strNewName;
        }

        /// <summary>
        /// Deletes a node from the tree.
        /// </summary>
        /// <param name="_uiNodeId">Node id.</param>
        public void DeleteNode(ushort _uiNodeId)
        {
            T nodeToMove = NodesById[_uiNodeId];
            if (nodeToMove.ParentNodeId != Node<T>.NullNodeId)
            {
                NodesById[nodeToMove.ParentNodeId].Children.Remove(nodeToMove);
            }
            else
            {
                RootNodes.Remove(nodeToMove);
            }

            // Descendants are dropped from NodesById along with the node. Only the deleted node
            // itself has NodeTree set to null.
            Walk(nodeToMove.Children, child => NodesById.Remove(child.NodeId));
            NodesById.Remove(nodeToMove.NodeId);
            nodeToMove.NodeTree = null;
        }

        /// <summary>
        /// Clones the tree.
        /// </summary>
        /// <returns>The cloned tree.</returns>
        public NodeTree<T> Clone()
        {
            // The copy keeps NextNodeId and every node id, so ids refer to matching nodes in both
            // trees.
            NodeTree<T> clonedTree = new NodeTree<T>(NextNodeId);

            foreach(T node in RootNodes)
            {
                T clonedNode = CloneNode(clonedTree, node);
                clonedTree.RootNodes.Add(clonedNode);
            }

            return clonedTree;
        }

        /// <summary>
        /// Clones a node from a tree to another.
        /// </summary>
        /// <param name="_clonedTree">Target tree.</param>
        /// <param name="_nodeToClone">Node to clone.</param>
        private T CloneNode(NodeTree<T> _clonedTree, T _nodeToClone)
        {
            // Nodes keep their ids and are linked directly into Children rather than through
            // AddNode, so no parent lookup is needed.
            T clonedNode = _nodeToClone.Clone(_clonedTree, _nodeToClone.NodeId);

            _clonedTree.NodesById[clonedNode.NodeId] = clonedNode;

            foreach (T childNode in _nodeToClone.Children)
            {
                T clonedChild = CloneNode(_clonedTree, childNode);
                clonedNode.Children.Add(clonedChild);
            }

            return clonedNode;
        }
    }
}
