/*
 * Each key frame holds one property change for a model node, plus how the animation reaches it,
 * and stores itself in binary. Serialize writes the subclass's delta through SerializeDelta, then
 * the interpolation mode as one byte. Deserialize reads in that same order, so each subclass's two
 * delta hooks must read and write exactly the same layout. Position, pivot offset and scale share
 * a Vector3 delta, orientation holds a quaternion, and block size holds an integer vector.
 */
using System.IO;
using Microsoft.Xna.Framework;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData
{
    /// <summary>
    /// A key frame of a model node animation: the change it brings to the node at its frame, and how it is reached
    /// </summary>
    public abstract class ModelNodeKeyFrame
    {
        /// <summary>
        /// Defaults to Linear, so a key frame built in code without setting it interpolates
        /// linearly; Deserialize always overwrites it.
        /// </summary>
        public InterpolationMode InterpolationMode = InterpolationMode.Linear;

        public void Serialize(BinaryWriter _writer)
        {
            SerializeDelta(_writer);
            // The mode goes after the delta, as a single byte, so InterpolationMode values must
            // fit in a byte.
            _writer.Write((byte)InterpolationMode);
        }

        /// <summary>
        /// _uiFormatVersion is not read here: every version uses the same layout, delta first and
        /// then one mode byte.
        /// </summary>
        public void Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            DeserializeDelta(_reader);
            // The byte is cast with no range check, so an unknown value becomes an undefined
            // InterpolationMode rather than an error.
            InterpolationMode = (InterpolationMode)_reader.ReadByte();
        }

        protected abstract void SerializeDelta(BinaryWriter _writer);

        protected abstract void DeserializeDelta(BinaryReader _reader);
    }

    /// <summary>
    /// A key frame whose change is a vector
    /// </summary>
    public abstract class ModelNodeVector3KeyFrame : ModelNodeKeyFrame
    {
        public Vector3 Delta;

        protected override void SerializeDelta(BinaryWriter _writer)
        {
            _writer.Write(Delta);
        }

        protected override void DeserializeDelta(BinaryReader _reader)
        {
            Delta = _reader.ReadVector3();
        }
    }

    public class ModelNodePositionKeyFrame : ModelNodeVector3KeyFrame
    {
        public ModelNodePositionKeyFrame()
        {
        }

        public ModelNodePositionKeyFrame(Vector3 _vDelta)
        {
            Delta = _vDelta;
        }
    }

    public class ModelNodeOrientationKeyFrame : ModelNodeKeyFrame
    {
        /// <summary>
        /// Starts as Quaternion.Identity, meaning no rotation; a default Quaternion would be all
        /// zeros, which is not a rotation.
        /// </summary>
        public Quaternion Delta = Quaternion.Identity;

        protected override void SerializeDelta(BinaryWriter _writer)
        {
            _writer.Write(Delta);
        }

        protected override void DeserializeDelta(BinaryReader _reader)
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

        protected override void SerializeDelta(BinaryWriter _writer)
        {
            _writer.Write(Delta);
        }

        protected override void DeserializeDelta(BinaryReader _reader)
        {
            Delta = _reader.ReadIntVector3();
        }
    }

    public class ModelNodePivotOffsetKeyFrame : ModelNodeVector3KeyFrame
    {
        public ModelNodePivotOffsetKeyFrame()
        {
        }

        public ModelNodePivotOffsetKeyFrame(Vector3 _vDelta)
        {
            Delta = _vDelta;
        }
    }

    public class ModelNodeScaleKeyFrame : ModelNodeVector3KeyFrame
    {
        public ModelNodeScaleKeyFrame()
        {
        }

        public ModelNodeScaleKeyFrame(Vector3 _vDelta)
        {
            Delta = _vDelta;
        }
    }
}
