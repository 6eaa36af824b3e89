/*
 * Runs a server and talks to it through test clients the way the editor does. Each test calls
 * OpenProject first, which starts the server, logs alice in, creates an Open project and opens it,
 * and stores the project's guid and alice for the other helpers. A test sends a client message,
 * waits with Expect for the server's matching message, then checks the server's project. Many
 * tests call Restart before checking, so the check reads what was saved and loaded back.
 * CreateEntry and OpenAsset create assets by ticket, Subscribe joins an asset's room, and
 * Transform builds the edit lists that the text messages carry.
 */
using System;
using System.IO;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using CraftStudioMasterCommon;
using CraftStudioServer;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Xunit;
using static CraftStudioCommon.Network;
using Font = CraftStudioCommon.ProjectData.Font;

namespace CraftStudio.Tests
{
    // Each project message a client sends once it has a project open, through ProcessClientMessage and its handlers
    public class EditingTests : ServerTestBase
    {
        /// <summary>
        /// Set from the creation ticket in OpenProject; Project and AssetOf look the project up by
        /// it.
        /// </summary>
        Guid mProjectGuid;
        TestClient mAlice;
        /// <summary>
        /// Incremented before each use, so the first CreateEntry ticket is 101; the tickets written
        /// as literals in the tests stay below 100.
        /// </summary>
        ushort muiTicket = 100;

        /// <summary>
        /// Looked up on every use, so after Restart it returns the project the new server loaded,
        /// not the old object.
        /// </summary>
        Project Project { get { return Server.ProjectManagers[mProjectGuid].Project; } }

        T AssetOf<T>(ushort _uiId) where T : class
        {
            T asset;
            // Fails the test if the project manager has no asset of that type under the id.
            Assert.True(Server.ProjectManagers[mProjectGuid].TryGetAsset(_uiId, out asset));
            return asset;
        }

        // alice, administrator of a new Open project, has it open
        TestClient OpenProject(UserAccountType _accountType = UserAccountType.Free)
        {
            // A fresh server for each test; Restart later stops it and starts it again.
            StartServer();
            mAlice = LoggedIn("alice", _accountType);
            // Ticket 1 creates a game project named Editing with an Open membership policy; in the
            // tests bob then joins with Join alone.
            mAlice.Send(ClientMessageType.CreateProject, (ushort)1, (byte)ProjectType.Game, "Editing", "", (byte)Project.ProjectMembershipPolicy.Open, (byte)ProjectMember.MemberRole.Member, "");
            NetIncomingMessage ticket = mAlice.Expect(ServerMessageType.ProjectCreatedTicket);
            ticket.ReadUInt16();
            // The creation ticket is the ushort ticket followed by the 16 bytes of the project
            // guid.
            mProjectGuid = new Guid(ticket.ReadBytes(16));
            return Join(mAlice);
        }

        TestClient Join(TestClient _client)
        {
            _client.Send(ClientMessageType.OpenProject, mProjectGuid);
            // The tests take GameControlsList as the sign that the project is open for this
            // client.
            _client.Expect(ServerMessageType.GameControlsList);
            return _client;
        }

        ushort CreateEntry(string _strName, ProjectEntryType _type, bool _bIsFolder = false, ushort _uiParentId = ushort.MaxValue, params object[] _data)
        {
            // CreateProjectEntry fields in order: ticket, parent id (ushort.MaxValue for the
            // root), name, type and folder flag, then any type-specific data, such as the tile
            // size 16 for a TileSet, a bool for a Script or ushort.MaxValue for a Map.
            object[] values = new object[] { ++muiTicket, _uiParentId, _strName, (byte)_type, _bIsFolder };
            mAlice.Send(ClientMessageType.CreateProjectEntry, Concat(values, _data));
            NetIncomingMessage msg = mAlice.Expect(ServerMessageType.ProjectEntryTicket);
            // The server echoes the ticket, so the reply can be matched to this request; the next
            // ushort is the new entry's id.
            Assert.Equal(muiTicket, msg.ReadUInt16());
            return msg.ReadUInt16();
        }

        // Creates an asset and subscribes to its room, as an editor does when it opens the asset
        ushort OpenAsset(TestClient _client, string _strName, ProjectEntryType _type, params object[] _data)
        {
            ushort uiId = CreateEntry(_strName, _type, false, ushort.MaxValue, _data);
            Subscribe(_client, uiId);
            return uiId;
        }

        void Subscribe(TestClient _client, ushort _uiAssetId)
        {
            _client.Send(ClientMessageType.SubscribeToRoom, (byte)MessageRoomType.Asset, _uiAssetId);
            ushort uiMemberId = Project.MembersByName[_client.Username].Id;
            NetIncomingMessage msg;
            do
            {
                msg = _client.Expect(ServerMessageType.RoomAddSubscriber);
                // RoomAddSubscriber messages can name other members, so each one is read past 3
                // bytes (the size of the room type byte and the ushort room id sent in the
                // request) to the member id, until one names this client.
                msg.ReadBytes(3);
            }
            while (msg.ReadUInt16() != uiMemberId);
        }

        static object[] Concat(object[] _a, object[] _b)
        {
            object[] all = new object[_a.Length + _b.Length];
            _a.CopyTo(all, 0);
            _b.CopyTo(all, _a.Length);
            return all;
        }

        static object[] Transform(int _iParentStateIndex, ushort _uiSite, int _iPosition, string _strInserted)
        {
            // Two header values, then four per character. For example, Transform(0, 0, 3, "ab")
            // gives 0 and 2, then (byte)0, 3, (ushort)0, 'a' and (byte)0, 4, (ushort)0, 'b': the
            // positions are consecutive, so the characters land in order.
            object[] values = new object[2 + 4 * _strInserted.Length];
            // The text state this edit is based on.
            values[0] = _iParentStateIndex;
            values[1] = _strInserted.Length;
            for (int i = 0; i < _strInserted.Length; i++)
            {
                values[2 + 4 * i] = (byte)0;
                values[3 + 4 * i] = _iPosition + i;
                // The site tells two clients' inserts apart; alice's edits use 0 and bob's use his
                // member id.
                values[4 + 4 * i] = _uiSite;
                // Each character is sent as a ushort code unit.
                values[5 + 4 * i] = (ushort)_strInserted[i];
            }
            return values;
        }

        void Restart()
        {
            // On start the server reads its saved state again; the map streaming test then logs
            // alice in on a new client before talking to it.
            StopServer();
            StartServer();
        }

        [Fact]
        public void MetadataChangeIsBroadcast()
        {
            OpenProject();
            TestClient bob = Join(LoggedIn("bob"));
            mAlice.Send(ClientMessageType.SetProjectName, "Renamed");
            // bob, another member with the project open, receives the new name.
            Assert.Equal("Renamed", bob.Expect(ServerMessageType.SetProjectName).ReadString());
        }

        [Fact]
        public void MemberRoleChangeIsRefusedToASpectator()
        {
            OpenProject();
            TestClient bob = Join(LoggedIn("bob"));
            ushort uiBobId = Project.MembersByName["bob"].Id;
            // alice, who created the project, may set bob's role; bob is told with his id and the
            // new role.
            mAlice.Send(ClientMessageType.SetProjectMemberRole, uiBobId, (byte)ProjectMember.MemberRole.Spectator);
            NetIncomingMessage msg = bob.Expect(ServerMessageType.SetMemberRole);
            Assert.Equal(uiBobId, msg.ReadUInt16());
            Assert.Equal((byte)ProjectMember.MemberRole.Spectator, msg.ReadByte());

            bob.Send(ClientMessageType.SetProjectMemberRole, uiBobId, (byte)ProjectMember.MemberRole.Moderator);
            // As a spectator bob can't raise his own role: nothing is broadcast and the server's
            // role stays Spectator.
            bob.ExpectNone(ServerMessageType.SetMemberRole);
            Assert.Equal(ProjectMember.MemberRole.Spectator, Project.MembersByName["bob"].Role);
        }

        [Fact]
        public void GameControlIsAdded()
        {
            OpenProject();
            mAlice.Send(ClientMessageType.AddGameControl, "Jump", (byte)GameControl.ControlType.Button);
            NetIncomingMessage msg = mAlice.Expect(ServerMessageType.AddGameControl);
            // The new control is given id 3.
            Assert.Equal(3, msg.ReadUInt16());
            Assert.Equal("Jump", msg.ReadString());

            // A reorder is saved in the list's order
            mAlice.Send(ClientMessageType.ReorderGameControl, (ushort)3, (ushort)0);
            // Moving control 3 to index 0 puts Jump first in the reloaded GameControls.
            mAlice.Expect(ServerMessageType.ReorderGameControl);
            Restart();
            Assert.Equal("Jump", Project.GameControls[0].Name);
        }

        [Fact]
        public void ChatReachesTheRoomAndCursesChangeIt()
        {
            OpenProject();
            TestClient bob = Join(LoggedIn("bob"));
            // The global room, with id 0.
            bob.Send(ClientMessageType.RoomChatMessage, (byte)MessageRoomType.Global, (ushort)0, "hello there");
            NetIncomingMessage msg = mAlice.Expect(ServerMessageType.RoomChatMessage);
            // Skips the 3 bytes of room type and room id, then reads the sender and the text.
            msg.ReadBytes(3);
            Assert.Equal(new[] { "bob", "hello there" }, new[] { msg.ReadString(), msg.ReadString() });

            mAlice.Send(ClientMessageType.RoomChatMessage, (byte)MessageRoomType.Global, (ushort)0, "/curse bob Conciseness");
            msg = mAlice.Expect(ServerMessageType.RoomChatMessage);
            msg.ReadBytes(3);
            msg.ReadString();
            Assert.Equal("bob has been cursed with Conciseness by alice.", msg.ReadString());
            bob.Send(ClientMessageType.RoomChatMessage, (byte)MessageRoomType.Global, (ushort)0, "hello there");
            msg = mAlice.Expect(ServerMessageType.RoomChatMessage);
            msg.ReadBytes(3);
            msg.ReadString();
            // With Conciseness on bob, the server turns his "hello there" into "hello." before
            // passing it on.
            Assert.Equal("hello.", msg.ReadString());
        }

        [Fact]
        public void ProjectEntriesAreCreatedEditedTrashedAndDeleted()
        {
            OpenProject();
            ushort uiFolder = CreateEntry("Props", ProjectEntryType.Document, true);
            ushort uiNotes = CreateEntry("Notes", ProjectEntryType.Document);
            ushort uiSprite = CreateEntry("Hero", ProjectEntryType.Sprite);
            // Id 999 names no entry and no reply is awaited for it; the rename of Notes after it
            // is still answered.
            mAlice.Send(ClientMessageType.SetProjectEntryName, (ushort)999, "Ghost");
            mAlice.Send(ClientMessageType.SetProjectEntryName, uiNotes, "Story");
            mAlice.Expect(ServerMessageType.SetProjectEntryName);
            // Moves Story into the Props folder at index 0, the index at which the folder's
            // Children are read after Restart.
            mAlice.Send(ClientMessageType.SetProjectEntryParent, uiNotes, uiFolder, (ushort)0);
            mAlice.Expect(ServerMessageType.SetProjectEntryParent);
            mAlice.Send(ClientMessageType.SetProjectEntryLock, uiNotes, true);
            mAlice.Expect(ServerMessageType.SetProjectEntryLock);
            // Duplicate takes a ticket, as entry creation does; the reply gives the copy's id.
            mAlice.Send(ClientMessageType.DuplicateAsset, ++muiTicket, uiNotes, "Copy");
            NetIncomingMessage ticket = mAlice.Expect(ServerMessageType.ProjectEntryTicket);
            ticket.ReadUInt16();
            ushort uiCopy = ticket.ReadUInt16();
            mAlice.Send(ClientMessageType.TrashAsset, uiCopy);
            mAlice.Expect(ServerMessageType.TrashAsset);
            mAlice.Send(ClientMessageType.UntrashAsset, uiCopy);
            mAlice.Expect(ServerMessageType.UntrashAsset);
            mAlice.Send(ClientMessageType.TrashAsset, uiCopy);
            // The copy is trashed again before DeleteProjectEntry; after Restart it is gone from
            // EntriesById and the trash list is empty.
            mAlice.Send(ClientMessageType.DeleteProjectEntry, uiCopy);
            Assert.Equal(uiCopy, mAlice.Expect(ServerMessageType.DeleteProjectEntry).ReadUInt16());

            Restart();
            ProjectFolderEntry folder = (ProjectFolderEntry)Project.EntriesById[uiFolder];
            // Notes was renamed Story, then moved and locked, and all three changes were saved.
            Assert.Equal("Story", folder.Children[0].Name);
            Assert.True(folder.Children[0].IsLocked);
            Assert.False(Project.EntriesById.ContainsKey(uiCopy));
            Assert.Empty(Project.TrashedAssetEntries);
            // The sprite, created by type alone with no extra data, still loads.
            AssetOf<Sprite>(uiSprite);
        }

        [Fact]
        public void RevisionIsCreatedThenRestored()
        {
            OpenProject();
            ushort uiFont = OpenAsset(mAlice, "Title", ProjectEntryType.Font);
            // The revision is taken while the font still has its default size, 16 wide, as the
            // assert after the restore shows.
            mAlice.Send(ClientMessageType.CreateAssetRevision, uiFont, "Small");
            mAlice.Expect(ServerMessageType.CreateAssetRevision);
            mAlice.Send(ClientMessageType.SetFontBaseCharacterSize, uiFont, (ushort)32, (ushort)32);
            mAlice.Expect(ServerMessageType.SetFontBaseCharacterSize);

            // Revision index 0, the one named Small, brings the width back from 32 to 16.
            mAlice.Send(ClientMessageType.RestoreAssetRevision, uiFont, (ushort)0);
            mAlice.Expect(ServerMessageType.RestoreAssetRevision);
            Assert.Equal(16, AssetOf<Font>(uiFont).BaseCharacterWidth);
            Assert.Equal("Small", ((ProjectAssetEntry)Project.EntriesById[uiFont]).Revisions[0]);
        }

        [Fact]
        public void UploadedAssetIsDownloadedBack()
        {
            OpenProject();
            Sound sound = new Sound(0, true);
            sound.ReplaceRawData(new byte[3000]);
            // A seeded Random fills the 3000 bytes the same way on each run; the upload carries
            // the sound's full Serialize output.
            new Random(1).NextBytes(sound.RawData);
            MemoryStream stream = new MemoryStream();
            sound.Serialize(new BinaryWriter(stream));
            byte[] data = stream.ToArray();

            // Ticket 5 creates the empty entry at the root; the reply carries the ticket and the
            // new id.
            mAlice.Send(ClientMessageType.CreateAssetForUpload, (ushort)5, ushort.MaxValue, "Boom", (byte)ProjectEntryType.Sound);
            NetIncomingMessage msg = mAlice.Expect(ServerMessageType.AssetUploadStartedTicket);
            msg.ReadUInt16();
            ushort uiId = msg.ReadUInt16();
            // Ticket 6 starts the upload with the total byte count, and the two chunks split the
            // data at 1000; the server answers with ticket 6 and the id once all the bytes have
            // arrived.
            mAlice.Send(ClientMessageType.StartAssetUpload, (ushort)6, uiId, data.Length);
            mAlice.Send(ClientMessageType.AssetUploadChunk, uiId, data[..1000]);
            mAlice.Send(ClientMessageType.AssetUploadChunk, uiId, data[1000..]);
            msg = mAlice.Expect(ServerMessageType.ProjectEntryTicket);
            Assert.Equal(new[] { 6, uiId }, new[] { (int)msg.ReadUInt16(), msg.ReadUInt16() });

            mAlice.Send(ClientMessageType.DownloadAsset, (ushort)7, uiId, ushort.MaxValue);
            msg = mAlice.Expect(ServerMessageType.AssetDownloadStart);
            Assert.Equal(7, msg.ReadUInt16());
            MemoryStream received = new MemoryStream();
            // The first message holds ticket 7, the total length and the first bytes; each later
            // chunk starts with a ushort before its bytes, and the loop reads until the total is
            // reached.
            int iLength = msg.ReadInt32();
            received.Write(msg.ReadBytes(msg.LengthBytes - msg.PositionInBytes));
            while (received.Length < iLength)
            {
                msg = mAlice.Expect(ServerMessageType.AssetDownloadChunk);
                msg.ReadUInt16();
                received.Write(msg.ReadBytes(msg.LengthBytes - msg.PositionInBytes));
            }
            Assert.Equal(data, received.ToArray());
        }

        [Fact]
        public void WhiteboardAndDocumentEditsFromTwoClientsConverge()
        {
            OpenProject();
            TestClient bob = Join(LoggedIn("bob"));
            ushort uiBobId = Project.MembersByName["bob"].Id;
            mAlice.Send(ClientMessageType.MutateWhiteboard, Transform(0, 0, 3, "Hi "));
            // alice's whiteboard edit reaches bob, and the message he gets starts with the ushort
            // 0.
            Assert.Equal(0, bob.Expect(ServerMessageType.MutateWhiteboard).ReadUInt16());

            ushort uiDoc = OpenAsset(mAlice, "Notes", ProjectEntryType.Document);
            Subscribe(bob, uiDoc);
            // Both edit the first state; the server applies alice's first and rebases bob's over it
            mAlice.Send(ClientMessageType.MutateDocument, Concat(new object[] { uiDoc }, Transform(0, 0, 3, "ab")));
            bob.Expect(ServerMessageType.MutateDocument);
            // bob's site is his member id, which tells his insert apart from alice's site 0.
            bob.Send(ClientMessageType.MutateDocument, Concat(new object[] { uiDoc }, Transform(0, uiBobId, 3, "XY")));
            bob.Expect(ServerMessageType.MutateDocument);
            Assert.Equal("\0p\u0001abXY", AssetOf<Document>(uiDoc).Content);

            // bob's caret at the end of the state after alice's edit moves over his own insert
            bob.Send(ClientMessageType.UpdateAssetSubscriberCaret, uiDoc, 1, 5, 5, 0, 0);
            NetIncomingMessage caret = mAlice.Expect(ServerMessageType.UpdateAssetSubscriberCaret);
            caret.ReadBytes(4);
            // The caret position follows 4 skipped bytes: 5 in state 1 becomes 5 + 2 = 7 once
            // bob's XY is applied.
            Assert.Equal(7, caret.ReadInt32());

            Restart();
            // The merged text survives the restart.
            Assert.Equal("\0p\u0001abXY", AssetOf<Document>(uiDoc).Content);
        }

        [Fact]
        public void ScriptTextIsEditedByPremiumAccountsOnly()
        {
            // alice gets a paid account type here, while bob, logged in below, keeps the default
            // free type.
            OpenProject(UserAccountType.RPCraftStudio);
            // The bool is false here and true in the visual script test below.
            ushort uiScript = OpenAsset(mAlice, "Walk", ProjectEntryType.Script, false);
            mAlice.Send(ClientMessageType.MutateScript, Concat(new object[] { uiScript }, Transform(0, 0, 0, "--")));
            mAlice.Expect(ServerMessageType.MutateScript);
            // A new script's content starts with function Behavior:Awake(), and the insert at 0
            // goes before it.
            Assert.StartsWith("--function Behavior:Awake()", AssetOf<Script>(uiScript).Content);

            TestClient bob = Join(LoggedIn("bob"));
            Subscribe(bob, uiScript);
            // bob, on a free account, sends an edit based on state 1; the server neither applies
            // it nor broadcasts it.
            bob.Send(ClientMessageType.MutateScript, Concat(new object[] { uiScript }, Transform(1, Project.MembersByName["bob"].Id, 0, "!")));
            bob.ExpectNone(ServerMessageType.MutateScript);
            Assert.StartsWith("--", AssetOf<Script>(uiScript).Content);
        }

        [Fact]
        public void VisualScriptNodeIsCreatedAndAttached()
        {
            OpenProject(UserAccountType.RPCraftStudio);
            ushort uiScript = OpenAsset(mAlice, "Think", ProjectEntryType.Script, true);
            // Ticket 9 creates a Print node at editor position (10, 20), with uint.MaxValue as the
            // last field.
            mAlice.Send(ClientMessageType.CreateScriptNode, (ushort)9, uiScript, new Point(10, 20), "Print", uint.MaxValue);
            NetIncomingMessage msg = mAlice.Expect(ServerMessageType.ScriptNodeCreatedTicket);
            // Skips 4 bytes, then reads the new node's uint id.
            msg.ReadBytes(4);
            uint uiNode = msg.ReadUInt32();
            // Attaches the new node to node 0, which already exists in a new visual script; after
            // Restart, node 0's ChildNodeId is the new node.
            mAlice.Send(ClientMessageType.AttachScriptNode, uiScript, uiNode, 0u, (byte)1);
            mAlice.Expect(ServerMessageType.AttachScriptNode);

            Restart();
            Script script = AssetOf<Script>(uiScript);
            Assert.Equal(uiNode, script.NodesById[0].ChildNodeId);
            Assert.Equal(ScriptNodeType.Print, script.NodesById[uiNode].Data.NodeType);
        }

        [Fact]
        public void SceneNodeGetsAComponent()
        {
            OpenProject();
            ushort uiScene = OpenAsset(mAlice, "Level", ProjectEntryType.Scene);
            // Ticket 4 creates Hero at the scene root, at (1, 2, 3).
            mAlice.Send(ClientMessageType.CreateNode, (ushort)4, uiScene, ushort.MaxValue, "Hero", new Vector3(1, 2, 3));
            NetIncomingMessage msg = mAlice.Expect(ServerMessageType.NodeCreatedTicket);
            Assert.Equal(4, msg.ReadUInt16());
            msg.ReadUInt16();
            // The reply is the ticket, one more ushort, then the node id.
            ushort uiNode = msg.ReadUInt16();
            mAlice.Send(ClientMessageType.CreateGameObjectComponent, uiScene, uiNode, (byte)GameObjectComponentType.ModelRenderer);
            mAlice.Expect(ServerMessageType.AddGameObjectComponent);
            // The new ModelRenderer has component id 1; its SetModelId message sets model 42,
            // which the reloaded scene keeps.
            mAlice.Send(ClientMessageType.GameObjectComponentMessage, uiScene, uiNode, (ushort)1, (byte)ModelRenderer.MessageType.SetModelId, (ushort)42);
            mAlice.Expect(ServerMessageType.GameObjectComponentMessage);

            Restart();
            Component component;
            Assert.True(AssetOf<Scene>(uiScene).NodeTree.NodesById[uiNode].TryGetComponentById(1, out component));
            Assert.Equal(42, ((ModelRenderer)component).ModelId);
        }

        [Fact]
        public void ModelNodeIsCreatedAndMoved()
        {
            OpenProject();
            ushort uiModel = OpenAsset(mAlice, "Crate", ProjectEntryType.Model);
            mAlice.Send(ClientMessageType.CreateNode, (ushort)4, uiModel, ushort.MaxValue, "Lid", Vector3.Zero);
            NetIncomingMessage msg = mAlice.Expect(ServerMessageType.NodeCreatedTicket);
            msg.ReadBytes(4);
            // Skips the ticket and the next ushort, as the scene test reads them, to reach the
            // node id.
            ushort uiNode = msg.ReadUInt16();
            mAlice.Send(ClientMessageType.SetNodePosition, uiModel, uiNode, new Vector3(0, 8, 0));
            mAlice.Expect(ServerMessageType.SetNodePosition);

            Restart();
            // The position set by the message is the one saved and loaded back.
            Assert.Equal(new Vector3(0, 8, 0), AssetOf<Model>(uiModel).NodeTree.NodesById[uiNode].Position);
        }

        [Fact]
        public void SoundDataIsReplaced()
        {
            OpenProject();
            ushort uiSound = OpenAsset(mAlice, "Beep", ProjectEntryType.Sound);
            // The byte count 3 comes before the bytes.
            mAlice.Send(ClientMessageType.SetSoundRawData, uiSound, 3u, new byte[] { 1, 2, 3 });
            mAlice.Expect(ServerMessageType.SetSoundRawData);

            Restart();
            Assert.Equal(new byte[] { 1, 2, 3 }, AssetOf<Sound>(uiSound).RawData);
        }

        [Fact]
        public void FontCharacterSizeIsSet()
        {
            OpenProject();
            ushort uiFont = OpenAsset(mAlice, "Body", ProjectEntryType.Font);
            // Width 8 and height 12; the height is checked after the reload.
            mAlice.Send(ClientMessageType.SetFontBaseCharacterSize, uiFont, (ushort)8, (ushort)12);
            mAlice.Expect(ServerMessageType.SetFontBaseCharacterSize);

            Restart();
            Assert.Equal(12, AssetOf<Font>(uiFont).BaseCharacterHeight);
        }
        [Fact]
        public void ModelBlockIsResizedAndItsTextureIsPainted()
        {
            OpenProject();
            ushort uiModel = OpenAsset(mAlice, "Crate", ProjectEntryType.Model);
            // Box is the model's first node, so the size message below names it as node 0.
            mAlice.Send(ClientMessageType.CreateNode, (ushort)4, uiModel, ushort.MaxValue, "Box", Vector3.Zero);
            mAlice.Expect(ServerMessageType.NodeCreatedTicket);
            mAlice.Send(ClientMessageType.SetModelBlockSize, uiModel, (ushort)0, new IntVector3(8, 4, 2));
            NetIncomingMessage msg = mAlice.Expect(ServerMessageType.SetModelBlockSize);
            msg.ReadBytes(4);
            // After 4 bytes the reply carries the new size, starting with x = 8.
            Assert.Equal(8, msg.ReadInt32());
            // Read as x 2, y 3 and a 2 by 2 size, the rect covers x 2 to 3 and y 3 to 4, so (3, 4)
            // turns blue and (4, 4) stays white.
            mAlice.Send(ClientMessageType.SetTexelRect, uiModel, (ushort)2, (ushort)3, (ushort)2, (ushort)2, System.Drawing.Color.Blue.ToArgb());
            mAlice.Expect(ServerMessageType.SetTexelRect);

            Restart();
            Model model = AssetOf<Model>(uiModel);
            Assert.Equal(new IntVector3(8, 4, 2), model.NodeTree.NodesById[0].Size);
            // After resizing to (8, 4, 2), the second UV quad sits at (26, 16), where 26 = 16 + 8
            // + 2.
            Assert.Equal(new Point(16 + 8 + 2, 16), model.NodeTree.NodesById[0].UVQuadOffsets[1]);
            Assert.Equal(System.Drawing.Color.Blue.ToArgb(), model.Texture.Image.GetPixel(3, 4).ToArgb());
            Assert.Equal(System.Drawing.Color.White.ToArgb(), model.Texture.Image.GetPixel(4, 4).ToArgb());
        }

        [Fact]
        public void TextureSizeThatIsNotAPowerOfTwoIsRefused()
        {
            OpenProject();
            // A tile set created with tile size 16 has a texture 256 pixels wide.
            ushort uiTileSet = OpenAsset(mAlice, "Ground", ProjectEntryType.TileSet, (ushort)16);
            mAlice.Send(ClientMessageType.SetTextureSize, uiTileSet, (ushort)100, (ushort)128);
            // 100 is not a power of two, so nothing is broadcast and the width stays 256.
            mAlice.ExpectNone(ServerMessageType.SetTextureSize);
            Assert.Equal(256, AssetOf<TileSet>(uiTileSet).Texture.Image.Width);
        }

        [Fact]
        public void AnimationKeyFrameIsSetThenMoved()
        {
            OpenProject();
            ushort uiAnimation = OpenAsset(mAlice, "Walk", ProjectEntryType.ModelAnimation);
            mAlice.Send(ClientMessageType.SetModelAnimationNodeKeyFrame, uiAnimation, "Leg", (ushort)5, (byte)TransformMode.Position, new Vector3(0, 1, 0));
            mAlice.Expect(ServerMessageType.SetModelAnimationNodeKeyFrame);
            // Moves the position key frame from frame 5 to frame 12.
            mAlice.Send(ClientMessageType.MoveModelAnimationNodeKeyFrame, uiAnimation, "Leg", (byte)TransformMode.Position, (ushort)5, (ushort)12);
            mAlice.Expect(ServerMessageType.MoveModelAnimationNodeKeyFrame);

            Restart();
            ModelNodeAnimation leg = AssetOf<ModelAnimation>(uiAnimation).NodeAnimationByNodeNames["Leg"];
            Assert.False(leg.PositionKeyFrames.ContainsKey(5));
            Assert.Equal(new Vector3(0, 1, 0), leg.PositionKeyFrames[12].Delta);
        }

        [Fact]
        public void TileSetTileSizeAndBlockTypeShapeAreSet()
        {
            OpenProject();
            ushort uiTileSet = OpenAsset(mAlice, "Ground", ProjectEntryType.TileSet, (ushort)16);
            // Tile size 32 replaces the 16 given at creation.
            mAlice.Send(ClientMessageType.SetTileSetTileSize, uiTileSet, (ushort)32);
            mAlice.Expect(ServerMessageType.SetTileSetTileSize);
            mAlice.Send(ClientMessageType.SetBlockTypeShape, uiTileSet, (byte)1, (byte)BlockShape.Stairs);
            mAlice.Expect(ServerMessageType.SetBlockTypeShape);

            Restart();
            TileSet tileSet = AssetOf<TileSet>(uiTileSet);
            Assert.Equal(32, tileSet.TileSize);
            Assert.Equal(BlockShape.Stairs, tileSet.BlockTypes[1].Shape);
            // Setting the Stairs shape also lays out 10 UV quads for block type 1.
            Assert.Equal(10, tileSet.BlockTypes[1].UVQuadOffsets.Length);
        }

        [Fact]
        public void MapBlocksArePlacedAndStreamedInTheirChunk()
        {
            OpenProject();
            // Created by ticket only, without subscribing to its room.
            ushort uiTileSet = CreateEntry("Ground", ProjectEntryType.TileSet, false, ushort.MaxValue, (ushort)16);
            // The map's tile set id is sent as ushort.MaxValue at creation and is then set to the
            // new tile set below.
            ushort uiMap = OpenAsset(mAlice, "World", ProjectEntryType.Map, ushort.MaxValue);
            mAlice.Send(ClientMessageType.SetMapTileSetId, uiMap, uiTileSet);
            mAlice.Expect(ServerMessageType.SetMapTileSetId);
            // Two blocks, at x 40 and 41, both of id 7 and facing East.
            mAlice.Send(ClientMessageType.SetMapBlockCuboidAt, uiMap, new IntVector3(40, 2, 2), new IntVector3(41, 2, 2), (byte)7, (byte)BlockOrientation.East);
            mAlice.Expect(ServerMessageType.SetMapBlockCuboidAt);

            Restart();
            // After the restart alice logs in again on a new client and reopens the project.
            Join(mAlice = LoggedIn("alice"));
            // Ticket 3 asks for chunk (1, 0, 0), with (0, 0, 0) as the last vector.
            mAlice.Send(ClientMessageType.CreateMapStreamingChannel, (ushort)3, uiMap, ushort.MaxValue, new IntVector3(1, 0, 0), new IntVector3(0, 0, 0));
            NetIncomingMessage msg = mAlice.Expect(ServerMessageType.MapStreamingChannelData);
            Assert.Equal(3, msg.ReadUInt16());
            // The data first names the chunk; its compressed bytes follow after a uint length.
            Assert.Equal(new IntVector3(1, 0, 0), new IntVector3(msg.ReadInt32(), msg.ReadInt32(), msg.ReadInt32()));
            MapChunk chunk = new MapChunk(false);
            chunk.SetupFromCompressedData(msg.ReadBytes((int)msg.ReadUInt32()), MapChunks.CurrentChunkFormatVersion);
            // World block (40, 2, 2) is read at (9, 2, 2) inside chunk (1, 0, 0).
            Assert.Equal(7, chunk.GetBlockIDAt(new IntVector3(9, 2, 2)));
            Assert.Equal(uiTileSet, AssetOf<Map>(uiMap).TileSetId);
        }
    }
}
