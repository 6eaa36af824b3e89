/*
 * Holds an object's position, scale and rotation as a component that can be copied and written to
 * or read from a binary stream. Serialize writes a type byte and then the three values.
 * Deserialize reads them back but expects the caller to have already consumed that type byte.
 */
using System.IO;
using System.Collections.Generic;
using CraftStudioCommon.Serialization;
using Lidgren.Network;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData.Components
{
    public class Transform : Component
    {
        public Vector3 Position;
        public Vector3 Scale;
        public Quaternion Orientation;

        /// <summary>
        /// Starts at unit scale and the identity rotation (0, 0, 0, 1); Position keeps its zero
        /// default.
        /// </summary>
        public Transform()
        {
            Scale.X = Scale.Y = Scale.Z = 1;
            Orientation.X = Orientation.Y = Orientation.Z = 0;
            Orientation.W = 1;
        }

        public override Component Clone()
        {
            Transform transform = new Transform();
            transform.Position = this.Position;
            transform.Scale = this.Scale;
            transform.Orientation = this.Orientation;
            return transform;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            // The leading type byte lets a reader choose the matching component's Deserialize;
            // this Deserialize itself does not read it.
            _writer.Write((byte)GameObjectComponentType.Transform);
            _writer.Write(Position);
            _writer.Write(Scale);
            _writer.Write(Orientation);
        }

        public static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            Transform transform = new Transform();
            transform.Position = _reader.ReadVector3();
            transform.Scale = _reader.ReadVector3();
            // Format versions from 8 on store the quaternion directly. Older data holds three
            // angles instead, and these are turned into a rotation matrix (X rotation times Y
            // rotation times Z rotation) and then into a quaternion.
            if (_uiFormatVersion >= 8)
            {
                transform.Orientation = _reader.ReadQuaternion();
            }
            else
            {
                Vector3 eulerAngles = _reader.ReadVector3();
                Matrix rotationMatrix = MonoHelpers.MatrixMultiply(MonoHelpers.MatrixMultiply(MonoHelpers.MatrixCreateRotationX(eulerAngles.X), MonoHelpers.MatrixCreateRotationY(eulerAngles.Y)), MonoHelpers.MatrixCreateRotationZ(eulerAngles.Z));
                transform.Orientation = MonoHelpers.QuaternionCreateFromRotationMatrix(rotationMatrix);
            }

            return transform;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
        }
    }
}
