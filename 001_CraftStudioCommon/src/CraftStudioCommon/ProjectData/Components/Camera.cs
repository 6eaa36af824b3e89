/*
 * Holds a game object's camera settings and keeps them up to date through binary save and load and
 * through network messages that each change one setting. Serialize writes a type byte and then the
 * fields. Deserialize is reached through Component.Deserialize after that type byte has been read;
 * it reads the fields the given format version holds and leaves the defaults for the rest.
 * ApplyMessage reads a message kind byte and then that kind's value, and turns any read failure
 * into GameObjectComponentInvalidMessageException.
 */
using Lidgren.Network;
using Lidgren.Network.Xna;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CraftStudioCommon;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData.Components
{
    public class Camera : Component
    {
        public CameraProjectionMode ProjectionMode;
        public float FOV = 45f;
        public float OrthographicScale = 10f;

        /// <summary>
        /// Position and size are fractions of the render target. The constructor sets the size to
        /// (1,1) and the position stays at (0,0), which covers the whole target; ApplyMessage
        /// clamps both to the range 0 to 1.
        /// </summary>
        public Vector2 RenderViewportPosition;
        public Vector2 RenderViewportSize;

        public enum CameraProjectionMode : int
        {
            Perspective = 0,
            Orthographic = 1,
        };

        /// <summary>
        /// The first byte of each message read by ApplyMessage; it picks which single value
        /// follows.
        /// </summary>
        public enum MessageType : int
        {
            SetProjectionMode = 0,
            SetFOV,
            SetOrthographicScale,
            SetRenderViewportPosition,
            SetRenderViewportSize,
        }

        public Camera()
        {
            RenderViewportSize.X = 1f;
            RenderViewportSize.Y = 1f;
        }

        /// <summary>
        /// The copy keeps the default ComponentId rather than taking this one's.
        /// </summary>
        public override Component Clone()
        {
            Camera camera = new Camera();
            camera.ProjectionMode = this.ProjectionMode;
            camera.FOV = this.FOV;
            camera.OrthographicScale = this.OrthographicScale;
            camera.RenderViewportPosition = this.RenderViewportPosition;
            camera.RenderViewportSize = this.RenderViewportSize;

            return camera;
        }

        public override void Serialize(BinaryWriter _writer)
        {
            // The type byte comes first because Component.Deserialize reads it to choose the class
            // before it calls Camera.Deserialize. The field order after it matches the format 9
            // and later branch of Deserialize.
            _writer.Write((byte)GameObjectComponentType.Camera);
            _writer.Write((byte)this.ProjectionMode);
            _writer.Write(this.FOV);
            _writer.Write(this.OrthographicScale);

            _writer.Write(RenderViewportPosition);
            _writer.Write(RenderViewportSize);
        }

        public static new Component Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
        {
            Camera camera = new Camera();

            // Format 6 holds FOV before the projection mode and has no scale. Formats below 6 hold
            // no camera data here, so the constructor defaults stay: perspective, FOV 45, scale 10
            // and a full viewport.
            if (_uiFormatVersion == 6)
            {
                camera.FOV = _reader.ReadSingle();
                camera.ProjectionMode = (CameraProjectionMode)_reader.ReadByte();
            }
            else if (_uiFormatVersion >= 7)
            {
                camera.ProjectionMode = (CameraProjectionMode)_reader.ReadByte();
                camera.FOV = _reader.ReadSingle();
                camera.OrthographicScale = _reader.ReadSingle();

                // The viewport fields exist from format 9 on; for formats 7 and 8 they keep the
                // constructor defaults.
                if (_uiFormatVersion >= 9)
                {
                    camera.RenderViewportPosition = _reader.ReadVector2();
                    camera.RenderViewportSize = _reader.ReadVector2();
                }
            }

            return camera;
        }

        /// <summary>
        /// A camera holds no asset ids, so there is nothing to remap.
        /// </summary>
        public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
        {
        }

        public override void ApplyMessage(NetBuffer _msg)
        {
            MessageType eType;
            try
            {
                // A byte with no MessageType name still casts here, then falls to the default
                // case, which throws.
                eType = (MessageType)_msg.ReadByte();
            }
            catch
            {
                throw (new GameObjectComponentInvalidMessageException("Invalid Camera message"));
            }

            switch (eType)
            {
                case MessageType.SetProjectionMode:
                    try
                    {
                        this.ProjectionMode = (CameraProjectionMode)_msg.ReadByte();
                    }
                    catch
                    {
                        throw (new GameObjectComponentInvalidMessageException("Invalid Camera SetProjectionMode message"));
                    }
                    break;

                case MessageType.SetFOV:
                    try
                    {
                        this.FOV = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw (new GameObjectComponentInvalidMessageException("Invalid Camera SetFOV message"));
                    }
                    break;

                case MessageType.SetOrthographicScale:
                    try
                    {
                        this.OrthographicScale = _msg.ReadSingle();
                    }
                    catch
                    {
                        throw (new GameObjectComponentInvalidMessageException("Invalid Camera SetOrthographicScale message"));
                    }
                    break;

                case MessageType.SetRenderViewportPosition:
                    try
                    {
                        RenderViewportPosition = _msg.ReadVector2();
                        // Example: a received (1.5, -0.2) is stored as (1, 0).
                        RenderViewportPosition.X = MathHelper.Clamp(RenderViewportPosition.X, 0f, 1f);
                        RenderViewportPosition.Y = MathHelper.Clamp(RenderViewportPosition.Y, 0f, 1f);
                    }
                    catch
                    {
                        throw (new GameObjectComponentInvalidMessageException("Invalid Camera SetRenderViewportPosition message"));
                    }
                    break;

                case MessageType.SetRenderViewportSize:
                    try
                    {
                        RenderViewportSize = _msg.ReadVector2();
                        RenderViewportSize.X = MathHelper.Clamp(RenderViewportSize.X, 0f, 1f);
                        RenderViewportSize.Y = MathHelper.Clamp(RenderViewportSize.Y, 0f, 1f);
                    }
                    catch
                    {
                        throw (new GameObjectComponentInvalidMessageException("Invalid Camera SetRenderViewportSize message"));
                    }
                    break;

                default:
                    throw (new GameObjectComponentInvalidMessageException("Invalid Camera message type"));
            }
        }
    }
}
