/*
 * A script node hole that holds a text alignment name as a string. When no node fills the hole it
 * writes the name as a Lua expression; otherwise the base class writes the plugged node.
 */
namespace CraftStudioCommon.ProjectData
{
public class ScriptNodeHoleTextAlignment : ScriptNodeHolePluggable
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    // Members
    //////////////////////////////////////////////////////////////////////////////////////////////
    public string RawValue = TextAlignment.Left.ToString();

    //////////////////////////////////////////////////////////////////////////////////////////////
    // Methods
    //////////////////////////////////////////////////////////////////////////////////////////////
    public override string SerializeToLua( Script _script, ushort _uiScriptAPIVersion )
    {
        // The stored string is used as is, so any text set in RawValue ends up in the Lua output;
        // the default gives "TextRenderer.Alignment.Left".
        if ( NodeId == uint.MaxValue )
            return "TextRenderer.Alignment." + RawValue;
        return base.SerializeToLua( _script, _uiScriptAPIVersion );
    }

    public override void Serialize( dynamic _writer )
    {
        _writer.Write( NodeId );
        // NodeId goes out as a uint, then RawValue as a string.
        _writer.Write( RawValue );
    }

    public override ScriptNodeHolePluggable DuplicateRawValue()
    {
        // Copies only RawValue; NodeId is left at the new instance's default.
        return new ScriptNodeHoleTextAlignment() { RawValue = RawValue };
    }
};

} // namespace
