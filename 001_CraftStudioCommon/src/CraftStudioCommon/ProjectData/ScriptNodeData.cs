/*
 * Stores a script node's type and its ordered hole values, with a shared static table of per-type
 * info.
 */
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData
{
	public partial class ScriptNodeData
	{
		/// <summary>
		/// Built once for the class; NodeTypeInfo and Deserialize index it by NodeType, so a type
		/// with no entry throws.
		/// </summary>
		public static Dictionary<ScriptNodeType, ScriptNodeTypeInfo> sNodeTypeInfos = CreateNodeTypeInfos();

		public ScriptNodeType NodeType { get; private set; }

		public ScriptNodeTypeInfo NodeTypeInfo { get { return sNodeTypeInfos[NodeType]; } }
		public List<object> HoleValues { get; private set; }

		public ScriptNodeData() { }
		public ScriptNodeData(ScriptNodeType _nodeType, List<object> _lHoleValues)
		{
			NodeType = _nodeType;
			HoleValues = _lHoleValues;
		}

		/// <summary>
		/// Only the five literal-value hole types refuse a node piece; every other type reaches
		/// default and accepts one.
		/// </summary>
		public static bool HoleTypeAcceptsNodePiece(ScriptNodeHoleType _holeType)
		{
			switch (_holeType)
			{
				case ScriptNodeHoleType.EventType:
				case ScriptNodeHoleType.StringValue:
				case ScriptNodeHoleType.NumberValue:
				case ScriptNodeHoleType.BooleanValue:
				case ScriptNodeHoleType.MapBlockOrientationValue:
					return false;
				default:
					return true;
			}
		}
	}
}
