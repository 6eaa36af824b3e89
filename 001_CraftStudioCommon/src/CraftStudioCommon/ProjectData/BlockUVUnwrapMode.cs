/*
 * Three byte-sized modes, numbered 0 to 2 as declared.
 */
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData
{
    public enum BlockUVUnwrapMode : byte
    {
        Collapsed = 0,
        Full = 1,
        Custom = 2
    }
}
