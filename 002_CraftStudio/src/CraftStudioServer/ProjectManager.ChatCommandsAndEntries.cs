/*
 * Handles slash commands typed into project chat, and the client messages that create, rename,
 * move, lock, delete, trash, duplicate and upload project entries. HandleChatCommand either
 * replies to the sender or broadcasts to every connection in mlConnections.
 * HandleProjectEntryListMessage reads each message's fields, checks the member's permissions, then
 * calls the entry helpers. New entries go through CreateProjectEntry or CreateProjectFolderEntry,
 * which validate the name and parent and reserve an id, then end in AddProjectEntry, which
 * registers the entry, links it under its parent or the root list and broadcasts it. Uploads take
 * three steps: CreateAssetForUpload, then StartAssetUpload, then AssetUploadChunk messages until
 * the data is complete.
 */
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using static CraftStudioCommon.Network;

using Lidgren.Network;

using NuclearOT;

using System;
using System.Collections.Generic;
using System.Linq;

namespace CraftStudioServer
{
    partial class ProjectManager
    {
        /// <summary>
        /// Returns false when the text is not a command, so the caller can treat it as normal chat.
        /// Returns true for any text starting with '/', including unknown commands and commands
        /// whose branch sends nothing. Permission failures throw ProjectManagerException instead of
        /// sending a reply. The first character is read without a length check, so callers must
        /// pass non-empty text.
        /// </summary>
        bool HandleChatCommand(ClientManager _client, string _strText, MessageRoomType _room, ushort _uiChannelId)
        {
            if (_strText[0] != '/')
            {
                return false;
            }

            // Splitting into at most two parts keeps everything after the first space together.
            // For "/curse bob slow" this gives "/curse" and "bob slow", so strCommand is "curse"
            // and astrArgs is ["bob", "slow"]. A bare "/saveall" yields no arguments.
            string[] astrParts = _strText.Split(new[] { ' ' }, 2);
            string strCommand = astrParts[0].Substring(1);
            string[] astrArgs = (astrParts.Length > 1) ? astrParts[1].Split(' ') : new string[0];

            // The chat header is written once here: message type, room, channel id, then an empty
            // string before the text. Each branch then only appends its reply text and picks the
            // recipients. A call sends this message object at most once.
            NetOutgoingMessage msgResponse = Server.CreateMessage(256);
            msgResponse.Write((byte)ServerMessageType.RoomChatMessage);
            msgResponse.Write((byte)_room);
            msgResponse.Write(_uiChannelId);
            msgResponse.Write("");

            var sender = _client.Member;
            var strSenderName = sender.Username;

            switch (strCommand)
            {
                // /saveall
                case "saveall":
                    // Administrator-only commands throw rather than reply, so the caller's
                    // exception handling decides what the user sees.
                    if (sender.Role != ProjectMember.MemberRole.Administrator)
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", strSenderName));

                    Server.SaveAllProjects();
                    msgResponse.Write("/saveall: All projects have been written to disk");
                    Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);

                    break;


                // /emptyrecyclebin
                case "emptyrecyclebin":
                    if (sender.Role != ProjectMember.MemberRole.Administrator)
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", strSenderName));

                    // The count is read before EmptyRecycleBin runs, so the reply reports how many
                    // trashed entries the bin held when the command was issued.
                    int uiRecyclebinCount = Project.TrashedAssetEntries.Count;
                    Console.WriteLine("{0} - Emptying recycle bin", DateTime.Now);
                    EmptyRecycleBin();
                    msgResponse.Write(string.Format("/emptyrecyclebin: {0} trashed assets have been deleted", uiRecyclebinCount));
                    Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);

                    break;


                // /purgefiles
                case "purgefiles":
                    if (sender.Role != ProjectMember.MemberRole.Administrator)
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", strSenderName));

                    Console.WriteLine("{0} - Purging deleted asset files", DateTime.Now);
                    // The reply reports the number returned by PurgeDeletedAssetFiles, which the
                    // message text calls folders.
                    int uiFilePurgeCount = PurgeDeletedAssetFiles();
                    msgResponse.Write(String.Format("/purgefiles: {0} folders from deleted assets have been purged", uiFilePurgeCount));
                    Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);

                    break;


                case "export":
                    // Export requires both the Administrator role and a premium account type. Only
                    // the Asset room gets a reply asking for a format. In any other room the
                    // command sends nothing but still counts as handled.
                    if (sender.Role == ProjectMember.MemberRole.Administrator)
                    {
                        if (!CraftStudioMasterCommon.Authentication.IsAccountTypePremium(_client.AccountType))
                            throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action (must be premium)", strSenderName));

                        switch (_room)
                        {
                            case (MessageRoomType.Asset):

                                msgResponse.Write("/export: You need to specify the export format (\"minecraft\", \"texture\", \"lua\", etc.)");
                                Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);

                                break;
                        }


                    }
                    else throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", strSenderName));

                    break;

                // Curse flags are kept per member id in maCursesByMemberId, an in-memory
                // dictionary that Save does not write.
                case "curse":
                    {
                        // Non-administrators get a "No such command" style reply instead of a
                        // permission exception, so the command looks unknown to them.
                        if (sender.Role == ProjectMember.MemberRole.Administrator)
                        {
                            if (astrArgs.Length == 0)
                            {
                                msgResponse.Write("/curse: Try harder, maybe?");
                                Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                                break;
                            }

                            string strMemberName = astrArgs[0];
                            ProjectMember member;
                            if (!Project.MembersByName.TryGetValue(strMemberName, out member))
                            {
                                msgResponse.Write(string.Format("/curse: No such member: \"{0}\".", strMemberName));
                                Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                                break;
                            }

                            MemberCurseType curse;
                            // Enum.TryParse with ignoreCase set to true accepts the curse name in
                            // any letter case. It also accepts numeric strings and comma-separated
                            // names.
                            if (astrArgs.Length >= 2)
                            {
                                if (!Enum.TryParse<MemberCurseType>(astrArgs[1], true, out curse))
                                {
                                    msgResponse.Write(string.Format("/curse: Unknown spell: \"{0}\".", astrArgs[1]));
                                    Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                                    break;
                                }
                            }
                            else
                            {
                                // Pick a random curse
                                var aCurses = Enum.GetValues(typeof(MemberCurseType));
                                // Enum.GetValues returns members ordered by numeric value, so
                                // starting Random.Next at 1 never picks the lowest-valued member.
                                // The upper bound is exclusive, so every other member can be
                                // chosen.
                                curse = (MemberCurseType)aCurses.GetValue(Random.Next(1, aCurses.Length));
                            }



                            // Apply the curse
                            MemberCurseType existingCurses = MemberCurseType.None;
                            // When the member has no entry, TryGetValue leaves existingCurses at
                            // the default value. OR-ing then merges the new flag, so curses
                            // accumulate: cursing with A and then B leaves A|B.
                            maCursesByMemberId.TryGetValue(member.Id, out existingCurses);
                            existingCurses |= curse;

                            msgResponse.Write(string.Format("{0} has been cursed with {1} by {2}.", strMemberName, curse, strSenderName));
                            // The announcement goes to every connection in mlConnections, not just
                            // the sender.
                            Server.SendMessage(msgResponse, mlConnections, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);

                            maCursesByMemberId[member.Id] = existingCurses;
                        }
                        else
                        {
                            msgResponse.Write("/curse: No such command... ;)");
                            Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                        }
                    }
                    break;

                case "uncurse":
                    // Uses the same administrator gate as /curse, and the same "No such command"
                    // reply for everyone else.
                    if (sender.Role == ProjectMember.MemberRole.Administrator)
                    {
                        if (astrArgs.Length == 0)
                        {
                            msgResponse.Write("/uncurse: Try harder, maybe?");
                            Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                            break;
                        }

                        string strMemberName = astrArgs[0];
                        ProjectMember member;
                        if (!Project.MembersByName.TryGetValue(strMemberName, out member))
                        {
                            msgResponse.Write(string.Format("/uncurse: No such member: \"{0}\".", strMemberName));
                            Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                            break;
                        }

                        // curse starts at None. After parsing, or after OR-ing every value
                        // together, it holds the mask of flags to clear.
                        MemberCurseType curse = MemberCurseType.None;
                        if (astrArgs.Length >= 2)
                        {
                            if (!Enum.TryParse(astrArgs[1], true, out curse))
                            {
                                msgResponse.Write(string.Format("/uncurse: Unknown spell: \"{0}\".", astrArgs[1]));
                                Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                                break;
                            }
                            else
                            {
                                msgResponse.Write(string.Format("{0} has been cured of {1} by {2}.", strMemberName, curse, strSenderName));
                                Server.SendMessage(msgResponse, mlConnections, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                            }
                        }
                        else
                        {
                            // Pick EVERY curse
                            var aCurses = Enum.GetValues(typeof(MemberCurseType));
                            // OR-ing every defined value builds a mask covering all flags, so the
                            // clear below removes every curse at once.
                            foreach (MemberCurseType eachCurse in aCurses)
                                curse |= eachCurse;


                            // The self-cure wording depends on an exact, case-sensitive comparison
                            // between the sender's username and the typed name.
                            if (_client.Member.Username == strMemberName)
                            {
                                msgResponse.Write(string.Format("{0} has fully cured himself.", strMemberName));
                                Server.SendMessage(msgResponse, mlConnections, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                            }
                            else
                            {
                                msgResponse.Write(string.Format("{0} has been fully cured by {1}.", strMemberName, strSenderName));
                                Server.SendMessage(msgResponse, mlConnections, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                            }



                        }


                        // Uncurse the curse(s) !
                        MemberCurseType existingCurses = MemberCurseType.None;
                        maCursesByMemberId.TryGetValue(member.Id, out existingCurses);
                        // AND-ing with the complement clears only the named bits: existing A|B
                        // with curse A leaves B. A member with no prior entry gets one stored,
                        // holding the default value.
                        existingCurses &= ~curse;
                        maCursesByMemberId[member.Id] = existingCurses;

                    }
                    else
                    {
                        msgResponse.Write("/uncurse: No such command... ;)");
                        Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                    }

                    break;


                // Unknown commands are answered only to the sender.
                default:
                    msgResponse.Write(string.Format("/{0}: No such command", strCommand));
                    Server.SendMessage(msgResponse, _client.Connection, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                    break;
            }

            return true;
        }


        /// <summary>
        /// Every message routed here first requires CanEditAssets, even cancelling uploads, and
        /// several cases add stricter checks. Each case reads its fields inside try/catch, so a
        /// truncated message becomes ProjectManagerException("Invalid message") rather than a read
        /// exception. Locals such as pentry, uiTicketId and strName are declared in one case and
        /// reused in later ones, because all sections of a switch share one scope.
        /// </summary>
        void HandleProjectEntryListMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            if (!_client.Member.CanEditAssets)
            {
                throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
            }

            switch (_msgType)
            {
                case ClientMessageType.CreateProjectEntry:
                    ushort uiTicketId;
                    ushort uiParentId;
                    string strName;
                    ProjectEntryType type;
                    bool bIsFolder;
                    // data stays null for folders and for types without extra fields.
                    // CreateProjectEntry unboxes it to ushort for TileSet and Map and to bool for
                    // Script, so the types read here must match those casts exactly.
                    object data = null;

                    try
                    {
                        uiTicketId = _msg.ReadUInt16();
                        uiParentId = _msg.ReadUInt16();
                        strName = _msg.ReadString();
                        type = (ProjectEntryType)_msg.ReadByte();
                        bIsFolder = _msg.ReadBoolean();

                        if (!bIsFolder)
                        {
                            switch (type)
                            {
                                // Going by the names in CreateProjectEntry: TileSet carries its
                                // tile size, Map carries the id of its tileset asset, and Script
                                // carries the flag passed as Script's toggle-button argument.
                                case ProjectEntryType.TileSet:
                                    data = _msg.ReadUInt16();
                                    break;
                                case ProjectEntryType.Map:
                                    data = _msg.ReadUInt16();
                                    break;
                                case ProjectEntryType.Script:
                                    data = _msg.ReadBoolean();
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        throw new ProjectManagerException("Invalid message");
                    }

                    // Creation throws on a bad name, an invalid parent or a full id space before
                    // any reply is built. On success, AddProjectEntry has already broadcast the
                    // entry to all connections.
                    ProjectEntry pentry = bIsFolder ? CreateProjectFolderEntry(uiParentId, strName, type) : CreateProjectEntry(uiParentId, strName, type, data);

                    // The ticket reply goes only to the requesting connection and pairs the
                    // client's ticket id with the server-assigned entry id.
                    NetOutgoingMessage msgResponse = Server.CreateMessage();
                    msgResponse.Write((byte)ServerMessageType.ProjectEntryTicket);
                    msgResponse.Write(uiTicketId);
                    msgResponse.Write(pentry.Id);

					_msg.SenderConnection.SendMessage(msgResponse, NetDeliveryMethod.ReliableOrdered, 0);
                
                break;
                case ClientMessageType.DeleteProjectEntry:
                    ushort uiEntryId;
                    try {
                        uiEntryId = _msg.ReadUInt16();
                    }
                    catch {
                        throw new ProjectManagerException("Invalid message");
                    }
                    // Permissions are checked only when the entry exists. Because && binds tighter
                    // than ||, three separate conditions each refuse: a locked entry without
                    // CanManageLockedAssets, an asset without CanDeleteAssets, or a folder without
                    // CanEditAssets.
                    if (Project.EntriesById.TryGetValue(uiEntryId, out pentry)) {
                        if (pentry.IsLocked && !_client.Member.CanManageLockedAssets || pentry is ProjectAssetEntry && !_client.Member.CanDeleteAssets || pentry is ProjectFolderEntry && !_client.Member.CanEditAssets) {
                            throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
                        }
                    }
                    try
                    {
                        // This lookup only supplies the name for the log. If it throws
                        // ProjectManagerException, the log line is skipped and DeleteProjectEntry
                        // is still called.
                        pentry = GetUpdatableEntry(uiEntryId, true);
                        Console.WriteLine("{0} - {1} ({2}) in project {3} has deleted an entry named \"{4}\" ({5})", DateTime.Now, _client.Username, _client.Connection.RemoteEndPoint.Address, Project.GUID, pentry.Name, uiEntryId);
                    }
                    catch (ProjectManagerException)
                    {
                    }
                    DeleteProjectEntry(uiEntryId);
                    break;
                case ClientMessageType.SetProjectEntryName:
                    try {
                        uiEntryId = _msg.ReadUInt16();
                        strName = _msg.ReadString();
                    }
                    catch {
                        throw new ProjectManagerException("Invalid message");
                    }
                    // Rename, move, trash and untrash refuse a locked entry only for members
                    // lacking CanManageLockedAssets. An unknown id is left for the later calls to
                    // handle.
                    if(Project.EntriesById.TryGetValue(uiEntryId, out pentry) && pentry.IsLocked && !_client.Member.CanManageLockedAssets) {
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
                    }
                    // The old name is captured before renaming, for the log. The log then reads
                    // pentry.Name after SetProjectEntryName runs, from the entry object found
                    // above.
                    string strOldName = GetUpdatableEntry(uiEntryId).Name;
                    SetProjectEntryName(uiEntryId, strName);
                    Console.WriteLine("{0} - {1} ({2}) in project {3} has renamed an entry from \"{4}\" ({5}) to \"{6}\"", DateTime.Now, _client.Username, _client.Connection.RemoteEndPoint.Address, Project.GUID, strOldName, uiEntryId, pentry.Name);
                    break;
                case ClientMessageType.SetProjectEntryParent:
                    ushort uiNewParentId;
                    ushort uiInsertIndex;
                    try {
                        uiEntryId = _msg.ReadUInt16();
                        uiNewParentId = _msg.ReadUInt16();
                        uiInsertIndex = _msg.ReadUInt16();
                    }
                    catch {
                        throw new ProjectManagerException("Invalid message");
                    }
                    if (Project.EntriesById.TryGetValue(uiEntryId, out pentry) && pentry.IsLocked && !_client.Member.CanManageLockedAssets) {
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
                    }
                    SetProjectEntryParent(uiEntryId, uiNewParentId, uiInsertIndex);
                    break;
                case ClientMessageType.SetProjectEntryLock:
                    // Changing a lock requires CanManageLockedAssets, and this is checked before
                    // the message is read.
                    if (!_client.Member.CanManageLockedAssets) {
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
                    }
                    bool bLocked;
                    try {
                        uiEntryId = _msg.ReadUInt16();
                        bLocked = _msg.ReadBoolean();
                    }
                    catch {
                        throw new ProjectManagerException("Invalid message");
                    }
                    SetProjectEntryLock(uiEntryId, bLocked);
                    break;
                case ClientMessageType.TrashAsset:
                    try {
                        uiEntryId = _msg.ReadUInt16();
                    }
                    catch {
                        throw new ProjectManagerException("Invalid message");
                    }
                    if (Project.EntriesById.TryGetValue(uiEntryId, out pentry) && pentry.IsLocked && !_client.Member.CanManageLockedAssets) {
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
                    }
                    try {
                        // As with delete, this lookup only feeds the log line. TrashAsset is
                        // called even when it fails, and TrashAsset itself rejects folders.
                        pentry = GetUpdatableEntry(uiEntryId, true);
                        Console.WriteLine("{0} - {1} ({2}) in project {3} has trashed an asset named \"{4}\" ({5})", DateTime.Now, _client.Username, _client.Connection.RemoteEndPoint.Address, Project.GUID, pentry.Name, uiEntryId);
                    }
                    catch (ProjectManagerException)
                    {
                    }
                    TrashAsset(uiEntryId);
                    break;
                case ClientMessageType.UntrashAsset:
                    try {
                        uiEntryId = _msg.ReadUInt16();
                    }
                    catch {
                        throw new ProjectManagerException("Invalid message");
                    }
                    if (Project.EntriesById.TryGetValue(uiEntryId, out pentry) && pentry.IsLocked && !_client.Member.CanManageLockedAssets) {
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
                    }
                    UntrashAsset(uiEntryId);
                    break;
                case ClientMessageType.DuplicateAsset:
                    try {
                        uiTicketId = _msg.ReadUInt16();
                        uiEntryId = _msg.ReadUInt16();
                        strName = _msg.ReadString();
                    }
                    catch {
                        throw new ProjectManagerException("Invalid message");
                    }
                    // Duplication has no lock check here. The reply pairs the client's ticket with
                    // the id of the copy.
                    ProjectAssetEntry dupEntry = DuplicateAsset(uiEntryId, strName);

                    msgResponse = Server.CreateMessage();
                    msgResponse.Write((byte)ServerMessageType.ProjectEntryTicket);
                    msgResponse.Write(uiTicketId);
                    msgResponse.Write(dupEntry.Id);

                    _msg.SenderConnection.SendMessage(msgResponse, NetDeliveryMethod.ReliableOrdered, 0);
                    break;
                case ClientMessageType.CreateAssetForUpload:
                    try {
                        uiTicketId = _msg.ReadUInt16();
                        uiParentId = _msg.ReadUInt16();
                        strName = _msg.ReadString();
                        type = (ProjectEntryType)_msg.ReadByte();
                    }
                    catch {
                        throw new ProjectManagerException("Invalid message");
                    }

                    // The entry is built but not added to the project, so other clients don't see
                    // it until the upload completes. Its parent is not validated now; completion
                    // only checks that the parent still exists.
                    ProjectAssetEntry pUpload = CreateProjectAssetEntryForUpload(uiTicketId, uiParentId, strName, type);
                    _client.CreateAssetUpload(pUpload);

                    // Send success response
                    NetOutgoingMessage msgUploadResponse = Server.CreateMessage();
                    msgUploadResponse.Write((byte)ServerMessageType.AssetUploadStartedTicket);
                    msgUploadResponse.Write(uiTicketId);
                    msgUploadResponse.Write(pUpload.Id);

                    _msg.SenderConnection.SendMessage(msgUploadResponse, NetDeliveryMethod.ReliableOrdered, 0);
                    break;
                case ClientMessageType.StartAssetUpload:
                    int iFullLength;
                    try {
                        uiTicketId = _msg.ReadUInt16();
                        uiEntryId = _msg.ReadUInt16();
                        iFullLength = _msg.ReadInt32();
                    }
                    catch {
                        throw new ProjectManagerException("Invalid message");
                    }
                    // The upload is looked up by entry id, which is the id sent back in the
                    // AssetUploadStartedTicket reply. It is given the ticket and the total byte
                    // length the client will send.
                    _client.AssetUploads[uiEntryId].StartUpload(uiTicketId, iFullLength);

                    break;
                case ClientMessageType.AssetUploadChunk:
                    ushort uiUploadId;
                    byte[] abyPart;
                    try {
                        uiUploadId = _msg.ReadUInt16();
                        // The payload is everything after the upload id, so a chunk needs no
                        // explicit length field.
                        abyPart = _msg.ReadBytes(_msg.LengthBytes - _msg.PositionInBytes);
                    }
                    catch {
                        throw new ProjectManagerException("Invalid message");
                    }
                    AssetUpload assetUpload;
                    // Nothing happens for an unknown upload id, and nothing is sent while
                    // AppendData returns false. A true result is treated as the upload being
                    // complete and triggers the steps below.
                    if (_client.AssetUploads.TryGetValue(uiUploadId, out assetUpload) && assetUpload.AppendData(abyPart)) {
                        _client.AssetUploads.Remove(uiUploadId);

                        // Fall back to the root if the parent folder has gone away
                        if (!Project.EntriesById.ContainsKey(assetUpload.AssetEntry.ParentId)) {
                            // ushort.MaxValue is the root parent id, so the asset lands at the
                            // root of its type instead of failing in AddProjectEntry.
                            assetUpload.AssetEntry.ParentId = ushort.MaxValue;
                        }

                        // The asset is deserialized from the gathered bytes and stored before
                        // AddProjectEntry broadcasts the entry, so the asset is present when
                        // clients learn about it.
                        Assets[uiUploadId] = Asset.Deserialize(assetUpload.AssetEntry.Id, assetUpload.GetData(), false);
                        AddProjectEntry(assetUpload.AssetEntry);

                        msgResponse = Server.CreateMessage();
                        msgResponse.Write((byte)ServerMessageType.ProjectEntryTicket);
                        msgResponse.Write(assetUpload.TicketId);
                        msgResponse.Write(assetUpload.AssetEntry.Id);

                        _msg.SenderConnection.SendMessage(msgResponse, NetDeliveryMethod.ReliableOrdered, 0);
                    }
                    break;
                case ClientMessageType.CancelAllAssetUploads:
                    // Pending uploads were never added to the project, so clearing the client's
                    // list is enough to drop them.
                    _client.AssetUploads.Clear();
                    break;
                default:
                    throw new ProjectManagerException("HandleProjectEntryListMessage: Invalid message routing");
            }
        }

        /// <summary>
        /// ushort.MaxValue means the root of the type's tree and is always accepted. Any other
        /// parent must exist, must be a folder, and must have the same type as the new entry,
        /// because each entry type has its own tree. For example, creating a Script under a Model
        /// folder throws.
        /// </summary>
        void EnsureValidParent(ushort _uiParentId, ProjectEntryType _type)
        {
            if (_uiParentId != ushort.MaxValue)
            {
                ProjectEntry entry;
                if (!Project.EntriesById.TryGetValue(_uiParentId, out entry) ||
                    entry.Type != _type ||
                    !(entry is ProjectFolderEntry))
                {
                    throw new ProjectManagerException(string.Format("The parent entry {0} does not exist, isn't of the right type or isn't a folder", _uiParentId));
                }
            }
        }

        /// <summary>
        /// The name and parent are checked before an id is requested, so those errors are reported
        /// first. Folders get no asset in Assets and are not marked NeedsWriteToDisk.
        /// </summary>
        ProjectFolderEntry CreateProjectFolderEntry(ushort _uiParentId, string _strName, ProjectEntryType _type)
        {
            EnsureValidProjectEntryName(_strName);
            EnsureValidParent(_uiParentId, _type);

            ushort uiFreeId;
            try
            {
                // Any exception from GetNextEntryId is reported as the entry count being
                // exhausted.
                uiFreeId = Project.GetNextEntryId();
            }
            catch
            {
                throw new ProjectManagerException("Maximum entry count has been reached. Can't create new project entry.");
            }

            var entry = new ProjectFolderEntry(uiFreeId, _uiParentId, _strName, _type, false);

            AddProjectEntry(entry);

            return entry;
        }

        ProjectEntry CreateProjectEntry(ushort _uiParentId, string _strName, ProjectEntryType _type, object _data)
        {
            EnsureValidProjectEntryName(_strName);
            EnsureValidParent(_uiParentId, _type);

            ushort uiFreeId;
            try
            {
                uiFreeId = Project.GetNextEntryId();
            }
            catch
            {
                throw new ProjectManagerException("Maximum entry count has been reached. Can't create new project entry.");
            }

            // The asset object is created under the new id before the entry exists. Types not
            // listed here get no Assets entry.
            switch (_type)
            {
                case ProjectEntryType.Model:
                    Assets[uiFreeId] = new Model(uiFreeId, true);
                    break;

                case ProjectEntryType.ModelAnimation:
                    Assets[uiFreeId] = new ModelAnimation(uiFreeId);
                    break;

                case ProjectEntryType.TileSet:
                    {
                        // Unboxing needs the exact boxed type: a ushort for TileSet and Map, and a
                        // bool for Script, as HandleProjectEntryListMessage supplies. Any other
                        // boxed type throws InvalidCastException.
                        ushort uiTileSize = (ushort)_data;
                        Assets[uiFreeId] = new TileSet(uiFreeId, true, uiTileSize);
                    }
                    break;

                case ProjectEntryType.Map:
                    {
                        ushort uiTileSetAssetId = (ushort)_data;
                        Assets[uiFreeId] = new Map(uiFreeId, true, uiTileSetAssetId);
                    }
                    break;

                case ProjectEntryType.Scene:
                    Assets[uiFreeId] = new Scene(uiFreeId);
                    break;

                case ProjectEntryType.Script:
                    {
                        bool bHasToggleScriptButton = (bool)_data;
                        Assets[uiFreeId] = new Script(uiFreeId, true, bHasToggleScriptButton);
                    }
                    break;

                case ProjectEntryType.Document:
                    Assets[uiFreeId] = new Document(uiFreeId, true);
                    break;

                case ProjectEntryType.Sound:
                    Assets[uiFreeId] = new Sound(uiFreeId, true);
                    break;

                case ProjectEntryType.Font:
                    Assets[uiFreeId] = new Font(uiFreeId, true);
                    break;

                case ProjectEntryType.Sprite:
                    Assets[uiFreeId] = new Sprite(uiFreeId);
                    break;
            }

            // Create the actual ProjectEntry now
            var entry = new ProjectAssetEntry(uiFreeId, _uiParentId, _strName, _type, false);
            // Marking the new entry dirty makes the next Save write its asset file.
            entry.NeedsWriteToDisk = true;

            AddProjectEntry(entry);

            return entry;
        }

        /// <summary>
        /// Shared by creation and by upload completion. Document and Script asset entries get a
        /// fresh OTInstance, as they do when loaded from disk.
        /// </summary>
        void AddProjectEntry(ProjectEntry entry)
        {
            if (entry is ProjectAssetEntry)
            {
                switch (entry.Type)
                {
                    case ProjectEntryType.Document:
                    case ProjectEntryType.Script:
                        mOTInstances[entry.Id] = new OTInstance();
                        break;
                }
            }

            // Put it into the project
            Project.EntriesById[entry.Id] = entry;

            // With ushort.MaxValue the entry goes into the root list for its type; otherwise it is
            // appended to its parent's Children. The cast assumes the parent is a folder, which
            // EnsureValidParent checks for newly created entries.
            if (entry.ParentId != ushort.MaxValue)
            {
                ProjectEntry refentry;
                if (!Project.EntriesById.TryGetValue(entry.ParentId, out refentry))
                    throw new ProjectManagerException("AddProjectEntry: Project entry parent is missing");

                ProjectFolderEntry parent = (ProjectFolderEntry)refentry;
                parent.Children.Add(entry);
            }
            else
                Project.RootEntriesByType[entry.Type].Add(entry);

            // Every connected client, including the requester, receives the serialized entry. With
            // no connections, no message is built.
            if (mlConnections.Count > 0)
            {
                NetOutgoingMessage msgEntry = Server.CreateMessage();
                msgEntry.Write((byte)ServerMessageType.CreateProjectEntry);
                entry.Serialize(msgEntry, false);
                Server.SendMessage(msgEntry, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }

        /// <summary>
        /// Only the name is checked here. NeedsWriteToDisk is set so the asset is saved once the
        /// entry is added. The entry is not registered anywhere in this method; the caller hands it
        /// to the client's upload list.
        /// </summary>
        ProjectAssetEntry CreateProjectAssetEntryForUpload(ushort _uiTicketId, ushort _uiParentId, string _strName, ProjectEntryType _type)
        {
            EnsureValidProjectEntryName(_strName);

            ushort uiFreeId;
            try
            {
                uiFreeId = Project.GetNextEntryId();
            }
            catch
            {
                throw new ProjectManagerException("Maximum entry count has been reached. Can't upload new asset.");
            }

            return new ProjectAssetEntry(uiFreeId, _uiParentId, _strName, _type, false) { NeedsWriteToDisk = true };
        }

        /// <summary>
        /// Trashing keeps the entry in EntriesById but unlinks it from its parent or root list. It
        /// also adds the entry to TrashedAssetEntries, the list that /emptyrecyclebin counts.
        /// Folders throw, because only assets can be trashed.
        /// </summary>
        void TrashAsset(ushort _uiAssetEntryId)
        {
            ProjectEntry entry = GetUpdatableEntry(_uiAssetEntryId, false);
            ProjectAssetEntry assetEntry = entry as ProjectAssetEntry;
            if (assetEntry == null)
            {
                throw new ProjectManagerException(string.Format("Cannot trash folder ({0}), they can only be deleted", _uiAssetEntryId));
            }

            // Move the entry to the trash
            assetEntry.IsTrashed = true;
            Project.TrashedAssetEntries.Add(assetEntry);

            // Remove any OT editing instance associated with this asset
            CleanUpProjectEntryForRemoval(entry, _bPermanentDeletion: false);

            // Remove it from the previous parent
            if (entry.ParentId != ushort.MaxValue)
                ((ProjectFolderEntry)Project.EntriesById[entry.ParentId]).Children.Remove(entry);
            else
                Project.RootEntriesByType[entry.Type].Remove(entry);

            // Notify clients
            if (mlConnections.Count > 0)
            {
                // Clients are sent only the id of the trashed entry.
                NetOutgoingMessage msgTrashAsset = Server.CreateMessage();
                msgTrashAsset.Write((byte)ServerMessageType.TrashAsset);
                msgTrashAsset.Write(_uiAssetEntryId);
                Server.SendMessage(msgTrashAsset, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }
    }
}
