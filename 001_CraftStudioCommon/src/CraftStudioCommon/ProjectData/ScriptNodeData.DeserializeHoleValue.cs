/*
 * Reads one script node hole value from a binary reader, choosing the layout from the hole type
 * and the script format version. Hole types that accept a node piece are stored as a node id
 * followed by an optional typed raw value, and they come back wrapped in a matching ScriptNodeHole
 * object. All other types come back as bare boxed values: string, double, bool or enum. The reader
 * is dynamic, so each Read call is bound at run time, and fields must be read in the order they
 * were written or every later read is misaligned.
 */
using System;

using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
    public partial class ScriptNodeData
    {
        /// <summary>
        /// The format version defaults to the current one, so callers reading current data can omit
        /// it. Older versions change only two layouts: Quaternion below 6 and EventType below 5.
        /// </summary>
        public static object DeserializeHoleValue(dynamic _reader, ScriptNodeHoleType _holeType, ushort _uiFormatVersion = Script.CurrentFormatVersion)
        {
            object returnValue;

            if (HoleTypeAcceptsNodePiece(_holeType))
            {
                // The node id is read before the type-specific payload for every piece-accepting
                // type, including those handled by the default branch.
                UInt32 uiNodeId = _reader.ReadUInt32();

                switch (_holeType)
                {
                    case ScriptNodeHoleType.String:
                        ScriptNodeHoleString holeValueString = new ScriptNodeHoleString();
                        holeValueString.NodeId = uiNodeId;
                        holeValueString.RawValue = _reader.ReadString();
                        returnValue = holeValueString;
                        break;
                    case ScriptNodeHoleType.Number:
                        ScriptNodeHoleNumber holeValueNumber = new ScriptNodeHoleNumber();
                        holeValueNumber.NodeId = uiNodeId;
                        holeValueNumber.RawValue = _reader.ReadDouble();
                        returnValue = holeValueNumber;
                        break;
                    case ScriptNodeHoleType.Boolean:
                        ScriptNodeHoleBoolean holeValueBoolean = new ScriptNodeHoleBoolean();
                        holeValueBoolean.NodeId = uiNodeId;
                        // Any nonzero byte reads as true, so both 1 and 2 give true.
                        holeValueBoolean.RawValue = _reader.ReadByte() != 0;
                        returnValue = holeValueBoolean;
                        break;
                    case ScriptNodeHoleType.Vector3:
                        // C# evaluates arguments left to right, so the three singles fill X, Y and
                        // Z in stream order.
                        Vector3 vector3 = new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
                        ScriptNodeHoleVector3 holeValueVector3 = new ScriptNodeHoleVector3();
                        holeValueVector3.NodeId = uiNodeId;
                        holeValueVector3.RawValue = vector3;
                        returnValue = holeValueVector3;
                        break;
                    case ScriptNodeHoleType.Quaternion:
                        // Before version 6 nothing followed the node id for a quaternion hole, so
                        // only NodeId is set and RawValue keeps its default. Reading four singles
                        // there would consume bytes that belong to the next field.
                        if (_uiFormatVersion >= 6)
                        {
                            Quaternion quaternion = new Quaternion(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
                            ScriptNodeHoleQuaternion holeValueQuaternion = new ScriptNodeHoleQuaternion();
                            holeValueQuaternion.NodeId = uiNodeId;
                            holeValueQuaternion.RawValue = quaternion;
                            returnValue = holeValueQuaternion;
                        }
                        else
                        {
                            ScriptNodeHoleQuaternion holeValueQuaternion = new ScriptNodeHoleQuaternion();
                            holeValueQuaternion.NodeId = uiNodeId;
                            returnValue = holeValueQuaternion;
                        }
                        break;
                    case ScriptNodeHoleType.MapBlockOrientation:
                        ScriptNodeHoleMapBlockOrientation holeValueMapBlockOrientation = new ScriptNodeHoleMapBlockOrientation();
                        holeValueMapBlockOrientation.NodeId = uiNodeId;
                        // The byte is cast directly, so any value from 0 to 255 becomes a
                        // BlockOrientation, whether or not it names a defined member.
                        holeValueMapBlockOrientation.RawValue = (BlockOrientation)_reader.ReadByte();
                        returnValue = holeValueMapBlockOrientation;
                        break;
                    case ScriptNodeHoleType.TextAlignment:
                        ScriptNodeHoleTextAlignment holeValueTextAlignment = new ScriptNodeHoleTextAlignment();
                        holeValueTextAlignment.NodeId = uiNodeId;
                        // Text alignment, camera projection mode and physics body type all keep
                        // their raw value as the stored string, without parsing it.
                        holeValueTextAlignment.RawValue = _reader.ReadString();
                        returnValue = holeValueTextAlignment;
                        break;
                    case ScriptNodeHoleType.CameraProjectionMode:
                        ScriptNodeHoleCameraProjectionMode holeValueCameraProjectionMode = new ScriptNodeHoleCameraProjectionMode();
                        holeValueCameraProjectionMode.NodeId = uiNodeId;
                        holeValueCameraProjectionMode.RawValue = _reader.ReadString();
                        returnValue = holeValueCameraProjectionMode;
                        break;
                    case ScriptNodeHoleType.PhysicsBodyType:
                        ScriptNodeHolePhysicsBodyType holeValuePhysicsBodyType = new ScriptNodeHolePhysicsBodyType();
                        holeValuePhysicsBodyType.NodeId = uiNodeId;
                        holeValuePhysicsBodyType.RawValue = _reader.ReadString();
                        returnValue = holeValuePhysicsBodyType;
                        break;
                    default:
                        // Remaining piece-accepting types carry only the node id, so nothing more
                        // is read for them.
                        ScriptNodeHolePluggable holeValuePluggable = new ScriptNodeHolePluggable();
                        holeValuePluggable.NodeId = uiNodeId;
                        returnValue = holeValuePluggable;
                        break;
                }

                // Returning here means the switch below only ever sees hole types that do not
                // accept a node piece.
                return returnValue;
            }

            switch (_holeType)
            {
                case ScriptNodeHoleType.EventType:
                    // From version 5 the event type is stored as its name and parsed by
                    // Enum.Parse, which is case-sensitive and throws for an unknown name. Earlier
                    // versions store the numeric value as a single byte.
                    if (_uiFormatVersion >= 5)
                    {
                        returnValue = Enum.Parse(typeof(ScriptNodeEventType), _reader.ReadString());
                    }
                    else
                    {
                        returnValue = (ScriptNodeEventType)_reader.ReadByte();
                    }
                    break;
                case ScriptNodeHoleType.StringValue:
                    returnValue = _reader.ReadString();
                    break;
                case ScriptNodeHoleType.NumberValue:
                    returnValue = _reader.ReadDouble();
                    break;
                case ScriptNodeHoleType.BooleanValue:
                    returnValue = _reader.ReadByte() != 0;
                    break;
                case ScriptNodeHoleType.MapBlockOrientationValue:
                    returnValue = (BlockOrientation)_reader.ReadByte();
                    break;
                default:
                    // Any type not listed, whether piece-accepting or plain, ends here with no
                    // bytes consumed beyond those already read.
                    throw new NotSupportedException();
            }

            return returnValue;
        }
    }
}
