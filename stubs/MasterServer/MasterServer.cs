// Stand-in for CraftStudio's master server, a sign-in and server list service that can't be had here.
// It answers GET /ip with the caller's address, takes the advertisements of game servers on port 4231, and hands a
// user the authentication key for a server (GET /key?server=ID&user=NAME). It vouches for free accounts only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using CraftStudioMasterCommon;
using Lidgren.Network;

namespace MasterServer
{
    public class AdvertisedServer
    {
        public string Salt;
        public IPEndPoint EndPoint;
        public List<string> ProjectNames = new List<string>();
    }

    public class MasterServer
    {
        public const int Port = 4231;

        public readonly Dictionary<string, AdvertisedServer> ServersById = new Dictionary<string, AdvertisedServer>();

        readonly NetServer mServer = new NetServer(new NetPeerConfiguration("CraftStudioMaster"));
        readonly HttpListener mHttpListener = new HttpListener();
        readonly Dictionary<string, UserAccountType> maAccountTypes = new Dictionary<string, UserAccountType>();

        public MasterServer(int _iHttpPort)
        {
            mServer.Configuration.Port = Port;
            mHttpListener.Prefixes.Add("http://*:" + _iHttpPort + "/");
        }

        public void Start()
        {
            mServer.Start();
            mHttpListener.Start();
            mHttpListener.BeginGetContext(OnHttpRequest, null);
        }

        public void Stop()
        {
            mServer.Shutdown("Master server shutting down");
            mHttpListener.Close();
        }

        // Only a test sets a paid account type
        public void SetAccountType(string _strUsername, UserAccountType _accountType)
        {
            lock (ServersById) maAccountTypes[_strUsername] = _accountType;
        }

        public void Tick()
        {
            NetIncomingMessage message;
            while ((message = mServer.ReadMessage()) != null)
            {
                if (message.MessageType != NetIncomingMessageType.Data || message.ReadByte() != (byte)MasterClientMessageType.AdvertisingRequest) continue;

                message.ReadUInt16(); // Master protocol version
                string strServerId = message.ReadString();
                AdvertisedServer server = new AdvertisedServer { EndPoint = message.ReadIPEndPoint(), Salt = message.ReadString() };
                byte uiProjectCount = message.ReadByte();
                for (int i = 0; i < uiProjectCount; i++)
                {
                    message.ReadBytes(17);
                    server.ProjectNames.Add(message.ReadString());
                    message.ReadBytes(5);
                    message.ReadString();
                }

                lock (ServersById) ServersById[strServerId] = server;
                Console.WriteLine("{0} - Server {1} at {2} advertises {3} project(s): {4}", DateTime.Now, strServerId, server.EndPoint, uiProjectCount, string.Join(", ", server.ProjectNames));
            }
        }

        void OnHttpRequest(IAsyncResult _result)
        {
            HttpListenerContext context;
            try
            {
                context = mHttpListener.EndGetContext(_result);
                mHttpListener.BeginGetContext(OnHttpRequest, null);
            }
            catch (Exception)
            {
                return; // Stopped
            }

            string strAnswer = null;
            if (context.Request.Url.AbsolutePath == "/ip")
            {
                strAnswer = context.Request.RemoteEndPoint.Address.ToString();
            }
            else if (context.Request.Url.AbsolutePath == "/key")
            {
                string strUsername = context.Request.QueryString["user"] ?? "";
                lock (ServersById)
                {
                    AdvertisedServer server;
                    if (ServersById.TryGetValue(context.Request.QueryString["server"] ?? "", out server))
                    {
                        UserAccountType accountType;
                        maAccountTypes.TryGetValue(strUsername, out accountType);
                        strAnswer = (byte)accountType + " " + Authentication.ComputeAuthenticationKey(strUsername, accountType, server.Salt);
                    }
                }
            }

            context.Response.StatusCode = strAnswer != null ? 200 : 404;
            byte[] body = Encoding.UTF8.GetBytes(strAnswer ?? "Not found");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
