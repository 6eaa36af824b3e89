/*
 * Byte tags by position, Transform 0 to TextRenderer 7; MapRenderer.Serialize writes 3 first.
 */
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData.Components
{
    public enum GameObjectComponentType : byte
    {
        Transform,
        Camera,
        ModelRenderer,
        MapRenderer,
        ScriptedBehavior,
        Physics,
        NetworkSync,
        TextRenderer
    }
}
