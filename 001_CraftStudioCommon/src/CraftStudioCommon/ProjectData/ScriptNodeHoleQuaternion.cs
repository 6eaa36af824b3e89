/*
 * A script node hole that holds a quaternion literal. When no node fills the hole it writes a Lua
 * constructor call with the four components; otherwise the base class writes the plugged node. On
 * disk the value follows NodeId as four floats.
 */
using System.Globalization;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
public class ScriptNodeHoleQuaternion : ScriptNodeHolePluggable
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    // Members
    //////////////////////////////////////////////////////////////////////////////////////////////
    public Quaternion RawValue = Quaternion.Identity;

    //////////////////////////////////////////////////////////////////////////////////////////////
    // Methods
    //////////////////////////////////////////////////////////////////////////////////////////////
    public override string SerializeToLua( Script _script, ushort _uiScriptAPIVersion )
    {
        // InvariantCulture keeps "." as decimal mark whatever the machine's locale, since a ","
        // would split one number into two Lua arguments; the identity gives "Quaternion:New( 0, 0,
        // 0, 1 )".
        if ( NodeId == uint.MaxValue )
            return "Quaternion:New( " + RawValue.X.ToString( CultureInfo.InvariantCulture ) + ", " + RawValue.Y.ToString( CultureInfo.InvariantCulture ) + ", " + RawValue.Z.ToString( CultureInfo.InvariantCulture ) + ", " + RawValue.W.ToString( CultureInfo.InvariantCulture ) + " )";
        return base.SerializeToLua( _script, _uiScriptAPIVersion );
    }

    public override void Serialize( dynamic _writer )
    {
        _writer.Write( NodeId );
        // Component order X, Y, Z, W must match the order the reader expects.
        _writer.Write( RawValue.X );
        _writer.Write( RawValue.Y );
        _writer.Write( RawValue.Z );
        _writer.Write( RawValue.W );
    }

    public override ScriptNodeHolePluggable DuplicateRawValue()
    {
        // Quaternion is a struct, so the new hole gets its own copy of the value; NodeId is not
        // copied.
        return new ScriptNodeHoleQuaternion() { RawValue = RawValue };
    }
};

} // namespace
