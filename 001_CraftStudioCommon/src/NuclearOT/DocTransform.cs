using System;
using System.Collections.Generic;
using System.Text;

namespace NuclearOT
{
	/// <summary>
	/// A change to a text made by document members: character operations applied in order to the state ParentStateIndex.
	/// Each operation is tagged with the member (site) that made it; concurrent inserts at one position are ordered by site.
	/// </summary>
	public class DocTransform
	{
		enum DocOpType : byte
		{
			Insert = 0,
			Delete = 1
		}

		class DocOp
		{
			public DocOpType Type;
			public int Position;
			public ushort Site;
			public char Character;

			public DocOp Clone()
			{
				return (DocOp)MemberwiseClone();
			}
		}

		public int ParentStateIndex;
		List<DocOp> mlOps;

		public DocTransform(int _iParentStateIndex)
		{
			ParentStateIndex = _iParentStateIndex;
			mlOps = new List<DocOp>();
		}

		public int OpCount { get { return mlOps.Count; } }

		public DocTransform Clone()
		{
			DocTransform clone = new DocTransform(ParentStateIndex);
			foreach (DocOp op in mlOps) clone.mlOps.Add(op.Clone());
			return clone;
		}

		/// <summary>
		/// Whether every operation was made by the member
		/// </summary>
		public bool CheckSite(ushort _uiMemberId)
		{
			return mlOps.TrueForAll(op => op.Site == _uiMemberId);
		}

		public string Apply(string _strContent)
		{
			StringBuilder content = new StringBuilder(_strContent);
			foreach (DocOp op in mlOps)
			{
				if (op.Type == DocOpType.Insert) content.Insert(op.Position, op.Character);
				else content.Remove(op.Position, 1);
			}
			return content.ToString();
		}

		/// <summary>
		/// Rebases this transform over another one that was applied first to the same parent state
		/// </summary>
		public void Transform(DocTransform _other)
		{
			if (_other.ParentStateIndex != ParentStateIndex) throw new InvalidOperationException();

			List<DocOp> lOtherOps = _other.mlOps.ConvertAll(op => op.Clone());
			List<DocOp> lOps = new List<DocOp>();
			foreach (DocOp op in mlOps)
			{
				DocOp transformed = op.Clone();
				List<DocOp> lNextOtherOps = new List<DocOp>();
				foreach (DocOp otherOp in lOtherOps)
				{
					if (transformed == null)
					{
						lNextOtherOps.Add(otherOp);
						continue;
					}
					DocOp otherOver = otherOp.Clone();
					TransformPair(transformed, otherOver, out transformed, out otherOver);
					if (otherOver != null) lNextOtherOps.Add(otherOver);
				}
				if (transformed != null) lOps.Add(transformed);
				lOtherOps = lNextOtherOps;
			}

			mlOps = lOps;
			ParentStateIndex++;
		}

		// Transforms two operations made on the same state: _opOver applies after _other, _otherOver after _op. Null is an operation that vanished.
		static void TransformPair(DocOp _op, DocOp _other, out DocOp _opOver, out DocOp _otherOver)
		{
			_opOver = _op;
			_otherOver = _other;
			if (_op.Type == DocOpType.Insert && _other.Type == DocOpType.Insert)
			{
				if (_op.Position < _other.Position || (_op.Position == _other.Position && _op.Site < _other.Site)) _other.Position++;
				else _op.Position++;
			}
			else if (_op.Type == DocOpType.Insert)
			{
				if (_op.Position <= _other.Position) _other.Position++;
				else _op.Position--;
			}
			else if (_other.Type == DocOpType.Insert)
			{
				if (_other.Position <= _op.Position) _op.Position++;
				else _other.Position--;
			}
			else if (_op.Position < _other.Position) _other.Position--;
			else if (_op.Position > _other.Position) _op.Position--;
			else
			{
				_opOver = null;
				_otherOver = null;
			}
		}

		/// <summary>
		/// Moves a member's caret over this transform; the member's own inserts at the caret push it forward
		/// </summary>
		public void TransformCaret(ref int _iStart, ref int _iEnd, ushort _uiMemberId)
		{
			foreach (DocOp op in mlOps)
			{
				_iStart = TransformOffset(_iStart, op, _uiMemberId);
				_iEnd = TransformOffset(_iEnd, op, _uiMemberId);
			}
		}

		static int TransformOffset(int _iOffset, DocOp _op, ushort _uiMemberId)
		{
			if (_op.Type == DocOpType.Insert)
			{
				return (_op.Position < _iOffset || (_op.Position == _iOffset && _op.Site == _uiMemberId)) ? _iOffset + 1 : _iOffset;
			}
			return _op.Position < _iOffset ? _iOffset - 1 : _iOffset;
		}

		public void Serialize(dynamic _writer)
		{
			_writer.Write(ParentStateIndex);
			_writer.Write(mlOps.Count);
			foreach (DocOp op in mlOps)
			{
				_writer.Write((byte)op.Type);
				_writer.Write(op.Position);
				_writer.Write(op.Site);
				if (op.Type == DocOpType.Insert) _writer.Write((ushort)op.Character);
			}
		}

		public static DocTransform Deserialize(dynamic _reader)
		{
			DocTransform transform = new DocTransform((int)_reader.ReadInt32());
			int iOpCount = _reader.ReadInt32();
			for (int i = 0; i < iOpCount; i++)
			{
				DocOp op = new DocOp();
				op.Type = (DocOpType)_reader.ReadByte();
				if (op.Type != DocOpType.Insert && op.Type != DocOpType.Delete) throw new InvalidOperationException("Invalid operation type");
				op.Position = _reader.ReadInt32();
				op.Site = _reader.ReadUInt16();
				if (op.Type == DocOpType.Insert) op.Character = (char)_reader.ReadUInt16();
				transform.mlOps.Add(op);
			}
			return transform;
		}
	}
}
