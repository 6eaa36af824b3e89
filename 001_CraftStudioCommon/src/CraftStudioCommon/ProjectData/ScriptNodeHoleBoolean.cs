/*
 * Holds a boolean literal for a script node hole. It is emitted as Lua true or false while no node
 * is plugged in; otherwise the plugged node's Lua is used through the base class.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace CraftStudioCommon.ProjectData
{
public class ScriptNodeHoleBoolean : ScriptNodeHolePluggable
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    // Members
    //////////////////////////////////////////////////////////////////////////////////////////////
    public Boolean RawValue = false;

    //////////////////////////////////////////////////////////////////////////////////////////////
    // Methods
    //////////////////////////////////////////////////////////////////////////////////////////////
    public override string SerializeToLua( Script _script, ushort _uiScriptAPIVersion )
    {
        // uint.MaxValue is the base class's default NodeId and marks an empty hole, so only then
        // does the literal stand in.
        if ( NodeId == uint.MaxValue )
            return RawValue == true ? "true" : "false";
        return base.SerializeToLua( _script, _uiScriptAPIVersion );
    }

    public override void Serialize( dynamic _writer )
    {
        _writer.Write( NodeId );
        // The cast picks the byte overload of the runtime-bound Write, so the flag takes one byte
        // (1 or 0) after the id, even when a node is plugged in.
        _writer.Write( (byte)( RawValue == true ? 1 : 0 ) );
    }

    public override ScriptNodeHolePluggable DuplicateRawValue()
    {
        // Only the flag is copied, so the duplicate keeps the default NodeId and starts unplugged.
        return new ScriptNodeHoleBoolean() { RawValue = RawValue };
    }
};

} // namespace
