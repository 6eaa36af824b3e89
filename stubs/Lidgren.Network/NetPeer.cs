// Replaces Lidgren.Network, which no package registry serves: peers, polled on the caller's thread.
// The transport is LiteNetLib's (reliable ordered UDP, connection requests, disconnect data, unconnected messages);
// connection requests, status changes, data and unconnected data all come out of ReadMessage.
using System.Collections.Generic;
using System.Net;
using LiteNetLib;

namespace Lidgren.Network
{
	public class NetPeerConfiguration
	{
		public readonly string AppIdentifier;
		public IPAddress LocalAddress = IPAddress.Any;
		public int Port;
		/// <summary>
		/// This stub never reads MaximumConnections or MaximumTransmissionUnit, so neither limits
		/// anything, unlike in Lidgren.
		/// </summary>
		public int MaximumConnections = 32;
		public int MaximumTransmissionUnit = 1408;
		internal HashSet<NetIncomingMessageType> EnabledMessageTypes = new HashSet<NetIncomingMessageType>();

		public NetPeerConfiguration(string _strAppIdentifier)
		{
			AppIdentifier = _strAppIdentifier;
		}

		/// <summary>
		/// Only ConnectionApproval and UnconnectedData are checked here. Discovery, debug, warning
		/// and error messages are never produced, even when enabled, whereas Lidgren delivers them.
		/// </summary>
		public void EnableMessageType(NetIncomingMessageType _type)
		{
			EnabledMessageTypes.Add(_type);
		}
	}

	public class NetPeer : INetEventListener
	{
		public NetPeerConfiguration Configuration { get; private set; }
		public NetPeerStatus Status { get; private set; }
		public int Port { get { return mManager.LocalPort; } }

		internal NetManager mManager;
		readonly Queue<NetIncomingMessage> mlIncoming = new Queue<NetIncomingMessage>();

		public NetPeer(NetPeerConfiguration _config)
		{
			Configuration = _config;
		}

		public void Start()
		{
			mManager = new NetManager(this);
			mManager.ChannelsCount = 3;
			mManager.IPv6Enabled = false;
			mManager.UnconnectedMessagesEnabled = true;
			mManager.AutoRecycle = true;
			if (!mManager.Start(Configuration.LocalAddress, IPAddress.IPv6Any, Configuration.Port))
			{
				throw new NetException("Could not bind to port " + Configuration.Port);
			}
			Status = NetPeerStatus.Running;
		}

		public void Shutdown(string _strReason)
		{
			if (mManager == null) return;
			List<LiteNetLib.NetPeer> lPeers = new List<LiteNetLib.NetPeer>();
			mManager.GetConnectedPeers(lPeers);
			foreach (LiteNetLib.NetPeer peer in lPeers) ((NetConnection)peer.Tag).Disconnect(_strReason);
			mManager.PollEvents();
			mManager.Stop(true);
			Status = NetPeerStatus.NotRunning;
		}

		public NetOutgoingMessage CreateMessage() { return new NetOutgoingMessage(16); }
		public NetOutgoingMessage CreateMessage(int _iInitialCapacity) { return new NetOutgoingMessage(_iInitialCapacity); }

		public NetIncomingMessage ReadMessage()
		{
			if (mlIncoming.Count == 0 && mManager != null) mManager.PollEvents();
			return mlIncoming.Count > 0 ? mlIncoming.Dequeue() : null;
		}

		/// <summary>
		/// Does nothing in this stub. Lidgren instead returns the message to its pool for reuse.
		/// </summary>
		public void Recycle(NetIncomingMessage _msg) { }

		public void SendMessage(NetOutgoingMessage _msg, NetConnection _recipient, NetDeliveryMethod _method)
		{
			_recipient.SendMessage(_msg, _method, 0);
		}

		public void SendMessage(NetOutgoingMessage _msg, NetConnection _recipient, NetDeliveryMethod _method, int _iChannel)
		{
			_recipient.SendMessage(_msg, _method, _iChannel);
		}

		public void SendMessage(NetOutgoingMessage _msg, List<NetConnection> _lRecipients, NetDeliveryMethod _method, int _iChannel)
		{
			foreach (NetConnection connection in _lRecipients) connection.SendMessage(_msg, _method, _iChannel);
		}

		public void SendUnconnectedMessage(NetOutgoingMessage _msg, IPEndPoint _recipient)
		{
			mManager.SendUnconnectedMessage(_msg.ToArray(), _recipient);
		}

		internal void Enqueue(NetIncomingMessageType _type, NetConnection _sender, byte[] _data)
		{
			mlIncoming.Enqueue(new NetIncomingMessage(_type, _sender, _data));
		}

		internal void EnqueueStatus(NetConnection _connection, byte[] _extra)
		{
			NetOutgoingMessage body = CreateMessage();
			body.Write((byte)_connection.Status);
			body.Write(_connection.mstrReason ?? string.Empty);
			if (_extra != null) body.Write(_extra);
			Enqueue(NetIncomingMessageType.StatusChanged, _connection, body.ToArray());
		}

		#region LiteNetLib events

		void INetEventListener.OnConnectionRequest(ConnectionRequest _request)
		{
			NetConnection connection = new NetConnection(this, _request.RemoteEndPoint);
			connection.mRequest = _request;
			if (Configuration.EnabledMessageTypes.Contains(NetIncomingMessageType.ConnectionApproval))
			{
				Enqueue(NetIncomingMessageType.ConnectionApproval, connection, _request.Data.GetRemainingBytes());
			}
			else
			{
				connection.Approve(CreateMessage());
			}
		}

		void INetEventListener.OnPeerConnected(LiteNetLib.NetPeer _peer)
		{
			// A server's connection is up once approved; a client's once the hail response comes (OnNetworkReceive)
			NetConnection connection = _peer.Tag as NetConnection;
			if (connection != null && connection.mRequest != null && connection.Status != NetConnectionStatus.Connected)
			{
				connection.Status = NetConnectionStatus.Connected;
				EnqueueStatus(connection, null);
			}
		}

		void INetEventListener.OnPeerDisconnected(LiteNetLib.NetPeer _peer, DisconnectInfo _info)
		{
			NetConnection connection = _peer.Tag as NetConnection;
			if (connection == null || connection.Status == NetConnectionStatus.Disconnected) return;
			if (_info.AdditionalData != null && _info.AdditionalData.AvailableBytes > 0)
			{
				connection.mstrReason = new NetBuffer(_info.AdditionalData.GetRemainingBytes()).ReadString();
			}
			else if (connection.mstrReason == null)
			{
				connection.mstrReason = _info.Reason.ToString();
			}
			connection.Status = NetConnectionStatus.Disconnected;
			EnqueueStatus(connection, null);
		}

		void INetEventListener.OnNetworkReceive(LiteNetLib.NetPeer _peer, NetPacketReader _reader, byte _uiChannel, DeliveryMethod _method)
		{
			NetConnection connection = (NetConnection)_peer.Tag;
			byte[] data = _reader.GetRemainingBytes();
			if (connection.mRequest == null && connection.Status != NetConnectionStatus.Connected)
			{
				// The first message a client receives is the server's hail response
				connection.Status = NetConnectionStatus.Connected;
				EnqueueStatus(connection, data[1..]);
				return;
			}
			Enqueue(NetIncomingMessageType.Data, connection, data);
		}

		void INetEventListener.OnNetworkReceiveUnconnected(IPEndPoint _remoteEndPoint, NetPacketReader _reader, UnconnectedMessageType _type)
		{
			if (Configuration.EnabledMessageTypes.Contains(NetIncomingMessageType.UnconnectedData))
			{
				Enqueue(NetIncomingMessageType.UnconnectedData, null, _reader.GetRemainingBytes());
			}
		}

		void INetEventListener.OnMessageDelivered(LiteNetLib.NetPeer _peer, object _userData)
		{
			((NetConnection)_peer.Tag).maUnackedMessages[(int)_userData]--;
		}

		void INetEventListener.OnNetworkError(IPEndPoint _endPoint, System.Net.Sockets.SocketError _error) { }
		void INetEventListener.OnNetworkLatencyUpdate(LiteNetLib.NetPeer _peer, int _iLatency) { }
		void INetEventListener.OnNtpResponse(LiteNetLib.Utils.NtpPacket _packet) { }
		void INetEventListener.OnPeerAddressChanged(LiteNetLib.NetPeer _peer, IPEndPoint _previousAddress) { }

		#endregion
	}

	public class NetServer : NetPeer
	{
		public NetServer(NetPeerConfiguration _config) : base(_config) { }
	}

	public class NetClient : NetPeer
	{
		NetConnection mServerConnection;

		public NetClient(NetPeerConfiguration _config) : base(_config) { }

		public NetConnectionStatus ConnectionStatus
		{
			get { return mServerConnection != null ? mServerConnection.Status : NetConnectionStatus.None; }
		}

		public NetConnection Connect(IPEndPoint _remoteEndPoint, NetOutgoingMessage _hail)
		{
			if (mManager == null) throw new NetException("Must call Start() first");
			mServerConnection = new NetConnection(this, _remoteEndPoint);
			mServerConnection.Status = NetConnectionStatus.InitiatedConnect;
			mServerConnection.mPeer = mManager.Connect(_remoteEndPoint, _hail.ToArray());
			mServerConnection.mPeer.Tag = mServerConnection;
			return mServerConnection;
		}

		/// <summary>
		/// Throws NullReferenceException if Connect was never called. Lidgren's NetClient instead
		/// reports the message as not sent for lack of a connection.
		/// </summary>
		public void SendMessage(NetOutgoingMessage _msg, NetDeliveryMethod _method)
		{
			mServerConnection.SendMessage(_msg, _method, 0);
		}
	}
}
