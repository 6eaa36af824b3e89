/*
 * A script node hole that holds a physics body type name as a string. When no node fills the hole
 * it writes the name as a Lua expression; otherwise the base class writes the plugged node.
 */
namespace CraftStudioCommon.ProjectData
{
public class ScriptNodeHolePhysicsBodyType : ScriptNodeHolePluggable
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    // Members
    //////////////////////////////////////////////////////////////////////////////////////////////
    public string RawValue = "Dynamic";

    //////////////////////////////////////////////////////////////////////////////////////////////
    // Methods
    //////////////////////////////////////////////////////////////////////////////////////////////
    public override string SerializeToLua( Script _script, ushort _uiScriptAPIVersion )
    {
        // The string is appended unchecked; the default gives "Physics.BodyType.Dynamic".
        if ( NodeId == uint.MaxValue )
            return "Physics.BodyType." + RawValue;
        return base.SerializeToLua( _script, _uiScriptAPIVersion );
    }

    /// <summary>
    /// With the dynamic writer, NodeId goes out as a uint, then RawValue as a string.
    /// </summary>
    public override void Serialize( dynamic _writer )
    {
        _writer.Write( NodeId );
        _writer.Write( RawValue );
    }

    public override ScriptNodeHolePluggable DuplicateRawValue()
    {
        // Copies only RawValue; NodeId is left at the new instance's default.
        return new ScriptNodeHolePhysicsBodyType() { RawValue = RawValue };
    }
};

} // namespace
