/*
 * Holds shared connection constants and four byte-based enums of message and room codes. No member
 * of these enums sets its value, so each code is its zero-based position, and one name can carry
 * different numbers in ClientMessageType and ServerMessageType. Both ends must be built from these
 * same definitions: moving, inserting or removing a member renumbers every member after it. The
 * constants are const, so their values are copied into each assembly that uses them, and a change
 * reaches those assemblies only when they are rebuilt.
 */
using Lidgren.Network;

namespace CraftStudioCommon
{
    public static class Network
    {
        public const string AppIdentifier = "CraftStudio";
        /// <summary>
        /// Port is 4232 and DefaultGamePort is one above it at 4233. They are separate constants,
        /// so changing one does not move the other.
        /// </summary>
        public const int Port = 4232;
        /// <summary>
        /// Stored as a ushort, so it ranges from 0 to 65535. Nothing in this class ties it to the
        /// enums below, so reordering or adding their members leaves this number unchanged.
        /// </summary>
        public const ushort ProtocolVersion = 62;
        public const int DefaultGamePort = 4233;

        /// <summary>
        /// Each byte code is the member's position counted from zero: QueryProjectList is 0,
        /// GetTemplateList 1 and CreateProject 2. The last member, SetFontCharacterOffset, is 110,
        /// so all 111 codes fit in a byte. The // headings are comments only and neither reset nor
        /// skip the count.
        /// </summary>
        public enum ClientMessageType : byte
        {
            // Project management
            QueryProjectList,
            GetTemplateList,
            CreateProject,
            DeleteProject,
            LoadProjects,
            OpenProject,

            // Project membership
            RequestProjectMembership,
            SetProjectType,
            SetProjectName,
            SetProjectDescription,
            SetProjectStartupScene,
            SetProjectScriptAPIVersion,
            SetProjectMembershipPolicy,
            SetProjectDefaultMemberRole,
            SetProjectMemberRole,
            WhitelistProjectMember,
            RemoveProjectMember,
            BlacklistProjectMember,

            // Game controls
            AddGameControl,
            RemoveGameControl,
            ReorderGameControl,
            SetGameControlName,
            SetGameControlType,
            SetGameControlSource,
            SetGameControlKey,
            SetGameControlButtonIndex,
            SetGameControlJoystickIndex,
            SetGameControlJoystickAxisIndex,
            SetGameControlJoystickAxisDeadZone,
            SetGameControlAxisSensitivity,
            SetGameControlAxisGravity,
            SetGameControlAxisSnap,

            // Whiteboard
            MutateWhiteboard,

            // Room subscriptions
            SubscribeToRoom,
            UnsubscribeFromRoom,
            RoomChatMessage,

            // Entry management
            CreateProjectEntry,
            DeleteProjectEntry,
            SetProjectEntryName,
            SetProjectEntryParent,
            SetProjectEntryLock,

            // Entry duplication and trash
            DuplicateAsset,
            TrashAsset,
            UntrashAsset,

            // Revision management
            CreateAssetRevision,
            RestoreAssetRevision,

            // Upload and download
            CreateAssetForUpload,
            StartAssetUpload,
            AssetUploadChunk,
            CancelAllAssetUploads,
            DownloadAsset,
            CancelAssetDownload,

            // Editing: common
            UpdateAssetSubscriberCamera,

            // Editing: Models
            CreateNode,
            SetNodeName,
            SetNodeParent,
            DeleteNode,
            SetNodePosition,
            SetNodeScale,
            SetNodeOrientation,
            DuplicateModelNode,
            SetModelNodePivotOffset,
            SetModelBlockSize,
            SetModelBlockUVUnwrapMode,
            SetModelBlockUVQuadOffset,
            SetModelBlockUVQuadTransform,
            AddAnimationToModel,
            RemoveAnimationFromModel,
            SetTextureSize,
            SetTexelRect,
            SetTexelDataRect,
            SetModelAnimationDuration,
            SetModelAnimationHoldLastKeyframe,
            SetModelAnimationNodeKeyFrame,
            /// <summary>
            /// ServerMessageType has no member with this name. From here on, the server's code for
            /// a same-named keyframe message leads the client's by one less.
            /// SetModelAnimationNodeKeyFrame is 73 here and 82 there, while
            /// RemoveModelAnimationNodeKeyFrame is 75 here and 83 there.
            /// </summary>
            SetModelAnimationNodeKeyFrameInterpolationMode,
            RemoveModelAnimationNodeKeyFrame,
            MoveModelAnimationNodeKeyFrame,

            // Editing: Tilesets
            SetTileSetTileSize,
            SetBlockTypeShape,
            SetBlockTypeUVUnwrapMode,
            SetBlockTypeUVQuadOffset,
            SetBlockTypeUVQuadTransform,

            // Editing: Maps
            CreateMapStreamingChannel,
            UpdateMapStreamingChannel,
            CancelMapStreamingChannel,
            SetMapTileSetId,
            SetMapBlockCuboidAt,

            // Editing: Scenes
            DuplicateSceneNode,
            CreateGameObjectComponent,
            DeleteGameObjectComponent,
            GameObjectComponentMessage,

            // Editing: Documents
            MutateDocument,

            // Editing: Scripts
            MutateScript,
            UpdateAssetSubscriberCaret,
            AddScriptProperty,
            RemoveScriptProperty,
            SetScriptPropertyName,
            SetScriptPropertyType,
            SetScriptPropertyDefaultValue,
            CreateScriptNode,
            DuplicateScriptNodeString,
            DeleteScriptNodeString,
            SetScriptNodePosition,
            AttachScriptNode,
            DetachScriptNodeString,
            AttachScriptNodePiece,
            DetachScriptNodePiece,
            SetScriptNodeHoleValue,

            // Editing: Sounds
            SetSoundRawData,

            // Editing: Fonts
            SetFontBaseCharacterSize,
            SetFontCharacterOffset
        }

        /// <summary>
        /// Counted the same way from zero: AuthenticationSuccessful is 0, ProjectList 1 and
        /// CreateProject 3 (2 in ClientMessageType), and SetFontCharacterOffset ends the enum at
        /// 117. Members that share a name with a client code are still different values.
        /// MutateWhiteboard, for example, is 39 here and 32 there, so a received byte has to be
        /// cast to the enum for the direction it travelled.
        /// </summary>
        public enum ServerMessageType : byte
        {
            // Server management
            AuthenticationSuccessful,

            // Project management
            ProjectList,
            TemplateList,
            CreateProject,
            DeleteProject,
            ProjectCreatedTicket,

            // Project membership
            ProjectRequiresMembershipRequest,
            ProjectMembershipRequestAdded,
            ProjectMetadata,
            SetProjectType,
            SetProjectName,
            SetProjectDescription,
            SetProjectStartupScene,
            SetProjectScriptAPIVersion,
            SetProjectMembershipPolicy,
            SetProjectDefaultMemberRole,

            // Game controls
            GameControlsList,
            AddGameControl,
            RemoveGameControl,
            ReorderGameControl,
            SetGameControlName,
            SetGameControlType,
            SetGameControlSource,
            SetGameControlKey,
            SetGameControlButtonIndex,
            SetGameControlJoystickIndex,
            SetGameControlJoystickAxisIndex,
            SetGameControlJoystickAxisDeadZone,
            SetGameControlAxisSensitivity,
            SetGameControlAxisGravity,
            SetGameControlAxisSnap,

            /// <summary>
            /// The member-list codes, 31 to 37, sit under the game-controls heading. Headings do
            /// not group values, so these codes simply continue the count.
            /// </summary>
            MemberListPack,
            MemberListComplete,
            AddMember,
            RemoveMember,
            SetMemberPresence,
            SetMemberRole,
            SetMemberAccountType,

            // Whiteboard
            ProjectWhiteboard,
            MutateWhiteboard,

            // Room subscriptions
            RoomSubscriberList,
            RoomAddSubscriber,
            RoomRemoveSubscriber,
            RoomChatMessage,

            // Entry management
            ProjectEntryListPack,
            ProjectEntryListComplete,
            CreateProjectEntry,
            ProjectEntryTicket,
            DeleteProjectEntry,
            SetProjectEntryName,
            SetProjectEntryParent,
            SetProjectEntryLock,

            // Entry duplication and trash
            TrashAsset,
            UntrashAsset,

            // Revision management
            CreateAssetRevision,
            RestoreAssetRevision,

            // Upload and download
            AssetUploadStartedTicket,
            AssetDownloadStart,
            AssetDownloadChunk,
            AssetDownloadUnmodified,

            // Editing: common
            UpdateAssetSubscriberCamera,

            // Editing: Models
            CreateNode,
            /// <summary>
            /// NodeCreatedTicket has no client counterpart and sits between CreateNode (61) and
            /// SetNodeName (63). Because of it, SetNodeName is 9 above the client's 54, where
            /// CreateNode is only 8 above the client's 53.
            /// </summary>
            NodeCreatedTicket,
            SetNodeName,
            SetNodeParent,
            DeleteNode,
            SetNodePosition,
            SetNodeScale,
            SetNodeOrientation,
            DuplicateModelNode,
            SetModelNodePivotOffset,
            SetModelBlockSize,
            SetModelBlockUVUnwrapMode,
            SetModelBlockUVQuadOffset,
            SetModelBlockUVQuadTransform,
            AddAnimationToModel,
            RemoveAnimationFromModel,
            SetTextureSize,
            SetTexelRect,
            SetTexelDataRect,
            SetModelAnimationDuration,
            SetModelAnimationHoldLastKeyframe,
            SetModelAnimationNodeKeyFrame,
            RemoveModelAnimationNodeKeyFrame,
            MoveModelAnimationNodeKeyFrame,

            // Editing: Tilesets
            SetTileSetTileSize,
            SetBlockTypeShape,
            SetBlockTypeUVUnwrapMode,
            SetBlockTypeUVQuadOffset,
            SetBlockTypeUVQuadTransform,

            // Editing: Maps
            MapStreamingChannelData,
            SetMapTileSetId,
            SetMapBlockCuboidAt,

            // Editing: Scenes
            DuplicateSceneNode,
            AddGameObjectComponent,
            DeleteGameObjectComponent,
            GameObjectComponentMessage,

            // Editing: Documents
            MutateDocument,

            // Editing: Scripts
            MutateScript,
            UpdateAssetSubscriberCaret,
            AddPropertyToScript,
            RemovePropertyFromScript,
            SetScriptPropertyName,
            SetScriptPropertyType,
            SetScriptPropertyDefaultValue,
            CreateScriptNode,
            ScriptNodeCreatedTicket,
            DuplicateScriptNodeString,
            DeleteScriptNodeString,
            SetScriptNodePosition,
            AttachScriptNode,
            DetachScriptNodeString,
            AttachScriptNodePiece,
            DetachScriptNodePiece,
            SetScriptNodeHoleValue,

            // Editing: Sounds
            SetSoundRawData,

            // Editing: Fonts
            SetFontBaseCharacterSize,
            SetFontCharacterOffset
        }

        /// <summary>
        /// StopServer is 0 and SaveAllProjects 1. This numbering is independent of the other enums,
        /// so byte 0 means something different depending on which enum it is read as.
        /// </summary>
        public enum ServerManagerMessageType : byte
        {
            StopServer,
            SaveAllProjects
        }

        /// <summary>
        /// Global is 0, Asset 1 and Moderator 2. A byte outside 0 to 2 still casts to
        /// MessageRoomType without error, because C# enum casts do not check membership.
        /// </summary>
        public enum MessageRoomType : byte
        {
            Global,
            Asset,
            Moderator
        }
    }
}
