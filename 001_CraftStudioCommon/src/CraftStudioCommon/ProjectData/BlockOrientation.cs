/*
 * Four byte-sized orientations, with Default sharing North's value of 0.
 */
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData
{
    public enum BlockOrientation : byte
    {
        North = 0,
        East = 1,
        South = 2,
        West = 3,
        Default = 0
    }
}
