/*
 * Holds a numeric literal for a script node hole. It is written into Lua as a number when nothing
 * is plugged in; otherwise the plugged node's Lua replaces it.
 */
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace CraftStudioCommon.ProjectData
{
public class ScriptNodeHoleNumber : ScriptNodeHolePluggable
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    // Members
    //////////////////////////////////////////////////////////////////////////////////////////////
    public double RawValue = 0;

    //////////////////////////////////////////////////////////////////////////////////////////////
    // Methods
    //////////////////////////////////////////////////////////////////////////////////////////////
    public override string SerializeToLua( Script _script, ushort _uiScriptAPIVersion )
    {
        // Invariant culture keeps the decimal point, so 2.5 becomes "2.5" rather than "2,5" under
        // a comma-decimal locale, which Lua would read as two values.
        if ( NodeId == uint.MaxValue )
            return RawValue.ToString( CultureInfo.InvariantCulture );
        return base.SerializeToLua( _script, _uiScriptAPIVersion );
    }

    public override void Serialize( dynamic _writer )
    {
        _writer.Write( NodeId );
        // Written as a double right after the id, whether or not a node is plugged in.
        _writer.Write( RawValue );
    }

    public override ScriptNodeHolePluggable DuplicateRawValue()
    {
        // Only the literal is copied, so the copy keeps the default NodeId and starts unplugged.
        return new ScriptNodeHoleNumber() { RawValue = RawValue };
    }
};

} // namespace
