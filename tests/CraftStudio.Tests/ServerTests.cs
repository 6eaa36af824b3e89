/*
 * Drives a real server over loopback through TestClient and checks its replies and its files under
 * RootPath. The CreateProject helper sends a creation request with ticket 7 and returns the new
 * project's GUID from the echoed ticket. The tests cover the protocol version check, login and
 * list visibility, administrator-only creation, templates, opening, closed-project membership,
 * deletion, saving on exit, rescanning and the unconnected manager stop message. Several tests
 * stop and restart the server to prove state was written to disk.
 */
using System;
using System.IO;
using CraftStudioCommon;
using CraftStudioServer;
using Ionic.Zip;
using Lidgren.Network;
using Xunit;
using static CraftStudioCommon.Network;

namespace CraftStudio.Tests
{
    // The server's own jobs, from a client over loopback: connection, login, project list, creation, opening, deletion, saving, manager messages
    public class ServerTests : ServerTestBase
    {
        /// <summary>
        /// Sends the policy and template through, with ticket 7. The reply must echo that ticket as
        /// a UInt16 followed by the project's 16-byte GUID, so a reply to another request fails the
        /// assertion.
        /// </summary>
        internal Guid CreateProject(TestClient _admin, string _strName, Project.ProjectMembershipPolicy _policy = Project.ProjectMembershipPolicy.Open, string _strTemplate = "")
        {
            _admin.Send(ClientMessageType.CreateProject, (ushort)7, (byte)ProjectType.Game, _strName, "A test", (byte)_policy, (byte)ProjectMember.MemberRole.Member, _strTemplate);
            NetIncomingMessage msg = _admin.Expect(ServerMessageType.ProjectCreatedTicket);
            Assert.Equal(7, msg.ReadUInt16());
            return new Guid(msg.ReadBytes(16));
        }

        [Fact]
        public void WrongProtocolVersionIsDenied()
        {
            StartServer();
            NetConnectionStatus status;
            // Connects claiming version 61 while the server expects 62, so the server refuses and
            // sends a reason.
            NetIncomingMessage msg = new TestClient(Server).Connect(out status, 61);
            // Skips the first byte of the status message, the 8 bits before the reason string.
            msg.Position = 8;
            Assert.Equal(NetConnectionStatus.Disconnected, status);
            Assert.Equal("Mismatched protocol version (got 61, expected 62). Client must be updated", msg.ReadString());
        }

        [Fact]
        public void LoginThenProjectListHidesClosedProjectsFromNonMembers()
        {
            StartServer();
            TestClient alice = new TestClient(Server);
            Assert.True(alice.Login("alice"));
            CreateProject(alice, "Open one");
            CreateProject(alice, "Closed one", Project.ProjectMembershipPolicy.Closed);

            TestClient bob = new TestClient(Server);
            // Login returns false for bob and true for alice above, so bob is the
            // non-administrator in this test.
            Assert.False(bob.Login("bob"));
            bob.Send(ClientMessageType.QueryProjectList);
            NetIncomingMessage list = bob.Expect(ServerMessageType.ProjectList);
            Assert.Equal(1, list.ReadByte());
            // Seventeen bytes come before the project name in each list item.
            list.ReadBytes(17);
            Assert.Equal("Open one", list.ReadString());

            // A watcher of the list hears of new projects
            CreateProject(alice, "Third");
            list = bob.Expect(ServerMessageType.CreateProject);
            list.ReadBytes(17);
            Assert.Equal("Third", list.ReadString());
        }

        [Fact]
        public void OnlyAdministratorsCreateProjects()
        {
            StartServer();
            TestClient bob = LoggedIn("bob");
            bob.Send(ClientMessageType.CreateProject, (ushort)1, (byte)ProjectType.Game, "Mine", "", (byte)0, (byte)2, "");
            // Bob is not an administrator, so the request gets no ticket and no project manager is
            // created.
            bob.ExpectNone(ServerMessageType.ProjectCreatedTicket);
            Assert.Empty(Server.ProjectManagers);
        }

        [Fact]
        public void ProjectFromTemplateKeepsTheTemplateEntries()
        {
            StartServer();
            Project template = new Project(Guid.NewGuid(), true) { Name = "Story" };
            ProjectAssetEntry entry = new ProjectAssetEntry(template.GetNextEntryId(), ushort.MaxValue, "Intro", ProjectEntryType.Document, false);
            template.EntriesById[entry.Id] = entry;
            template.RootEntriesByType[ProjectEntryType.Document].Add(entry);
            MemoryStream stream = new MemoryStream();
            template.Serialize(new BinaryWriter(stream));
            using (ZipFile zip = new ZipFile())
            {
                // The server reads a template as a zip holding Project.dat, found under Templates
                // by the name given at creation, here "Story".
                zip.AddEntry("Project.dat", stream.ToArray());
                zip.Save(Path.Combine(Server.RootPath, "Templates", "Story.zip"));
            }

            TestClient alice = LoggedIn("alice");
            Guid guid = CreateProject(alice, "From template", _strTemplate: "Story");
            // The new project takes the requested name, not the template's "Story", while keeping
            // the template's entry with id 0.
            Assert.Equal("From template", Server.ProjectManagers[guid].Project.Name);
            Assert.Equal("Intro", Server.ProjectManagers[guid].Project.EntriesById[0].Name);
        }

        [Fact]
        public void OpenProjectSendsMetadataWhiteboardMembersEntriesAndControls()
        {
            StartServer();
            TestClient alice = LoggedIn("alice");
            Guid guid = CreateProject(alice, "Castle");

            TestClient bob = LoggedIn("bob");
            bob.Send(ClientMessageType.OpenProject, guid);
            // Opening sends its messages in a fixed order, which the Expect calls follow:
            // metadata, whiteboard, member list pack, member list complete, entry list complete,
            // game controls.
            NetIncomingMessage msg = bob.Expect(ServerMessageType.ProjectMetadata);
            msg.ReadByte();
            Assert.Equal("Castle", msg.ReadString());
            Assert.True(bob.Expect(ServerMessageType.ProjectWhiteboard).LengthBytes > 1);
            // The count of 2 covers alice, the creator, and bob, who joined the open project by
            // opening it.
            Assert.Equal(2, bob.Expect(ServerMessageType.MemberListPack).ReadUInt16());
            Assert.Equal(1, bob.Expect(ServerMessageType.MemberListComplete).ReadUInt16());
            bob.Expect(ServerMessageType.ProjectEntryListComplete);
            Assert.Equal(3, bob.Expect(ServerMessageType.GameControlsList).ReadUInt16());
            Assert.Equal(ProjectMember.MemberPresence.Online, Server.ProjectManagers[guid].Project.MembersByName["bob"].Presence);
        }

        [Fact]
        public void ClosedProjectRefusesNewMembersAndRequestedMembershipIsPending()
        {
            StartServer();
            TestClient alice = LoggedIn("alice");
            Guid guid = CreateProject(alice, "Secret", Project.ProjectMembershipPolicy.Closed);

            TestClient bob = LoggedIn("bob");
            // Ticket 3 is echoed back to confirm the pending request.
            bob.Send(ClientMessageType.RequestProjectMembership, (ushort)3, guid);
            Assert.Equal(3, bob.Expect(ServerMessageType.ProjectMembershipRequestAdded).ReadUInt16());
            bob.Send(ClientMessageType.OpenProject, guid);
            // Opening a closed project with a request still pending disconnects the client, with
            // the reason string after the status byte.
            NetIncomingMessage msg = bob.Wait(m => m.MessageType == NetIncomingMessageType.StatusChanged);
            Assert.Equal(NetConnectionStatus.Disconnected, (NetConnectionStatus)msg.ReadByte());
            Assert.Equal("Your membership request is pending approval", msg.ReadString());
        }

        [Fact]
        public void DeletedProjectLeavesTheListAndTheDisk()
        {
            StartServer();
            TestClient alice = LoggedIn("alice");
            Guid guid = CreateProject(alice, "Doomed");
            // Alice queries the list first, so she is watching it when the deletion notice goes
            // out.
            alice.Send(ClientMessageType.QueryProjectList);
            alice.Expect(ServerMessageType.ProjectList);

            alice.Send(ClientMessageType.DeleteProject, guid);
            Assert.Equal(guid, new Guid(alice.Expect(ServerMessageType.DeleteProject).ReadBytes(16)));
            Assert.False(Server.ProjectManagers.ContainsKey(guid));
            // Deletion renames the project folder with a " (deleted)" suffix rather than removing
            // the files.
            Assert.True(Directory.Exists(Path.Combine(Server.RootPath, "Projects", guid + " (deleted)")));
        }

        [Fact]
        public void ProjectsAreSavedOnExitAndLoadedByTheNextServer()
        {
            StartServer();
            TestClient alice = LoggedIn("alice");
            Guid guid = CreateProject(alice, "Kept");
            alice.Send(ClientMessageType.OpenProject, guid);
            // GameControlsList is the last message of the opening sequence, so waiting for it
            // means the project is fully open before it is edited.
            alice.Expect(ServerMessageType.GameControlsList);
            alice.Send(ClientMessageType.SetProjectDescription, "Saved on exit");
            alice.Expect(ServerMessageType.SetProjectDescription);
            // Stopping saves the projects; the next StartServer reads them from the same RootPath.
            StopServer();

            StartServer();
            Project project = Server.ProjectManagers[guid].Project;
            Assert.Equal("Saved on exit", project.Description);
            Assert.Equal(ProjectMember.MemberRole.Administrator, project.MembersByName["alice"].Role);
        }

        [Fact]
        public void RescanLoadsNewProjectsAndSkipsUnreadableOnes()
        {
            StartServer();
            TestClient alice = LoggedIn("alice");
            Project project = new Project(Guid.NewGuid(), true) { Name = "Found" };
            string strPath = Path.Combine(Server.RootPath, "Projects", project.GUID.ToString());
            Directory.CreateDirectory(strPath);
            using (FileStream stream = File.Create(Path.Combine(strPath, "Project.dat"))) project.Serialize(new BinaryWriter(stream));
            // This second folder has no Project.dat, so the rescan must skip it instead of
            // failing.
            Directory.CreateDirectory(Path.Combine(Server.RootPath, "Projects", Guid.NewGuid().ToString()));

            alice.Send(ClientMessageType.LoadProjects);
            // The list reply is awaited only as a sign that the LoadProjects sent before it has
            // been handled.
            alice.Send(ClientMessageType.QueryProjectList);
            alice.Expect(ServerMessageType.ProjectList);
            // Alice created no projects here, so the one valid folder on disk gives the only
            // manager.
            Assert.Equal("Found", Assert.Single(Server.ProjectManagers.Values).Project.Name);
        }

        [Fact]
        public void ManagerStopIsObeyedOnlyWithTheRightKey()
        {
            string strKey = new string('k', 32);
            // The server is started with a 32-character manager key.
            StartServer(strKey);
            TestClient manager = new TestClient(Server);
            // A wrong key of the same length is sent unconnected; after a 300 ms pause the server
            // must still be running.
            manager.SendUnconnected(new string('x', 32), ServerManagerMessageType.StopServer);
            manager.Wait(m => false, 300);
            Assert.Equal(NetPeerStatus.Running, Server.Status);

            manager.SendUnconnected(strKey, ServerManagerMessageType.StopServer);
            // The predicate polls the server status, so Wait returns as soon as the server stops,
            // or after 300 ms.
            manager.Wait(m => Server.Status != NetPeerStatus.Running, 300);
            Assert.Equal(NetPeerStatus.NotRunning, Server.Status);
        }
    }
}
