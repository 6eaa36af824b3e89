/*
 * Runs a Lidgren network server that hosts shared projects, keeps a registry of project managers,
 * and in authenticated mode advertises itself to a master server. The constructor only reads state
 * from disk: a persistent instance id, an optional authentication salt, template names and every
 * project folder. Start opens the socket, and Tick must then be called repeatedly; each call
 * drains client messages, services the master connection and runs the autosave check. A connection
 * first passes a protocol-version check at approval, then authenticates with its first data
 * message, which stores a ClientManager in the connection Tag. Later messages go to the client's
 * open project first and fall back to server-level commands such as listing, creating, deleting or
 * opening projects. Connections that asked for the project list receive broadcasts when projects
 * are created or deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using CraftStudioCommon;
using Lidgren.Network;
using static CraftStudioCommon.Network;
using CraftStudioMasterCommon;
using Ionic.Zip;

namespace CraftStudioServer
{
	/// <summary>
	/// Extends NetServer, so ReadMessage, CreateMessage, SendMessage, Recycle and Shutdown below
	/// all act on this peer's own socket.
	/// </summary>
	internal class Server : NetServer
	{
		public const int AdvertisingInterval = 50; // Seconds
		/// <summary>
		/// Every InternalSaveAllProjects call, including manual ones, resets the next autosave to
		/// this many seconds after that call.
		/// </summary>
		public const int AutoSaveInterval = 600; // Seconds

		/// <summary>
		/// Written at the start of each advertising request to the master; it is separate from the
		/// client ProtocolVersion checked at connection approval.
		/// </summary>
		private const ushort MasterProtocolVersion = 2;

		/// <summary>
		/// Directory of the executing assembly. Templates, projects and the id and salt files are
		/// all resolved against it, and several methods set the process current directory to it
		/// before using relative paths.
		/// </summary>
		public readonly string RootPath;

		/// <summary>
		/// Gets a list of the project managers, indexed by project GUID
		/// </summary>
		public Dictionary<Guid, ProjectManager> ProjectManagers { get; private set; }

		/// <summary>
		/// Gets a list of server administrators' usernames
		/// </summary>
		public readonly List<string> Administrators;

		/// <summary>
		/// Gets whether client authentication is enabled on the server
		/// </summary>
		public readonly bool EnableClientAuthentication;

		/// <summary>
		/// Gets the number of unacknowledged messages clients can have at a given time when receiving streamed files
		/// </summary>
		public readonly int StreamingMaxUnackedMessages;

		/// <summary>
		/// Set only in Start when authentication is enabled, from the master host's /ip response,
		/// and sent to clients in the hail response.
		/// </summary>
		private string mstrPublicIPAddress;
		/// <summary>
		/// Read from ServerId.dat, or generated and written there, so it stays the same across
		/// restarts; it is sent in hail responses and advertisements.
		/// </summary>
		private readonly string mstrServerInstanceUniqueId;
		/// <summary>
		/// Assigned only when authentication is enabled and left null otherwise; it is used to
		/// verify client keys and is sent to the master in each advertisement.
		/// </summary>
		private readonly string mstrServerSalt;
		/// <summary>
		/// Starts at the current time, but SetupMasterClient moves it 10 seconds ahead before
		/// PumpMaster first checks it.
		/// </summary>
		private DateTime mNextAdvertisingTime = DateTime.Now;
		private DateTime mNextSavingTime = DateTime.Now.AddSeconds(AutoSaveInterval);
		/// <summary>
		/// Marks the first transition to Connected, so PumpMaster can advertise at once instead of
		/// waiting for the timer.
		/// </summary>
		private bool mbHasMasterClientConnected;
		/// <summary>
		/// A second Lidgren peer used only to talk to the master server. SetupMasterClient replaces
		/// it on every reconnection.
		/// </summary>
		private NetClient mMasterClient;
		private IPEndPoint mMasterServerEndPoint;
		/// <summary>
		/// Connections that queried the project list and have not disconnected. They receive the
		/// CreateProject and DeleteProject broadcasts.
		/// </summary>
		private List<NetConnection> mlProjectListConnections = new List<NetConnection>();
		/// <summary>
		/// Template zip names without the extension, collected once in the constructor.
		/// </summary>
		private List<string> mlTemplateNames = new List<string>();

		/// <summary>
		/// A manager key that allows to remotly shut down the server or save its projects
		/// </summary>
		private readonly string mstrManagerKey;

		/// <summary>
		/// The host of the master server, which vouches for clients and lists servers
		/// </summary>
		private readonly string mstrMasterHost;

		/// <summary>
		/// ProjectManager instances are built here with this server as argument, so RootPath and
		/// the streaming and admin settings are assigned before that. No socket opens until Start.
		/// </summary>
		public Server
		(
			IPAddress _bindAddress,
			int _iPort,
			List<string> _lAdmins,
			bool _bEnableClientAuth,
			int _iStreamingMaxUnackedMessages,
			string _strManagerKey,
			string _strMasterHost
		) : base(new NetPeerConfiguration(AppIdentifier))
		{
			RootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			Administrators = _lAdmins;
			EnableClientAuthentication = _bEnableClientAuth;
			StreamingMaxUnackedMessages = _iStreamingMaxUnackedMessages;

			// Compute this server's globally unique instance Id
			try
			{
				// Any failure to open or read the file, including the file not existing yet, falls
				// into the catch, which generates a new GUID string and writes it.
				using (FileStream idStream = File.OpenRead(Path.Combine(RootPath, "ServerId.dat")))
				using (BinaryReader reader = new BinaryReader(idStream))
				{
					// Reads a length-prefixed string, which matches the BinaryWriter.Write(string)
					// used when the file is created.
					mstrServerInstanceUniqueId = reader.ReadString();
				}
			}
			catch
			{
				mstrServerInstanceUniqueId = Guid.NewGuid().ToString();
				using (FileStream idStream = File.OpenWrite(Path.Combine(RootPath, "ServerId.dat")))
				using (BinaryWriter writer = new BinaryWriter(idStream))
				{
					writer.Write(mstrServerInstanceUniqueId);
				}
			}

			// Compute the authentication salt
			if (EnableClientAuthentication)
			{
				// Same read-or-create pattern as the instance id, producing a 32-character random
				// salt on first run.
				try
				{
					using (FileStream idStream = File.OpenRead(Path.Combine(RootPath, "AuthSalt.dat")))
					using (BinaryReader reader = new BinaryReader(idStream))
					{
						mstrServerSalt = reader.ReadString();
					}
				}
				catch
				{
					mstrServerSalt = RandomStringGenerator.GenerateString(32);
					using (FileStream idStream = File.OpenWrite(Path.Combine(RootPath, "AuthSalt.dat")))
					using (BinaryWriter writer = new BinaryWriter(idStream))
					{
						writer.Write(mstrServerSalt);
					}
				}
			}

			mstrManagerKey = _strManagerKey;
			mstrMasterHost = _strMasterHost;

			// Load project templates
			Directory.SetCurrentDirectory(RootPath);
			// Relative paths here resolve against RootPath because of the preceding
			// SetCurrentDirectory. Creating the folder lets a fresh install enumerate it without
			// error.
			Directory.CreateDirectory("Templates");
			foreach (string path in Directory.EnumerateFiles("Templates").ToList())
			{
				if (path.EndsWith(".zip"))
				{
					// Example: Templates plus separator plus Basic.zip splits to a last part of
					// Basic.zip, and removing the four extension characters leaves Basic.
					string[] parts = path.Split(Path.DirectorySeparatorChar);
					string name = parts[parts.Length - 1];
					name = name.Substring(0, name.Length - ".zip".Length);
					mlTemplateNames.Add(name);
				}
			}

			// Load projects
			ProjectManagers = new Dictionary<Guid, ProjectManager>();
			Directory.SetCurrentDirectory(RootPath);
			if (Directory.Exists("Projects"))
			{
				List<string> directories = Directory.EnumerateDirectories("Projects").ToList();
				Guid guid;
				foreach (string directory in directories)
				{
					string directoryName = Path.GetFileName(directory);
					// Only folder names that parse as a hyphenated GUID (format D) are loaded.
					// Other folders are ignored, including ones renamed by DeleteProject with a "
					// (deleted)" suffix.
					if (Guid.TryParseExact(directoryName, "D", out guid))
					{
						try
						{
							// A project that throws while loading is logged and skipped, so one
							// bad folder does not stop the server from starting.
							ProjectManagers[guid] = new ProjectManager(this, guid);
						}
						catch (Exception exception)
						{
							Console.WriteLine(DateTime.Now + " - Could not load project " + guid + ". Reason: " + exception.Message);
						}
					}
				}
			}

			// A null bind address keeps the configuration's default local address.
			if (_bindAddress != null) Configuration.LocalAddress = _bindAddress;
			Configuration.Port = _iPort;
			// UnconnectedData carries manager commands. ConnectionApproval must be enabled, or the
			// approval case in Pump never receives anything.
			Configuration.EnableMessageType(NetIncomingMessageType.UnconnectedData);
			Configuration.EnableMessageType(NetIncomingMessageType.DiscoveryRequest);
			Configuration.EnableMessageType(NetIncomingMessageType.ConnectionApproval);
			Configuration.MaximumConnections = int.MaxValue;
		}

		/// <summary>
		/// Declared without override, so it hides the base Start; the extra setup runs only through
		/// a Server reference. With authentication on, a failed public IP lookup is rethrown and
		/// the socket never starts.
		/// </summary>
		public void Start()
		{
			if (EnableClientAuthentication)
			{
				Console.Write("Getting public IP address for client authentication... ");
				try
				{
					WebClient client = new WebClient();
					client.Encoding = Encoding.UTF8;
					client.Proxy = null;
					mstrPublicIPAddress = client.DownloadString("http://" + mstrMasterHost + "/ip");
					Console.WriteLine(mstrPublicIPAddress);
					// The master host is resolved once here, and every later reconnection reuses
					// this endpoint with the fixed port 4231.
					mMasterServerEndPoint = new IPEndPoint(NetUtility.Resolve(mstrMasterHost), 4231);
				}
				catch
				{
					Console.WriteLine("Failed");
					throw;
				}
				SetupMasterClient();
			}
			base.Start();
		}

		/// <summary>
		/// Saves synchronously on the calling thread, then restarts the autosave countdown, so a
		/// manual save also postpones the next autosave.
		/// </summary>
		private void InternalSaveAllProjects()
		{
			foreach (ProjectManager projectManager in ProjectManagers.Values) projectManager.Save();
			mNextSavingTime = DateTime.Now.AddSeconds(AutoSaveInterval);
		}

		/// <summary>
		/// Entry point used by the manager SaveAllProjects command; it adds a console log line.
		/// </summary>
		public void SaveAllProjects()
		{
			InternalSaveAllProjects();
			Console.WriteLine(DateTime.Now + " - Done saving all projects");
		}

		/// <summary>
		/// Polls rather than blocks. How often callers run it sets message latency, advertising
		/// timing and autosave precision.
		/// </summary>
		public void Tick()
		{
			Pump();
			if (EnableClientAuthentication) PumpMaster();
			if (mNextSavingTime <= DateTime.Now) InternalSaveAllProjects();
		}

		#region Message Handling

		/// <summary>
		/// Handles every queued message by type and recycles it, then runs each project's Heartbeat
		/// once.
		/// </summary>
		private void Pump()
		{
			NetIncomingMessage message;
			while ((message = ReadMessage()) != null)
			{
				// The Tag stays null until the first Data message authenticates the connection, so
				// a null clientManager means an unauthenticated sender.
				ClientManager clientManager = message.SenderConnection != null ? (ClientManager)message.SenderConnection.Tag : null;
				switch (message.MessageType)
				{
					case NetIncomingMessageType.ConnectionApproval:
						#region Connection greeting
						{
							// First, parse the protocol version, our only hail check
							ushort protocolVersion;
							// A hail too short for a UInt16 throws, and the connection is denied
							// without a reason.
							try
							{
								protocolVersion = message.ReadUInt16();
							}
							catch
							{
								// Message can't be parsed
								message.SenderConnection.Deny();
								break;
							}

							// Check protocol version and deny if it doesn't match
							if (protocolVersion != ProtocolVersion)
							{
								// Example: a client at version 3 connecting to a server at version
								// 4 is told the client must be updated; a higher client version
								// names the server instead.
								message.SenderConnection.Deny("Mismatched protocol version (got " + protocolVersion + ", expected " + ProtocolVersion + "). " +
									(protocolVersion < ProtocolVersion ? "Client" : "Server") + " must be updated");
							}
							else
							{
								// Approve connection and send the authentication flag
								NetOutgoingMessage hailResponse = CreateMessage();
								// Layout the client must read: one bool bit and padding to a byte
								// boundary, then the public IP and instance id strings only when
								// the bool is true.
								hailResponse.Write(EnableClientAuthentication);
								hailResponse.WritePadBits();

								if (EnableClientAuthentication)
								{
									hailResponse.Write(mstrPublicIPAddress);
									hailResponse.Write(mstrServerInstanceUniqueId);
								}

								message.SenderConnection.Approve(hailResponse);
							}
						}
						break;
					#endregion
					case NetIncomingMessageType.StatusChanged:
						// The status byte is followed by a reason string, which is read only in
						// the Disconnected case.
						NetConnectionStatus status = (NetConnectionStatus)message.ReadByte();
						switch (status)
						{
							case NetConnectionStatus.Connected:
								break;
							case NetConnectionStatus.Disconnected:
								string disconnectionReason = message.ReadString();
								if (!String.IsNullOrWhiteSpace(disconnectionReason))
								{
									string name =
										clientManager != null ?
											string.Concat(clientManager.Username, " (", message.SenderConnection.RemoteEndPoint.Address, ")") :
											"Client " + message.SenderConnection.RemoteEndPoint.Address;
									Console.WriteLine(string.Concat(DateTime.Now, " - ", name, " disconnected: ", disconnectionReason));
								}
								// Runs on every disconnection, including unauthenticated ones;
								// removing a connection that is not in the list has no effect.
								mlProjectListConnections.Remove(message.SenderConnection);

								if (clientManager != null && clientManager.ActiveProjectManager != null)
									clientManager.ActiveProjectManager.OnClientDisconnected(message.SenderConnection);

								break;
						}
						break;
					case NetIncomingMessageType.Data:
						// The first Data message must be the login: username string, account type
						// byte, then a key string only when authentication is enabled. Any read
						// failure disconnects.
						if (clientManager == null)
						{
							#region Client authentication
							string strUsername;
							UserAccountType accountType;
							string strAuth;
							try
							{
								strUsername = message.ReadString();
								accountType = (UserAccountType)message.ReadByte();
								strAuth = EnableClientAuthentication ? message.ReadString() : null;
							}
							catch
							{
								message.SenderConnection.Disconnect("Invalid message received");
								break;
							}

							// With authentication off, the username is accepted exactly as sent.
							if (!EnableClientAuthentication || CheckClientAuthentication(strUsername, accountType, strAuth))
							{
								// Authentication successful
								bool bIsServerAdmin = Administrators.Contains(strUsername);
								// Storing the ClientManager in the Tag marks the connection as
								// authenticated for all its later messages.
								message.SenderConnection.Tag = new ClientManager
								(
									message.SenderConnection,
									StreamingMaxUnackedMessages,
									strUsername,
									accountType,
									bIsServerAdmin
								);

								// Tell the client his server admin status
								NetOutgoingMessage msgAuth = CreateMessage();
								msgAuth.Write((byte)ServerMessageType.AuthenticationSuccessful);
								msgAuth.Write((byte)(bIsServerAdmin ? 1 : 0));
								message.SenderConnection.SendMessage(msgAuth, NetDeliveryMethod.ReliableOrdered, 0);
							}
							else
							{
								// Disconnect this client
								message.SenderConnection.Disconnect("Invalid authentication key");
							}
							break;
							#endregion
						}
						else
						{
							#region Client messages
							ClientMessageType clientMessageType;
							try
							{
								// Only IndexOutOfRangeException from this read is caught. On it
								// the client is disconnected and detached from its open project at
								// once, without waiting for the Disconnected status.
								clientMessageType = (ClientMessageType)message.ReadByte();
							}
							catch (IndexOutOfRangeException)
							{
								message.SenderConnection.Disconnect("Client sent invalid data");
								if (clientManager.ActiveProjectManager != null) clientManager.ActiveProjectManager.OnClientDisconnected(message.SenderConnection);
								break;
							}

							// Delegate the message to the project manager
							if (clientManager.ActiveProjectManager == null ||
								!clientManager.ActiveProjectManager.ProcessClientMessage(clientManager, clientMessageType, message))
							{
								// Process the message as a server message
								switch (clientMessageType)
								{
									case ClientMessageType.QueryProjectList:
										if (clientManager.ActiveProjectManager != null)
										{
											Console.WriteLine(DateTime.Now + " - Client " + clientManager.Connection.RemoteEndPoint.Address +
												" (" + clientManager.Username + ") has requested the project list but already has a project open");
										}
										else
										{
											// The Contains check keeps the subscriber list free of
											// duplicate entries.
											if (!mlProjectListConnections.Contains(message.SenderConnection)) mlProjectListConnections.Add(message.SenderConnection);
											SendProjectList(message.SenderConnection, clientManager.Username);
										}
										break;
									case ClientMessageType.GetTemplateList:
										SendTemplateList(message.SenderConnection);
										break;
									case ClientMessageType.CreateProject:
										// Creating, deleting and rescanning projects are limited
										// to usernames in Administrators; other users' attempts
										// are only logged.
										if (!clientManager.IsServerAdministrator)
										{
											Console.WriteLine(DateTime.Now + " - User " + clientManager.Username + " has tried to create a project but isn't a server administrator");
										}
										else
										{
											ushort clientSideId;
											ProjectType type;
											string strName;
											string strDescription;
											Project.ProjectMembershipPolicy membershipPolicy;
											ProjectMember.MemberRole defaultMemberRole;
											string strProjectTemplate;

											try
											{
												clientSideId = message.ReadUInt16();
												type = (ProjectType)message.ReadByte();
												strName = message.ReadString();
												strDescription = message.ReadString();
												membershipPolicy = (Project.ProjectMembershipPolicy)message.ReadByte();
												defaultMemberRole = (ProjectMember.MemberRole)message.ReadByte();
												strProjectTemplate = message.ReadString();
											}
											catch
											{
												// A malformed request is dropped without a reply,
												// and the client stays connected.
												break;
											}

											Guid guid = Guid.NewGuid();

											// The client-side id is echoed back so the client can
											// match the reply to its request. A null result from
											// validation sends nothing.
											if (CreateProject(guid, type, strName, strDescription, membershipPolicy, defaultMemberRole, strProjectTemplate, clientManager.Username) != null)
											{
												// Send the response to the client so it can actually create a GUID
												NetOutgoingMessage msgResult = CreateMessage();
												msgResult.Write((byte)ServerMessageType.ProjectCreatedTicket);
												msgResult.Write(clientSideId);
												msgResult.Write(guid.ToByteArray());
												message.SenderConnection.SendMessage(msgResult, NetDeliveryMethod.ReliableOrdered, 0);
											}
										}
										break;
									case ClientMessageType.DeleteProject:
										if (!clientManager.IsServerAdministrator)
										{
											Console.WriteLine(DateTime.Now + " - User " + clientManager.Username + " has tried to delete a project but isn't a server administrator");
										}
										else
										{
											Guid projectGuid;
											try
											{
												// GUIDs travel as the 16 raw bytes of ToByteArray,
												// the same form used in outgoing messages.
												projectGuid = new Guid(message.ReadBytes(16));
											}
											catch
											{
												break;
											}
											// DeleteProject ignores GUIDs that are not loaded.
											DeleteProject(projectGuid);
										}
										break;
									case ClientMessageType.LoadProjects:
										if (!clientManager.IsServerAdministrator)
										{
											Console.WriteLine(DateTime.Now + " - User " + clientManager.Username + " has tried to scan for new projects to loa dbut isn't a server administrator");
										}
										else
										{
											LoadProjects();
										}
										break;
									case ClientMessageType.OpenProject:
										// Opening a project or requesting membership while a
										// project is already open is refused and logged.
										if (clientManager.ActiveProjectManager != null)
										{
											Console.WriteLine(DateTime.Now + " - Client " + clientManager.Connection.RemoteEndPoint.Address +
												" (" + clientManager.Username + ") has tried to open a project but already has one open");
										}
										else
										{
											Guid projectGuid;
											try
											{
												projectGuid = new Guid(message.ReadBytes(16));
											}
											catch
											{
												break;
											}

											ProjectManager projectManager;
											if (ProjectManagers.TryGetValue(projectGuid, out projectManager))
											{
												// Try to add this client to the project
												string strError;
												// If the project refuses, the whole connection is
												// dropped with the project's reason, not just the
												// open request.
												if (!projectManager.OnClientConnected(message.SenderConnection, out strError))
												{
													message.SenderConnection.Disconnect(strError);
												}
											}
											else
											{
												message.SenderConnection.Disconnect("No such project on this server");
											}
										}
										break;
									case ClientMessageType.RequestProjectMembership:
										if (clientManager.ActiveProjectManager != null)
										{
											Console.WriteLine(DateTime.Now + " - Client " + clientManager.Connection.RemoteEndPoint.Address +
												" (" + clientManager.Username + ") has tried to request membership to a project but already has one open");
										}
										else
										{
											ushort clientSideId;
											Guid projectGuid;
											try
											{
												clientSideId = message.ReadUInt16();
												projectGuid = new Guid(message.ReadBytes(16));
											}
											catch
											{
												break;
											}

											ProjectManager projectManager;
											if (ProjectManagers.TryGetValue(projectGuid, out projectManager))
											{
												// Add the membership request to the project
												projectManager.AddMembershipRequest(clientManager.Username, clientManager.AccountType);

												// Send the result to the client
												NetOutgoingMessage msgResult = CreateMessage();
												msgResult.Write((byte)ServerMessageType.ProjectMembershipRequestAdded);
												msgResult.Write(clientSideId);
												msgResult.Write(projectGuid.ToByteArray());
												message.SenderConnection.SendMessage(msgResult, NetDeliveryMethod.ReliableOrdered, 0);
											}
											else
											{
												message.SenderConnection.Disconnect("No such project on this server");
											}
										}
										break;
									default:
										// Any server-level type not handled above ends the
										// connection.
										message.SenderConnection.Disconnect("Client sent invalid data");
										Console.WriteLine("{0} - Client {1} ({2}) sent invalid message type {3}", DateTime.Now, clientManager.Connection.RemoteEndPoint.Address, clientManager.Username, clientMessageType);
										break;
								}
							}
							break;
							#endregion
						}
					case NetIncomingMessageType.UnconnectedData:
						// Manager commands are disabled when no key was configured. With a key,
						// only packets whose key matches can stop the server or save all projects;
						// the rest are dropped without reply.
						if (mstrManagerKey != null)
						{
							#region Manager message
							string strKey;
							ServerManagerMessageType serverManagerMessageType;
							try
							{
								strKey = message.ReadString();
								serverManagerMessageType = (ServerManagerMessageType)message.ReadByte();
							}
							catch
							{
								break;
							}

							if (strKey == mstrManagerKey)
							{
								switch (serverManagerMessageType)
								{
									case ServerManagerMessageType.StopServer:
										// Shutdown is inherited from the peer and sends this
										// reason to connected clients.
										Shutdown("Server shutting down");
										break;
									case ServerManagerMessageType.SaveAllProjects:
										SaveAllProjects();
										break;
								}
							}
							#endregion
						}
						break;
					case NetIncomingMessageType.VerboseDebugMessage:
					case NetIncomingMessageType.DebugMessage:
					case NetIncomingMessageType.WarningMessage:
					case NetIncomingMessageType.ErrorMessage:
						Console.WriteLine(DateTime.Now + " - " + message.ReadString());
						break;
				}
				// Every message, handled or not, is returned to the peer's pool once its case is
				// done.
				Recycle(message);
			}

			// Execute server project logic; clients process project logic themselves
			foreach (var pair in ProjectManagers)
			{
				// Runs once per call after the queue is empty, for every loaded project whether or
				// not any client is connected.
				pair.Value.Heartbeat();
			}
		}

		#endregion

		#region Authentication & Masterlist Advertising

		/// <summary>
		/// Called each Tick only when authentication is on. Master replies are read and thrown
		/// away, and only the connection status drives what happens.
		/// </summary>
		private void PumpMaster()
		{
			// Discard incoming messages from the master server
			while ((mMasterClient.ReadMessage()) != null) { }

			// After SetupMasterClient the timer is 10 seconds out, so an unreachable master is
			// retried about every 10 seconds, while a live link re-advertises every
			// AdvertisingInterval seconds.
			if (!mbHasMasterClientConnected && mMasterClient.ConnectionStatus == NetConnectionStatus.Connected)
			{
				// The master client has just connected, start advertising
				mbHasMasterClientConnected = true;
				Advertise();
			}
			else if (mNextAdvertisingTime <= DateTime.Now)
			{
				// Other states, such as a connect still in progress, do nothing and leave the
				// timer expired, so the status is checked again on every Tick.
				switch (mMasterClient.ConnectionStatus)
				{
					case NetConnectionStatus.Connected:
						Advertise();
						break;
					case NetConnectionStatus.Disconnected:
						// Retry connection
						SetupMasterClient();
						break;
					case NetConnectionStatus.None:
						SetupMasterClient();
						break;
				}
			}
		}

		/// <summary>
		/// Replaces the master client and clears the connected flag, so the next Connected status
		/// triggers an immediate advertisement.
		/// </summary>
		private void SetupMasterClient()
		{
			mbHasMasterClientConnected = false;
			mNextAdvertisingTime = DateTime.Now.AddSeconds(10.0);

			// Shut down the old client, if any
			if (mMasterClient != null)
			{
				try
				{
					// Errors while shutting down the old client are ignored, because a new client
					// replaces it either way.
					mMasterClient.Shutdown(string.Empty);
				}
				catch { }
				mMasterClient = null;
			}

			// Connect to the master server
			mMasterClient = new NetClient(new NetPeerConfiguration("CraftStudioMaster"));
			mMasterClient.Start();

			NetOutgoingMessage message = mMasterClient.CreateMessage();
			// The connect hail carries two string fields followed by a byte.
			message.Write("");
			message.Write("");
			message.Write((byte)0); // Main connection
			try
			{
				// Connect failures are only logged. PumpMaster tries again when the timer next
				// expires and the status is None or Disconnected.
				mMasterClient.Connect(mMasterServerEndPoint, message);
			}
			catch (NetException exception)
			{
				Console.WriteLine("{0} - Could not connect to master server for advertising:", DateTime.Now);
				Console.WriteLine(exception.Message);
				Console.WriteLine(exception.StackTrace);
			}
		}

		/// <summary>
		/// Sends the master a snapshot of this server and each loaded project, then pushes the
		/// timer forward before anything can return early.
		/// </summary>
		private void Advertise()
		{
			// An early return on a null address therefore still waits a full interval before the
			// next try.
			mNextAdvertisingTime = DateTime.Now.AddSeconds(AdvertisingInterval);

			IPAddress localAddress = IPAddress.None;
			IPAddress mask;
			try
			{
				// If GetMyAddress throws, localAddress stays IPAddress.None and advertising goes
				// on with it; only a null result stops here.
				localAddress = NetUtility.GetMyAddress(out mask);
			}
			catch { }

			if (localAddress == null)
			{
				Console.WriteLine("{0} - Could not advertise to master server, local address is null", DateTime.Now);
				return;
			}

			NetOutgoingMessage message = mMasterClient.CreateMessage(1024);
			message.Write((byte)MasterClientMessageType.AdvertisingRequest);

			// Send server information
			message.Write(MasterProtocolVersion);
			message.Write(mstrServerInstanceUniqueId);
			// Pairs the local address with this server's listening port.
			message.Write(new IPEndPoint(localAddress, Port));
			message.Write(mstrServerSalt);

			message.Write((byte)ProjectManagers.Count);
			foreach (ProjectManager projectManager in ProjectManagers.Values)
			{
				message.Write(projectManager.Project.GUID.ToByteArray());
				message.Write((byte)projectManager.Project.Type);
				message.Write(projectManager.Project.Name);
				message.Write((byte)projectManager.Project.MembershipPolicy);
				message.Write(projectManager.Project.OnlineMembers);
				message.Write((ushort)projectManager.Project.MembersById.Count);
				message.Write(projectManager.Project.Description);
			}

			// After the reliable advertisement, an empty unconnected packet is sent from this
			// server's own socket to the master endpoint.
			mMasterClient.SendMessage(message, NetDeliveryMethod.ReliableOrdered);
			SendUnconnectedMessage(CreateMessage(), mMasterServerEndPoint);
		}

		#endregion

		#region Client Authentication

		/// <summary>
		/// Succeeds only when the client's key exactly equals the key the master library derives
		/// from the same username, account type and this server's salt.
		/// </summary>
		private bool CheckClientAuthentication(string _strUsername, UserAccountType _accountType, string _strKey)
		{
			return _strKey == CraftStudioMasterCommon.Authentication.ComputeAuthenticationKey(_strUsername, _accountType, mstrServerSalt);
		}

		#endregion

		#region Server Message Handling

		/// <summary>
		/// Returns null when validation fails, before anything is written to disk. Otherwise the
		/// project is saved, registered, broadcast to list subscribers and returned.
		/// </summary>
		private Project CreateProject
		(
			Guid _guid,
			ProjectType _type,
			string _strName,
			string _strDescription,
			Project.ProjectMembershipPolicy _membershipPolicy,
			ProjectMember.MemberRole _defaultMemberRole,
			string _strProjectTemplate,
			string _strProjectAdminName
		)
		{
			// Whitespace-only names are rejected. An empty description is allowed, but one over
			// MaxDescriptionLength is not.
			if (String.IsNullOrWhiteSpace(_strName) || _strName.Length > Project.MaxNameLength) return null;
			if (_strDescription.Length > Project.MaxDescriptionLength) return null;

			ProjectManager projectManager = null;
			// An empty template name skips extraction, and a name with no matching zip also falls
			// back to a new empty project.
			if (_strProjectTemplate.Length > 0)
			{
				// Apply a template

				// Create the project directory
				string strPath = Path.Combine(RootPath, "Projects", _guid.ToString());

				// Extract the project template into the project directory
				string strTemplatePath = Path.Combine(RootPath, "Templates", _strProjectTemplate + ".zip");
				if (File.Exists(strTemplatePath))
				{
					using (var zip = new ZipFile(strTemplatePath))
					{
						// The zip is extracted into the GUID-named folder before ProjectManager
						// loads the project from that same GUID.
						zip.ExtractAll(strPath);
					}
					projectManager = new ProjectManager(this, _guid);
				}
			}

			if (projectManager == null)
			{
				// No (or invalid) template was applied, create a new project
				projectManager = new ProjectManager(this, new Project(_guid, true));
			}

			// The request's type, name, description, policy and default role overwrite whatever
			// the template carried.
			Project project = projectManager.Project;
			project.Type = _type;
			project.Name = _strName;
			project.Description = _strDescription;
			project.MembershipPolicy = _membershipPolicy;
			project.DefaultMemberRole = _defaultMemberRole;

			// The creator becomes an Administrator with the next free member id, indexed in both
			// member maps. The account type is fixed at RPCraftStudio whatever account the creator
			// logged in with.
			ProjectMember projectAdmin = new ProjectMember(project.GetNextMemberId(), _strProjectAdminName, UserAccountType.RPCraftStudio, ProjectMember.MemberRole.Administrator);
			project.MembersById[projectAdmin.Id] = projectAdmin;
			project.MembersByName[projectAdmin.Username] = projectAdmin;
			// Saved before registration, so the project is on disk before any list or
			// advertisement can include it.
			projectManager.Save();

			ProjectManagers[project.GUID] = projectManager;
			if (mlProjectListConnections.Count > 0)
			{
				NetOutgoingMessage projectListMessage = CreateMessage();
				projectListMessage.Write((byte)ServerMessageType.CreateProject);
				projectListMessage.Write(project.GUID.ToByteArray());
				projectListMessage.Write((byte)project.Type);
				projectListMessage.Write(project.Name);
				projectListMessage.Write(project.Description);
				projectListMessage.Write((byte)project.MembershipPolicy);
				projectListMessage.Write(project.OnlineMembers);
				projectListMessage.Write((ushort)project.MembersById.Count);

				// Field order matches each entry in SendProjectList, so clients can parse both
				// with the same reader.
				SendMessage(projectListMessage, mlProjectListConnections, NetDeliveryMethod.ReliableOrdered, 0);
			}

			return project;
		}

		/// <summary>
		/// Rescan that adds only folders not already loaded, logging failures per project. Newly
		/// loaded projects are not broadcast to list subscribers.
		/// </summary>
		private void LoadProjects()
		{
			Directory.SetCurrentDirectory(RootPath);
			if (Directory.Exists("Projects"))
			{
				List<string> directories = Directory.EnumerateDirectories("Projects").ToList();
				Guid guid;
				foreach (string directory in directories)
				{
					string directoryName = Path.GetFileName(directory);
					if (Guid.TryParseExact(directoryName, "D", out guid) && !ProjectManagers.ContainsKey(guid))
					{
						try
						{
							ProjectManagers[guid] = new ProjectManager(this, guid);
							Console.WriteLine(DateTime.Now + " - Loading project \"" + guid + "\"");
						}
						catch (Exception exception)
						{
							Console.WriteLine(DateTime.Now + " - Could not load project " + guid + ". Reason: " + exception.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// Closes and unregisters the manager, then renames its folder with a " (deleted)" suffix.
		/// The data stays on disk, but the new name no longer parses as a GUID when folders are
		/// loaded.
		/// </summary>
		private void DeleteProject(Guid _guid)
		{
			ProjectManager projectManager;
			if (!ProjectManagers.TryGetValue(_guid, out projectManager)) return;

			projectManager.Close();
			ProjectManagers.Remove(_guid);

			Directory.SetCurrentDirectory(RootPath);
			Directory.Move(Path.Combine("Projects", _guid.ToString()), Path.Combine("Projects", _guid.ToString() + " (deleted)"));

			if (mlProjectListConnections.Count > 0)
			{
				NetOutgoingMessage projectListMessage = CreateMessage();
				projectListMessage.Write((byte)ServerMessageType.DeleteProject);
				projectListMessage.Write(_guid.ToByteArray());

				SendMessage(projectListMessage, mlProjectListConnections, NetDeliveryMethod.ReliableOrdered, 0);
			}
		}

		/// <summary>
		/// A project is listed if its policy is not Closed, or if the user is a member whose role
		/// is neither Blacklisted nor RequestPendingApproval. Example: a Closed project appears for
		/// its administrator but not for a user whose request is still pending.
		/// </summary>
		private void SendProjectList(NetConnection _connection, string _strUsername)
		{
			List<Project> lProjects = new List<Project>();
			ProjectMember projectMember;
			foreach (ProjectManager projectManager in ProjectManagers.Values)
			{
				if (projectManager.Project.MembershipPolicy != Project.ProjectMembershipPolicy.Closed ||
				   (projectManager.Project.MembersByName.TryGetValue(_strUsername, out projectMember) &&
					projectMember.Role != ProjectMember.MemberRole.Blacklisted && projectMember.Role != ProjectMember.MemberRole.RequestPendingApproval))
				{
					lProjects.Add(projectManager.Project);
				}
			}

			// The leading 2 covers the type and count bytes; for 3 projects the initial buffer is
			// 2 + 447 = 449 bytes.
			NetOutgoingMessage message = CreateMessage(2 + 149 * lProjects.Count); // The size may increase; this is just the initial allocation although already practically exact
			message.Write((byte)ServerMessageType.ProjectList);
			message.Write((byte)lProjects.Count);
			foreach (Project project in lProjects)
			{
				message.Write(project.GUID.ToByteArray());
				message.Write((byte)project.Type);
				message.Write(project.Name);
				message.Write(project.Description);
				message.Write((byte)project.MembershipPolicy);
				message.Write(project.OnlineMembers);
				message.Write((ushort)project.MembersById.Count);
			}
			_connection.SendMessage(message, NetDeliveryMethod.ReliableOrdered, 0);
		}

		/// <summary>
		/// Sends the names captured by the constructor; zips added later are not offered.
		/// </summary>
		private void SendTemplateList(NetConnection _connection)
		{
			// For 2 templates the initial buffer is 1 + 128 = 129 bytes.
			NetOutgoingMessage message = CreateMessage(1 + 64 * mlTemplateNames.Count); // The size may increase; this is just the initial allocation although already practically exact
			message.Write((byte)ServerMessageType.TemplateList);
			message.Write((byte)mlTemplateNames.Count);
			foreach (string strTemplateName in mlTemplateNames)
			{
				message.Write(strTemplateName);
			}
			_connection.SendMessage(message, NetDeliveryMethod.ReliableOrdered, 0);
		}

		#endregion
	}
}
