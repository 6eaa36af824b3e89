/*
 * Four explicit byte codes, from Awake at 0 to Message at 3.
 */
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData
{
    public enum ScriptNodeEventType : byte
    {
        Awake = 0,
        Start = 1,
        Update = 2,
        Message = 3
    }
}
