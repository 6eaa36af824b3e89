/*
 * Describes script properties. ScriptPropertyValue holds one slot for each supported kind (string,
 * number, boolean), and ScriptProperty pairs an id and a name with a declared type and a default
 * value. ScriptNodeTypeInfo records whether a script node may be used as a statement or as a
 * piece, together with its hole types.
 */
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData
{
	public class ScriptPropertyValue
	{
		/// <summary>
		/// Starts as an empty string rather than null.
		/// </summary>
		public string StringValue = "";
		public double NumberValue;
		public bool BooleanValue;

		/// <summary>
		/// Copies all three slots, so the copy can be changed on its own.
		/// </summary>
		public ScriptPropertyValue Clone()
		{
			return new ScriptPropertyValue()
			{
				StringValue = StringValue,
				BooleanValue = BooleanValue,
				NumberValue = NumberValue,
			};
		}
	}

	public class ScriptProperty
	{
		public enum ScriptPropertyType : byte
		{
			Boolean,
			Number,
			String,
		}

		public ushort Id;
		public string PropertyName;
		public ScriptPropertyType PropertyType;
		public ScriptPropertyValue DefaultValue
		{
			get;
			private set;
		}

		public ScriptProperty(ushort _uiId, string _strName)
		{
			Id = _uiId;
			PropertyName = _strName;

			// PropertyType is not set here, so it stays at its first member, Boolean, until it is
			// assigned.
			DefaultValue = new ScriptPropertyValue();
		}
	}

	public class ScriptNodeTypeInfo
	{
		public bool CanBeUsedAsStatement
		{
			get;
			private set;
		}

		public bool CanBeUsedAsPiece
		{
			get;
			private set;
		}

		public List<ScriptNodeHoleType> HoleTypes
		{
			get;
			private set;
		}

		public ScriptNodeTypeInfo(bool _bCanBeUsedAsStatement, bool _bCanBeUsedAsPiece, List<ScriptNodeHoleType> _lHoleTypes)
		{
			CanBeUsedAsStatement = _bCanBeUsedAsStatement;
			CanBeUsedAsPiece = _bCanBeUsedAsPiece;
			HoleTypes = _lHoleTypes;
		}
	}
}
