/*
 * Base for an input slot in a script node, which is either empty (NodeId uint.MaxValue) or plugged
 * with another node by id. Lua generation looks that node up in the script and lets it serialize
 * itself. Binary output writes just the id, which subclasses follow with their literal.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace CraftStudioCommon.ProjectData
{
public class ScriptNodeHolePluggable
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    // Members
    //////////////////////////////////////////////////////////////////////////////////////////////
    public uint NodeId = uint.MaxValue;

    //////////////////////////////////////////////////////////////////////////////////////////////
    // Methods
    //////////////////////////////////////////////////////////////////////////////////////////////
    public virtual string SerializeToLua( Script _script, ushort _uiScriptAPIVersion )
    {
        // Looks up the plugged node by id and returns that node's own Lua, passing 0 as its second
        // argument and the API version unchanged.
        return _script.NodesById[ NodeId ].SerializeToLua( _script, 0, _uiScriptAPIVersion );
    }

    public virtual void Serialize( dynamic _writer )
    {
        _writer.Write( NodeId );
    }

    public virtual ScriptNodeHolePluggable DuplicateRawValue()
    {
        // The base hole carries no literal, so its copy is a fresh hole with the default,
        // unplugged NodeId.
        return new ScriptNodeHolePluggable();
    }
};


} // namespace
