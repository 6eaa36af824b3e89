/*
 * Gives each script node kind an explicit byte code, running without gaps from Undefined at 0 to
 * SoundInstanceGetPan at 166. Because every value is written out, members can be moved in the
 * source without changing their codes, but a new member needs a free number chosen by hand, and
 * the byte type caps codes at 255. The // headings are for reading only and have no effect on
 * values.
 */
using Lidgren.Network;

namespace CraftStudioCommon.ProjectData
{
    public enum ScriptNodeType : byte
    {
        /// <summary>
        /// 0 is also default(ScriptNodeType), so an unset field or a zeroed byte reads as Undefined
        /// rather than as a real node.
        /// </summary>
        Undefined = 0,

        // Flow Control
        Event = 1,
        If = 2,
        Else = 3,
        ElseIf = 4,
        While = 5,
        For = 6,
        ForEach = 7,
        Comment = 8,

        // Calculation
        BooleanNot = 9,
        BooleanOp = 10,
        Compare = 11,
        DefineLocalVariable = 12,
        SetValue = 13,
        GetValue = 14,
        SelfGameObject = 15,
        /// <summary>
        /// ScriptNodeHoleType also has StringValue, NumberValue and BooleanValue, at 10, 11 and 12.
        /// Casting by value between the two enums does not keep these names.
        /// </summary>
        StringValue = 16,
        NumberValue = 17,
        BooleanValue = 18,
        NilValue = 19,
        BigFourOp = 20,
        Concatenate = 21,
        MathAbs = 22,
        MathRoundFloorCeil = 23,
        MathMinMax = 24,
        MathClamp = 25,
        MathRandomFloat = 26,
        MathRandomInt = 27,
        MathCosSinTan = 28,
        MathAtan2 = 29,
        MathDegreesRadians = 30,
        Vector3New = 31,
        Vector3NewSingle = 32,
        Vector3Length = 33,
        Vector3Normalize = 34,
        Vector3Normalized = 35,
        Vector3Distance = 36,
        Vector3Interpolation = 37,
        Vector3Cross = 38,
        Vector3Dot = 39,
        Vector3Angle = 40,
        Vector3Transform = 41,
        RayNew = 42,
        RayIntersects = 43,
        PlaneNew = 44,
        QuaternionFromAxisAngle = 45,
        QuaternionSlerp = 46,

        // Function
        Print = 47,
        FindAsset = 48,
        LoadScene = 49,
        AppendScene = 50,
        AppendScenePiece = 51,
        Instantiate = 52,
        FindGameObject = 53,
        CreateGameObject = 54,
        Destroy = 55,
        Exit = 56,

        // Input
        InputGetAxisValue = 57,
        InputIsButtonDown = 58,
        InputWasButtonJustPressed = 59,
        InputWasButtonJustReleased = 60,
        InputSetMouseVisible = 61,
        InputLockOrUnlockMouse = 62,
        InputGetMousePositionOrDelta = 63,

        // Screen
        ScreenGetSize = 64,
        ScreenSetSize = 65,
        ScreenSetResizable = 66,

        // Audio
        AudioSetMasterVolume = 67,

        // Physics
        PhysicsSetGravity = 68,

        // GameObject
        GameObjectGetName = 69,
        GameObjectSetName = 70,
        GameObjectGetParent = 71,
        GameObjectSetParent = 72,
        GameObjectFindChild = 73,
        GameObjectGetChildren = 74,
        GameObjectGetComponent = 75,
        GameObjectCreateComponent = 76,
        GameObjectGetScriptedBehavior = 77,
        GameObjectCreateScriptedBehavior = 78,
        GameObjectSendMessage = 79,

        // TransformComponent
        TransformSetPosition = 80,
        TransformSetOrientation = 81,
        TransformSetEulerAngles = 82,
        TransformSetLocalScale = 83,
        TransformGetPosition = 84,
        TransformGetOrientation = 85,
        TransformGetEulerAngles = 86,
        TransformGetLocalScale = 87,
        TransformMove = 88,
        TransformRotate = 89,
        TransformRotateEulerAngles = 90,
        TransformLookAt = 91,

        // CameraComponent
        CameraSetProjectionMode = 92,
        /// <summary>
        /// ScriptNodeHoleType has a member of the same name, at 34. Other shared names are
        /// TextAlignment (121 here, 33 there), PhysicsBodyType (124 and 35) and MapBlockOrientation
        /// (150 and 31), so such pairs must be matched by name, not by number.
        /// </summary>
        CameraProjectionMode = 93,
        CameraSetFOV = 94,
        CameraSetOrthographicScale = 95,
        CameraSetRenderViewportPosition = 96,
        CameraSetRenderViewportSize = 97,
        CameraCreateRay = 98,
        CameraGetFOVOrthographicScale = 99,

        // Renderers in general
        RendererSetOpacity = 100,
        RendererGetOpacity = 101,

        // ModelRendererComponent
        ModelRendererSetModel = 102,
        ModelRendererGetModel = 103,
        ModelRendererSetAnimation = 104,
        ModelRendererGetAnimation = 105,
        ModelRendererSetAnimationTime = 106,
        ModelRendererStartAnimationPlayback = 107,
        ModelRendererStopAnimationPlayback = 108,
        ModelRendererIsAnimationPlaying = 109,
        ModelRendererGetBlockTransform = 110,

        // MapRendererComponent
        MapRendererSetMap = 111,
        MapRendererGetMap = 112,
        MapRendererSetTileSet = 113,
        MapRendererGetTileSet = 114,

        // TextRendererComponent
        TextRendererSetFont = 115,
        TextRendererGetFont = 116,
        TextRendererSetText = 117,
        TextRendererGetText = 118,
        TextRendererSetAlignment = 119,
        TextRendererGetAlignment = 120,
        /// <summary>
        /// Inside ScriptNodeType this name means the member, not the
        /// CraftStudioCommon.TextAlignment enum. Code elsewhere has to write
        /// ScriptNodeType.TextAlignment to reach this value.
        /// </summary>
        TextAlignment = 121,
        TextRendererGetTextWidth = 122,

        // PhysicsComponent
        PhysicsSetBodyType = 123,
        PhysicsBodyType = 124,
        PhysicsSetMass = 125,
        PhysicsSetFreezePositionOrRotation = 126,
        PhysicsSetupAsBox = 127,
        PhysicsSetupAsSphere = 128,
        PhysicsSetupAsCapsule = 129,
        PhysicsSetupAsMap = 130,
        PhysicsWarpPosition = 131,
        PhysicsOffsetPosition = 132,
        PhysicsWarpEulerAngles = 133,
        PhysicsWarpOrientation = 134,
        PhysicsOffsetEulerAngles = 135,
        PhysicsOffsetOrientation = 136,
        PhysicsGetLinearVelocity = 137,
        PhysicsSetLinearVelocity = 138,
        PhysicsGetAngularVelocity = 139,
        PhysicsSetAngularVelocity = 140,
        PhysicsApplyForceOrImpulse = 141,
        PhysicsApplyTorqueOrAngularImpulse = 142,
        PhysicsGetFriction = 143,
        PhysicsSetFriction = 144,
        PhysicsGetAnisotropicFriction = 145,
        PhysicsSetAnisotropicFriction = 146,

        // Map
        MapGetBlockIDAt = 147,
        MapGetBlockOrientationAt = 148,
        MapSetBlockAt = 149,
        MapBlockOrientation = 150,

        // TileSet
        TileSetGetBlockTypeShape = 151,

        // Sounds
        SoundPlay = 152,
        SoundCreateInstance = 153,
        SoundInstancePlay = 154,
        SoundInstanceStop = 155,
        SoundInstancePause = 156,
        SoundInstanceResume = 157,
        SoundInstanceGetState = 158,
        SoundInstanceSetLoop = 159,
        SoundInstanceGetLoop = 160,
        SoundInstanceSetVolume = 161,
        SoundInstanceGetVolume = 162,
        SoundInstanceSetPitch = 163,
        SoundInstanceGetPitch = 164,
        SoundInstanceSetPan = 165,
        /// <summary>
        /// 166 is the highest code in use, leaving 167 to 255 free within the byte range.
        /// </summary>
        SoundInstanceGetPan = 166
    }
}
