/*
 * Byte codes for 36 hole kinds, numbered by position from EventType at 0 to PhysicsBodyType at 35.
 * No member sets its own value, so inserting one shifts every code after it.
 */
using System;
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData
{
    public enum ScriptNodeHoleType : byte
    {
        EventType,
        Variable,
        Function,
        Expression,
        Number,
        String,
        Boolean,
        Vector3,
        Quaternion,
        Ray,
        /// <summary>
        /// StringValue is 10 and String is 5. The names differ only by a suffix, and their codes
        /// are unrelated.
        /// </summary>
        StringValue,
        NumberValue,
        BooleanValue,
        GameObject,
        TransformComponent,
        RendererComponent,
        ModelRendererComponent,
        MapRendererComponent,
        TextRendererComponent,
        CameraComponent,
        PhysicsComponent,
        NetworkSyncComponent,
        Model,
        ModelAnimation,
        Map,
        TileSet,
        Scene,
        Script,
        Sound,
        SoundInstance,
        Font,
        MapBlockOrientation,
        MapBlockOrientationValue,
        TextAlignment,
        CameraProjectionMode,
        PhysicsBodyType
    }
}
