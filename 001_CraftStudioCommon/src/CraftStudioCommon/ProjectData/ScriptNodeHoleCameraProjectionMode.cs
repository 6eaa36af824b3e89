/*
 * A script node hole that holds a camera projection mode name as a string. When no node fills the
 * hole it writes that name as a Lua expression; otherwise the base class writes the plugged node.
 */
namespace CraftStudioCommon.ProjectData
{
public class ScriptNodeHoleCameraProjectionMode : ScriptNodeHolePluggable
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    // Members
    //////////////////////////////////////////////////////////////////////////////////////////////
    public string RawValue = "Perspective";

    //////////////////////////////////////////////////////////////////////////////////////////////
    // Methods
    //////////////////////////////////////////////////////////////////////////////////////////////
    public override string SerializeToLua( Script _script, ushort _uiScriptAPIVersion )
    {
        // uint.MaxValue in NodeId selects the literal: the default gives
        // "Camera.ProjectionMode.Perspective".
        if ( NodeId == uint.MaxValue )
            return "Camera.ProjectionMode." + RawValue;
        return base.SerializeToLua( _script, _uiScriptAPIVersion );
    }

    /// <summary>
    /// The dynamic writer picks the Write overload at run time, so NodeId goes out as a uint and
    /// RawValue as a string.
    /// </summary>
    public override void Serialize( dynamic _writer )
    {
        _writer.Write( NodeId );
        _writer.Write( RawValue );
    }

    public override ScriptNodeHolePluggable DuplicateRawValue()
    {
        // Copies only RawValue; NodeId is left at the new instance's default.
        return new ScriptNodeHoleCameraProjectionMode() { RawValue = RawValue };
    }
};

} // namespace
