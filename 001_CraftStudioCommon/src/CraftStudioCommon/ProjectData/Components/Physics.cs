/*
 * Marker component with no state: it writes only its type byte, reads nothing back, ignores asset
 * remapping and network messages.
 */
using Lidgren.Network;
using System.IO;
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData.Components
{
    public class Physics : Component
    {
        public override Component Clone()
        {
            Physics physics = new Physics();

            return physics;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            // Only the type byte is written, so the stream holds one byte for this component.
            _writer.Write((byte)GameObjectComponentType.Physics);
        }

        public static new Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            Physics physics = new Physics();

            return physics;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
        }
    }
}
