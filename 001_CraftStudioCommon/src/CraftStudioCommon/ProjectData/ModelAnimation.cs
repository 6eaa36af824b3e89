/*
 * Stores keyframed animation for a block model. ModelNodeAnimation keeps five independent tracks
 * (position, orientation, block size, pivot offset, scale), each a sorted map from frame index to
 * keyframe. ModelAnimation maps node names to these tracks and adds a duration and a
 * hold-last-keyframe flag. Both write count-prefixed lists to a binary stream, with the tracks in
 * a fixed order. Deserialize checks the entry type and format version and passes the version down
 * to each keyframe. GetNearestKeyFrames finds the keys on either side of a frame, wrapping from
 * the last key back to the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public class ModelNodeAnimation
    {
        /// <summary>
        /// SortedList keeps frame indices ascending, and GetNearestKeyFrames depends on that when
        /// it reads keys by position.
        /// </summary>
        public SortedList<ushort, ModelNodePositionKeyFrame> PositionKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodeOrientationKeyFrame> OrientationKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodeBlockSizeKeyFrame> BlockSizeKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodePivotOffsetKeyFrame> PivotOffsetKeyFrames { get; private set; }
        public SortedList<ushort, ModelNodeScaleKeyFrame> ScaleKeyFrames { get; private set; }

        public ModelNodeAnimation()
        {
            PositionKeyFrames = new SortedList<ushort, ModelNodePositionKeyFrame>();
            OrientationKeyFrames = new SortedList<ushort, ModelNodeOrientationKeyFrame>();
            BlockSizeKeyFrames = new SortedList<ushort, ModelNodeBlockSizeKeyFrame>();
            PivotOffsetKeyFrames = new SortedList<ushort, ModelNodePivotOffsetKeyFrame>();
            ScaleKeyFrames = new SortedList<ushort, ModelNodeScaleKeyFrame>();
        }

        /// <summary>
        /// The track order here must match the order in Deserialize, because the stream has no
        /// track tags.
        /// </summary>
        public void Serialize(BinaryWriter _writer)
        {
            SerializeKeyFrames(_writer, PositionKeyFrames);
            SerializeKeyFrames(_writer, OrientationKeyFrames);
            SerializeKeyFrames(_writer, BlockSizeKeyFrames);
            SerializeKeyFrames(_writer, PivotOffsetKeyFrames);
            SerializeKeyFrames(_writer, ScaleKeyFrames);
        }

        private void SerializeKeyFrames<T>(BinaryWriter _writer, SortedList<ushort, T> _aKeyFrames) where T : ModelNodeKeyFrame
        {
            // Each track is a ushort count followed by frame index and keyframe pairs.
            _writer.Write((ushort)_aKeyFrames.Count);
            foreach (var keyPair in _aKeyFrames)
            {
                _writer.Write(keyPair.Key);
                keyPair.Value.Serialize(_writer);
            }
        }

        public static ModelNodeAnimation Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            ModelNodeAnimation nodeAnimation = new ModelNodeAnimation();
            nodeAnimation.PositionKeyFrames = DeserializeKeyFrames<ModelNodePositionKeyFrame>(_reader, _uiFormatVersion);
            nodeAnimation.OrientationKeyFrames = DeserializeKeyFrames<ModelNodeOrientationKeyFrame>(_reader, _uiFormatVersion);
            nodeAnimation.BlockSizeKeyFrames = DeserializeKeyFrames<ModelNodeBlockSizeKeyFrame>(_reader, _uiFormatVersion);
            nodeAnimation.PivotOffsetKeyFrames = DeserializeKeyFrames<ModelNodePivotOffsetKeyFrame>(_reader, _uiFormatVersion);
            nodeAnimation.ScaleKeyFrames = DeserializeKeyFrames<ModelNodeScaleKeyFrame>(_reader, _uiFormatVersion);
            return nodeAnimation;
        }

        /// <summary>
        /// The new() constraint lets each keyframe be built empty and then fill itself from the
        /// stream. If a frame index repeats, the later keyframe replaces the earlier one through
        /// the indexer.
        /// </summary>
        private static SortedList<ushort, T> DeserializeKeyFrames<T>(BinaryReader _reader, ushort _uiFormatVersion) where T : ModelNodeKeyFrame, new()
        {
            var aKeyFrames = new SortedList<ushort, T>();
            ushort uiKeyFrameCount = _reader.ReadUInt16();
            for (ushort i = 0; i < uiKeyFrameCount; i++)
            {
                ushort uiKeyFrameIndex = _reader.ReadUInt16();
                T keyFrame = new T();
                keyFrame.Deserialize(_reader, _uiFormatVersion);
                aKeyFrames[uiKeyFrameIndex] = keyFrame;
            }

            return aKeyFrames;
        }

        /// <summary>
        /// Union returns distinct indices in the order first seen, not sorted overall. For example,
        /// position keys {0,10} and orientation keys {5} give 0, 10, 5.
        /// </summary>
        public IEnumerable<ushort> GetJoinedKeyFrameIndices()
        {
            return this.PositionKeyFrames.Keys
                .Union(this.OrientationKeyFrames.Keys)
                .Union(BlockSizeKeyFrames.Keys)
                .Union(PivotOffsetKeyFrames.Keys)
                .Union(ScaleKeyFrames.Keys);
        }

        public bool HasKeyFrameAtIndex(ushort _uiFrameIndex)
        {
            return (this.PositionKeyFrames.ContainsKey(_uiFrameIndex) ||
                    this.OrientationKeyFrames.ContainsKey(_uiFrameIndex) ||
                    BlockSizeKeyFrames.ContainsKey(_uiFrameIndex) ||
                    PivotOffsetKeyFrames.ContainsKey(_uiFrameIndex) ||
                    ScaleKeyFrames.ContainsKey(_uiFrameIndex)
                   );
        }

        /// <summary>
        /// Only the five track modes are handled; any other mode throws NotSupportedException.
        /// </summary>
        public bool HasKeyFrameAtIndex(ushort _uiFrameIndex, TransformMode _transformMode)
        {
            switch (_transformMode)
            {
                case TransformMode.Position:
                    return PositionKeyFrames.ContainsKey(_uiFrameIndex);
                case TransformMode.Orientation:
                    return OrientationKeyFrames.ContainsKey(_uiFrameIndex);
                case TransformMode.BlockSize:
                    return BlockSizeKeyFrames.ContainsKey(_uiFrameIndex);
                case TransformMode.PivotOffset:
                    return PivotOffsetKeyFrames.ContainsKey(_uiFrameIndex);
                case TransformMode.Scale:
                    return ScaleKeyFrames.ContainsKey(_uiFrameIndex);
                default:
                    throw new NotSupportedException();
            }
        }

        public bool GetNearestKeyFrames(TransformMode _transformMode, ushort _uiFrameIndex, out ushort _uiPrevKeyFrameIndex, out ushort _uiNextKeyFrameIndex)
        {
            switch (_transformMode)
            {
                case TransformMode.Position:
                    return GetNearestKeyFrames(PositionKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex);
                case TransformMode.Orientation:
                    return GetNearestKeyFrames(OrientationKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex);
                case TransformMode.BlockSize:
                    return GetNearestKeyFrames(BlockSizeKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex);
                case TransformMode.PivotOffset:
                    return GetNearestKeyFrames(PivotOffsetKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex);
                case TransformMode.Scale:
                    return GetNearestKeyFrames(ScaleKeyFrames, _uiFrameIndex, out _uiPrevKeyFrameIndex, out _uiNextKeyFrameIndex);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Both outputs start at 0xFFFF and keep that value only when the track is empty, which is
        /// also the only case that returns false.
        /// </summary>
        public bool GetNearestKeyFrames<T>(SortedList<ushort, T> _aKeyFrames, ushort _uiFrameIndex, out ushort _uiPrevKeyFrameIndex, out ushort _uiNextKeyFrameIndex)
        {
            _uiPrevKeyFrameIndex = 0xFFFF;
            _uiNextKeyFrameIndex = 0xFFFF;

            // At or after the last key, the previous key is the last one and the next key wraps to
            // the first. With keys {0,10,20}, frame 25 gives 20 and 0, and frame 20 gives 20 and 0
            // as well.
            if (_aKeyFrames.Keys.Count > 0 && _aKeyFrames.Keys[_aKeyFrames.Keys.Count - 1] <= _uiFrameIndex)
            {
                _uiPrevKeyFrameIndex = _aKeyFrames.Keys[_aKeyFrames.Keys.Count - 1];
                _uiNextKeyFrameIndex = _aKeyFrames.Keys[0];
                return true;
            }

            // Otherwise the first key above the frame is the next key, and the key before it,
            // taken cyclically, is the previous one. With keys {0,10,20}, frame 5 gives 0 and 10;
            // with keys {10,20}, frame 3 gives 20 and 10.
            for (int i = 0; i < _aKeyFrames.Keys.Count; i++)
            {
                if (_aKeyFrames.Keys[i] > _uiFrameIndex)
                {
                    _uiPrevKeyFrameIndex = _aKeyFrames.Keys[(i + _aKeyFrames.Keys.Count - 1) % _aKeyFrames.Keys.Count];
                    _uiNextKeyFrameIndex = _aKeyFrames.Keys[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A missing keyframe is created with a zero delta and then given the new delta. An
        /// existing one is changed in place, so references already held to it stay valid.
        /// </summary>
        public void SetPositionKeyFrame(ushort _uiFrameIndex, Vector3 _vDelta)
        {
            ModelNodePositionKeyFrame keyFrame;
            if (!PositionKeyFrames.TryGetValue(_uiFrameIndex, out keyFrame))
            {
                keyFrame = new ModelNodePositionKeyFrame(Vector3.Zero);
                PositionKeyFrames[_uiFrameIndex] = keyFrame;
            }
            keyFrame.Delta = _vDelta;
        }

        public void SetOrientationKeyFrame(ushort _uiFrameIndex, Quaternion _qDelta)
        {
            ModelNodeOrientationKeyFrame keyFrame;
            if (!OrientationKeyFrames.TryGetValue(_uiFrameIndex, out keyFrame))
            {
                // Orientation keyframes are created with the parameterless constructor instead of
                // an explicit zero delta.
                keyFrame = new ModelNodeOrientationKeyFrame();
                OrientationKeyFrames[_uiFrameIndex] = keyFrame;
            }
            keyFrame.Delta = _qDelta;
        }

        public void SetBlockSizeKeyFrame(ushort _uiFrameIndex, IntVector3 _vDelta)
        {
            ModelNodeBlockSizeKeyFrame keyFrame;
            if (!BlockSizeKeyFrames.TryGetValue(_uiFrameIndex, out keyFrame))
            {
                keyFrame = new ModelNodeBlockSizeKeyFrame(IntVector3.Zero);
                BlockSizeKeyFrames[_uiFrameIndex] = keyFrame;
            }
            keyFrame.Delta = _vDelta;
        }

        public void SetPivotOffsetKeyFrame(ushort _uiFrameIndex, Vector3 _vDelta)
        {
            ModelNodePivotOffsetKeyFrame keyFrame;
            if (!PivotOffsetKeyFrames.TryGetValue(_uiFrameIndex, out keyFrame))
            {
                keyFrame = new ModelNodePivotOffsetKeyFrame(Vector3.Zero);
                PivotOffsetKeyFrames[_uiFrameIndex] = keyFrame;
            }
            keyFrame.Delta = _vDelta;
        }

        public void SetScaleKeyFrame(ushort _uiFrameIndex, Vector3 _vDelta)
        {
            ModelNodeScaleKeyFrame keyFrame;
            if (!ScaleKeyFrames.TryGetValue(_uiFrameIndex, out keyFrame))
            {
                keyFrame = new ModelNodeScaleKeyFrame(Vector3.Zero);
                ScaleKeyFrames[_uiFrameIndex] = keyFrame;
            }
            keyFrame.Delta = _vDelta;
        }
    }

    public class ModelAnimation : Asset
    {
        /// <summary>
        /// Serialize writes this version, and Deserialize rejects any stream whose version is
        /// higher.
        /// </summary>
        public const ushort CurrentFormatVersion = 3;

        public static ushort MinimumDuration = 1;

        /// <summary>
        /// One frame lasts 1/30 s, which is 30 frames per second.
        /// </summary>
        public const float FrameDuration = 1f / 30f;

        public ushort Duration = 30;

        public Dictionary<string, ModelNodeAnimation> NodeAnimationByNodeNames;

        public bool HoldLastKeyframe;

        public ModelAnimation(ushort _uiId) : base(_uiId)
        {
            NodeAnimationByNodeNames = new Dictionary<string, ModelNodeAnimation>();
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)ProjectEntryType.ModelAnimation);

            _writer.Write(CurrentFormatVersion);

            _writer.Write(Duration);
            // The flag is written as one byte, 1 or 0, and any non-zero byte reads back as true.
            _writer.Write((byte)(HoldLastKeyframe ? 1 : 0));
            _writer.Write((ushort)NodeAnimationByNodeNames.Count);
            foreach (var keyPair in NodeAnimationByNodeNames)
            {
                _writer.Write(keyPair.Key);
                keyPair.Value.Serialize(_writer);
            }
        }

        public static ModelAnimation Deserialize(ushort _uiId, BinaryReader _reader)
        {
            // The entry carries its own type byte, and a mismatch throws InvalidDataException
            // before anything else is read.
            ProjectEntryType type = (ProjectEntryType)_reader.ReadByte();
            if (type != ProjectEntryType.ModelAnimation)
            {
                throw new InvalidDataException();
            }

            ushort uiFormatVersion = _reader.ReadUInt16();
            if (uiFormatVersion > CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }

            ModelAnimation modelAnimation = new ModelAnimation(_uiId);
            modelAnimation.Duration = _reader.ReadUInt16();
            // Streams before version 3 have no flag byte, so HoldLastKeyframe stays false.
            if (uiFormatVersion >= 3)
            {
                modelAnimation.HoldLastKeyframe = _reader.ReadByte() != 0;
            }
            ushort uiAnimationCount = _reader.ReadUInt16();
            for (int i = 0; i < uiAnimationCount; i++)
            {
                string strNodeName = _reader.ReadString();
                // If a node name repeats, the last animation read for it wins. The animation's
                // format version is passed down to the keyframes.
                modelAnimation.NodeAnimationByNodeNames[strNodeName] = ModelNodeAnimation.Deserialize(_reader, uiFormatVersion);
            }

            return modelAnimation;
        }

        /// <summary>
        /// An animation holds no entry ids, so remapping leaves it unchanged.
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }
    }
}
