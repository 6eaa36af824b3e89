/*
 * A loopback test harness for the CraftStudio server: TestClient sends and reads Lidgren messages,
 * and ServerTestBase prepares and runs an in-process Server. No server thread runs, so the server
 * only advances when TestClient.Wait calls Tick between reads, and every expectation goes through
 * that loop. Each test first deletes the server's saved data, starts a server on an OS-chosen
 * port, logs clients in, and is stopped and saved on Dispose. Parallel test runs are switched off
 * because all tests share one data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using CraftStudioMasterCommon;
using CraftStudioServer;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Xunit;
using static CraftStudioCommon.Network;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CraftStudio.Tests
{
    // A CraftStudio client over loopback, built on the Lidgren.Network replacement. While it waits, it ticks the server as Program does.
    class TestClient
    {
        /// <summary>
        /// Lidgren only connects peers whose configurations carry the same application identifier,
        /// so this string has to match the server's.
        /// </summary>
        readonly NetClient mClient = new NetClient(new NetPeerConfiguration("CraftStudio"));
        readonly Server mServer;

        public TestClient(Server _server)
        {
            mServer = _server;
            // Lidgren drops unconnected data unless it is enabled, so without this any replies to
            // SendUnconnected could never reach Wait.
            mClient.Configuration.EnableMessageType(NetIncomingMessageType.UnconnectedData);
            mClient.Start();
        }

        public string Username { get; private set; }

        // Returns the status the connection ends in, and the server's hail response or its reason for denying
        public NetIncomingMessage Connect(out NetConnectionStatus _status, ushort _uiProtocolVersion = 62)
        {
            NetOutgoingMessage hail = mClient.CreateMessage();
            hail.Write(_uiProtocolVersion);
            // Uses the server's Port property rather than a fixed number, since StartServer binds
            // to port 0 and the OS picks the port.
            mClient.Connect(new IPEndPoint(IPAddress.Loopback, mServer.Port), hail);
            NetIncomingMessage msg = Wait(m => m.MessageType == NetIncomingMessageType.StatusChanged);
            _status = (NetConnectionStatus)msg.ReadByte();
            // Reads past the reason string, so the caller continues from the point after it.
            msg.ReadString();
            return msg;
        }

        public bool Login(string _strUsername, UserAccountType _accountType = UserAccountType.Free)
        {
            NetConnectionStatus status;
            // The resulting status is not checked, so a denied connection only shows up when the
            // login expectation below times out.
            Connect(out status);
            SendLogin(_strUsername, _accountType, null);
            // The byte after the message type is a flag: any nonzero value means true, so 1 gives
            // true and 0 gives false.
            return Expect(ServerMessageType.AuthenticationSuccessful).ReadByte() != 0;
        }

        // The first message of a connection: who the user is, and the key from the master server when the server checks it
        public void SendLogin(string _strUsername, UserAccountType _accountType, string _strKey)
        {
            Username = _strUsername;
            NetOutgoingMessage msg = mClient.CreateMessage();
            msg.Write(_strUsername);
            msg.Write((byte)_accountType);
            // With a null key the message ends after the account type byte, so its length tells
            // the server whether a key was sent.
            if (_strKey != null) msg.Write(_strKey);
            mClient.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void Send(ClientMessageType _type, params object[] _values)
        {
            NetOutgoingMessage msg = mClient.CreateMessage();
            msg.Write((byte)_type);
            foreach (object value in _values)
            {
                // A Guid goes out as its 16 raw bytes. Other unhandled values use dynamic dispatch
                // to the matching Write overload; for example, Send(type, "name", 3) writes a type
                // byte, then a string, then an Int32.
                if (value is Guid) msg.Write(((Guid)value).ToByteArray());
                else if (value is Vector3) { Vector3 v = (Vector3)value; msg.Write(v.X); msg.Write(v.Y); msg.Write(v.Z); }
                else if (value is Quaternion) CraftStudioCommon.Serialization.XNAExtensions.Write(msg, (Quaternion)value);
                else if (value is Point) { msg.Write(((Point)value).X); msg.Write(((Point)value).Y); }
                else if (value is CraftStudioCommon.IntVector3) CraftStudioCommon.Serialization.XNAExtensions.Write(msg, (CraftStudioCommon.IntVector3)value);
                else msg.Write((dynamic)value);
            }
            mClient.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
        }

        public void SendUnconnected(string _strKey, ServerManagerMessageType _type)
        {
            NetOutgoingMessage msg = mClient.CreateMessage();
            msg.Write(_strKey);
            msg.Write((byte)_type);
            mClient.SendUnconnectedMessage(msg, new IPEndPoint(IPAddress.Loopback, mServer.Port));
        }

        // Waits for a data message of this type, positioned after its type byte; skips the others
        public NetIncomingMessage Expect(ServerMessageType _type)
        {
            // The predicate's ReadByte moves the read position, so a matching message comes back
            // already past its type byte.
            return Wait(m => m.MessageType == NetIncomingMessageType.Data && m.ReadByte() == (byte)_type);
        }

        public void ExpectNone(ServerMessageType _type)
        {
            // With a 500 ms timeout, Wait returns null instead of throwing, and the assertion
            // requires that no message of this type arrives.
            Assert.Null(Wait(m => m.MessageType == NetIncomingMessageType.Data && m.ReadByte() == (byte)_type, 500));
        }

        public NetIncomingMessage Wait(Func<NetIncomingMessage, bool> _match, int _iTimeoutMs = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < _iTimeoutMs)
            {
                // The server is ticked only while running, so Wait still works after StopServer.
                if (mServer.Status == NetPeerStatus.Running) mServer.Tick();
                NetIncomingMessage msg;
                while ((msg = mClient.ReadMessage()) != null)
                {
                    long lStart = msg.Position;
                    if (_match(msg)) return msg;
                    // Rewinds a rejected message before the next one is read, but that message is
                    // still consumed and cannot be matched by a later Wait.
                    msg.Position = lStart;
                }
                Thread.Sleep(1);
            }
            // Only waits of 5000 ms or longer throw; shorter waits return null.
            if (_iTimeoutMs >= 5000) throw new TimeoutException("No matching message from the server");
            return null;
        }
    }

    // Each server test starts from an empty data folder beside the server assembly, as the server keeps its data there
    public class ServerTestBase : IDisposable
    {
        internal Server Server;

        public ServerTestBase()
        {
            string strRoot = Path.GetDirectoryName(typeof(Server).Assembly.Location);
            foreach (string strPath in new[] { "Projects", "ServerId.dat", "AuthSalt.dat" })
            {
                if (Directory.Exists(Path.Combine(strRoot, strPath))) Directory.Delete(Path.Combine(strRoot, strPath), true);
                // File.Delete does nothing when the path is missing, so this is safe after the
                // directory case above.
                File.Delete(Path.Combine(strRoot, strPath));
            }
            // Template zip files are removed as well, so no earlier test's output is left behind.
            foreach (string strPath in Directory.GetFiles(Path.Combine(strRoot, "Templates"), "*.zip")) File.Delete(strPath);
        }

        internal Server StartServer(string _strManagerKey = null, string _strMasterHost = null)
        {
            Server = new Server(IPAddress.Loopback, 0, new System.Collections.Generic.List<string> { "alice" }, _strMasterHost != null, 4, _strManagerKey, _strMasterHost);
            Server.Start();
            return Server;
        }

        // Stops the server as Program does on exit, then releases its project files so that a new server can load them
        internal void StopServer()
        {
            Server.Shutdown("Server shutting down");
            // Projects are saved after the network has shut down, so no client change can arrive
            // after the save.
            Server.SaveAllProjects();
            foreach (ProjectManager projectManager in Server.ProjectManagers.Values) projectManager.ProjectFile.Dispose();
        }

        internal TestClient LoggedIn(string _strUsername, UserAccountType _accountType = UserAccountType.Free)
        {
            TestClient client = new TestClient(Server);
            client.Login(_strUsername, _accountType);
            return client;
        }

        public virtual void Dispose()
        {
            // Does nothing if no server was started or the test already stopped it.
            if (Server != null && Server.Status == NetPeerStatus.Running) StopServer();
        }
    }
}
