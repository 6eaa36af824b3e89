/*
 * Models a behavior script that is either Lua text or a visual graph of nodes, plus a table of
 * typed properties with default values. Graph nodes refer to each other only by id, with
 * UInt32.MaxValue meaning "no node". Each node has an up link, a down link to the next node in
 * sequence, a child link, and holes that may hold a pluggable piece pointing at another node. The
 * attach, detach, duplicate and delete methods keep these links consistent in both directions.
 * Node ids and property ids come from counters that are saved with the script, so a removed id is
 * not handed out again after a reload.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// Represents a behavior script.
    /// </summary>
    public class Script : Asset
    {
        #region Constants

        public const UInt16 CurrentFormatVersion = 12;

        #endregion

        #region Variables

        public Boolean IsVisual;

        /// <summary>
        /// The list keeps property order and the dictionary gives lookup by id; every add and
        /// remove in this class updates both.
        /// </summary>
        public List<ScriptProperty> ScriptProperties { get; private set; }
        public Dictionary<UInt16, ScriptProperty> ScriptPropertiesById { get; private set; }
        /// <summary>
        /// Next property id to give out; it only ever increases, even when properties are removed.
        /// </summary>
        private UInt16 muiNextScriptPropertyId = 0;

        //Script (non-visual)
        public Int32 LatestStateIndex = 0;   // The latest "real" (non-debug) script state
        public String Content = "";

        //Script visual (visual)
        public Dictionary<UInt32, ScriptNode> NodesById;
        /// <summary>
        /// Next node id to give out; it is saved and restored so that ids stay unique across
        /// reloads.
        /// </summary>
        private UInt32 muiNextNodeId = 0;

        #endregion

        #region Lifetime Functions

        /// <summary>
        /// Constructor.
        /// </summary>
        public Script(UInt16 _uiId, Boolean _bNew, Boolean _bIsVisual = true)
            : base(_uiId)
        {
            ScriptProperties = new List<ScriptProperty>();
            ScriptPropertiesById = new Dictionary<ushort, ScriptProperty>();

            // A script built for loading gets only the empty property collections. NodesById stays
            // null unless Deserialize finds a visual script.
            if (_bNew)
            {
                IsVisual = _bIsVisual;

                if (IsVisual)
                {
                    NodesById = new Dictionary<UInt32, ScriptNode>();

                    //For visual scripts, add a default OnAwake and OnUpdate node
                    ScriptNode awakeNode = new ScriptNode(GenerateNextScriptNodeId());
                    awakeNode.Data.SetupAsEvent(ScriptNodeEventType.Awake);
                    awakeNode.Position = new Point(-192, -96);
                    NodesById[awakeNode.NodeId] = awakeNode;

                    ScriptNode frameUpdateNode = new ScriptNode(GenerateNextScriptNodeId());
                    frameUpdateNode.Data.SetupAsEvent(ScriptNodeEventType.Update);
                    frameUpdateNode.Position = new Point(192, -96);
                    NodesById[frameUpdateNode.NodeId] = frameUpdateNode;
                }
                else
                {
                    Content = "function Behavior:Awake()\n    \nend\n\nfunction Behavior:Update()\n    \nend\n";
                }
            }
        }

        #endregion

        #region Class Function Overrides

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((Byte)ProjectEntryType.Script);
            _writer.Write(Script.CurrentFormatVersion);

            _writer.Write(IsVisual);

            // Written in the same order Deserialize reads it: the visual flag, then either node
            // count, next node id and the nodes, or state index and text. The property table
            // follows in both cases.
            if (IsVisual)
            {
                _writer.Write((UInt32)NodesById.Count);
                _writer.Write(muiNextNodeId);

                foreach (ScriptNode node in NodesById.Values)
                {
                    node.Serialize(_writer);
                }
            }
            else
            {
                _writer.Write(LatestStateIndex);
                _writer.Write(Content);
            }

            // Properties are written for both kinds of script, after the script body.
            _writer.Write((UInt16)ScriptProperties.Count);
            _writer.Write(muiNextScriptPropertyId);

            foreach (ScriptProperty scriptProperty in ScriptProperties)
            {
                _writer.Write(scriptProperty.Id);
                _writer.Write(scriptProperty.PropertyName);
                _writer.Write((byte)scriptProperty.PropertyType);

                // Only Boolean, Number and String properties carry a default value; any other type
                // writes just its id, name and type.
                switch (scriptProperty.PropertyType)
                {
                    case ScriptProperty.ScriptPropertyType.Boolean:
                        _writer.Write(scriptProperty.DefaultValue.BooleanValue);
                        break;
                    case ScriptProperty.ScriptPropertyType.Number:
                        _writer.Write(scriptProperty.DefaultValue.NumberValue);
                        break;
                    case ScriptProperty.ScriptPropertyType.String:
                        _writer.Write(scriptProperty.DefaultValue.StringValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the versioned layout written by Serialize and repairs broken node links instead of
        /// failing. _bKeepTransientState decides whether the saved LatestStateIndex survives or is
        /// reset to 0.
        /// </summary>
        public static Script Deserialize(UInt16 _uiId, BinaryReader _reader, Boolean _bKeepTransientState)
        {
            // Type
            ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
            if (entryType != ProjectEntryType.Script)
            {
                throw new InvalidDataException();
            }

            // Version
            UInt16 uiVersion = _reader.ReadUInt16();
            if (uiVersion > Script.CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }

            // _bNew is false here, so IsVisual stays false unless the data says otherwise.
            // Versions below 4 therefore load as text scripts.
            Script newScript = new Script(_uiId, false, true);

            if (uiVersion >= 4)
            {
                newScript.IsVisual = _reader.ReadBoolean();
            }

            if (newScript.IsVisual)
            {
                newScript.NodesById = new Dictionary<UInt32, ScriptNode>();

                UInt32 uiNodeCount = _reader.ReadUInt32();
                newScript.muiNextNodeId = _reader.ReadUInt32();

                for (UInt32 ui = 0; ui < uiNodeCount; ui++)
                {
                    ScriptNode node = ScriptNode.Deserialize(_reader, uiVersion);
                    newScript.NodesById[node.NodeId] = node;

                    //Validate the hole node connection references.
                    //  Make sure that we don't end up listing ourselves as a child node, which some savefiles may have done before this was fixed.
                    foreach (Object holeValue in node.Data.HoleValues)
                    {
                        ScriptNodeHolePluggable nodeHolePluggable = holeValue as ScriptNodeHolePluggable;
                        // A hole that points at its own node is reset to empty, so later walks
                        // over holes cannot loop back onto the same node.
                        if (nodeHolePluggable != null && nodeHolePluggable.NodeId == node.NodeId)
                        {
                            Console.WriteLine("Script {0}: found recursive reference in node {1} of type {2}, clearing", newScript.Id, node.NodeId, node.Data.NodeType);
                            nodeHolePluggable.NodeId = UInt32.MaxValue;
                        }
                    }
                }

                //Validate the nodes.
                foreach (ScriptNode node in newScript.NodesById.Values)
                {
                    if (node.UpNodeId != UInt32.MaxValue && !newScript.NodesById.ContainsKey(node.UpNodeId))
                    {
                        Console.WriteLine("Script {0}: found orphaned node {1} of type {2}, resetting as top-level node", newScript.Id, node.NodeId, node.Data.NodeType);
                        node.UpNodeId = UInt32.MaxValue;
                    }

                    if (node.UpNodeId == node.NodeId)
                    {
                        Console.WriteLine("Script {0}: found node {1} of type {2} parented to itself, resetting as top-level node", newScript.Id, node.NodeId, node.Data.NodeType);
                        node.UpNodeId = UInt32.MaxValue;
                    }
                }
            }
            else
            {
                // Version 1 text scripts store no body, so Content stays empty and
                // LatestStateIndex stays 0.
                if (uiVersion >= 2)
                {
                    newScript.LatestStateIndex = _reader.ReadInt32();
                    if (!_bKeepTransientState)
                    {
                        newScript.LatestStateIndex = 0;
                    }

                    newScript.Content = _reader.ReadString();
                }
            }

            // Versions below 3 have no property table; the script loads with no properties and a
            // next id of 0.
            if (uiVersion >= 3)
            {
                UInt16 uiNumPropertyTableProperties = _reader.ReadUInt16();
                newScript.muiNextScriptPropertyId = _reader.ReadUInt16();

                for (int uiPropertyIndex = 0; uiPropertyIndex < uiNumPropertyTableProperties; uiPropertyIndex++)
                {
                    UInt16 uiPropertyId = _reader.ReadUInt16();
                    String strName = _reader.ReadString();

                    ScriptProperty scriptProperty = new ScriptProperty(uiPropertyId, strName);
                    scriptProperty.PropertyType = (ScriptProperty.ScriptPropertyType)_reader.ReadByte();

                    switch (scriptProperty.PropertyType)
                    {
                        case ScriptProperty.ScriptPropertyType.Boolean:
                            scriptProperty.DefaultValue.BooleanValue = _reader.ReadBoolean();
                            break;
                        case ScriptProperty.ScriptPropertyType.Number:
                            scriptProperty.DefaultValue.NumberValue = _reader.ReadDouble();
                            break;
                        case ScriptProperty.ScriptPropertyType.String:
                            scriptProperty.DefaultValue.StringValue = _reader.ReadString();
                            break;
                    }

                    newScript.ScriptProperties.Add(scriptProperty);
                    newScript.ScriptPropertiesById[scriptProperty.Id] = scriptProperty;
                }
            }

            return newScript;
        }

        public override void UpdateAssetReferences(Dictionary<UInt16, UInt16> _aEntryMapping)
        {
        }

        #endregion

        #region Script Property Functions

        /// <summary>
        /// The new property takes the current counter value, named "NewVar" and otherwise default.
        /// The counter then advances so the next call gets a fresh id.
        /// </summary>
        public ScriptProperty CreateScriptProperty()
        {
            ScriptProperty scriptProperty = new ScriptProperty(muiNextScriptPropertyId, "NewVar");
            ScriptProperties.Add(scriptProperty);
            ScriptPropertiesById[muiNextScriptPropertyId] = scriptProperty;

            muiNextScriptPropertyId++;

            return scriptProperty;
        }

        /// <summary>
        /// An unknown id is ignored, and so is the rest of the setters below.
        /// </summary>
        public void RemoveScriptProperty(UInt16 _uiPropertyId)
        {
            ScriptProperty scriptProperty;
            if (this.ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                ScriptPropertiesById.Remove(_uiPropertyId);
                ScriptProperties.Remove(scriptProperty);
            }
        }

        public void SetScriptPropertyName(UInt16 _uiPropertyId, String _strName)
        {
            ScriptProperty scriptProperty;
            if (this.ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                scriptProperty.PropertyName = _strName;
            }
        }

        public void SetScriptPropertyType(UInt16 _uiPropertyId, ScriptProperty.ScriptPropertyType _propertyType)
        {
            ScriptProperty scriptProperty;
            if (this.ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                scriptProperty.PropertyType = _propertyType;
            }
        }

        /// <summary>
        /// Only the value that matches the property's current type is stored; the other two
        /// arguments are ignored. Set the type first, then the default.
        /// </summary>
        public void SetScriptPropertyDefaultValue(UInt16 _uiPropertyId, Boolean _bDefaultBoolValue, Double _fDefaultDoubleValue, String _strDefaultStringValue)
        {
            ScriptProperty scriptProperty;
            if (this.ScriptPropertiesById.TryGetValue(_uiPropertyId, out scriptProperty))
            {
                switch (scriptProperty.PropertyType)
                {
                    case ScriptProperty.ScriptPropertyType.Boolean:
                        scriptProperty.DefaultValue.BooleanValue = _bDefaultBoolValue;
                        break;
                    case ScriptProperty.ScriptPropertyType.Number:
                        scriptProperty.DefaultValue.NumberValue = _fDefaultDoubleValue;
                        break;
                    case ScriptProperty.ScriptPropertyType.String:
                        scriptProperty.DefaultValue.StringValue = _strDefaultStringValue;
                        break;
                }
            }
        }

        #endregion

        #region Node Functions

        /// <summary>
        /// The new node is registered with a fresh id and no links; use AttachNode or
        /// AttachNodePiece to connect it.
        /// </summary>
        public ScriptNode CreateNode(Point _pPosition, ScriptNodeData _nodeData)
        {
            //Add to list
            ScriptNode newNode = new ScriptNode(GenerateNextScriptNodeId(), _pPosition, _nodeData);
            NodesById[newNode.NodeId] = newNode;

            return newNode;
        }

        /// <summary>
        /// Copies the sequence from the start node to the end node into new nodes and moves only
        /// the copy of the start node to the given position. The copied nodes keep the positions of
        /// their originals.
        /// </summary>
        public ScriptNode DuplicateNodeString(Point _pPosition, UInt32 _uiStartNodeId, UInt32 _uiEndNodeId)
        {
            ScriptNode newNode = DuplicateNodeRecurse(_uiStartNodeId, _uiEndNodeId);
            newNode.Position = _pPosition;
            return newNode;
        }

        /// <summary>
        /// Copies one node, then recursively copies its plugged pieces, its child and its down
        /// link. New links point at the copies and each copy's UpNodeId points back. The down chain
        /// stops at the node whose id is _uiEndNodeId. For example, duplicating A..B from A→B→C
        /// copies A, everything under A, and B, but not C.
        /// </summary>
        private ScriptNode DuplicateNodeRecurse(UInt32 _uiNodeId, UInt32 _uiEndNodeId)
        {
            ScriptNode oldScriptNode = NodesById[_uiNodeId];

            // The id is taken before recursing so that copies of plugged pieces and children can
            // store it as their UpNodeId.
            UInt32 uiNodeId = GenerateNextScriptNodeId();

            //Setup the new node data
            List<Object> newHoleValues = new List<Object>();

            foreach (Object holeValue in oldScriptNode.Data.HoleValues)
            {
                ScriptNodeHolePluggable nodeHole = holeValue as ScriptNodeHolePluggable;
                if (nodeHole != null)
                {
                    ScriptNodeHolePluggable newNodeHole = nodeHole.DuplicateRawValue();

                    //If this hole is connected to a node, recursively duplicate all down-line nodes
                    if (nodeHole.NodeId != UInt32.MaxValue)
                    {
                        ScriptNode newInternalConnection = DuplicateNodeRecurse(nodeHole.NodeId, _uiEndNodeId);

                        newNodeHole.NodeId = newInternalConnection.NodeId;
                        // The count before this hole is added equals this hole's index in the
                        // node, so the copy records which hole it fills.
                        newInternalConnection.UpNodeHoleIndex = (Byte)newHoleValues.Count;
                        newInternalConnection.UpNodeId = uiNodeId;
                    }
                    newHoleValues.Add(newNodeHole);
                }
                else
                {
                    // Non-pluggable values go into the new list unchanged.
                    newHoleValues.Add(holeValue);
                }
            }

            ScriptNodeData newNodeData = new ScriptNodeData(oldScriptNode.Data.NodeType, newHoleValues);

            //Create new node
            ScriptNode newNode = new ScriptNode(uiNodeId, oldScriptNode.Position, newNodeData);
            // The node is registered before its child and down nodes are copied. Those copies get
            // later ids.
            NodesById[newNode.NodeId] = newNode;

            if (oldScriptNode.ChildNodeId != UInt32.MaxValue)
            {
                ScriptNode newChildNode = DuplicateNodeRecurse(oldScriptNode.ChildNodeId, _uiEndNodeId);
                newNode.ChildNodeId = newChildNode.NodeId;
                newChildNode.UpNodeId = uiNodeId;
            }

            if (_uiNodeId != _uiEndNodeId && oldScriptNode.DownNodeId != UInt32.MaxValue)
            {
                ScriptNode newDownNode = DuplicateNodeRecurse(oldScriptNode.DownNodeId, _uiEndNodeId);
                newNode.DownNodeId = newDownNode.NodeId;
                newDownNode.UpNodeId = uiNodeId;
            }

            return newNode;
        }

        /// <summary>
        /// Detaching first links the start node's up node to the node after the end. It also clears
        /// the end's down link, so the recursive delete stops at the end node.
        /// </summary>
        public void DeleteNodeString(UInt32 _uiStartNodeId, UInt32 _uiEndNodeId)
        {
            DetachNodeString(_uiStartNodeId, _uiEndNodeId);
            RecurseDeleteNode(NodesById[_uiStartNodeId]);
        }

        /// <summary>
        /// Removes the node together with everything it reaches: plugged pieces, child subtree and
        /// the whole down chain. Each node leaves NodesById only after everything below it is gone.
        /// </summary>
        private void RecurseDeleteNode(ScriptNode _node)
        {
            //Delete any upline nodes that are connected to this node's holes
            foreach (Object holeValue in _node.Data.HoleValues)
            {
                ScriptNodeHolePluggable nodeHolePluggable = holeValue as ScriptNodeHolePluggable;
                if (nodeHolePluggable != null && nodeHolePluggable.NodeId != UInt32.MaxValue)
                {
                    RecurseDeleteNode(NodesById[nodeHolePluggable.NodeId]);
                }
            }

            //Delete the node's child
            if (_node.ChildNodeId != UInt32.MaxValue)
            {
                RecurseDeleteNode(NodesById[_node.ChildNodeId]);
            }

            //Delete the node's down node
            if (_node.DownNodeId != UInt32.MaxValue)
            {
                RecurseDeleteNode(NodesById[_node.DownNodeId]);
            }

            //Remove the node from the dictionary
            NodesById.Remove(_node.NodeId);
        }

        /// <summary>
        /// Inserts the node and its entire down chain under the up node, either as its first child
        /// or directly after it. Whatever was there before is moved to follow the chain's last
        /// node. For example, with U→X, attaching N→M not as a child gives U→N→M→X. The node must
        /// be unattached and must not be its own up node.
        /// </summary>
        public void AttachNode(UInt32 _uiNodeId, UInt32 _uiUpNodeId, Boolean _bAsChild)
        {
            ScriptNode node = NodesById[_uiNodeId];
            if (node.UpNodeId != UInt32.MaxValue)
            {
                throw new InvalidOperationException(String.Format("Node {0} already has an upnode", node.NodeId));
            }

            if (node.NodeId == _uiUpNodeId)
            {
                throw new InvalidOperationException(String.Format("Cannot parent {0} to itself", node.NodeId));
            }

            ScriptNode upNode = NodesById[_uiUpNodeId];

            //Let's find the end of this node's connected nodes so we can attach the upNode's existing nodes to the end of it
            ScriptNode endNode = node;
            while (endNode.DownNodeId != UInt32.MaxValue)
            {
                endNode = NodesById[endNode.DownNodeId];
            }

            node.UpNodeId = upNode.NodeId;

            if (_bAsChild == true)
            {
                if (upNode.ChildNodeId != UInt32.MaxValue)
                {
                    ScriptNode upNodeChildNode = NodesById[upNode.ChildNodeId];
                    upNodeChildNode.UpNodeId = endNode.NodeId;
                    endNode.DownNodeId = upNodeChildNode.NodeId;
                }
                upNode.ChildNodeId = node.NodeId;
            }
            else
            {
                if (upNode.DownNodeId != UInt32.MaxValue)
                {
                    ScriptNode upNodeDownNode = NodesById[upNode.DownNodeId];
                    upNodeDownNode.UpNodeId = endNode.NodeId;
                    endNode.DownNodeId = upNodeDownNode.NodeId;
                }
                upNode.DownNodeId = node.NodeId;
            }
        }

        /// <summary>
        /// Plugs the node into hole _uiHoleIndex of the up node and records that index on the node.
        /// The hole's value must be a ScriptNodeHolePluggable, or the cast throws.
        /// </summary>
        public void AttachNodePiece(UInt32 _uiNodeId, UInt32 _uiUpNodeId, Byte _uiHoleIndex)
        {
            ScriptNode node = NodesById[_uiNodeId];
            if (node.UpNodeId != UInt32.MaxValue)
            {
                throw new InvalidOperationException(String.Format("Node {0} already has an upnode", node.NodeId));
            }

            if (node.NodeId == _uiUpNodeId)
            {
                throw new InvalidOperationException(String.Format("Cannot parent {0} to itself", node.NodeId));
            }

            ScriptNode upNode = NodesById[_uiUpNodeId];

            node.UpNodeId = upNode.NodeId;
            node.UpNodeHoleIndex = _uiHoleIndex;

            ScriptNodeHolePluggable nodeHolePluggable = (ScriptNodeHolePluggable)upNode.Data.HoleValues[_uiHoleIndex];
            nodeHolePluggable.NodeId = _uiNodeId;
        }

        /// <summary>
        /// Checks that the node really sits in a pluggable hole of its up node, then clears the
        /// hole and both of the node's back links.
        /// </summary>
        public void DetachNodePiece(UInt32 _uiNodeId)
        {
            ScriptNode node = NodesById[_uiNodeId];
            if (node.UpNodeId == UInt32.MaxValue)
            {
                throw new InvalidOperationException(String.Format("Node {0} doesn't have an upnode", _uiNodeId));
            }

            ScriptNode upNode = NodesById[node.UpNodeId];
            if (node.UpNodeHoleIndex == Byte.MaxValue ||
                !ScriptNodeData.HoleTypeAcceptsNodePiece(ScriptNodeData.sNodeTypeInfos[upNode.Data.NodeType].HoleTypes[node.UpNodeHoleIndex]) ||
                ((ScriptNodeHolePluggable)upNode.Data.HoleValues[node.UpNodeHoleIndex]).NodeId != node.NodeId)
            {
                throw new InvalidOperationException(String.Format("Node {0} isn't parented to hole index {1} in upnode {2}", _uiNodeId, node.UpNodeHoleIndex, node.UpNodeId));
            }
            ScriptNodeHolePluggable nodeHolePluggable = (ScriptNodeHolePluggable)upNode.Data.HoleValues[node.UpNodeHoleIndex];

            nodeHolePluggable.NodeId = UInt32.MaxValue;
            node.UpNodeHoleIndex = Byte.MaxValue;
            node.UpNodeId = UInt32.MaxValue;
        }

        /// <summary>
        /// Cuts the sequence from start to end out of its chain and joins the surrounding nodes.
        /// For example, U→S→E→D becomes U→D, and S→E stands alone. If S was U's first child, D
        /// becomes U's child instead. It throws if either id is unknown, or if the start's up node
        /// holds it by neither link, as with a plugged piece.
        /// </summary>
        public void DetachNodeString(UInt32 _uiStartNodeId, UInt32 _uiEndNodeId)
        {
            ScriptNode startNode;
            if (!NodesById.TryGetValue(_uiStartNodeId, out startNode))
            {
                throw new ArgumentException(String.Format("Start node {0} could not be found", _uiStartNodeId));
            }
            ScriptNode endNode;
            if (!NodesById.TryGetValue(_uiEndNodeId, out endNode))
            {
                throw new ArgumentException(String.Format("End node {0} could not be found", _uiEndNodeId));
            }

            UInt32 uiUpNodeId = startNode.UpNodeId;
            UInt32 uiDownNodeId = endNode.DownNodeId;

            if (uiUpNodeId != UInt32.MaxValue)
            {
                ScriptNode upNode = NodesById[uiUpNodeId];
                if (upNode.DownNodeId == startNode.NodeId)
                {
                    upNode.DownNodeId = uiDownNodeId;
                }
                else if (upNode.ChildNodeId == startNode.NodeId)
                {
                    upNode.ChildNodeId = uiDownNodeId;
                }
                else
                {
                    throw new InvalidOperationException(String.Format("Node {0} is not a down node or child node of node {1}", _uiStartNodeId, uiUpNodeId));
                }
                startNode.UpNodeId = UInt32.MaxValue;
            }

            if (uiDownNodeId != UInt32.MaxValue)
            {
                ScriptNode downNode = NodesById[uiDownNodeId];
                downNode.UpNodeId = uiUpNodeId;
                endNode.DownNodeId = UInt32.MaxValue;
            }
        }

        #endregion

        #region Format Conversion

        /// <summary>
        /// Only top-level Event nodes start output; each one writes its own connected nodes.
        /// Handlers appear in dictionary enumeration order after a two-line header.
        /// </summary>
        public String SerializeToLua(UInt16 _uiScriptAPIVersion)
        {
            String strResult = String.Format("-- Converted from visual script\n-- Script API Version: {0}\n\n", _uiScriptAPIVersion);

            foreach (ScriptNode node in NodesById.Values)
            {
                if (node.UpNodeId == UInt32.MaxValue && node.Data.NodeType == ScriptNodeType.Event)
                {
                    strResult += node.SerializeToLua(this, 0, _uiScriptAPIVersion);
                }
            }

            return strResult;
        }

        #endregion

        #region Misc

        /// <summary>
        /// UInt32.MaxValue is never handed out because it means "no node" in every link.
        /// </summary>
        private UInt32 GenerateNextScriptNodeId()
        {
            if (muiNextNodeId >= UInt32.MaxValue)
            {
                throw new InvalidOperationException("Maximum node count has been reached. Can't create new node entry.");
            }
            return muiNextNodeId++;
        }

        #endregion
    }
}
