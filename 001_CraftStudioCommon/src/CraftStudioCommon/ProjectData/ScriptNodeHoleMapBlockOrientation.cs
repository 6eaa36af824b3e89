/*
 * A script node hole that holds a map block orientation. When no node fills the hole it writes the
 * enum member's name as a Lua expression; otherwise the base class writes the plugged node, and on
 * disk the value is kept as one byte.
 */
namespace CraftStudioCommon.ProjectData
{
public class ScriptNodeHoleMapBlockOrientation : ScriptNodeHolePluggable
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    // Members
    //////////////////////////////////////////////////////////////////////////////////////////////
    public BlockOrientation RawValue = BlockOrientation.Default;

    //////////////////////////////////////////////////////////////////////////////////////////////
    // Methods
    //////////////////////////////////////////////////////////////////////////////////////////////
    public override string SerializeToLua( Script _script, ushort _uiScriptAPIVersion )
    {
        // The enum name is used, so the default gives "Map.BlockOrientation.Default".
        if ( NodeId == uint.MaxValue )
            return "Map.BlockOrientation." + RawValue.ToString();
        return base.SerializeToLua( _script, _uiScriptAPIVersion );
    }

    public override void Serialize( dynamic _writer )
    {
        _writer.Write( NodeId );
        // Written as a byte, so every BlockOrientation value must fit in 0–255 to survive a round
        // trip.
        _writer.Write( (byte)RawValue );
    }

    public override ScriptNodeHolePluggable DuplicateRawValue()
    {
        // Copies only RawValue; NodeId is left at the new instance's default.
        return new ScriptNodeHoleMapBlockOrientation() { RawValue = RawValue };
    }
};

} // namespace
