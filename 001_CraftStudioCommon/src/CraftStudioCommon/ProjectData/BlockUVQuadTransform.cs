/*
 * Combinable bit flags, one bit each: None is 0, and Rotate90 | MirrorHorizontal is 0x09.
 */
using System;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData
{
    [Flags]
    public enum BlockUVQuadTransform : byte
    {
        None = 0x00,
        Rotate90 = 0x01,
        Rotate180 = 0x02,
        Rotate270 = 0x04,
        MirrorHorizontal = 0x08,
        MirrorVertical = 0x10
    }
}
