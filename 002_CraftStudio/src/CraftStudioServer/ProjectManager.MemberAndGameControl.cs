/*
 * Server-side handlers that change a project's game input controls and member list and relay room
 * chat, keeping the in-memory Project model and every connected client in step. Each mutator first
 * updates Project (its lists and the by-id and by-name dictionaries) and then, only when
 * mlConnections is non-empty, broadcasts one ReliableOrdered message that starts with a
 * ServerMessageType byte and the affected id. Incoming member-list requests are checked against
 * the sender's permissions and admin-protection rules before being routed to those mutators. Chat
 * requests go first through chat-command handling, then through any curses recorded for the
 * sender, and finally out to the connections of the chosen room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using CraftStudioCommon;
using static CraftStudioCommon.Network;
using CraftStudioMasterCommon;
using Microsoft.Xna.Framework.Input;

namespace CraftStudioServer
{
    internal partial class ProjectManager
    {
        #region GameControls

        /// <summary>
        /// Drops the control from both the ordered list and the id lookup, so neither still holds a
        /// control the other has lost, then tells clients to drop that id.
        /// </summary>
        private void RemoveGameControl(GameControl _gameControl)
        {
            this.Project.GameControls.Remove(_gameControl);
            this.Project.GameControlsById.Remove(_gameControl.Id);
                
            // Don't send messages when there are no clients
            if (mlConnections.Count == 0)
                return;

            // The removal message carries only the control id, so clients must find the control by
            // id in their own copy.
            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.RemoveGameControl);
            msg.Write(_gameControl.Id);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        /// <summary>
        /// Moves an existing control to a new position in Project.GameControls and broadcasts the
        /// position it actually ended up at.
        /// </summary>
        private void ReorderGameControl(GameControl _gameControl, ushort _uiIndex)
        {
            this.Project.GameControls.Remove(_gameControl);
            // The clamp is taken after the removal, so the largest valid index is one past the
            // last remaining control. Example: with 3 controls, removing one leaves 2, so a
            // requested index of 5 becomes 2 and the control is appended at the end.
            _uiIndex = Math.Min(_uiIndex, (ushort)this.Project.GameControls.Count);
            this.Project.GameControls.Insert(_uiIndex, _gameControl);

            // Don't send messages when there are no clients
            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.ReorderGameControl);
            msg.Write(_gameControl.Id);
            // The clamped index is sent rather than the requested one, so clients insert at the
            // same position the server used.
            msg.Write(_uiIndex);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        private void SetGameControlName(GameControl _gameControl, string _strName)
        {
            // Validation runs before the assignment, so an invalid name throws with the control
            // unchanged and nothing sent.
            EnsureValidGameControlName(_strName);
            _gameControl.Name = _strName;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlName);
            msg.Write(_gameControl.Id);
            msg.Write(_strName);
            this.Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        private void SetGameControlType(GameControl _gameControl, GameControl.ControlType _type)
        {
            // Like the other setters here, the value is stored without any check against the
            // control's current type or source.
            _gameControl.Type = _type;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlType);
            msg.Write(_gameControl.Id);
            // The enum is sent as a single byte, so clients must read one byte and cast it back.
            msg.Write((byte)_type);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        private void SetGameControlSource(GameControl _gameControl, GameControl.ControlSource _source)
        {
            _gameControl.Source = _source;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlSource);
            msg.Write(_gameControl.Id);
            msg.Write((byte)_source);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        /// <summary>
        /// One method covers both ends of the control; the flag picks PositiveKey or NegativeKey
        /// and is sent along so clients update the same field.
        /// </summary>
        private void SetGameControlKey(GameControl _gameControl, bool _bPositive, Keys _key)
        {
            if (_bPositive)
                _gameControl.PositiveKey = _key;
            else
                _gameControl.NegativeKey = _key;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlKey);
            msg.Write(_gameControl.Id);
            msg.Write(_bPositive);
            // The key is cast to a byte on the wire, so only the low byte of the Keys value
            // reaches clients.
            msg.Write((byte)_key);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        /// <summary>
        /// Mirrors SetGameControlKey for joystick buttons: the same flag chooses the positive or
        /// negative button and is sent before the index.
        /// </summary>
        private void SetGameControlButtonIndex(GameControl _gameControl, bool _bPositive, byte _uiButtonIndex)
        {
            if (_bPositive)
                _gameControl.PositiveButtonIndex = _uiButtonIndex;
            else
                _gameControl.NegativeButtonIndex = _uiButtonIndex;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlButtonIndex);
            msg.Write(_gameControl.Id);
            msg.Write(_bPositive);
            msg.Write(_uiButtonIndex);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        private void SetGameControlJoystickIndex(GameControl _gameControl, byte _uiJoystickIndex)
        {
            // Only the joystick index is stored; the per-end button indices are set through
            // SetGameControlButtonIndex.
            _gameControl.JoystickIndex = _uiJoystickIndex;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlJoystickIndex);
            msg.Write(_gameControl.Id);
            msg.Write(_uiJoystickIndex);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        private void SetGameControlJoystickAxisIndex(GameControl _gameControl, byte _uiJoystickAxisIndex)
        {
            _gameControl.JoystickAxisIndex = _uiJoystickAxisIndex;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlJoystickAxisIndex);
            msg.Write(_gameControl.Id);
            msg.Write(_uiJoystickAxisIndex);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        private void SetGameControlJoystickAxisDeadZone(GameControl _gameControl, float _fDeadZone)
        {
            // The dead zone is stored and sent exactly as given, as a 4-byte float after the
            // control id.
            _gameControl.JoystickAxisDeadZone = _fDeadZone;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlJoystickAxisDeadZone);
            msg.Write(_gameControl.Id);
            msg.Write(_fDeadZone);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        private void SetGameControlAxisSensitivity(GameControl _gameControl, float _fSensitivity)
        {
            // The sensitivity, like gravity below, is written as a float, so clients read a single
            // after the id.
            _gameControl.AxisSensitivity = _fSensitivity;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlAxisSensitivity);
            msg.Write(_gameControl.Id);
            msg.Write(_fSensitivity);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        private void SetGameControlAxisGravity(GameControl _gameControl, float _fGravity)
        {
            _gameControl.AxisGravity = _fGravity;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlAxisGravity);
            msg.Write(_gameControl.Id);
            msg.Write(_fGravity);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        private void SetGameControlAxisSnap(GameControl _gameControl, bool _bSnap)
        {
            // The snap flag is sent as a bool, which Lidgren packs as a single bit.
            _gameControl.AxisSnap = _bSnap;

            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msg = Server.CreateMessage();
            msg.Write((byte)ServerMessageType.SetGameControlAxisSnap);
            msg.Write(_gameControl.Id);
            msg.Write(_bSnap);
            Server.SendMessage(msg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }
        #endregion

        #region Members

        /// <summary>
        /// Dispatches member-management requests (role change, whitelist, removal, blacklist) after
        /// confirming the sender may manage members; any rule violation is raised as
        /// ProjectManagerException.
        /// </summary>
        private void HandleProjectMemberListMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg)
        {
            // This gate covers all three request types, so a client without CanManageMembers
            // cannot reach any of the checks or mutators below.
            if (!_client.Member.CanManageMembers)
                throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));

            switch (_msgType)
            {
                case ClientMessageType.SetProjectMemberRole:
                    {
                        ushort uiMemberId;
                        ProjectMember.MemberRole role;
                        // A truncated or malformed payload makes the read throw; every such
                        // failure is reported the same way, as an invalid message.
                        try
                        {
                            uiMemberId = _msg.ReadUInt16();
                            role = (ProjectMember.MemberRole)_msg.ReadByte();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        ProjectMember member;
                        // Only non-administrators face these rules: they may not change an
                        // administrator's role and may not promote anyone to administrator.
                        // Unknown ids skip every check here and are rejected later by
                        // SetProjectMemberRole.
                        if (Project.MembersById.TryGetValue(uiMemberId, out member) && _client.Member.Role != ProjectMember.MemberRole.Administrator)
                        {
                            if (member.Role == ProjectMember.MemberRole.Administrator)
                                throw new ProjectManagerException(string.Format("User \"{0}\" ({1}) is not allowed to change the role of \"{2}\" (Administrator)", 
                                    _client.Member.Username, _client.Member.Role, member.Username));
                            else if (role == ProjectMember.MemberRole.Administrator)
                                throw new ProjectManagerException(string.Format("User \"{0}\" ({1}) cannot make \"{2}\" ({3}) an administrator", 
                                    _client.Member.Username, _client.Member.Role, member.Username, member.Role));
                        }

                        // Demoting an administrator is refused when they are the only one.
                        // Example: the sole administrator asks to become a Moderator, the count of
                        // administrators is 1, so the request throws and the project keeps its
                        // administrator.
                        if (member != null && member.Role == ProjectMember.MemberRole.Administrator && role != ProjectMember.MemberRole.Administrator)
                            if (Project.MembersById.Values.Where(x => x.Role == ProjectMember.MemberRole.Administrator).Count() == 1)
                                throw new ProjectManagerException(string.Format("User \"{0}\" cannot be demoted as they are the last administrator", _client.Member.Username));

                        // All checks have passed; the role is stored and broadcast, and the
                        // member's live client, if any, is refreshed.
                        SetProjectMemberRole(uiMemberId, role);
                    }
                    return;

                case ClientMessageType.WhitelistProjectMember:
                    {
                        ushort uiMemberId;
                        try
                        {
                            uiMemberId = _msg.ReadUInt16();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        // Whitelisting adds no role rules here beyond CanManageMembers;
                        // WhitelistProjectMember itself accepts only pending or blacklisted
                        // members.
                        WhitelistProjectMember(uiMemberId);
                    }

                    return;

                case ClientMessageType.RemoveProjectMember:
                    {
                        ushort uiMemberId;
                        try
                        {
                            uiMemberId = _msg.ReadUInt16();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        ProjectMember member;
                        // Protection applies only when the target is an administrator: the sender
                        // must also be one, and the project must keep at least one administrator
                        // afterwards.
                        if (Project.MembersById.TryGetValue(uiMemberId, out member) && member.Role == ProjectMember.MemberRole.Administrator)
                        {
                            if (_client.Member.Role != ProjectMember.MemberRole.Administrator)
                                throw new ProjectManagerException(string.Format("User \"{0}\" ({1}) is not allowed to remove \"{2}\" (Administrator)", 
                                    _client.Member.Username, _client.Member.Role, member.Username));
                            else if (Project.MembersById.Values.Where(x => x.Role == ProjectMember.MemberRole.Administrator).Count() == 1)
                                throw new ProjectManagerException(string.Format("User \"{0}\" cannot be removed as they are the last administrator", _client.Member.Username));
                        }

                        RemoveProjectMember(uiMemberId);
                    }

                    return;

                case ClientMessageType.BlacklistProjectMember:
                    {
                        ushort uiMemberId;
                        try
                        {
                            uiMemberId = _msg.ReadUInt16();
                        }
                        catch
                        {
                            throw new ProjectManagerException("Invalid message");
                        }

                        ProjectMember member;
                        // Uses the same rules as removal, because blacklisting also disconnects
                        // the member and takes away their access.
                        if (Project.MembersById.TryGetValue(uiMemberId, out member) && member.Role == ProjectMember.MemberRole.Administrator)
                        {
                            if (_client.Member.Role != ProjectMember.MemberRole.Administrator)
                                throw new ProjectManagerException(string.Format("User \"{0}\" ({1}) is not allowed to blacklist \"{2}\" (Administrator)", 
                                    _client.Member.Username, _client.Member.Role, member.Username));
                            else if (Project.MembersById.Values.Where(x => x.Role == ProjectMember.MemberRole.Administrator).Count() == 1)
                                throw new ProjectManagerException(string.Format("User \"{0}\" cannot be blacklisted as they are the last administrator", _client.Member.Username));
                        }

                        BlacklistProjectMember(uiMemberId);
                    }

                    return;
                default:
                    // Reaching here means a message type was routed to this handler that it does
                    // not handle.
                    throw new ProjectManagerException("HandleProjectMemberListMessage: Invalid message routing");
            }
        }
        
        /// <summary>
        /// Creates a member with the next free id, registers it under both its id and its username,
        /// and announces it to connected clients.
        /// </summary>
        private ProjectMember AddProjectMember(string _strUsername, UserAccountType _accountType, ProjectMember.MemberRole _role)
        {
            ushort uiMemberId;
            try
            {
                // Any failure to get an id is reported as the member limit being reached, whatever
                // the actual cause.
                uiMemberId = this.Project.GetNextMemberId();
            }
            catch
            {
                throw new ProjectManagerException("Maximum member count has been reached. Can't add new project member to project.");
            }

            // New members always start Offline; presence changes only once a client connects as
            // them.
            ProjectMember member = new ProjectMember(uiMemberId, _strUsername, _accountType, _role, ProjectMember.MemberPresence.Offline);

            // Update local cache
            this.Project.MembersById[member.Id] = member;
            // Both dictionaries are indexed by assignment, so an existing entry with the same
            // username would be replaced rather than rejected; AddMembershipRequest checks for
            // that first.
            this.Project.MembersByName[member.Username] = member;

            // Only send messages if there are any clients that need it :)
            if (mlConnections.Count == 0)
                return member;

            NetOutgoingMessage msgNew = Server.CreateMessage();
            msgNew.Write((byte)ServerMessageType.AddMember);
            // The member writes its own fields into the message after the type byte, so clients
            // must read them in the same layout.
            member.Serialize(msgNew, false);
            Server.SendMessage(msgNew, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);

            return member;
        }

        /// <summary>
        /// Deletes a member from both lookups, disconnects their client if online, and tells
        /// everyone else the id is gone.
        /// </summary>
        private void RemoveProjectMember(ushort _uiMemberId)
        {
            ProjectMember member;
            if (!Project.MembersById.TryGetValue(_uiMemberId, out member))
                throw new ProjectManagerException(string.Format("No member with id {0}", _uiMemberId));

            // The member leaves the dictionaries before the disconnect, so the id no longer
            // resolves by the time clients hear of the removal.
            Project.MembersById.Remove(member.Id);
            Project.MembersByName.Remove(member.Username);

            DisconnectMember(member.Id);

            // Don't send messages when there are no clients
            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msgNew = Server.CreateMessage();
            msgNew.Write((byte)ServerMessageType.RemoveMember);
            msgNew.Write(_uiMemberId);
            Server.SendMessage(msgNew, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        /// <summary>
        /// Forcibly ends the live session of a member, if one exists; calling it for an offline
        /// member does nothing.
        /// </summary>
        private void DisconnectMember(ushort _uiMemberId)
        {
            ClientManager client;
            if (maClientsByMemberId.TryGetValue(_uiMemberId, out client))
            {
                // Subscriptions are cleared while the client is still registered, so channel lists
                // no longer reference its connection.
                ClearClientSubscriptions(client);
                client.Connection.Disconnect("You have been removed from this project");
                maClientsByMemberId.Remove(_uiMemberId);
                mlClients.Remove(client);
                // Presence is broadcast before client.Member is nulled, because the call needs the
                // member object.
                SetProjectMemberPresence(client.Member, ProjectMember.MemberPresence.Offline);
                client.Member = null;
            }
        }

        /// <summary>
        /// Returns null when the username is already known, so a blacklisted user, who stays in
        /// MembersByName, cannot request again; otherwise adds them as RequestPendingApproval.
        /// </summary>
        public ProjectMember AddMembershipRequest(string _strUsername, UserAccountType _accountType)
        {
            if (Project.MembersByName.ContainsKey(_strUsername))
                return null;

            return AddProjectMember(_strUsername, _accountType, ProjectMember.MemberRole.RequestPendingApproval);
        }

        private void SetProjectMemberPresence(ProjectMember _member, ProjectMember.MemberPresence _presence)
        {
            // The stored presence is what gets sent, so clients always see the value just
            // assigned.
            _member.Presence = _presence;

            // Don't send messages when there are no clients
            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msgNew = Server.CreateMessage();
            msgNew.Write((byte)ServerMessageType.SetMemberPresence);
            msgNew.Write(_member.Id);
            msgNew.Write((byte)_member.Presence);
            Server.SendMessage(msgNew, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        private void SetProjectMemberAccountType(ProjectMember _member, UserAccountType _accountType)
        {
            // Updates the member's account type locally and broadcasts it as a single byte.
            _member.AccountType = _accountType;

            // Don't send messages when there are no clients
            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msgNew = Server.CreateMessage();
            msgNew.Write((byte)ServerMessageType.SetMemberAccountType);
            msgNew.Write(_member.Id);
            msgNew.Write((byte)_member.AccountType);
            Server.SendMessage(msgNew, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        /// <summary>
        /// Stores a new role without permission checks, which are the caller's job, then refreshes
        /// the member's live client and broadcasts the change.
        /// </summary>
        private void SetProjectMemberRole(ushort _uiMemberId, ProjectMember.MemberRole _role)
        {
            ProjectMember member;
            if (!Project.MembersById.TryGetValue(_uiMemberId, out member))
                throw new ProjectManagerException(string.Format("No member with id {0}", _uiMemberId));

            member.Role = _role;

            ClientManager client;
            if (maClientsByMemberId.TryGetValue(_uiMemberId, out client))
            {
                // A role change can grant or remove access, so the client's subscriptions are
                // recomputed from the new role.
                UpdateClientSubscriptions(client);

                // A member who can no longer edit assets loses any uploads still in progress.
                if (!client.Member.CanEditAssets)
                    client.AssetUploads.Clear();
            }

            // Don't send messages when there are no clients
            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msgNew = Server.CreateMessage();
            msgNew.Write((byte)ServerMessageType.SetMemberRole);
            msgNew.Write(member.Id);
            msgNew.Write((byte)member.Role);
            Server.SendMessage(msgNew, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        /// <summary>
        /// Moves a pending or blacklisted member to the project's default role; any other role is
        /// refused.
        /// </summary>
        private void WhitelistProjectMember(ushort _uiMemberId)
        {
            ProjectMember member;
            if (!Project.MembersById.TryGetValue(_uiMemberId, out member))
                throw new ProjectManagerException(string.Format("No member with id {0}", _uiMemberId));

            switch (member.Role)
            {
                // Both cases share one path, so unbanning a blacklisted member and approving a
                // request give the same result: the default role.
                case ProjectMember.MemberRole.RequestPendingApproval:
                case ProjectMember.MemberRole.Blacklisted:
                    member.Role = Project.DefaultMemberRole;

                    // Don't send messages when there are no clients
                    if (mlConnections.Count == 0)
                        return;

                    NetOutgoingMessage msgNew = Server.CreateMessage();
                    msgNew.Write((byte)ServerMessageType.SetMemberRole);
                    msgNew.Write(member.Id);
                    msgNew.Write((byte)member.Role);
                    Server.SendMessage(msgNew, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
                    return;
            }

            // Only reached when the switch did not return, meaning the member was neither pending
            // nor blacklisted.
            throw new ProjectManagerException(string.Format("Member \"{0}\" ({1}) is not pending approval", member.Username, member.Id));
        }

        /// <summary>
        /// Marks a member Blacklisted without removing them, so their username remains known and
        /// later membership requests return null.
        /// </summary>
        private void BlacklistProjectMember(ushort _uiMemberId)
        {
            ProjectMember member;
            if (!Project.MembersById.TryGetValue(_uiMemberId, out member))
                throw new ProjectManagerException(string.Format("No member with id {0}", _uiMemberId));

            // Blacklisting twice throws, so clients never get a redundant role message.
            if (member.Role == ProjectMember.MemberRole.Blacklisted)
                throw new ProjectManagerException(string.Format("Member \"{0}\" ({1}) is already blacklisted", member.Username, member.Id));

            member.Role = ProjectMember.MemberRole.Blacklisted;
            // The role is set before the disconnect, so the member is already Blacklisted while
            // their client is being torn down.
            DisconnectMember(member.Id);

            // Don't send messages when there are no clients
            if (mlConnections.Count == 0)
                return;

            NetOutgoingMessage msgNew = Server.CreateMessage();
            msgNew.Write((byte)ServerMessageType.SetMemberRole);
            msgNew.Write(member.Id);
            msgNew.Write((byte)member.Role);
            Server.SendMessage(msgNew, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
        }

        #endregion

        #region Chat / MOTD

        /// <summary>
        /// Reads a chat line for a global, asset or moderator room, lets chat commands take it
        /// first, applies any curses, and forwards it to that room's connections.
        /// </summary>
        private void HandleRoomChatMessage(ClientManager _client, NetIncomingMessage _msg)
        {
            MessageRoomType room;

            ushort uiId;
            string strMessage;
            try
            {
                room = (MessageRoomType)_msg.ReadByte();

                uiId = _msg.ReadUInt16();
                // Newlines become spaces so each message stays on one line; "\r\n" is replaced
                // first so it turns into one space and not two.
                strMessage = _msg.ReadString().Replace("\r\n", " ").Replace("\n", " ");
            }
            catch
            {
                throw new ProjectManagerException("Invalid message");
            }

            // A true result means the text was handled as a command and is not broadcast as chat.
            if (!HandleChatCommand(_client, strMessage, room, uiId))
            {
                List<NetConnection> lConnections;
                switch (room)
                {
                    case MessageRoomType.Global:
                        lConnections = mlConnections;
                        break;
                    case MessageRoomType.Asset:
                        // When the asset has no channel, TryGetValue leaves the list null and the
                        // message is dropped by the check further down.
                        maAssetChannels.TryGetValue(uiId, out lConnections);
                        break;
                    case MessageRoomType.Moderator:
                        // Only moderators and administrators may post to the moderator room;
                        // anyone else gets an exception instead of a silent drop.
                        if (_client.Member.Role != ProjectMember.MemberRole.Moderator && _client.Member.Role != ProjectMember.MemberRole.Administrator)
                            throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
                        lConnections = mlModeratorRoomSubscribers;
                        break;
                    default:
                        throw new NotSupportedException();
                }
                
                // Curses are flags, so several can apply; each one changes the output of the one
                // before, in the fixed order below.
                MemberCurseType curses;
                if (maCursesByMemberId.TryGetValue(_client.Member.Id, out curses))
                {
                    if (curses.HasFlag(MemberCurseType.Conciseness))
                    {
                        // Split(null) splits on whitespace, so only the first word is kept, with a
                        // period added. Example: "hello there" becomes "hello.".
                        strMessage = strMessage.Split(null)[0];
                        if (!strMessage.EndsWith("."))
                            strMessage = strMessage + ".";
                    }
                    if (curses.HasFlag(MemberCurseType.Gibberish))
                    {
                        // Every non-space character becomes a random symbol, so word lengths and
                        // spacing survive while the text does not.
                        char[] gibberish = "$#@~_§%*".ToCharArray();

                        string newMessage = "";
                        for (int i = 0; i < strMessage.Length; i++)
                        {
                            if (strMessage[i] != ' ')
                                newMessage = newMessage + gibberish[Random.Next(gibberish.Length)];
                            else
                                newMessage = newMessage + ' ';
                        }

                        strMessage = newMessage;
                    }
                    if (curses.HasFlag(MemberCurseType.Enthusiasm))
                    {
                        string[] messageTails = new string[] { "!!1", " :D", " OMG", " hehehe", " LOL", " xD", " :P" };
                        // One random suffix is added to the message.
                        strMessage += messageTails[Random.Next(messageTails.Length)];
                    }
                    if (curses.HasFlag(MemberCurseType.Sadness))
                    {
                        string[] messageTails = new string[] { "... :'(", " ...", " :(", " :/?", "... ?", " :(((", " :C", " :[ ..." };
                        strMessage += messageTails[Random.Next(messageTails.Length)];
                    }
                    if (curses.HasFlag(MemberCurseType.MixedCase))
                    {
                        string newMessage = "";
                        // Make funny caps here
                        for (int i = 0; i < strMessage.Length; i++)
                        {
                            // Each character's case is picked separately, so letters come out
                            // randomly upper or lower case.
                            newMessage = newMessage + (Random.Next(2) == 0 ? strMessage[i].ToString().ToUpperInvariant() : strMessage[i].ToString().ToLowerInvariant());
                        }
                        strMessage = newMessage;
                    }
                    if (curses.HasFlag(MemberCurseType.Aphasia))
                    {
                        // One randomly chosen word is blanked, which leaves a double space where
                        // it stood.
                        var words = strMessage.Split(null);
                        words[Random.Next(words.Length)] = "";
                        strMessage = string.Join(" ", words);
                    }
                    if (curses.HasFlag(MemberCurseType.Disorder))
                    {
                        var words = strMessage.Split(null);
                        // Ordering by a fresh random key for each word shuffles the word order.
                        strMessage = string.Join(" ", words.OrderBy(x => Random.Next()));
                    }
                    if (curses.HasFlag(MemberCurseType.Initialism))
                    {
                        var words = strMessage.Split(null);
                        // Joins words with ". ". Example: "go now" becomes "go. now".
                        strMessage = string.Join(". ", words);
                    }
                }

                // The message is dropped when the room has no subscribers or no channel list at
                // all.
                if (lConnections != null && lConnections.Count > 0)
                {
                    // The size passed is only an initial capacity estimate for the buffer before
                    // the fields are written.
                    NetOutgoingMessage msgNew = Server.CreateMessage(sizeof(byte) + sizeof(ushort) + (1 + _client.Username.Length) + (2 + strMessage.Length * 2));
                    msgNew.Write((byte)ServerMessageType.RoomChatMessage);
                    msgNew.Write((byte)room);
                    msgNew.Write(uiId);
                    msgNew.Write(_client.Username);
                    msgNew.Write(strMessage);
                    // Chat uses its own sequence channel, so ReliableOrdered keeps chat in order
                    // without waiting on project updates sent on channel 0.
                    Server.SendMessage(msgNew, lConnections, NetDeliveryMethod.ReliableOrdered, ChatChannelIndex);
                }
            }
        }

        #endregion
    }
}
