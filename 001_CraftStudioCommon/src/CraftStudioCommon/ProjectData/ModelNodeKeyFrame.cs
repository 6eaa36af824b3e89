using System.IO;
using Microsoft.Xna.Framework;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// A key frame of a model node animation: the change it brings to the node at its frame
    /// </summary>
    public abstract class ModelNodeKeyFrame
    {
        public abstract void Serialize(BinaryWriter _writer);

        public abstract void Deserialize(BinaryReader _reader, ushort _uiFormatVersion);
    }

    public class ModelNodePositionKeyFrame : ModelNodeKeyFrame
    {
        public Vector3 Delta;

        public ModelNodePositionKeyFrame()
        {
        }

        public ModelNodePositionKeyFrame(Vector3 _vDelta)
        {
            Delta = _vDelta;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(Delta);
        }

        public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            Delta = _reader.ReadVector3();
        }
    }

    public class ModelNodeOrientationKeyFrame : ModelNodeKeyFrame
    {
        public Quaternion Delta = Quaternion.Identity;

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(Delta);
        }

        public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            Delta = _reader.ReadQuaternion();
        }
    }

    public class ModelNodeBlockSizeKeyFrame : ModelNodeKeyFrame
    {
        public IntVector3 Delta;

        public ModelNodeBlockSizeKeyFrame()
        {
        }

        public ModelNodeBlockSizeKeyFrame(IntVector3 _vDelta)
        {
            Delta = _vDelta;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(Delta);
        }

        public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            Delta = _reader.ReadIntVector3();
        }
    }

    public class ModelNodePivotOffsetKeyFrame : ModelNodeKeyFrame
    {
        public Vector3 Delta;

        public ModelNodePivotOffsetKeyFrame()
        {
        }

        public ModelNodePivotOffsetKeyFrame(Vector3 _vDelta)
        {
            Delta = _vDelta;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(Delta);
        }

        public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            Delta = _reader.ReadVector3();
        }
    }

    public class ModelNodeScaleKeyFrame : ModelNodeKeyFrame
    {
        public Vector3 Delta;

        public ModelNodeScaleKeyFrame()
        {
        }

        public ModelNodeScaleKeyFrame(Vector3 _vDelta)
        {
            Delta = _vDelta;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write(Delta);
        }

        public override void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            Delta = _reader.ReadVector3();
        }
    }
}
