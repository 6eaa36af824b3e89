// Replaces Lidgren.Network, which no package registry serves: a connection to a remote peer, over a LiteNetLib peer.
using System.Net;
using LiteNetLib;

namespace Lidgren.Network
{
	public class NetConnection
	{
		public object Tag;
		public NetPeer Peer { get; private set; }
		public IPEndPoint RemoteEndPoint { get; private set; }
		public NetConnectionStatus Status { get; internal set; }

		internal LiteNetLib.NetPeer mPeer;
		internal ConnectionRequest mRequest;
		internal string mstrReason;
		internal int[] maUnackedMessages = new int[3];

		internal NetConnection(NetPeer _peer, IPEndPoint _remoteEndPoint)
		{
			Peer = _peer;
			RemoteEndPoint = _remoteEndPoint;
		}

		public void Approve(NetOutgoingMessage _localHail)
		{
			mPeer = mRequest.Accept();
			mPeer.Tag = this;
			// The client reads the hail response as the first message of the connection, after a byte that keeps it from being empty
			NetOutgoingMessage hail = Peer.CreateMessage();
			hail.Write((byte)0);
			hail.Write(_localHail.ToArray());
			mPeer.Send(hail.ToArray(), 0, DeliveryMethod.ReliableOrdered);
		}

		public void Deny() { Deny(string.Empty); }

		public void Deny(string _strReason)
		{
			NetOutgoingMessage reason = Peer.CreateMessage();
			reason.Write(_strReason);
			mRequest.Reject(reason.ToArray());
		}

		public void Disconnect(string _strReason)
		{
			if (mPeer == null || Status == NetConnectionStatus.Disconnected) return;
			mstrReason = _strReason;
			NetOutgoingMessage reason = Peer.CreateMessage();
			reason.Write(_strReason);
			mPeer.Disconnect(reason.ToArray());
		}

		public void SendMessage(NetOutgoingMessage _msg, NetDeliveryMethod _method, int _iChannel)
		{
			if (mPeer == null || mPeer.ConnectionState != ConnectionState.Connected) return;
			maUnackedMessages[_iChannel]++;
			mPeer.SendWithDeliveryEvent(_msg.ToArray(), (byte)_iChannel, DeliveryMethod.ReliableOrdered, _iChannel);
		}

		/// <summary>
		/// Gets the size of the reliable send window and how many of its slots are free
		/// </summary>
		public void GetSendQueueInfo(NetDeliveryMethod _method, int _iChannel, out int _iWindowSize, out int _iFreeWindowSlots)
		{
			_iWindowSize = NetConstants.DefaultWindowSize;
			_iFreeWindowSlots = _iWindowSize - (mPeer == null ? _iWindowSize : mPeer.GetPacketsCountInReliableQueue((byte)_iChannel, true));
		}

		public int GetReliableMessagesAwaitingAckCount(int _iChannel)
		{
			return maUnackedMessages[_iChannel];
		}
	}
}
