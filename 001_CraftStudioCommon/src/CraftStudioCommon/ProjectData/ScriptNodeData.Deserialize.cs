using System;
using System.Collections.Generic;
using CraftStudioMasterCommon;

namespace CraftStudioCommon.ProjectData
{
	public partial class ScriptNodeData
	{
		/// <summary>
		/// Reads one node: the type name, then its holes in the order sNodeTypeInfos lists for that
		/// type. Before format 11, arithmetic, compare and boolean operators were separate node
		/// types. Here they are folded into one type whose first hole is the operator string.
		/// </summary>
		public void Deserialize(dynamic _reader, ushort _uiFormatVersion = Script.CurrentFormatVersion)
		{
			this.HoleValues = new List<object>();
			string tempNodeType = _reader.ReadString();
			// Files at format 8 or lower name the If node "Condition".
			if (_uiFormatVersion <= 8 && tempNodeType == "Condition")
			{
				tempNodeType = "If";
			}

			if (_uiFormatVersion < 11)
			{

				// This script node type is an operation on 2 holes
				if (tempNodeType == "Add" || tempNodeType == "Subtract" || tempNodeType == "Multiply" || tempNodeType == "Divide")
				{
					// Both operands are read before the operator is added. The stream holds left
					// then right, but HoleValues must hold operator, left, right.
					dynamic leftValueHole = DeserializeHoleValue(_reader, ScriptNodeHoleType.Number, _uiFormatVersion);
					dynamic rightValueHole = DeserializeHoleValue(_reader, ScriptNodeHoleType.Number, _uiFormatVersion);
					this.NodeType = ScriptNodeType.BigFourOp;
					switch (tempNodeType)
					{
						case "Add":
							HoleValues.Add("+");
							break;
						case "Subtract":
							HoleValues.Add("-");
							break;
						case "Multiply":
							HoleValues.Add("*");
							break;
						case "Divide":
							HoleValues.Add("/");
							break;
					}
					HoleValues.Add(leftValueHole);
					HoleValues.Add(rightValueHole);
					return;
				}

				// This script node type is a comparison between 2 holes
				if (tempNodeType.StartsWith("Compare") && tempNodeType != "Compare")
				{
					dynamic leftValueHole = DeserializeHoleValue(_reader, ScriptNodeHoleType.Number, _uiFormatVersion);
					dynamic rightValueHole = DeserializeHoleValue(_reader, ScriptNodeHoleType.Number, _uiFormatVersion);
					this.NodeType = ScriptNodeType.Compare;
					switch (tempNodeType)
					{
						case "CompareEqual":
							HoleValues.Add("==");
							break;
						case "CompareDifferent":
							HoleValues.Add("~=");
							break;
						case "CompareLessThan":
							HoleValues.Add("<");
							break;
						case "CompareLessThanOrEqual":
							HoleValues.Add("<=");
							break;
						case "CompareGreaterThan":
							HoleValues.Add(">");
							break;
						case "CompareGreaterThanOrEqual":
							HoleValues.Add(">=");
							break;
					}
					HoleValues.Add(leftValueHole);
					HoleValues.Add(rightValueHole);
					return;
				}

				// This script node type is a boolean operation between 2 holes
				if (tempNodeType == "BooleanAnd" || tempNodeType == "BooleanOr")
				{
					dynamic leftBooleanHole = DeserializeHoleValue(_reader, ScriptNodeHoleType.Boolean, _uiFormatVersion);
					dynamic rightBooleanHole = DeserializeHoleValue(_reader, ScriptNodeHoleType.Boolean, _uiFormatVersion);
					// Before format 8 the values just read are replaced by unplugged false
					// literals. They are still read, so the stream stays aligned for the next
					// hole.
					if (_uiFormatVersion < 8)
					{
						// this code looks stupid. It is done this way just to keep consistency with other script node types ("compare" for example)
						leftBooleanHole.NodeId = uint.MaxValue;
						leftBooleanHole.RawValue = false;
						rightBooleanHole.NodeId = uint.MaxValue;
						rightBooleanHole.RawValue = false;
					}
					this.NodeType = ScriptNodeType.BooleanOp;
					switch (tempNodeType)
					{
						case "BooleanAnd":
							HoleValues.Add("and");
							break;
						case "BooleanOr":
							HoleValues.Add("or");
							break;
					}
					HoleValues.Add(leftBooleanHole);
					HoleValues.Add(rightBooleanHole);
					return;
				}
			}

			// Files that use the name "PhysicsTeleport" load as PhysicsWarpPosition.
			if (tempNodeType == "PhysicsTeleport")
			{
				tempNodeType = "PhysicsWarpPosition";
			}

			// This script node type processs the regular sNodeTypeInfos
			this.NodeType = (ScriptNodeType)Enum.Parse(typeof(ScriptNodeType), tempNodeType);
			int holeId = 0;
			// Holes must be read in exactly the order they were written. Any change to a type's
			// HoleTypes list changes the file layout.
			foreach (ScriptNodeHoleType scriptNodeHoleType in sNodeTypeInfos[this.NodeType].HoleTypes)
			{
				// handle a special case here
				// bug in version <= 9 : there is one special node with a number hole, which must be changed to block orientation

				if (_uiFormatVersion < 10 && NodeType == ScriptNodeType.MapSetBlockAt && holeId == 5)
				{
					// Before format 10, hole 5 of MapSetBlockAt was saved as a Number hole (id
					// plus double). It is read that way and turned into a block orientation,
					// keeping its NodeId; e.g. 2.0 becomes (BlockOrientation)2.
					ScriptNodeHoleNumber hole = DeserializeHoleValue(_reader, ScriptNodeHoleType.Number, _uiFormatVersion);
					ScriptNodeHoleMapBlockOrientation blockOrientationHole = new ScriptNodeHoleMapBlockOrientation();
					blockOrientationHole.NodeId = hole.NodeId;
					blockOrientationHole.RawValue = (BlockOrientation)(int)hole.RawValue;
					HoleValues.Add(blockOrientationHole);
				}
				else
				{
					this.HoleValues.Add(DeserializeHoleValue(_reader, scriptNodeHoleType, _uiFormatVersion));
				}
				holeId++;
			}
		}
	}
}
