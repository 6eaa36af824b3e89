/*
 * Writes a script node hole's value to a dynamically typed writer, with the encoding picked by
 * hole type: pluggable values serialize themselves, and the other types write one primitive.
 */
using System;

namespace CraftStudioCommon.ProjectData
{
    public partial class ScriptNodeData
    {
        static public void SerializeHoleValue(dynamic _writer, ScriptNodeHoleType _holeType, dynamic _holeValue)
        {
            // Hole types that accept a node piece hand off to the value's own Serialize and skip
            // the switch.
            if (HoleTypeAcceptsNodePiece(_holeType))
            {
                ((ScriptNodeHolePluggable)_holeValue).Serialize(_writer);
                return;
            }
            switch (_holeType)
            {
            case ScriptNodeHoleType.EventType:
                // The event type is stored by name, not number.
                _writer.Write(((ScriptNodeEventType)_holeValue).ToString());
                break;
            case ScriptNodeHoleType.StringValue:
                _writer.Write((string)_holeValue);
                break;
            case ScriptNodeHoleType.NumberValue:
                _writer.Write((double)_holeValue);
                break;
            case ScriptNodeHoleType.BooleanValue:
                // Booleans take one byte, 1 for true and 0 for false.
                _writer.Write((bool)_holeValue ? (byte)1 : (byte)0);
                break;
            case ScriptNodeHoleType.MapBlockOrientationValue:
                _writer.Write((byte)(BlockOrientation)_holeValue);
                break;
            default:
                // Any other hole type has no encoding here.
                throw new NotSupportedException();
            }
        }
    }
}
