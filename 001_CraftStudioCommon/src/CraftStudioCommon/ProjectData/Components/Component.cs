/*
 * Base for game object components. Each subclass clones itself, writes its own data, remaps asset
 * ids and applies network messages. The static Deserialize reads the shared header and hands the
 * rest of the stream to the subclass chosen by the type byte.
 */
using Lidgren.Network;
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CraftStudioCommon;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData.Components
{
    public abstract class Component
    {
        /// <summary>
        /// ushort.MaxValue is the value when no id is set, and it is also the id of components
        /// loaded from formats below 3.
        /// </summary>
        public ushort ComponentId = ushort.MaxValue;

        public abstract Component Clone();
        public abstract void Serialize(BinaryWriter _writer);
        public abstract void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping);
        public abstract void ApplyMessage(NetBuffer _msg);
        
        /// <summary>
        /// Every type byte that Deserialize accepts must appear here, paired with a class that
        /// declares a public static Deserialize(BinaryReader, ushort). An unknown byte makes the
        /// dictionary lookup throw.
        /// </summary>
        public static Dictionary<GameObjectComponentType, Type> ComponentTypeMap = new Dictionary<GameObjectComponentType, Type>()
        {
            { GameObjectComponentType.Transform, typeof(Transform) },
            { GameObjectComponentType.Camera, typeof(Camera) },
            { GameObjectComponentType.ModelRenderer, typeof(ModelRenderer) },
            { GameObjectComponentType.MapRenderer, typeof(MapRenderer) },
            { GameObjectComponentType.TextRenderer, typeof(TextRenderer) },
            { GameObjectComponentType.ScriptedBehavior, typeof(ScriptedBehavior) },
            { GameObjectComponentType.Physics, typeof(Physics) },
            { GameObjectComponentType.NetworkSync, typeof(NetworkSync) },
        };

        protected Component()
        {
        }

        public static Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            ushort uiComponentId = _uiFormatVersion >= 3 ? _reader.ReadUInt16() : ushort.MaxValue;
            GameObjectComponentType componentType = (GameObjectComponentType)_reader.ReadByte();
            Component component = (Component)ComponentTypeMap[componentType].GetMethod("Deserialize").Invoke(null, new object[] { _reader, _uiFormatVersion });
            component.ComponentId = uiComponentId;

            return component;
        }
    }
}
