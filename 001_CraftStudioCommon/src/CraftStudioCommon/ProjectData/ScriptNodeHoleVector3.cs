/*
 * Holds a Vector3 literal for a script node hole. When no node is plugged in, it writes a Lua
 * constructor call with the three components; otherwise the plugged node's Lua is used. Binary
 * output lists the id, then X, Y and Z.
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
public class ScriptNodeHoleVector3 : ScriptNodeHolePluggable
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    // Members
    //////////////////////////////////////////////////////////////////////////////////////////////
    public Vector3 RawValue = new Vector3( 0.0f, 0.0f, 0.0f );

    //////////////////////////////////////////////////////////////////////////////////////////////
    // Methods
    //////////////////////////////////////////////////////////////////////////////////////////////
    public override string SerializeToLua( Script _script, ushort _uiScriptAPIVersion )
    {
        // For RawValue (1, 2.5, 0), an empty hole yields "Vector3:New( 1, 2.5, 0 )". Invariant
        // culture keeps a point as the decimal separator, so the commas only separate arguments.
        if ( NodeId == uint.MaxValue )
            return "Vector3:New( " + RawValue.X.ToString( CultureInfo.InvariantCulture ) + ", " + RawValue.Y.ToString( CultureInfo.InvariantCulture ) + ", " + RawValue.Z.ToString( CultureInfo.InvariantCulture ) + " )";
        return base.SerializeToLua( _script, _uiScriptAPIVersion );
    }

    public override void Serialize( dynamic _writer )
    {
        _writer.Write( NodeId );
        // Each component is a float, so three float writes follow the id in X, Y, Z order, and a
        // reader must take them in that same order.
        _writer.Write( RawValue.X );
        _writer.Write( RawValue.Y );
        _writer.Write( RawValue.Z );
    }

    public override ScriptNodeHolePluggable DuplicateRawValue()
    {
        // Vector3 is a struct, so the copy gets its own value. NodeId is left at its default, so
        // the duplicate starts unplugged.
        return new ScriptNodeHoleVector3() { RawValue = RawValue };
    }
};

} // namespace
