/*
 * Defines a model asset made of a tree of block nodes, a texture and a list of animation ids.
 * ModelNode holds each node's transform, block size and per-quad UV layout. It converts several
 * older node formats into its current in-memory form while reading. It builds local and global
 * matrices by following ParentNodeId through NodeTree.NodesById, with ushort.MaxValue meaning no
 * parent. Model.Serialize writes nodes depth-first from the roots, so a parent always precedes its
 * children, and Model.Deserialize relies on this when it attaches each node to its parent as soon
 * as it is read. The texture follows the nodes, and the animation ids follow the texture.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CraftStudioCommon;
using CraftStudioCommon.Serialization;

using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
	public class ModelNode : Node<ModelNode>
	{
		public Vector3 Position;
		public Vector3 PivotOffset;
		public Vector3 Scale;
		public Quaternion Orientation;
		/// <summary>
		/// The default 16-cube size also sets the constructor's UV base offset, through Size.Z.
		/// </summary>
		public IntVector3 Size = new IntVector3(16);
		public BlockUVUnwrapMode UVUnwrapMode;
		public Point[] UVQuadOffsets;    // defines the UVs for the block quads
		/// <summary>
		/// One transform per cube quad, indexed like UVQuadOffsets.
		/// </summary>
		public BlockUVQuadTransform[] UVQuadTransforms;

		/// <summary>
		/// Starts with unit scale and identity orientation, while Position and PivotOffset stay
		/// zero. With the default size, the UV base offset is (16,16) and the quads are laid out in
		/// Full mode.
		/// </summary>
		public ModelNode(NodeTree<ModelNode> _nodeTree, ushort _uiNodeId, ushort _uiParentNodeId, string _strName)
			: base(_nodeTree, _uiNodeId, _uiParentNodeId, _strName)
		{
			Scale.X = Scale.Y = Scale.Z = 1;
			Orientation.X = Orientation.Y = Orientation.Z = 0;
			Orientation.W = 1;

			UVUnwrapMode = BlockUVUnwrapMode.Full;
			UVQuadOffsets = new Point[BlockLayout.QuadsPerShape[BlockShape.Cube]];
			UVQuadTransforms = new BlockUVQuadTransform[BlockLayout.QuadsPerShape[BlockShape.Cube]];

			Point uvBaseOffset;
			uvBaseOffset.X = Size.Z;
			uvBaseOffset.Y = Size.Z;

			SetupUVQuads(BlockUVUnwrapMode.Full, uvBaseOffset, false);
		}

		/// <summary>
		/// Used only by Deserialize, which fills in the transform itself. Scale and Orientation
		/// stay all-zero here, and the UV arrays are sized but not laid out.
		/// </summary>
		protected ModelNode(NodeTree<ModelNode> _nodeTree)
			: base(_nodeTree)
		{
			UVUnwrapMode = BlockUVUnwrapMode.Full;
			UVQuadOffsets = new Point[BlockLayout.QuadsPerShape[BlockShape.Cube]];
			UVQuadTransforms = new BlockUVQuadTransform[BlockLayout.QuadsPerShape[BlockShape.Cube]];
		}

		/// <summary>
		/// The field order here must match DeserializeBase followed by DeserializeBlock for the
		/// current format. Each Size axis is cast to ushort, so it must lie within 0..65535 to
		/// survive a round trip.
		/// </summary>
		public virtual void Serialize(BinaryWriter _writer)
		{
			_writer.Write(NodeId);
			_writer.Write(ParentNodeId);
			_writer.Write(Name);

			_writer.Write(Position);
			_writer.Write(PivotOffset);
			_writer.Write(Scale);
			_writer.Write(Orientation);

			_writer.Write((ushort)Size.X);
			_writer.Write((ushort)Size.Y);
			_writer.Write((ushort)Size.Z);

			_writer.Write((byte)UVUnwrapMode);
			foreach (Point uvQuadOffset in UVQuadOffsets)
				_writer.Write(uvQuadOffset);
			foreach (BlockUVQuadTransform uvQuadTransform in UVQuadTransforms)
				_writer.Write((byte)uvQuadTransform);
		}

		public static ModelNode Deserialize(NodeTree<ModelNode> _nodeTree, BinaryReader _reader, ushort _uiFormatVersion = 5)
		{
			ModelNode node = new ModelNode(_nodeTree);

			// From version 4 every node is a block node with no type prefix. Older streams begin
			// each node with a type byte: 0 for a block, and 1 for a node whose single trailing
			// ushort is skipped, leaving the default size and zeroed UV offsets.
			if (_uiFormatVersion >= 4)
			{
				node.DeserializeBase(_reader, _uiFormatVersion);
				node.DeserializeBlock(_reader, _uiFormatVersion);
			}
			else
			{
				byte nodeType = _reader.ReadByte();

				node.DeserializeBase(_reader, _uiFormatVersion);

				switch (nodeType)
				{
					case 0:
						node.DeserializeBlock(_reader, _uiFormatVersion);
						break;
					case 1:
						_reader.ReadUInt16();
						break;
					default:
						throw new InvalidDataException();
				}
			}

			return node;
		}

		private void DeserializeBase(BinaryReader _reader, ushort _uiFormatVersion)
		{
			NodeId = _reader.ReadUInt16();
			ParentNodeId = _reader.ReadUInt16();
			Name = _reader.ReadString();

			Position = _reader.ReadVector3();
			PivotOffset = _reader.ReadVector3();
			Scale = _reader.ReadVector3();

			// From version 5 the orientation is stored as a quaternion. Older files store Euler
			// angles, which are rebuilt as X, then Y, then Z rotations under XNA's row-vector
			// matrix order, and then normalized.
			if (_uiFormatVersion >= 5)
			{
				//Work with a quaternion
				Orientation = _reader.ReadQuaternion();
			}
			else
			{
				//Convert EulerAngle to a Quaternion
				Vector3 rotation = _reader.ReadVector3();

				Matrix rotationMatrix = Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationY(rotation.Y) * Matrix.CreateRotationZ(rotation.Z);

				Orientation = Quaternion.CreateFromRotationMatrix(rotationMatrix);
				Orientation.Normalize();
			}
		}

		private void DeserializeBlock(BinaryReader _reader, ushort _uiFormatVersion)
		{
			// Size is read first because the version 0 and 1 branches derive the quad UV offsets
			// from it.
			Size = new IntVector3(_reader.ReadUInt16(), _reader.ReadUInt16(), _reader.ReadUInt16());

			// Version 0 stored a float base offset, truncated here and shifted by Size.Z. For
			// example, (2.7, 0) with Size.Z = 16 becomes (18, 16).
			if (_uiFormatVersion == 0)
			{
				Vector2 prevUvBaseOffset = _reader.ReadVector2();
				Point uvBaseOffset;
				uvBaseOffset.X = (int)prevUvBaseOffset.X + Size.Z;
				uvBaseOffset.Y = (int)prevUvBaseOffset.Y + Size.Z;

				UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(BlockUVUnwrapMode.Full, uvBaseOffset, Size);
			}
			else if (_uiFormatVersion == 1)
			{
				Point uvBaseOffset;
				uvBaseOffset.X = _reader.ReadUInt16() + Size.Z;
				uvBaseOffset.Y = _reader.ReadUInt16() + Size.Z;

				UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(BlockUVUnwrapMode.Full, uvBaseOffset, Size);
			}
			else
			{
				// From version 2, the unwrap mode and per-quad offsets and transforms are stored
				// explicitly, and they fill the arrays the protected constructor sized to the cube
				// quad count.
				UVUnwrapMode = (BlockUVUnwrapMode)_reader.ReadByte();

				int quadCount = BlockLayout.QuadsPerShape[BlockShape.Cube];

				for (int i = 0; i < quadCount; i++)
					UVQuadOffsets[i] = _reader.ReadPoint();

				for (int i = 0; i < quadCount; i++)
					UVQuadTransforms[i] = (BlockUVQuadTransform)_reader.ReadByte();
			}
		}

		/// <summary>
		/// The clone keeps this node's parent id and name but has no children and is not added to
		/// the tree; registering it is up to the caller.
		/// </summary>
		public override ModelNode Clone(NodeTree<ModelNode> _nodeTree, ushort _uiNewNodeId)
		{
			ModelNode clone = new ModelNode(_nodeTree, _uiNewNodeId, ParentNodeId, Name);
			clone.CopyFromNode(this);
			return clone;
		}

		/// <summary>
		/// _bResetTransforms has no effect in Custom mode. If ComputeUVQuadOffsets returns null,
		/// the previous offsets are kept.
		/// </summary>
		public void SetupUVQuads(BlockUVUnwrapMode _unwrapMode, Point _uvBaseOffset, bool _bResetTransforms)
		{
			UVUnwrapMode = _unwrapMode;

			if (_bResetTransforms && _unwrapMode != BlockUVUnwrapMode.Custom)
			{
				for (int i = 0; i < UVQuadTransforms.Length; i++)
					UVQuadTransforms[i] = BlockUVQuadTransform.None;
			}

			UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(UVUnwrapMode, _uvBaseOffset, Size) ?? UVQuadOffsets;
		}

		/// <summary>
		/// Copies the UV entries element by element into this node's own arrays, so the two nodes
		/// never share them. NodeId, ParentNodeId, Name and Children are left untouched.
		/// </summary>
		public void CopyFromNode(ModelNode _node)
		{
			Position = _node.Position;
			PivotOffset = _node.PivotOffset;
			Scale = _node.Scale;
			Orientation = _node.Orientation;
			Size = _node.Size;
			UVUnwrapMode = _node.UVUnwrapMode;

			for (int i = 0; i < BlockLayout.QuadsPerShape[BlockShape.Cube]; i++)
			{
				UVQuadOffsets[i] = _node.UVQuadOffsets[i];
				UVQuadTransforms[i] = _node.UVQuadTransforms[i];
			}
		}

		public Matrix ComputeLocalMatrix()
		{
			// Applies the pivot offset, then the rotation, then the position; scale is not part of
			// this matrix.
			Matrix matrix = Matrix.CreateTranslation(PivotOffset) * Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position);
			return matrix;
		}

		public Matrix ComputeGlobalBlockCenterMatrix()
		{
			Matrix matrix = ComputeLocalMatrix();

			// Recurses up through each ancestor's block-center matrix until it reaches a root.
			if (ParentNodeId != ushort.MaxValue)
				matrix = matrix * NodeTree.NodesById[ParentNodeId].ComputeGlobalBlockCenterMatrix();

			return matrix;
		}

		public Matrix ComputeGlobalAnchorMatrix()
		{
			// Same as the block-center matrix but without this node's own pivot offset; the parent
			// chain still includes its pivots.
			Matrix matrix = Matrix.CreateFromQuaternion(Orientation) * Matrix.CreateTranslation(Position);

			if (ParentNodeId != ushort.MaxValue)
				matrix = matrix * NodeTree.NodesById[ParentNodeId].ComputeGlobalBlockCenterMatrix();

			return matrix;
		}

		/// <summary>
		/// The decomposed scale is discarded; only translation and rotation are taken from the
		/// matrix.
		/// </summary>
		public void SetupFromGlobalAnchorMatrix(Matrix _matrix)
		{
			Vector3 scale;
			Quaternion orientation;
			Vector3 translation;

			_matrix.Decompose(out scale, out orientation, out translation);

			SetGlobalAnchorPosition(translation);
			SetGlobalOrientation(orientation);
		}

		public Vector3 GetGlobalAnchorPosition()
		{
			return ComputeGlobalAnchorMatrix().Translation;
		}

		public Vector3 GetGlobalBlockCenterPosition()
		{
			return ComputeGlobalBlockCenterMatrix().Translation;
		}

		public void SetGlobalAnchorPosition(Vector3 _vGlobalPosition)
		{
			// Multiplies by the inverse of the parent's global block-center matrix to turn the
			// global point into parent-local space. A root uses the identity, so Position equals
			// the global position.
			Matrix invertedParentGlobalMatrix = (ParentNodeId != ushort.MaxValue) ? Matrix.Invert(NodeTree.NodesById[ParentNodeId].ComputeGlobalBlockCenterMatrix()) : Matrix.Identity;
			Position = (Matrix.CreateTranslation(_vGlobalPosition) * invertedParentGlobalMatrix).Translation;
		}

		public Quaternion GetGlobalOrientation()
		{
			Quaternion qOrientation = Quaternion.Multiply(GetParentGlobalOrientation(), Orientation);
			return qOrientation;
		}

		/// <summary>
		/// Walks up to the root, multiplying each ancestor's orientation onto the left. With parent
		/// P and grandparent G, this gives P after the first step and G*P after the second.
		/// </summary>
		private Quaternion GetParentGlobalOrientation()
		{
			Quaternion qParentGlobalOrientation = Quaternion.Identity;

			ModelNode prevNode = this;
			while (prevNode.ParentNodeId != ushort.MaxValue)
			{
				prevNode = NodeTree.NodesById[prevNode.ParentNodeId];
				qParentGlobalOrientation = Quaternion.Multiply(prevNode.Orientation, qParentGlobalOrientation);
			}

			return qParentGlobalOrientation;
		}

		public void SetGlobalOrientation(Quaternion _qGlobalOrientation)
		{
			// Removes the accumulated parent rotation from the left, so that GetGlobalOrientation
			// later returns _qGlobalOrientation.
			Orientation = Quaternion.Multiply(Quaternion.Inverse(GetParentGlobalOrientation()), _qGlobalOrientation);
		}

		/// <summary>
		/// Mirrors this node in global space. For each chosen axis it negates that axis of the
		/// global anchor position and of PivotOffset and Scale. It also negates the two quaternion
		/// components other than that axis's own, leaving W alone. Children, if requested, are
		/// mirrored in their local space through MirrorLocal.
		/// </summary>
		public void Mirror(bool _bMirrorX, bool _bMirrorY, bool _bMirrorZ, bool _bRecursive)
		{
			Vector3 position = GetGlobalAnchorPosition();
			Quaternion orientation = GetGlobalOrientation();

			if (_bMirrorX)
			{
				position.X = -position.X;
				orientation.Y = -orientation.Y;
				orientation.Z = -orientation.Z;
				PivotOffset.X = -PivotOffset.X;
				Scale.X = -Scale.X;
			}

			if (_bMirrorY)
			{
				position.Y = -position.Y;
				orientation.X = -orientation.X;
				orientation.Z = -orientation.Z;
				PivotOffset.Y = -PivotOffset.Y;
				Scale.Y = -Scale.Y;
			}

			if (_bMirrorZ)
			{
				position.Z = -position.Z;
				orientation.Y = -orientation.Y;
				orientation.X = -orientation.X;
				PivotOffset.Z = -PivotOffset.Z;
				Scale.Z = -Scale.Z;
			}

			SetGlobalAnchorPosition(position);
			SetGlobalOrientation(orientation);

			if (_bRecursive)
			{
				foreach (ModelNode childNode in Children)
					childNode.MirrorLocal(_bMirrorX, _bMirrorY, _bMirrorZ);
			}
		}

		/// <summary>
		/// Applies the same per-axis negations to local Position and Orientation, and always
		/// recurses through every descendant.
		/// </summary>
		private void MirrorLocal(bool _bMirrorX, bool _bMirrorY, bool _bMirrorZ)
		{
			if (_bMirrorX)
			{
				Position.X = -Position.X;
				Orientation.Y = -Orientation.Y;
				Orientation.Z = -Orientation.Z;
				PivotOffset.X = -PivotOffset.X;
				Scale.X = -Scale.X;
			}

			if (_bMirrorY)
			{
				Position.Y = -Position.Y;
				Orientation.X = -Orientation.X;
				Orientation.Z = -Orientation.Z;
				PivotOffset.Y = -PivotOffset.Y;
				Scale.Y = -Scale.Y;
			}

			if (_bMirrorZ)
			{
				Position.Z = -Position.Z;
				Orientation.Y = -Orientation.Y;
				Orientation.X = -Orientation.X;
				PivotOffset.Z = -PivotOffset.Z;
				Scale.Z = -Scale.Z;
			}

			foreach (ModelNode childNode in Children)
				childNode.MirrorLocal(_bMirrorX, _bMirrorY, _bMirrorZ);

		}
	}


	public class Model : Asset, ITextureAsset
	{
		public const ushort CurrentFormatVersion = 5;
		/// <summary>
		/// New models get a 64×32 texture.
		/// </summary>
		public const ushort DefaultTextureWidth = 64;
		public const ushort DefaultTextureHeight = 32;

		public NodeTree<ModelNode> NodeTree { get; private set; }
		public Texture Texture { get; set; }

		public List<ushort> Animations { get; private set; }

		/// <summary>
		/// With _bCreateTexture false, Texture stays null until assigned, as Deserialize does;
		/// Serialize needs it to be set.
		/// </summary>
		public Model(ushort _uiId, bool _bCreateTexture)
			: base(_uiId)
		{
			NodeTree = new NodeTree<ModelNode>(0);
			Animations = new List<ushort>();

			// create a texture immediately for new models
			if (_bCreateTexture)
			{
				this.Texture = new Texture(DefaultTextureWidth, DefaultTextureHeight);
			}
		}

		public override void Serialize(BinaryWriter _writer)
		{
			_writer.Write((byte)ProjectEntryType.Model);
			_writer.Write(CurrentFormatVersion);

			// Saving the id counter lets ids handed out after a reload continue from where they
			// stopped.
			_writer.Write(NodeTree.NextNodeId);

			// The count comes from NodesById, but only nodes reachable from RootNodes are written,
			// so the two must agree for Deserialize to read the right number of nodes.
			_writer.Write((ushort)NodeTree.NodesById.Count);
			foreach (ModelNode rootNode in NodeTree.RootNodes)
				SerializeBranch(rootNode, _writer);

			Texture.Serialize(_writer);

			_writer.Write((ushort)Animations.Count);
			foreach (ushort uiAnimationId in Animations)
				_writer.Write(uiAnimationId);
		}

		/// <summary>
		/// Pre-order traversal: a node is written before any of its children.
		/// </summary>
		private void SerializeBranch(ModelNode _node, BinaryWriter _writer)
		{
			_node.Serialize(_writer);
			foreach (ModelNode childNode in _node.Children)
				SerializeBranch(childNode, _writer);
		}

		public static Model Deserialize(ushort _uiId, BinaryReader _reader)
		{
			ProjectEntryType assetType = (ProjectEntryType)_reader.ReadByte();
			if (assetType != ProjectEntryType.Model)
				throw new InvalidDataException();

			Model model = new Model(_uiId, false);

			ushort uiFormatVersion = _reader.ReadUInt16();

			if (uiFormatVersion > CurrentFormatVersion)
				throw new NotSupportedException();

			model.NodeTree.SetNextNodeId(_reader.ReadUInt16());

			ushort uiNodeCount = _reader.ReadUInt16();
			// A parent must already be in NodesById when its child is read, which the pre-order
			// save guarantees.
			for (int i = 0; i < uiNodeCount; i++)
			{
				ModelNode node = ModelNode.Deserialize(model.NodeTree, _reader, uiFormatVersion);
				model.NodeTree.NodesById[node.NodeId] = node;

				if (node.ParentNodeId != ushort.MaxValue)
					model.NodeTree.NodesById[node.ParentNodeId].Children.Add(node);
				else
					model.NodeTree.RootNodes.Add(node);
			}

			// Qualified with ProjectData because the Texture property hides the type name inside
			// this class.
			model.Texture = ProjectData.Texture.Deserialize(_reader);

			// Animation ids exist only from format 3 onward; older models load with an empty list.
			if (uiFormatVersion >= 3)
			{
				ushort uiAnimationCount = _reader.ReadUInt16();
				for (int i = 0; i < uiAnimationCount; i++)
				{
					model.Animations.Add(_reader.ReadUInt16());
				}
			}

			return model;
		}

		/// <summary>
		/// Remaps each animation id, and any id missing from the mapping is dropped from the list.
		/// </summary>
		public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
		{
			List<ushort> animationIds = new List<ushort>();
			ushort uiNew;
			foreach (ushort id in Animations)
			{
				if (_aEntryMapping.TryGetValue(id, out uiNew))
					animationIds.Add(uiNew);
			}

			Animations = animationIds;
		}
	}
}
