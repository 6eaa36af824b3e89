using System;
using CraftStudioCommon;
using Lidgren.Network;
using static CraftStudioCommon.Network;

namespace CraftStudioServer
{
    partial class ProjectManager
    {
        /// <summary>
        /// Handles a message from a client that has this project open. Returns false for the messages the server handles itself.
        /// </summary>
        public bool ProcessClientMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            try
            {
                switch (_msgType)
                {
                    case ClientMessageType.QueryProjectList:
                    case ClientMessageType.GetTemplateList:
                    case ClientMessageType.CreateProject:
                    case ClientMessageType.DeleteProject:
                    case ClientMessageType.LoadProjects:
                    case ClientMessageType.OpenProject:
                    case ClientMessageType.RequestProjectMembership:
                        return false;

                    case ClientMessageType.SetProjectType:
                    case ClientMessageType.SetProjectName:
                    case ClientMessageType.SetProjectDescription:
                    case ClientMessageType.SetProjectStartupScene:
                    case ClientMessageType.SetProjectScriptAPIVersion:
                    case ClientMessageType.SetProjectMembershipPolicy:
                    case ClientMessageType.SetProjectDefaultMemberRole:
                        HandleProjectMetadataMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.SetProjectMemberRole:
                    case ClientMessageType.WhitelistProjectMember:
                    case ClientMessageType.RemoveProjectMember:
                    case ClientMessageType.BlacklistProjectMember:
                        HandleProjectMemberListMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.AddGameControl:
                    case ClientMessageType.RemoveGameControl:
                    case ClientMessageType.ReorderGameControl:
                    case ClientMessageType.SetGameControlName:
                    case ClientMessageType.SetGameControlType:
                    case ClientMessageType.SetGameControlSource:
                    case ClientMessageType.SetGameControlKey:
                    case ClientMessageType.SetGameControlButtonIndex:
                    case ClientMessageType.SetGameControlJoystickIndex:
                    case ClientMessageType.SetGameControlJoystickAxisIndex:
                    case ClientMessageType.SetGameControlJoystickAxisDeadZone:
                    case ClientMessageType.SetGameControlAxisSensitivity:
                    case ClientMessageType.SetGameControlAxisGravity:
                    case ClientMessageType.SetGameControlAxisSnap:
                        HandleGameControlsMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.RoomChatMessage:
                        HandleRoomChatMessage(_client, _msg);
                        break;

                    case ClientMessageType.CreateProjectEntry:
                    case ClientMessageType.DeleteProjectEntry:
                    case ClientMessageType.SetProjectEntryName:
                    case ClientMessageType.SetProjectEntryParent:
                    case ClientMessageType.SetProjectEntryLock:
                    case ClientMessageType.DuplicateAsset:
                    case ClientMessageType.TrashAsset:
                    case ClientMessageType.UntrashAsset:
                    case ClientMessageType.CreateAssetForUpload:
                    case ClientMessageType.StartAssetUpload:
                    case ClientMessageType.AssetUploadChunk:
                    case ClientMessageType.CancelAllAssetUploads:
                        HandleProjectEntryListMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.MutateScript:
                    case ClientMessageType.AddScriptProperty:
                    case ClientMessageType.RemoveScriptProperty:
                    case ClientMessageType.SetScriptPropertyName:
                    case ClientMessageType.SetScriptPropertyType:
                    case ClientMessageType.SetScriptPropertyDefaultValue:
                    case ClientMessageType.CreateScriptNode:
                    case ClientMessageType.DuplicateScriptNodeString:
                    case ClientMessageType.DeleteScriptNodeString:
                    case ClientMessageType.SetScriptNodePosition:
                    case ClientMessageType.AttachScriptNode:
                    case ClientMessageType.DetachScriptNodeString:
                    case ClientMessageType.AttachScriptNodePiece:
                    case ClientMessageType.DetachScriptNodePiece:
                    case ClientMessageType.SetScriptNodeHoleValue:
                        HandleScriptMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.SetSoundRawData:
                        HandleSoundMessage(_client, _msgType, _msg);
                        break;

                    case ClientMessageType.SetFontBaseCharacterSize:
                    case ClientMessageType.SetFontCharacterOffset:
                        HandleFontMessage(_client, _msgType, _msg);
                        break;

                    default:
                        throw new ProjectManagerException(string.Format("No handler for message type {0}", _msgType));
                }
            }
            catch (ProjectManagerException e)
            {
                Console.WriteLine("{0} - {1} ({2}): {3}", DateTime.Now, _client.Username, _client.Connection.RemoteEndPoint.Address, e.Message);
            }

            return true;
        }
    }
}
