/*
 * Holds one input binding, either an axis or a button, fed by the keyboard, mouse or a joystick,
 * and converts it to and from a binary stream. Serialize and Deserialize must keep the same field
 * order and widths: a 16-bit id, the name, enums, keys and indices as single bytes, three floats,
 * then the snap flag as a byte.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace CraftStudioCommon
{
    public class GameControl
    {
        /// <summary>
        /// Only the constructor assigns it.
        /// </summary>
        public ushort Id { get ; private set ; }
        public string Name ;

        public enum ControlType : int
        {
            Axis = 0,
            Button = 1,
        }
        public ControlType Type ;

        public enum ControlSource : int
        {
            Keyboard = 0,
            MouseButton = 1,
            JoystickButton = 2,
            JoystickAxis = 3
        }
        public ControlSource Source ;

        /// <summary>
        /// Stored as one byte, so a key round-trips only if its value fits in 0–255.
        /// </summary>
        public Keys PositiveKey ;  // also the Button key to use when Type = Button and Source = Keyboard
        public Keys NegativeKey ;
        public byte PositiveButtonIndex ;  // also the Button index to use when Type = Button and Source = Mouse or JoystickButton
        public byte NegativeButtonIndex ;
        public byte JoystickIndex ;
        public byte JoystickAxisIndex ;

        public float JoystickAxisDeadZone = 0.001f;

        public float AxisSensitivity = 1000.0f;
        public float AxisGravity = 1000.0f;
        public bool AxisSnap = true ;

        public const ushort CurrentFormatVersion = 1;
        public const int MaxNameLength = 50;
        public GameControl(ushort _uiId, string _strName)
        {
            Id = _uiId ;
            Name = _strName ;
        }
        /// <summary>
        /// Reads the fields in exactly the order Serialize writes them.
        /// </summary>
        public static GameControl Deserialize(dynamic _reader, ushort _uiFormatVersion)
        {
            ushort uiId = _reader.ReadUInt16();
            string strName = _reader.ReadString();
            GameControl gameControl = new GameControl(uiId, strName);
            // The cast does no range check, so an out-of-range byte gives an enum value with no
            // named member.
            gameControl.Type = (ControlType)_reader.ReadByte();
            gameControl.Source = (ControlSource)_reader.ReadByte();

            gameControl.PositiveKey = (Keys)_reader.ReadByte();
            gameControl.NegativeKey = (Keys)_reader.ReadByte();
            gameControl.PositiveButtonIndex = _reader.ReadByte();
            gameControl.NegativeButtonIndex = _reader.ReadByte();
            gameControl.JoystickIndex = _reader.ReadByte();
            gameControl.JoystickAxisIndex = _reader.ReadByte();
            gameControl.JoystickAxisDeadZone = _reader.ReadSingle();
            gameControl.AxisSensitivity = _reader.ReadSingle() ;
            gameControl.AxisGravity = _reader.ReadSingle() ;
            // Any nonzero byte reads as true, and Serialize writes 1 or 0.
            gameControl.AxisSnap = _reader.ReadByte() != 0 ;

            return gameControl;
        }
        /// <summary>
        /// With a dynamic writer, the Write overload is picked from each argument's runtime type,
        /// so the byte casts decide that each enum and key takes one byte.
        /// </summary>
        public void Serialize(dynamic _writer)
        {
            _writer.Write(Id);
            _writer.Write(Name);
            _writer.Write((byte) Type);
            _writer.Write((byte) Source);

            _writer.Write((byte) PositiveKey);
            _writer.Write((byte) NegativeKey);
            _writer.Write(PositiveButtonIndex);
            _writer.Write(NegativeButtonIndex);
            _writer.Write(JoystickIndex);
            _writer.Write(JoystickAxisIndex);
            _writer.Write(JoystickAxisDeadZone);
            _writer.Write(AxisSensitivity);
            _writer.Write(AxisGravity);
            _writer.Write((byte) (AxisSnap ? 1 : 0));
        }
    }
}
