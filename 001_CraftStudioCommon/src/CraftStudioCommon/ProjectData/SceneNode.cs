/*
 * A scene node with an ordered list of components plus a lookup by component id. New nodes always
 * get a Transform, and DeleteComponent refuses to remove a Transform. Component ids come from a
 * per-node counter that is saved with the node. Deserialize upgrades older formats: before version
 * 3 it assigns ids by position, before version 4 it rebuilds the counter from the highest id, and
 * before version 2 it builds a Transform from raw position, scale and Euler angles. The matrix and
 * orientation helpers climb the parent chain through NodeTree.NodesById, so every parent id must
 * resolve in the tree. The global setters turn world values into local Transform values relative
 * to the parent.
 */
using CraftStudioCommon.ProjectData.Components;
using CraftStudioCommon.Serialization;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
	public class SceneNode : Node<SceneNode>
	{
		public Transform Transform;

		/// <summary>
		/// The list keeps component order for serialization, and maComponentsById must hold the
		/// same components keyed by ComponentId. AddComponent, DeleteComponent, CopyFromNode and
		/// Deserialize all update both.
		/// </summary>
		private List<Component> mlComponents;
		public IEnumerable<Component> AllComponents
		{
			get
			{
				return mlComponents;
			}
		}

		private Dictionary<ushort, Component> maComponentsById;
		private ushort muiNextComponentId;

		/// <summary>
		/// Returns the current value and then advances it. ushort.MaxValue is never handed out, and
		/// ids freed by DeleteComponent are not reused.
		/// </summary>
		private ushort GetNextComponentId()
		{
			if (muiNextComponentId < ushort.MaxValue)
			{
				return muiNextComponentId++;
			}
			else
			{
				throw new Exception("Maximum component count has been reached. Can't create new component.");
			}
		}

		public SceneNode(NodeTree<SceneNode> _nodeTree, ushort _uiNodeId, ushort _uiParentNodeId, string _strName, bool _bNew) : base(_nodeTree, _uiNodeId, _uiParentNodeId, _strName)
		{
			mlComponents = new List<Component>();
			maComponentsById = new Dictionary<ushort, Component>();

			if (_bNew)
			{
				Transform = new Transform();
				mlComponents.Add(Transform);
				Transform.ComponentId = GetNextComponentId();
				maComponentsById[Transform.ComponentId] = Transform;
			}
		}

		/// <summary>
		/// Deserialize uses this constructor with _bNew false, so no default Transform is created
		/// and the components come from the stream.
		/// </summary>
		public SceneNode(NodeTree<SceneNode> _nodeTree, bool _bNew) : base(_nodeTree)
		{
			mlComponents = new List<Component>();
			maComponentsById = new Dictionary<ushort, Component>();

			if (_bNew)
			{
				Transform = new Transform();
				mlComponents.Add(Transform);
				Transform.ComponentId = GetNextComponentId();
				maComponentsById[Transform.ComponentId] = Transform;
			}
		}

		public virtual void Serialize(BinaryWriter _writer)
		{
			_writer.Write(NodeId);
			_writer.Write(ParentNodeId);
			_writer.Write(Name);
			_writer.Write(muiNextComponentId);
			// The component count is written as a single byte, matching the single byte that
			// Deserialize reads.
			_writer.Write((byte)mlComponents.Count);
			foreach (Component c in mlComponents)
			{
				_writer.Write(c.ComponentId);
				c.Serialize(_writer);
			}
		}

		public static SceneNode Deserialize(NodeTree<SceneNode> _nodeTree, BinaryReader _reader, ushort _uiFormatVersion = Scene.CurrentFormatVersion)
		{
			SceneNode node = new SceneNode(_nodeTree, false);

			node.NodeId = _reader.ReadUInt16();
			node.ParentNodeId = _reader.ReadUInt16();
			node.Name = _reader.ReadString();

			// Format 1 and earlier store no components. Formats 2 and 3 store components but not
			// the id counter, and format 4 onward also stores the counter.
			if (_uiFormatVersion >= 2)
			{
				if (_uiFormatVersion >= 4)
				{
					node.muiNextComponentId = _reader.ReadUInt16();
				}

				byte uiComponentCount = _reader.ReadByte();
				for (int i = 0; i < uiComponentCount; ++i)
				{
					Component c = Component.Deserialize(_reader, _uiFormatVersion);
					node.mlComponents.Add(c);
					if (_uiFormatVersion < 3)
					{
						// Formats before 3 store no component ids, so the list position becomes
						// the id; for example, the third component gets id 2.
						c.ComponentId = (ushort)i;
					}
					// Without a stored counter, it is raised to one past the highest id seen.
					// Components with ids 0, 1 and 2 leave the counter at 3.
					if (_uiFormatVersion < 4 && c.ComponentId >= node.muiNextComponentId)
					{
						node.muiNextComponentId = (ushort)(c.ComponentId + 1);
					}
					node.maComponentsById[c.ComponentId] = c;

					// If several components are Transforms, the last one read becomes
					// node.Transform.
					if (c is Transform)
					{
						node.Transform = c as Transform;
					}
				}
			}
			else
			{
				// Format versions <= 1 store position, scale and Euler angles directly.
				node.Transform = new Transform();
				node.mlComponents.Add(node.Transform);
				node.maComponentsById[node.Transform.ComponentId] = node.Transform;

				node.Transform.Position = _reader.ReadVector3();
				node.Transform.Scale = _reader.ReadVector3();
				Vector3 eulerOrientation = _reader.ReadVector3();
				// Rotations about X, then Y, then Z are multiplied in that order, and the result
				// is converted to a quaternion and normalized.
				Matrix orientation = MonoHelpers.MatrixMultiply(MonoHelpers.MatrixMultiply(
					MonoHelpers.MatrixCreateRotationX(eulerOrientation.X),
					MonoHelpers.MatrixCreateRotationY(eulerOrientation.Y)),
					MonoHelpers.MatrixCreateRotationZ(eulerOrientation.Z));

				node.Transform.Orientation = MonoHelpers.QuaternionCreateFromRotationMatrix(orientation);
				MonoHelpers.NormalizeQuaternion(ref node.Transform.Orientation);
			}

			return node;
		}

		public override SceneNode Clone(NodeTree<SceneNode> _nodeTree, ushort _uiNewNodeId)
		{
			// The clone keeps this node's parent id and name under the new id. Passing false skips
			// the default Transform, because CopyFromNode supplies every component.
			SceneNode clone = new SceneNode(_nodeTree, _uiNewNodeId, ParentNodeId, Name, false);
			clone.CopyFromNode(this);
			return clone;
		}

		/// <summary>
		/// Replaces all components with clones that keep their original ids, so id-based references
		/// still resolve in the copy. Copying the counter makes later ids continue after the
		/// source's ids.
		/// </summary>
		public void CopyFromNode(SceneNode _node)
		{
			mlComponents.Clear();
			maComponentsById.Clear();

			foreach (Component c in _node.mlComponents)
			{
				Component comp = c.Clone();
				comp.ComponentId = c.ComponentId;
				if (comp is Transform)
				{
					Transform = comp as Transform;
				}

				mlComponents.Add(comp);
				maComponentsById[comp.ComponentId] = comp;
			}
			muiNextComponentId = _node.muiNextComponentId;
		}

		/// <summary>
		/// Multiplies scale, then orientation, then translation, in that order.
		/// </summary>
		public Matrix ComputeLocalMatrix()
		{
			return MonoHelpers.MatrixMultiply(MonoHelpers.MatrixMultiply(
				MonoHelpers.MatrixCreateScale(Transform.Scale),
				MonoHelpers.MatrixCreateFromQuaternion(Transform.Orientation)),
				MonoHelpers.MatrixCreateTranslation(Transform.Position));
		}

		/// <summary>
		/// Recurses up the parent chain, multiplying this node's local matrix by the parent's
		/// global matrix; a root just returns its local matrix.
		/// </summary>
		public Matrix ComputeGlobalMatrix()
		{
			Matrix matrix = ComputeLocalMatrix();
			if (ParentNodeId != ushort.MaxValue)
			{
				matrix = MonoHelpers.MatrixMultiply(matrix, NodeTree.NodesById[ParentNodeId].ComputeGlobalMatrix());
			}
			return matrix;
		}

		/// <summary>
		/// Decomposes the world matrix and divides its scale componentwise by the parent's world
		/// scale. For example, world scale (2,2,2) under a parent with scale (2,1,1) gives local
		/// scale (1,2,2). Position and orientation are then set through the global setters.
		/// </summary>
		public void SetupFromGlobalMatrix(Matrix _matrix)
		{
			Quaternion rotation;
			Vector3 translation, scale;
			MonoHelpers.MatrixDecompose(_matrix, out scale, out rotation, out translation);

			Vector3 parentScale = Vector3.One;
			if (ParentNodeId != ushort.MaxValue)
			{
				Matrix parentMatrix = NodeTree.NodesById[ParentNodeId].ComputeGlobalMatrix();
				Quaternion parentOrientation;
				Vector3 parentTranslation;
				MonoHelpers.MatrixDecompose(parentMatrix, out parentScale, out parentOrientation, out parentTranslation);
			}

			Transform.Scale = scale / parentScale;

			SetGlobalPosition(translation);
			SetGlobalOrientation(rotation);
		}

		public void SetGlobalPosition(Vector3 _vGlobalPosition)
		{
			// Multiplying the world translation by the inverse of the parent's world matrix gives
			// the local position; for a root the identity is used, so local equals global.
			Matrix parentGlobalMatrixInv = ParentNodeId != ushort.MaxValue ? MonoHelpers.MatrixInvert(NodeTree.NodesById[ParentNodeId].ComputeGlobalMatrix()) : MonoHelpers.MatrixIdentity;
			Transform.Position = MonoHelpers.MatrixGetTranslation(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateTranslation(_vGlobalPosition), parentGlobalMatrixInv));
		}

		public Quaternion GetGlobalOrientation()
		{
			Quaternion globalRotation = MonoHelpers.QuaternionMultiply(GetParentGlobalOrientation(), Transform.Orientation);
			return globalRotation;
		}

		/// <summary>
		/// Walks from the direct parent up to the root, multiplying each ancestor's orientation on
		/// the left, so the result is root × … × parent.
		/// </summary>
		private Quaternion GetParentGlobalOrientation()
		{
			Quaternion parentGlobalRotation = MonoHelpers.QuaternionIdentity;
			SceneNode node = this;
			while (node.ParentNodeId != ushort.MaxValue)
			{
				node = node.NodeTree.NodesById[node.ParentNodeId];
				parentGlobalRotation = MonoHelpers.QuaternionMultiply(node.Transform.Orientation, parentGlobalRotation);
			}
			return parentGlobalRotation;
		}

		public void SetGlobalOrientation(Quaternion _qGlobalOrientation)
		{
			// Does the reverse of GetGlobalOrientation: local = inverse(parent global) × requested
			// global.
			Transform.Orientation = MonoHelpers.QuaternionMultiply(MonoHelpers.QuaternionInverse(GetParentGlobalOrientation()), _qGlobalOrientation);
		}

		/// <summary>
		/// Builds the component for the given type, appends it last and gives it the next id; any
		/// type not listed throws NotSupportedException.
		/// </summary>
		public Component AddComponent(GameObjectComponentType _type)
		{
			Component component;
			switch (_type)
			{
				case GameObjectComponentType.Camera:
					component = new Camera();
					break;
				case GameObjectComponentType.ModelRenderer:
					component = new ModelRenderer();
					break;
				case GameObjectComponentType.MapRenderer:
					component = new MapRenderer();
					break;
				case GameObjectComponentType.TextRenderer:
					component = new TextRenderer();
					break;
				case GameObjectComponentType.ScriptedBehavior:
					component = new ScriptedBehavior();
					break;
				case GameObjectComponentType.Physics:
					component = new Physics();
					break;
				case GameObjectComponentType.NetworkSync:
					component = new NetworkSync();
					break;
				default:
					throw new NotSupportedException();
			}

			mlComponents.Add(component);
			component.ComponentId = GetNextComponentId();
			maComponentsById[component.ComponentId] = component;

			return component;
		}

		/// <summary>
		/// Returns false both for an unknown id and for a Transform, so a node never loses its
		/// Transform through this method.
		/// </summary>
		public bool DeleteComponent(ushort _uiComponentId)
		{
			Component c;
			if (TryGetComponentById(_uiComponentId, out c))
			{
				if (c is Transform)
				{
					return false;
				}

				maComponentsById.Remove(_uiComponentId);
				mlComponents.Remove(c);

				return true;
			}
			return false;
		}

		public bool TryGetComponentById(ushort _uiComponentId, out Component _component)
		{
			return maComponentsById.TryGetValue(_uiComponentId, out _component);
		}
	}
}
