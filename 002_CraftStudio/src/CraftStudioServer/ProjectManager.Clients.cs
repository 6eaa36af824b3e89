/*
 * Manages the lifetime of client connections to one project. OnClientConnected decides whether a
 * connecting account may join, binds or creates its ProjectMember, registers it in the manager's
 * connection and client lists, then sends it the project state in a fixed order: metadata,
 * whiteboard, member roster, entry tree, asset room subscribers, game controls and finally its
 * moderator room state. Room subscription state is shared between the subscribe, unsubscribe,
 * clear and update methods through mlModeratorConnections, mlModeratorRoomSubscribers and
 * maAssetChannels, and each change is broadcast to the affected connections. OnClientDisconnected
 * and Close undo this registration. Smaller helpers validate names and look up entries that may
 * still be edited, throwing ProjectManagerException on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lidgren.Network;
using Lidgren.Network.Xna;
using System.Security.Cryptography;
using NuclearOT;
using Ionic.Zip;
using CraftStudioMasterCommon;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using System.Collections;
using CraftStudioCommon;
using static CraftStudioCommon.Network;
using CraftStudioCommon.ProjectData;

namespace CraftStudioServer
{
    partial class ProjectManager
    {
        /// <summary>
        /// Every value is a distinct power of two, so several can be combined with bitwise OR and
        /// tested with AND; for example 2 | 8 gives 10, which still contains both bits.
        /// </summary>
        [Flags]
        public enum MemberCurseType
        {
            None        = 0,
            Gibberish   = 1,
            Enthusiasm  = 2,
            Sadness     = 4,
            MixedCase   = 8,
            Conciseness = 16,
            Aphasia     = 32,
            Disorder    = 64,
            Initialism  = 128,
        }
        
        /// <summary>
        /// Returns false with a reason to reject the connection, or true to keep it. Only the Open
        /// policy, a returning member and the very first connection reach the full registration
        /// path below. The MembershipRequest case returns true early: the client stays connected
        /// but gets no member, is not added to the client lists and receives no project data.
        /// </summary>
        public bool OnClientConnected(NetConnection _connection, out string _strDisconnectReason)
        {
            // The out parameter must be set on every path, so it starts empty and is overwritten
            // only when the method rejects.
            _strDisconnectReason = string.Empty;
            
            ClientManager clientMgr = (ClientManager)_connection.Tag;

            // Make sure we have a member for this client
            ProjectMember member;
            // An empty member table means nobody has ever joined, so the first connecting account
            // skips the membership policy and becomes Administrator in the else branch.
            if (Project.MembersById.Count > 0)
            {
               // Existing members are matched by username, so reconnecting under the same name
               // reuses the stored member and its role.
               if (Project.MembersByName.TryGetValue(clientMgr.Username, out member))
               {
                    // That member is already connected
                    if (Project.MembersByName[clientMgr.Username].Presence != ProjectMember.MemberPresence.Offline)
                    {
                        // Any presence other than Offline counts as connected, so a username can
                        // hold only one live session per project.
                        _strDisconnectReason = "Username is already connected to this project";
                        return false;                        
                    }
                    
                    // Only pending requests and blacklisted members are refused; every other role
                    // is bound to the client as is.
                    switch (member.Role)
                    {
                        case ProjectMember.MemberRole.RequestPendingApproval:
                            _strDisconnectReason = "Your membership request is pending approval";
                            return false;
                            
                        case ProjectMember.MemberRole.Blacklisted:
                            _strDisconnectReason = "You have been blacklisted from this project";
                            return false;
                            
                        default:
                            // The member was previously registered
                            clientMgr.Member = member;
                            break;
                    }
                }
                else
                {
                    // This is a new (for this project) account
                    switch (Project.MembershipPolicy)
                    {
                        case Project.ProjectMembershipPolicy.Open:
                            try
                            {
                                // New members under the Open policy get the project's configured
                                // default role. If adding fails, the error is logged and the
                                // connection is refused rather than left without a member.
                                clientMgr.Member = AddProjectMember(clientMgr.Username, clientMgr.AccountType, Project.DefaultMemberRole);
                            }
                            catch (ProjectManagerException e)
                            {
                                Console.WriteLine(e.Message);
                                _strDisconnectReason = "An error occured when trying to add a new member";
                                return false;
                            }
                            break;

                        case Project.ProjectMembershipPolicy.MembershipRequest:
                            // No member is created here; the client is only told that a membership
                            // request is needed.
                            NetOutgoingMessage requestNotificationMsg = Server.CreateMessage();
                            requestNotificationMsg.Write((byte) ServerMessageType.ProjectRequiresMembershipRequest);
                            _connection.SendMessage(requestNotificationMsg, NetDeliveryMethod.ReliableOrdered, 0);
                            // Returning true keeps the connection open so that the client can
                            // answer the notice sent above.
                            return true;

                        case Project.ProjectMembershipPolicy.Closed:
                            _strDisconnectReason = "This project is closed";
                            return false;

                        default:
                            // Any policy value not handled above is treated as unsupported and
                            // raised to the caller.
                            throw new NotSupportedException();
                    }
                }
            }
            else // Add the admin first
            {
                // Let the owner add new members
                clientMgr.Member = AddProjectMember(clientMgr.Username, clientMgr.AccountType, ProjectMember.MemberRole.Administrator);
            }
            
            // Register detached client manager
            clientMgr.ActiveProjectManager = this;
            
            // client manager must be registered before this call so disconnect message can be sent if needed
            if (clientMgr.Member.AccountType != clientMgr.AccountType)
            {
                // Keeps the stored account type in step with the one the client logged in with
                // this time.
                SetProjectMemberAccountType(clientMgr.Member, clientMgr.AccountType);
            }
            
            // Presence is set to Online before the connection is counted, so the member list sent
            // below already shows this member as connected.
            SetProjectMemberPresence(clientMgr.Member, ProjectMember.MemberPresence.Online);
            
            // From here on the connection receives every broadcast sent to mlConnections.
            mlConnections.Add(_connection);
            
            // Indexing by member id lets other code find this client's manager from a member id.
            if (clientMgr.Member != null)
                maClientsByMemberId[clientMgr.Member.Id] = clientMgr;
            mlClients.Add(clientMgr);
            // Matched by the decrement in OnClientDisconnected.
            Project.OnlineMembers++;
            
            {
                // The 64-byte size is only an initial buffer capacity; the message grows if the
                // metadata is larger.
                NetOutgoingMessage hiMsg = Server.CreateMessage(64);
                hiMsg.Write((byte) ServerMessageType.ProjectMetadata);
                Project.SerializeMetadata(hiMsg);
                Server.SendMessage(hiMsg, _connection, NetDeliveryMethod.ReliableOrdered);
            }
            
            {
                // The whiteboard is serialized through a BinaryWriter into a memory buffer, and
                // the resulting bytes are copied into the network message.
                NetOutgoingMessage whiteboardMsg = Server.CreateMessage(1024);
                whiteboardMsg.Write((byte) ServerMessageType.ProjectWhiteboard);
                using (MemoryStream entryStream = new MemoryStream(1024))
                {
                    using (BinaryWriter writer = new BinaryWriter(entryStream))
                    {
                        mWhiteboard.Serialize(writer);
                        whiteboardMsg.Write(entryStream.ToArray());
                    }
                }
                Server.SendMessage(whiteboardMsg, _connection, NetDeliveryMethod.ReliableOrdered);
            }

            // Update roster
            SendMemberList(clientMgr);
            // The roster is sent before the entry tree, so the client knows the members before it
            // receives any entries.
            SendProjectEntryList(_connection);

            
            // Tell the client about other asset channels
            NetOutgoingMessage subscriptionMsg;
            // For each asset room that currently has subscribers, the new client receives a
            // snapshot of who is in it. maAssetChannels holds no empty lists, because they are
            // removed on unsubscribe.
            foreach (KeyValuePair<ushort, List<NetConnection>> channel in maAssetChannels)
            {
                // The capacity estimate is 6 header bytes plus 66 per subscriber; it only sizes
                // the initial buffer.
                subscriptionMsg = Server.CreateMessage(6 + channel.Value.Count * 66);
                subscriptionMsg.Write((byte) ServerMessageType.RoomSubscriberList);
                subscriptionMsg.Write((byte) MessageRoomType.Asset);
                subscriptionMsg.Write(channel.Key);
                subscriptionMsg.Write((ushort)channel.Value.Count);
                foreach (NetConnection subscriber in channel.Value)
                {
                    // Each subscriber record is the member id followed by a zero vector, an
                    // identity rotation packed with 8 bits, and two zero ints.
                    subscriptionMsg.Write(((ClientManager) subscriber.Tag).Member.Id);
                    subscriptionMsg.Write(MonoHelpers.Vector3Zero);
                    subscriptionMsg.WriteRotation(MonoHelpers.QuaternionIdentity, 8);
                    subscriptionMsg.Write((int) 0);
                    subscriptionMsg.Write((int) 0);
                }

                // Delivery is reliable and ordered on channel 0, like the other sends here, so the
                // client handles these packs in the order they were written.
                _connection.SendMessage(subscriptionMsg, NetDeliveryMethod.ReliableOrdered, 0);
            }
            
            {
                // Tell the client about the control set
                NetOutgoingMessage gameControlSetMsg = Server.CreateMessage(3 + Project.GameControls.Count * 40);
                // The count is written as a ushort, so the wire format allows at most 65535
                // controls.
                gameControlSetMsg.Write((byte) ServerMessageType.GameControlsList);
                gameControlSetMsg.Write((ushort) Project.GameControls.Count);
                foreach (GameControl c in Project.GameControls)
                {
                    c.Serialize(gameControlSetMsg);
                }
                _connection.SendMessage(gameControlSetMsg, NetDeliveryMethod.ReliableOrdered, 0);

                // Runs last, after the member is bound, because it reads the member's
                // moderator-chat permission to decide whether this connection joins the moderator
                // broadcast list.
                UpdateClientSubscriptions(clientMgr);
            }

            return true;
        }

        /// <summary>
        /// Sends the whole roster in packs of up to 100 members. The header of each pack announces
        /// its count, worked out from the members still unsent, so for 250 members the packs hold
        /// 100, 100 and 50. With no members, only the completion message is sent.
        /// </summary>
        void SendMemberList(ClientManager _clientMgr)
        {
            int iMemberListMsgs = 0;
            int iMembersInMessage = 0;
            int iMembersForMessage = 0;
            NetOutgoingMessage rosterMsg = null;
            int iMembersSerializedIn = 0;
            
            foreach (ProjectMember member in Project.MembersById.Values)
            {
                if (rosterMsg == null)
                {
                    // A pack is started lazily when the first member for it arrives; the count
                    // written next must match the number of members serialized into it.
                    iMembersForMessage = Math.Min(100, Project.MembersById.Count - iMembersSerializedIn);
                    rosterMsg = Server.CreateMessage(3 + 32 * iMembersForMessage);
                    rosterMsg.Write((byte) ServerMessageType.MemberListPack);
                    rosterMsg.Write((ushort)iMembersForMessage);
                }

                member.Serialize(rosterMsg, true);
                iMembersSerializedIn++;
                iMembersInMessage++;

                // The pack goes out exactly when it holds the announced count, and the null reset
                // makes the next member start a new pack.
                if (iMembersInMessage == iMembersForMessage)
                {
                    _clientMgr.Connection.SendMessage(rosterMsg, NetDeliveryMethod.ReliableOrdered, 0);
                    rosterMsg = null;
                    iMembersInMessage = 0;
                    iMemberListMsgs++;
                }
            }
            
            // This signals to the client that the member list can be loaded
            {
                // The completion message carries the receiving client's own member id after the
                // roster, so the client can pick itself out of the member list it just received.
                NetOutgoingMessage membersLoadedMsg = Server.CreateMessage(3);
                membersLoadedMsg.Write((byte) ServerMessageType.MemberListComplete);
                membersLoadedMsg.Write(_clientMgr.Member.Id);
                _clientMgr.Connection.SendMessage(membersLoadedMsg, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }
        
        /// <summary>
        /// Walks the entry tree breadth-first with a queue: all type roots first, then trashed
        /// asset entries, then each folder's children as that folder is dequeued. Entries are sent
        /// in packs of up to 100, ending with a completion message.
        /// </summary>
        void SendProjectEntryList(NetConnection _connection)
        {
            int iMsgCount = 0;
            int iEntriesInMessage = 0;
            int iEntriesForNextMessage = 0;
            NetOutgoingMessage entriesMsg = null;

            {
                // Seeding the queue with roots, and appending children only after their folder,
                // guarantees that every folder is serialized before its children.
                Queue<ProjectEntry> lProjectEntries = new Queue<ProjectEntry>();
                foreach (List<ProjectEntry> typeRootEntries in Project.RootEntriesByType.Values)
                {
                    typeRootEntries.ForEach(delegate (ProjectEntry _child) {
                        lProjectEntries.Enqueue(_child);
                    });
                }
                
                // Trashed assets are queued after the live roots, so they are sent even though
                // they hang under no root list.
                Project.TrashedAssetEntries.ForEach(delegate (ProjectAssetEntry _child) {
                    lProjectEntries.Enqueue(_child);
                });
                
                while (lProjectEntries.Count > 0)
                {
                    if (iEntriesInMessage == 0)
                    {
                        // The pack size comes from EntriesById.Count minus the entries already
                        // sent in full packs. For 230 entries this gives 100, 100, then 30. A pack
                        // goes out only when it reaches that count, so the traversal must visit as
                        // many entries as EntriesById holds.
                        iEntriesForNextMessage = Math.Min(100, Project.EntriesById.Count - iMsgCount * 100);
                        entriesMsg = Server.CreateMessage(3 + iEntriesForNextMessage * 128);
                        entriesMsg.Write((byte) ServerMessageType.ProjectEntryListPack);
                        entriesMsg.Write((ushort)iEntriesForNextMessage);
                    }

                    ProjectEntry entry = lProjectEntries.Dequeue();
                    entry.Serialize(entriesMsg, false);

                    // Only folders have children to queue; asset entries are leaves.
                    ProjectFolderEntry folder = entry as ProjectFolderEntry;
                    
                    if (folder != null)
                    {
                        List<ProjectEntry> children = folder.Children;
                        children.ForEach(delegate (ProjectEntry _child) {
                            lProjectEntries.Enqueue(_child);
                        });
                    }
                    
                    iEntriesInMessage++;

                    // As in SendMemberList, sending and resetting here is what splits the stream
                    // into separate packs.
                    if (iEntriesInMessage == iEntriesForNextMessage)
                    {
                        _connection.SendMessage(entriesMsg, NetDeliveryMethod.ReliableOrdered, 0);
                        entriesMsg = null;
                        iEntriesInMessage = 0;
                        iMsgCount++;
                    }
                }
            }

            {
                // This message tells the client that no more entry packs follow.
                NetOutgoingMessage entryListCompleteMsg = Server.CreateMessage(1);
                entryListCompleteMsg.Write((byte) ServerMessageType.ProjectEntryListComplete);
                _connection.SendMessage(entryListCompleteMsg, NetDeliveryMethod.ReliableOrdered, 0);
            }
        }

        /// <summary>
        /// Undoes the registration done in OnClientConnected. A connection that got only the
        /// membership-request notice has no member, so it skips the member-specific cleanup.
        /// </summary>
        public void OnClientDisconnected(NetConnection _connection)
        {
            ClientManager clientMgr = (ClientManager)_connection.Tag;

            mlConnections.Remove(_connection);
            mlModeratorConnections.Remove(_connection);
            mlClients.Remove(clientMgr);
            // This runs for every disconnect, including connections that never went through the
            // increment in OnClientConnected.
            Project.OnlineMembers--;            
            
            if (clientMgr.Member != null)
            {
                maClientsByMemberId.Remove(clientMgr.Member.Id);
                
                ClearClientSubscriptions(clientMgr);
                
                SetProjectMemberPresence(clientMgr.Member, ProjectMember.MemberPresence.Offline);
            
                // Under the Open policy a Spectator member is dropped when it leaves, so the next
                // connection with that name is handled as a new account again.
                if (Project.MembershipPolicy == Project.ProjectMembershipPolicy.Open
                &&  clientMgr.Member.Role == ProjectMember.MemberRole.Spectator)
                {
                    RemoveProjectMember(clientMgr.Member.Id);
                }
            }
        }

        /// <summary>
        /// Disconnects every client, saves the project and releases the project file. After this,
        /// ProjectFile is null.
        /// </summary>
        public void Close()
        {
            // The loop iterates over a copy because OnClientDisconnected removes each connection
            // from mlConnections, and changing a List while enumerating it throws.
            foreach (NetConnection conn in new List<NetConnection>(mlConnections))
            {
                conn.Disconnect("Project has been removed");
                OnClientDisconnected(conn);
            }

            // The save runs after all clients are detached, so their presence changes are part of
            // what is written.
            Save();

            ProjectFile.Dispose();
            ProjectFile = null;
        }

        /// <summary>
        /// Joins a client to a moderator or asset room and announces the join. Invalid requests
        /// throw ProjectManagerException before any message is sent or any state changes.
        /// </summary>
        void SubscribeClientToRoom(ClientManager _client, MessageRoomType _room, ushort _uiChannelId)
        {
            // The message is built up front, but it is sent only on the successful paths below.
            NetOutgoingMessage subscribeMsg = Server.CreateMessage();
            subscribeMsg.Write((byte) ServerMessageType.RoomAddSubscriber);
            subscribeMsg.Write((byte) _room);
            subscribeMsg.Write(_uiChannelId);
            subscribeMsg.Write(_client.Member.Id);

            // A room type not listed here matches no case and is silently ignored.
            switch (_room)
            {
                case MessageRoomType.Global:
                    throw new ProjectManagerException("Cannot subscribe to global room");

                case MessageRoomType.Moderator:
                    if (!_client.Member.CanAccessModeratorChat)
                    {
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to subscribe to moderator room", _client.Member.Username));
                    }

                    // A second subscription from the same connection is refused, so a connection
                    // appears at most once in the room.
                    if (mlModeratorRoomSubscribers.Contains(_client.Connection))
                    {
                        throw new ProjectManagerException("Trying to subscribe twice to moderator room");
                    }

                    // The join is announced to every connection with moderator access, not only to
                    // current room members, and it is sent before the client is added to the list.
                    Server.SendMessage(subscribeMsg, mlModeratorConnections, NetDeliveryMethod.ReliableOrdered, 0);
                    mlModeratorRoomSubscribers.Add(_client.Connection);
                    break;

                case MessageRoomType.Asset:
                    try
                    {
                        // The asset must exist, be an asset entry and not be trashed. The original
                        // exception is replaced with a message that names the channel.
                        GetUpdatableAssetEntry(_uiChannelId);
                    }
                    catch (ProjectManagerException)
                    {
                        throw new ProjectManagerException(string.Format("Cannot subscribe to asset {0}, it's not updatable or doesn't exist", _uiChannelId));
                    }

                    List<NetConnection> subscribers;
                    // An asset room's subscriber list is created on first subscription; an
                    // existing list is checked for a duplicate of this connection.
                    if (!maAssetChannels.TryGetValue(_uiChannelId, out subscribers))
                    {
                        subscribers = new List<NetConnection>();
                        maAssetChannels[_uiChannelId] = subscribers;
                    }
                    else if (subscribers.Contains(_client.Connection))
                    {
                        throw new ProjectManagerException(string.Format("Trying to subscribe twice to asset {0}", _uiChannelId));
                    }

                    // Asset room joins are broadcast to every project connection, including the
                    // one that just subscribed.
                    Server.SendMessage(subscribeMsg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
                    subscribers.Add(_client.Connection);
                    break;
            }
        }

        /// <summary>
        /// Reverses SubscribeClientToRoom with the same checks. Failures throw
        /// ProjectManagerException before the leave is broadcast.
        /// </summary>
        void UnsubscribeClientFromRoom(ClientManager _client, MessageRoomType _room, ushort _uiChannelId)
        {
            NetOutgoingMessage unsubscribeMsg = Server.CreateMessage();
            unsubscribeMsg.Write((byte) ServerMessageType.RoomRemoveSubscriber);
            unsubscribeMsg.Write((byte) _room);
            unsubscribeMsg.Write(_uiChannelId);
            unsubscribeMsg.Write(_client.Member.Id);

            switch (_room)
            {
                case MessageRoomType.Global:
                    throw new ProjectManagerException("Cannot unsubscribe from global room");

                case MessageRoomType.Moderator:
                    if (!_client.Member.CanAccessModeratorChat)
                    {
                        throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to unsubscribe from moderator room", _client.Member.Username));
                    }

                    // Remove returns false when the connection was not in the list, so the
                    // membership check and the removal happen in a single call.
                    if (!mlModeratorRoomSubscribers.Remove(_client.Connection))
                    {
                        throw new ProjectManagerException("Trying to unsubscribe from moderator room while not subscribed");
                    }

                    Server.SendMessage(unsubscribeMsg, mlModeratorConnections, NetDeliveryMethod.ReliableOrdered, 0);
                    break;

                case MessageRoomType.Asset:
                    try
                    {
                        GetUpdatableAssetEntry(_uiChannelId);
                    }
                    catch (ProjectManagerException)
                    {
                        throw new ProjectManagerException(string.Format("Cannot unsubscribe from asset {0}, it's not updatable or doesn't exist", _uiChannelId));
                    }

                    List<NetConnection> subscribers;
                    // Short-circuit evaluation means Remove runs only when the channel exists; a
                    // missing channel and a missing subscriber raise the same error.
                    if (!maAssetChannels.TryGetValue(_uiChannelId, out subscribers) || !subscribers.Remove(_client.Connection))
                    {
                        throw new ProjectManagerException(string.Format("Trying to unsubscribe from asset {0} while not subscribed", _uiChannelId));
                    }

                    // Empty rooms are dropped so that maAssetChannels holds only rooms with
                    // subscribers, which is what OnClientConnected reports to new clients.
                    if (subscribers.Count == 0)
                    {
                        maAssetChannels.Remove(_uiChannelId);
                    }

                    Server.SendMessage(unsubscribeMsg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
                    break;
            }
        }

        /// <summary>
        /// Removes a leaving client from the moderator room and from every asset room, announcing
        /// each removal. Unlike UnsubscribeClientFromRoom it never throws when the client is not
        /// subscribed.
        /// </summary>
        void ClearClientSubscriptions(ClientManager _clientMgr)
        {
            // The moderator room uses ushort.MaxValue as its channel id. The notice is sent only
            // if the client was really in the room and some moderator connection remains to
            // receive it.
            if (mlModeratorRoomSubscribers.Remove(_clientMgr.Connection) && mlModeratorConnections.Count > 0)
            {
                NetOutgoingMessage moderatorUnsubscribeMsg = Server.CreateMessage(6);
                moderatorUnsubscribeMsg.Write((byte) ServerMessageType.RoomRemoveSubscriber);
                moderatorUnsubscribeMsg.Write((byte) MessageRoomType.Moderator);
                moderatorUnsubscribeMsg.Write(ushort.MaxValue);
                moderatorUnsubscribeMsg.Write(_clientMgr.Member.Id);
                Server.SendMessage(moderatorUnsubscribeMsg, mlModeratorConnections, NetDeliveryMethod.ReliableOrdered, 0);
            }

            // Channels left without subscribers are removed after the loop
            List<ushort> lEmptyChannels = new List<ushort>();
            // Each asset room the client was in gets its own removal notice, sent to all remaining
            // connections.
            foreach (KeyValuePair<ushort, List<NetConnection>> channel in maAssetChannels)
            {
                if (channel.Value.Remove(_clientMgr.Connection))
                {
                    if (mlConnections.Count > 0)
                    {
                        NetOutgoingMessage assetUnsubscribeMsg = Server.CreateMessage(5);
                        assetUnsubscribeMsg.Write((byte) ServerMessageType.RoomRemoveSubscriber);
                        assetUnsubscribeMsg.Write((byte) MessageRoomType.Asset);
                        assetUnsubscribeMsg.Write(channel.Key);
                        assetUnsubscribeMsg.Write(_clientMgr.Member.Id);
                        Server.SendMessage(assetUnsubscribeMsg, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
                    }

                    if (channel.Value.Count == 0)
                    {
                        lEmptyChannels.Add(channel.Key);
                    }
                }
            }

            // Empty rooms are deleted here, outside the enumeration, because removing keys from a
            // Dictionary while enumerating it throws InvalidOperationException.
            foreach (ushort uiChannelId in lEmptyChannels)
            {
                maAssetChannels.Remove(uiChannelId);
            }
        }

        /// <summary>
        /// Brings the client's moderator state in line with its member's CanAccessModeratorChat
        /// permission. Calling it again with an unchanged permission does nothing.
        /// </summary>
        void UpdateClientSubscriptions(ClientManager _clientMgr)
        {
            if (_clientMgr.Member.CanAccessModeratorChat)
            {
                // On first entry into the moderator broadcast list, the client receives the
                // moderator room's subscriber list, in the same record layout as the asset room
                // lists.
                if (!mlModeratorConnections.Contains(_clientMgr.Connection))
                {
                    mlModeratorConnections.Add(_clientMgr.Connection);

                    // Tell the new moderator who is in the moderator room
                    NetOutgoingMessage subscriptionMsg = Server.CreateMessage(6 + mlModeratorRoomSubscribers.Count * 66);
                    subscriptionMsg.Write((byte) ServerMessageType.RoomSubscriberList);
                    subscriptionMsg.Write((byte) MessageRoomType.Moderator);
                    subscriptionMsg.Write(ushort.MaxValue);
                    subscriptionMsg.Write((ushort)mlModeratorRoomSubscribers.Count);
                    foreach (NetConnection subscriber in mlModeratorRoomSubscribers)
                    {
                        subscriptionMsg.Write(((ClientManager) subscriber.Tag).Member.Id);
                        subscriptionMsg.Write(MonoHelpers.Vector3Zero);
                        subscriptionMsg.WriteRotation(MonoHelpers.QuaternionIdentity, 8);
                        subscriptionMsg.Write((int) 0);
                        subscriptionMsg.Write((int) 0);
                    }
                    Server.SendMessage(subscriptionMsg, _clientMgr.Connection, NetDeliveryMethod.ReliableOrdered);
                }
            }
            else
            {
                // When access has been lost, the client stops receiving moderator broadcasts and,
                // if it was in the room, is removed from it. Its departure is announced to the
                // remaining moderators.
                mlModeratorConnections.Remove(_clientMgr.Connection);

                if (mlModeratorRoomSubscribers.Remove(_clientMgr.Connection) && mlModeratorConnections.Count > 0)
                {
                    NetOutgoingMessage unsubscribeMsg = Server.CreateMessage();
                    unsubscribeMsg.Write((byte) ServerMessageType.RoomRemoveSubscriber);
                    unsubscribeMsg.Write((byte) MessageRoomType.Moderator);
                    unsubscribeMsg.Write(ushort.MaxValue);
                    unsubscribeMsg.Write(_clientMgr.Member.Id);
                    Server.SendMessage(unsubscribeMsg, mlModeratorConnections, NetDeliveryMethod.ReliableOrdered, 0);
                }
            }
        }

        /// <summary>
        /// Deletes trashed assets one by one, starting from the end of the list. The loop
        /// terminates only if DeleteProjectEntry takes each entry out of TrashedAssetEntries.
        /// </summary>
        void EmptyRecycleBin()
        {
            while (Project.TrashedAssetEntries.Count > 0)
            {
                // Taking the last element means each removal comes from the end of the list.
                ProjectAssetEntry entry = Project.TrashedAssetEntries[Project.TrashedAssetEntries.Count - 1];
                DeleteProjectEntry(entry.Id);
            }
        }

        // Deletes asset directories that don't belong to any project entry, returns how many were deleted
        int PurgeDeletedAssetFiles()
        {
            // The paths below are relative ("Assets"), so they resolve against the process's
            // current directory; the setup call comes first, before any of them is used.
            SetupProjectDirectory();

            int iDeletedCount = 0;
            foreach (string strTypeDirectory in Directory.EnumerateDirectories("Assets").ToList())
            {
                // Only subdirectories whose name, after the "Assets\" prefix, is a known asset
                // type directory are scanned; any other folder is left alone.
                if (!Asset.AssetTypeDirectories.ContainsValue(strTypeDirectory.Substring("Assets\\".Length)))
                    continue;

                List<string> lAssetDirectories = Directory.EnumerateDirectories(strTypeDirectory).ToList();
                foreach (string strAssetDirectory in lAssetDirectories)
                {
                    // The last path segment is the entry id. For example, "12" parses to entry 12
                    // and is deleted if EntriesById has no key 12. Names that do not parse as a
                    // ushort, such as non-numeric names or values above 65535, are kept.
                    string[] astrParts = strAssetDirectory.Split(Path.DirectorySeparatorChar);
                    string strDirectoryName = astrParts[astrParts.Length - 1];

                    ushort uiEntryId;
                    if (ushort.TryParse(strDirectoryName, out uiEntryId) && !Project.EntriesById.ContainsKey(uiEntryId))
                    {
                        Console.WriteLine("{0} - Deleting \"{1}\", asset not in project", DateTime.Now, strAssetDirectory);
                        Directory.Delete(strAssetDirectory, true);
                        iDeletedCount++;
                    }
                }
            }

            return iDeletedCount;
        }

        /// <summary>
        /// Works because a power of two has exactly one set bit. For 8, 8 &amp; 7 is 0, so the
        /// result is true; for 6, 6 &amp; 5 is 4, so it is false.
        /// </summary>
        bool IsPowerOfTwo(ulong _x)
        {
            // Zero is excluded explicitly: 0 - 1 wraps to ulong.MaxValue, and 0 & MaxValue is 0,
            // so zero would otherwise pass.
            return _x != 0 && (_x & (_x - 1)) == 0;
        }

        /// <summary>
        /// Accepts names of 1 to 50 characters that contain no carriage return or line feed. A null
        /// name throws NullReferenceException when Length is read.
        /// </summary>
        void EnsureValidProjectEntryName(string _strName)
        {
            if (_strName.Length == 0 || _strName.Length > 50 || _strName.Contains("\r") || _strName.Contains("\n"))
            {
                throw new ProjectManagerException(string.Format("\"{0}\" is not a valid entry name", _strName));
            }
        }

        /// <summary>
        /// The upper bound comes from Asset.MaxNodeNameLength. An empty name is rejected, but the
        /// content of the name is not checked.
        /// </summary>
        void EnsureValidAssetNodeName(string _strNodeName)
        {
            if (_strNodeName.Length == 0 || _strNodeName.Length > Asset.MaxNodeNameLength)
            {
                throw new ProjectManagerException(string.Format("\"{0}\" is not a valid node name", _strNodeName));
            }
        }

        /// <summary>
        /// Returns the asset entry for an id, or throws if the id is unknown, names a non-asset
        /// entry, or names a trashed asset while _bIgnoreTrashed is false. The subscribe and
        /// unsubscribe methods use it to validate asset rooms.
        /// </summary>
        ProjectAssetEntry GetUpdatableAssetEntry(ushort _uiEntryId, bool _bIgnoreTrashed = false)
        {
            ProjectEntry entry;
            if (!Project.EntriesById.TryGetValue(_uiEntryId, out entry) || !(entry is ProjectAssetEntry))
            {
                throw new ProjectManagerException(string.Format("Not an asset entry: {0}", _uiEntryId));
            }

            ProjectAssetEntry assetEntry = entry as ProjectAssetEntry;
            // Passing true for _bIgnoreTrashed lets callers reach assets that are in the recycle
            // bin.
            if (assetEntry.IsTrashed && !_bIgnoreTrashed)
            {
                throw new ProjectManagerException(string.Format("Asset entry {0} has been trashed", _uiEntryId));
            }

            return assetEntry;
        }

        /// <summary>
        /// Like GetUpdatableAssetEntry, but it accepts any entry type. The trashed check applies
        /// only to asset entries, so folders are never refused by it.
        /// </summary>
        ProjectEntry GetUpdatableEntry(ushort _uiEntryId, bool _bIgnoreTrashed = false)
        {
            ProjectEntry entry;
            if (!Project.EntriesById.TryGetValue(_uiEntryId, out entry))
            {
                throw new ProjectManagerException(string.Format("No such entry: {0}", _uiEntryId));
            }

            // A failed as-cast yields null, which is why non-asset entries skip the trashed test.
            ProjectAssetEntry assetEntry = entry as ProjectAssetEntry;
            if (assetEntry != null && assetEntry.IsTrashed && !_bIgnoreTrashed)
            {
                throw new ProjectManagerException(string.Format("Asset entry {0} has been trashed, not updatable", _uiEntryId));
            }

            return entry;
        }

        /// <summary>
        /// Only two rules are checked here: the name must contain no space and must not exceed
        /// GameControl.MaxNameLength characters.
        /// </summary>
        void EnsureValidGameControlName(string _strName)
        {
            // The Contains(' ') check covers only the space character, so other whitespace such as
            // tabs passes.
            if (_strName.Contains(' ') || _strName.Length > GameControl.MaxNameLength)
            {
                throw new ProjectManagerException(string.Format("\"{0}\" is not a valid game control name", _strName));
            }
        }
    }
}
