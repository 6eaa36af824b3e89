/*
 * Keeps one connected client's server-side state and paces outgoing traffic to it. Map streaming
 * channels are opened, re-centred or cancelled, and queued asset downloads wait their turn. Each
 * Heartbeat call sends at most one message on the reliable-ordered streaming channel, and only
 * when Lidgren's send window has a free slot and the unacked-message limit allows. Map channels
 * with pending chunks are served round-robin and take priority over asset downloads. Downloads go
 * out one at a time, oldest first. ActiveProjectManager must be set before any channel is created
 * or any pending work is sent.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using CraftStudioCommon;
using static CraftStudioCommon.Network;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.Serialization;
using CraftStudioMasterCommon;

namespace CraftStudioServer
{
	internal class ClientManager
	{
		/// <summary>
		/// Zero means no limit on how many reliable streaming messages may await acknowledgement.
		/// </summary>
		public readonly int MaxUnackedMessages;
		public readonly string Username;
		public UserAccountType AccountType;
		public bool IsServerAdministrator;
		public ProjectManager ActiveProjectManager;
		public NetConnection Connection { get; private set; }
		public List<AssetDownload> AssetDownloads { get; private set; }
		public Dictionary<ushort, AssetUpload> AssetUploads { get; private set; }
		public ProjectMember Member = null;

		/// <summary>
		/// Holds every open channel, including ones whose queue has drained, so
		/// UpdateMapStreamingChannel can refill them.
		/// </summary>
		Dictionary<ushort, MapStream> maMapStreamingChannels;
		/// <summary>
		/// Ids of channels that still have chunks to send, in round-robin order;
		/// miMapChunkQueueIndex points at the next one to serve.
		/// </summary>
		List<ushort> mlMapStreamingChannels;
		int miMapChunkQueueIndex;

		public ClientManager(NetConnection _connection, int _iMaxUnackedMessages, string _strUsername, UserAccountType _accountType, bool _bIsServerAdmin)
		{
			Connection = _connection;
			MaxUnackedMessages = _iMaxUnackedMessages;
			Username = _strUsername;
			AccountType = _accountType;
			IsServerAdministrator = _bIsServerAdmin;
			AssetDownloads = new List<AssetDownload>();
			AssetUploads = new Dictionary<ushort, AssetUpload>();
			maMapStreamingChannels = new Dictionary<ushort, MapStream>();
			mlMapStreamingChannels = new List<ushort>();
		}

		/// <summary>
		/// Set up a chunk queue for streaming a map revision to a client.
		/// </summary>
		MapStream CreateMapStreamingChannel(ushort _uiChannelId, ushort _uiMapId, ushort _uiRevisionId)
		{
			// A duplicate channel id is rejected rather than replacing the existing stream.
			if(maMapStreamingChannels.ContainsKey(_uiChannelId))
				throw new ProjectManagerException(string.Format("Client already has a map streaming channel with id {0}", _uiChannelId));

			// ushort.MaxValue is the special revision id "latest".
			Map map;
			if(_uiRevisionId == ushort.MaxValue)
			{
				if(!ActiveProjectManager.TryGetAsset(_uiMapId, out map))
					throw new ProjectManagerException(string.Format("No such map: {0}", _uiMapId));
			}
			else
			{
				if(!ActiveProjectManager.TryGetAssetRevision(_uiMapId, _uiRevisionId, out map))
					throw new ProjectManagerException(string.Format("No such map revision: map {0} at revision {1}", _uiMapId, _uiRevisionId));
			}

			MapStream mapStream = new MapStream(map.Chunks);
			maMapStreamingChannels[_uiChannelId] = mapStream;

			return mapStream;
		}

		/// <summary>
		/// Set up a chunk queue for streaming a map revision to a client, starting with the chunks closest to the specified chunk position.
		/// </summary>
		public void CreateMapStreamingChannel(ushort _uiChannelId, ushort _uiMapId, ushort _uiRevisionId, IntVector3 _cubeCenterChunk, IntVector3 _cubeChunkDistance)
		{
			MapStream mapStream = CreateMapStreamingChannel(_uiChannelId, _uiMapId, _uiRevisionId);

			// The channel joins the send rotation only when SetupChunkQueue returns true;
			// otherwise it stays registered but idle until updated.
			if(mapStream.SetupChunkQueue(_cubeCenterChunk, _cubeChunkDistance) == true)
				mlMapStreamingChannels.Add(_uiChannelId);
		}

		/// <summary>
		/// Set up a chunk queue for streaming a map revision to a client.
		/// </summary>
		public void CreateFullMapStreamingChannel(ushort _uiChannelId, ushort _uiMapId, ushort _uiRevisionId)
		{
			MapStream mapStream = CreateMapStreamingChannel(_uiChannelId, _uiMapId, _uiRevisionId);

			if(mapStream.AddAllChunksToQueue() == true)
				mlMapStreamingChannels.Add(_uiChannelId);
		}

		public void UpdateMapStreamingChannel(ushort _uiChannelId, IntVector3 _cubeCenterChunk, IntVector3 _cubeChunkDistance)
		{
			MapStream mapStream;
			if(maMapStreamingChannels.TryGetValue(_uiChannelId, out mapStream) == true)
			{
				if(mapStream.SetupChunkQueue(_cubeCenterChunk, _cubeChunkDistance) == true)
				{
					// The check prevents a duplicate id in the rotation, which would give this
					// channel extra turns.
					if(mlMapStreamingChannels.Contains(_uiChannelId) == false)
						mlMapStreamingChannels.Add(_uiChannelId);
				}
			}
			else
				throw new ProjectManagerException(string.Format("No such map streaming channel: {0}", _uiChannelId));
		}

		public void CancelMapStreamingChannel(ushort _uiChannelId)
		{
			maMapStreamingChannels.Remove(_uiChannelId);
			mlMapStreamingChannels.Remove(_uiChannelId);

			// Keeps the round-robin index within range after the list shrinks.
			if(miMapChunkQueueIndex >= mlMapStreamingChannels.Count)
				miMapChunkQueueIndex = 0;
		}

		public void Heartbeat()
		{
			if(AssetDownloads.Count == 0 && mlMapStreamingChannels.Count == 0)
				return;

			int iWindowSize, iFreeWindowSlots;
			// If the window has no free slot, nothing is sent this heartbeat.
			Connection.GetSendQueueInfo(NetDeliveryMethod.ReliableOrdered, ProjectManager.StreamingChannelIndex, out iWindowSize, out iFreeWindowSlots);

			if(iFreeWindowSlots > 0)
			{
				// Unlimited
				if(MaxUnackedMessages == 0 || Connection.GetReliableMessagesAwaitingAckCount(ProjectManager.StreamingChannelIndex) < MaxUnackedMessages)
				{
					if(mlMapStreamingChannels.Count > 0)
					{
						try
						{
							ushort uiChannelId = mlMapStreamingChannels[miMapChunkQueueIndex];
							MapStream msChunkQueue = maMapStreamingChannels[uiChannelId];

							if(msChunkQueue.IsChunkQueueEmpty == false)
							{
								NetOutgoingMessage msg = ActiveProjectManager.Server.CreateMessage(2048);
								msg.Write((byte)ServerMessageType.MapStreamingChannelData);
								msg.Write(uiChannelId);

								int iChunksInMessage = 0;

								// Positions without a chunk are written as length-0 tokens and
								// batched, up to 64 entries per message, and the first real chunk
								// ends the message. For example, three empty positions followed by
								// a chunk give one message holding three tokens and that chunk.
								// Every entry is followed by the remaining queue size.
								do
								{
									MapChunk chunk;
									IntVector3 cubeChunkPosition = msChunkQueue.GetChunkFromQueue(out chunk);

									// Write the chunk coordinates.
									msg.Write(cubeChunkPosition);

									if(chunk != null)
									{
										// This is not a "nochunk" token.
										msg.Write((uint)chunk.CompressedChunkData.Length);
										msg.Write(chunk.CompressedChunkData);

										msg.Write(msChunkQueue.ChunkQueueSize);
										break; // We are done with this chunk.
									}
									else
									{
										// Write the "nochunk" token.
										msg.Write((uint)0);
										msg.Write(msChunkQueue.ChunkQueueSize);
									}

									++iChunksInMessage;
								}
								while(!msChunkQueue.IsChunkQueueEmpty && iChunksInMessage < 64);

								Connection.SendMessage(msg, NetDeliveryMethod.ReliableOrdered, ProjectManager.StreamingChannelIndex);
							}

							// We're done streaming when the chunk queue is empty.
							if(msChunkQueue.IsChunkQueueEmpty)
							{
								// The next channel slides into this index, so the index is not
								// advanced; it wraps to 0 if it now points past the end.
								mlMapStreamingChannels.RemoveAt(miMapChunkQueueIndex);

								if(miMapChunkQueueIndex >= mlMapStreamingChannels.Count)
									miMapChunkQueueIndex = 0;
							}
							else
								miMapChunkQueueIndex = (miMapChunkQueueIndex + 1) % mlMapStreamingChannels.Count;
						}
						catch(Exception e)
						{
							// The exception is logged and swallowed. If it was thrown before the
							// rotation was updated, the list and index are unchanged, so the same
							// channel is tried again on the next heartbeat.
							Console.WriteLine("{0} - Map streaming to {1} ({2}) in ClientManager.Heartbeat() raised an exception:", DateTime.Now, Username, Connection.RemoteEndPoint.Address);
							Console.WriteLine(e.Message);
							Console.WriteLine(e.StackTrace);
						}
					}
					else if(AssetDownloads.Count > 0)
					{
						AssetDownload download = AssetDownloads[0];

						const int iMessageHeaderSizeEstimate = 20;
						// Payload per message is the MTU minus a 20-byte header estimate; for
						// example, an MTU of 1408 gives 1388 bytes.
						int iBytesToSend = Connection.Peer.Configuration.MaximumTransmissionUnit - iMessageHeaderSizeEstimate;

						// The extra 7 bytes cover the 1-byte type, the 2-byte ticket id and the
						// 4-byte total length written on the first message.
						NetOutgoingMessage msg = ActiveProjectManager.Server.CreateMessage(7 + iBytesToSend);

						// WriteNextChunkMessage returns true to signal end of stream.
						if(download.WriteNextChunkMessage(msg, iBytesToSend))
							AssetDownloads.RemoveAt(0);

						// Only use the reliable channel for streaming, so that we can pace the load properly.
						Connection.SendMessage(msg, NetDeliveryMethod.ReliableOrdered, ProjectManager.StreamingChannelIndex);
					}
				}
			}
		}

		public void CreateAssetUpload(ProjectAssetEntry _assetEntry)
		{
			// An existing upload with the same asset id is replaced.
			AssetUploads[_assetEntry.Id] = new AssetUpload(_assetEntry);
		}
	}
}
