/*
 * A component with no fields. It serializes only its type byte, reads nothing further when
 * deserialized, has nothing to remap and ignores every network message, so its presence on a game
 * object is all it records.
 */
using Lidgren.Network;
using System.IO;
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData.Components
{
    public class NetworkSync : Component
    {
        public override Component Clone()
        {
            NetworkSync networkSync = new NetworkSync();
            
            return networkSync;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            _writer.Write((byte)GameObjectComponentType.NetworkSync);
        }

        public static new Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            NetworkSync networkSync = new NetworkSync();

            return networkSync;
        }

        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
        }
    }
}
