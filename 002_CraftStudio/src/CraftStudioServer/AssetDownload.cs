using System;
using Lidgren.Network;
using CraftStudioCommon;
using static CraftStudioCommon.Network;

namespace CraftStudioServer
{
	internal class AssetDownload
	{
		public ushort TicketId;
		public ushort AssetId;
		public ushort RevisionId;
		public byte[] Data;
		int miPosition;

		public AssetDownload(ushort _uiTicketId, ushort _uiAssetId, ushort _uiRevisionId, byte[] _data)
		{
			TicketId = _uiTicketId;
			AssetId = _uiAssetId;
			RevisionId = _uiRevisionId;
			Data = _data;
		}

		// Returns true when the message written is the last part of the data (i.e. this download should be deleted)
		public bool WriteNextChunkMessage(NetOutgoingMessage _msg, int _iLength)
		{
			// Only the first message gets the start type and the total length, so the receiver
			// learns the size before any chunks.
			bool bFirstMessage = miPosition == 0;

			// Computed before miPosition advances. With 2500 bytes and 1000 per message, messages
			// carry 1000, 1000 and 500 bytes, and only the third returns true. Empty Data sends a
			// single start message and returns true.
			bool bLastMessage = miPosition + _iLength >= Data.Length;

			int iByteCount = Math.Min(_iLength, Data.Length - miPosition);

			// Message header
			_msg.Write(bFirstMessage ? (byte)ServerMessageType.AssetDownloadStart : (byte)ServerMessageType.AssetDownloadChunk);
			_msg.Write(TicketId);

			// Asset begin additional header
			if(bFirstMessage)
				_msg.Write(Data.Length);

			_msg.Write(Data, miPosition, iByteCount);

			miPosition += iByteCount;

			return bLastMessage;
		}
	}
}
