/*
 * Numbers the six faces of a block as bytes, 0 to 5.
 */
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData
{
    public enum BlockFace : byte
    {
        Front = 0,
        Right = 1,
        Back = 2,
        Left = 3,
        Top = 4,
        Bottom = 5
    }
}
