/*
 * Checks that a server given a master host registers with the master and only accepts login keys
 * the master issued for the connecting user. The first test runs a local master, ticking it on a
 * background task until the finally block stops it. It then starts the server against that master,
 * reads the server id from the connect hail, fetches a key over HTTP and tries it for the right
 * and the wrong user. The second test runs the server's entry point with no master listening and
 * checks the console output for the startup failure.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CraftStudioCommon;
using CraftStudioMasterCommon;
using Lidgren.Network;
using Xunit;
using static CraftStudioCommon.Network;

namespace CraftStudio.Tests
{
    // Client authentication through the master server stand-in, which the server is pointed at by its master host setting
    public class MasterServerTests : ServerTestBase
    {
        [Fact]
        public void AuthenticatedServerAdvertisesAndAcceptsOnlyTheRightKey()
        {
            // A first run without a master creates the project "Listed", so that the later
            // authenticated run loads it and has a name to advertise.
            StartServer();
            TestClient admin = LoggedIn("alice");
            admin.Send(ClientMessageType.CreateProject, (ushort)1, (byte)ProjectType.Game, "Listed", "", (byte)0, (byte)2, "");
            admin.Expect(ServerMessageType.ProjectCreatedTicket);
            StopServer();

            // The HTTP key request below names no port, so it goes to the default port 80.
            MasterServer.MasterServer master = new MasterServer.MasterServer(80);
            master.Start();
            bool bStop = false;
            // The loop polls a captured flag; the finally block sets it and waits for the task
            // before stopping the master, so Tick never runs after Stop.
            Task masterLoop = Task.Run(() => { while (!bStop) { master.Tick(); Thread.Sleep(1); } });
            try
            {
                StartServer(_strMasterHost: "localhost");
                TestClient alice = new TestClient(Server);
                NetConnectionStatus status;
                NetIncomingMessage hail = alice.Connect(out status);
                Assert.True(hail.ReadBoolean());
                // Lidgren positions count bits: ReadBoolean took one, and seven more skip the rest
                // of that byte before the string reads.
                hail.Position += 7;
                hail.ReadString();
                string strServerId = hail.ReadString();

                // A predicate that is never true turns Wait into a one second pause, giving the
                // server time to report its projects to the master.
                alice.Wait(m => false, 1000);
                Assert.Equal(new[] { "Listed" }, master.ServersById[strServerId].ProjectNames);

                // The reply is split on spaces; the test needs the first field to be "0" and uses
                // the second as alice's key.
                string[] astrKey = new HttpClient().GetStringAsync("http://localhost/key?server=" + strServerId + "&user=alice").Result.Split(' ');
                Assert.Equal("0", astrKey[0]);
                alice.SendLogin("alice", UserAccountType.Free, astrKey[1]);
                Assert.Equal(1, alice.Expect(ServerMessageType.AuthenticationSuccessful).ReadByte());

                TestClient mallory = new TestClient(Server);
                mallory.Connect(out status);
                // Alice's key is reused under another name, so the server must reject it.
                mallory.SendLogin("mallory", UserAccountType.RPCraftStudio, astrKey[1]);
                NetIncomingMessage msg = mallory.Wait(m => m.MessageType == NetIncomingMessageType.StatusChanged);
                Assert.Equal(NetConnectionStatus.Disconnected, (NetConnectionStatus)msg.ReadByte());
                Assert.Equal("Invalid authentication key", msg.ReadString());
            }
            finally
            {
                bStop = true;
                masterLoop.Wait();
                master.Stop();
            }
        }

        [Fact]
        public void StartFailsWithoutAReachableMaster()
        {
            // Console output is swapped for a StringWriter to capture the messages, and put back
            // in finally so later code still writes to the real console.
            TextWriter consoleOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                typeof(CraftStudioServer.Server).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "/admins=alice", "/port=0", "/master=localhost" } });
            }
            finally
            {
                Console.SetOut(consoleOut);
            }
            Assert.Contains("Could not start server. Reason:", output.ToString());
            Assert.Contains("you can pass /disable-auth to start an offline server", output.ToString());
        }
    }
}
