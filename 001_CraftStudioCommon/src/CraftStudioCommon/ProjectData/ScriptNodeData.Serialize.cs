/*
 * Writes a script node as its type name followed by one hole value per hole type of that node
 * type, and sets a node up as an event node.
 */
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData
{
    public partial class ScriptNodeData
    {
        public void Serialize(dynamic _writer)
        {
            _writer.Write(NodeType.ToString());

            byte holeValueIndex = 0;
            // HoleValues is read by position, so it needs at least as many entries as this node
            // type has hole types.
            foreach (ScriptNodeHoleType holeType in sNodeTypeInfos[NodeType].HoleTypes)
            {
                SerializeHoleValue(_writer, holeType, HoleValues[holeValueIndex]);
                holeValueIndex++;
            }
        }

        public void SetupAsEvent(ScriptNodeEventType _eventType)
        {
            NodeType = ScriptNodeType.Event;
            HoleValues = new List<object>()
            {
                _eventType,
                ""
            };
        }
    }
}
