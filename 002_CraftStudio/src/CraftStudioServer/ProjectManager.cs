/*
 * Owns one open project on the server. It holds the Project data, the loaded assets, lazily loaded
 * revisions, text-editing OT instances, the whiteboard document, connected clients and per-member
 * curse flags. Opening a project creates its folder, makes that folder the process's current
 * directory and holds Project.dat open exclusively. The Guid constructor then deserializes the
 * project and loads every asset, the members and the whiteboard. All asset, member and whiteboard
 * files use paths relative to that current directory, so SetupProjectDirectory resets it before
 * Save and before loading a revision. Metadata and game-control handlers validate a client
 * message, update Project and broadcast the change to every connection.
 */
using CraftStudioCommon;
using static CraftStudioCommon.Network;
using CraftStudioCommon.ProjectData;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
namespace CraftStudioServer {
	partial class ProjectManager {
		/// <summary>
		/// Sequence channel used for chat replies; the other broadcasts in these files use channel
		/// 0.
		/// </summary>
		public const Int32 ChatChannelIndex             = 2;
		public const Int32 StreamingChannelIndex        = 1;
		#region Variables
		Random Random;
		MD5 MD5;
		/// <summary>
		/// Keys are (asset id, revision id). A null value means the revision is known but not
		/// loaded yet; TryGetAssetRevision fills it in on first use.
		/// </summary>
		Dictionary<KeyValuePair<UInt16, UInt16>, Asset> maAssetRevisions;
		Document mWhiteboard;
		OTInstance mWhiteboardInstance;
		/// <summary>
		/// Holds one OTInstance per Document or Script asset id, created when the asset is loaded
		/// or created.
		/// </summary>
		Dictionary<UInt16, OTInstance> mOTInstances;
		/// <summary>
		/// Connections that receive project-wide broadcasts. Several senders check Count first so
		/// they skip building a message when nobody is connected.
		/// </summary>
		List<NetConnection> mlConnections;
		Dictionary<UInt16, List<NetConnection>> maAssetChannels;
		List<NetConnection> mlModeratorConnections;
		List<NetConnection> mlModeratorRoomSubscribers;
		List<ClientManager> mlClients;
		Dictionary<UInt16, ClientManager> maClientsByMemberId;
		/// <summary>
		/// Curse flags per member id, changed by /curse and /uncurse and kept only in memory.
		/// </summary>
		Dictionary<UInt16, MemberCurseType> maCursesByMemberId;
		#endregion
		#region Properties
		public Server Server { get; private set; }
		public Project Project { get; private set; }
		public FileStream ProjectFile { get; private set; }
		public Dictionary<UInt16, Asset> Assets { get; private set; }
		#endregion
		#region Constructors
		/// <summary>
		/// Shared setup for both public constructors. It allocates every collection and a default
		/// whiteboard, so the object is usable before a project is loaded.
		/// </summary>
		ProjectManager(Server _server) {
			Random = new Random();
			MD5 = MD5.Create();
			Server = _server;
			mlConnections = new List<NetConnection>();
			maAssetRevisions = new Dictionary<KeyValuePair<UInt16, UInt16>, Asset>();
			mlModeratorConnections = new List<NetConnection>();
			mlModeratorRoomSubscribers = new List<NetConnection>();
			mlClients = new List<ClientManager>();
			maClientsByMemberId = new Dictionary<UInt16, ClientManager>();
			maCursesByMemberId = new Dictionary<UInt16, MemberCurseType>();
			Assets = new Dictionary<UInt16, Asset>();
			maAssetChannels = new Dictionary<UInt16, List<NetConnection>>();
			mOTInstances = new Dictionary<UInt16, OTInstance>();
			CreateDefaultWhiteboard();
			mWhiteboardInstance = new OTInstance();
		}
		/// <summary>
		/// Wraps an already-built Project. Only the project file is opened; no assets or members
		/// are read from disk.
		/// </summary>
		public ProjectManager(Server _server, Project _project) : this(_server) {
			Project = _project;
			OpenProjectFile(_project.GUID);
		}
		/// <summary>
		/// Loads a project from its folder. OpenProjectFile must run first: it creates the folder,
		/// makes it the current directory and opens Project.dat, and every relative path below
		/// depends on that.
		/// </summary>
		public ProjectManager(Server _server, Guid _projectGuid) : this(_server) {
			OpenProjectFile(_projectGuid);
			try {
				BinaryReader bnrProject = new BinaryReader(ProjectFile);
				Project = Project.Deserialize(_projectGuid, bnrProject);
			} catch (EndOfStreamException exc) {
				Console.WriteLine("End of stream while reading project file");
				Console.WriteLine(exc.Message);
				Console.WriteLine(exc.StackTrace);
				throw;
			}
			//  Load assets
			Directory.CreateDirectory("Assets");
			Int32 iLoadedAssetCount = 0;
			// Each ProjectAssetEntry gets an asset in Assets, either loaded or a blank
			// replacement, so the reported count equals the number of asset entries.
			foreach (ProjectEntry entry in Project.EntriesById.Values) {
				if (entry is ProjectAssetEntry) {
					LoadAssetAndRevisions((ProjectAssetEntry)entry);
					iLoadedAssetCount++;
				}
			}
			//  Load project members
			if (File.Exists("Members.dat")) {
				// Members.dat is optional; when it is absent, nothing is read from it.
				using (FileStream fsmMembers = File.OpenRead("Members.dat")) {
					using (BinaryReader bnrMembers = new BinaryReader(fsmMembers)) {
						Project.DeserializeMembers(bnrMembers);
					}
				}
			}
			//  Load project whiteboard
			if (File.Exists("Whiteboard.dat"))
				mWhiteboard = (Document)Asset.LoadFromFile(Asset.NullEntryId, ProjectEntryType.Document, "Whiteboard.dat", true);
			else
				CreateDefaultWhiteboard();
			// A new OTInstance replaces the one made by the base constructor, so editing starts
			// fresh against the whiteboard just loaded or created.
			mWhiteboardInstance = new OTInstance();
			Console.WriteLine("{0}: {1} assets, {2} members loaded", Project.Name, iLoadedAssetCount, Project.MembersById.Count);
		}
		void CreateDefaultWhiteboard() {
			mWhiteboard = new Document(Asset.NullEntryId, true);
			mWhiteboard.Content = "\0" + (char)112 + (char)1 + "Welcome!";
		}
		/// <summary>
		/// Sets the process-wide current directory, so every later relative path resolves inside
		/// this project's folder until something changes it again. FileShare.None gives this stream
		/// exclusive access to Project.dat while it stays open.
		/// </summary>
		void OpenProjectFile(Guid _projectGuid) {
			string strPathWanted = Path.Combine(Server.RootPath, "Projects", _projectGuid.ToString());
			if (!Directory.Exists(strPathWanted)) Directory.CreateDirectory(strPathWanted);
			//  Change current directory to the project directory.
			Directory.SetCurrentDirectory(strPathWanted);
			//  Create or open project file
			ProjectFile = File.Open("Project.dat", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
		}
		/// <summary>
		/// Loads an asset and its revisions into the project, from the disk.
		/// This function can create a new asset from 0B if necessary.
		/// This is generally a useful function for backup purposes.
		/// </summary>
		void LoadAssetAndRevisions(ProjectAssetEntry _entry) {
			// 0xFFFF selects the current revision, stored as Current.<ext>.
			string strAssetFilePath = GetPathForAssetAtRevision(_entry.Id, 0xFFFF);
			Asset asset;
			try {
				asset = Asset.LoadFromFile(_entry.Id, _entry.Type, strAssetFilePath, false);
			} catch (Exception exc) {
				Console.WriteLine("Could not load asset {0} from \"{1}\"", _entry.Id, strAssetFilePath);
				Console.WriteLine("An empty asset will be created instead");
				Console.WriteLine(exc.Message);
				Console.WriteLine(exc.StackTrace);
				MakeAssetFileBackup(strAssetFilePath);
				switch(_entry.Type) {
					case ProjectEntryType.Model: asset = new Model(_entry.Id, true); break;
					case ProjectEntryType.ModelAnimation: asset = new ModelAnimation(_entry.Id); break;
					case ProjectEntryType.Map: asset = new Map(_entry.Id, true, Asset.NullEntryId); break;
					case ProjectEntryType.TileSet: asset = new TileSet(_entry.Id, true, TileSet.DefaultTileSize); break;
					case ProjectEntryType.Scene: asset = new Scene(_entry.Id); break;
					case ProjectEntryType.Script: asset = new Script(_entry.Id, true, true); break;
					case ProjectEntryType.Document: asset = new Document(_entry.Id, true); break;
					case ProjectEntryType.Sound: asset = new Sound(_entry.Id, true); break;
					case ProjectEntryType.Font: asset = new Font(_entry.Id, true); break;
					case ProjectEntryType.Sprite: asset = new Sprite(_entry.Id); break;
					default: throw new NotSupportedException();
				}
				_entry.NeedsWriteToDisk = true;
			}
			Assets[_entry.Id] = asset;
			if (_entry.Type == ProjectEntryType.Document || _entry.Type == ProjectEntryType.Script) {
				//  Create an OTInstance for text-based assets.
				mOTInstances[_entry.Id] = new OTInstance();
			}
			//  Create a corresponding space in the projectmanager asset 
			//  revision pool for each revision of the asset.
			foreach (UInt16 iRevisionId in _entry.Revisions.Keys) {
				// Revisions are only registered here, with null values; their files are read
				// lazily by TryGetAssetRevision.
				maAssetRevisions[new KeyValuePair<UInt16, UInt16>(_entry.Id, iRevisionId)] = null;
			}
		}
		/// <summary>
		/// Gets the disk path for a specific asset revision.
		/// </summary>
		/// <param name="_uiEntryId">The ID of the asset to find.</param>
		/// <param name="_uiRevisionId">The ID of the asset revision to find, or 65535 for the current revision.</param>
		/// <returns>
		///     The path for the specified asset revision, in the format:
		///         Assets/AssetTypeDirectory/AssetNumber/Revision.Extension
		/// </returns>
		string GetPathForAssetAtRevision(UInt16 _uiEntryId, UInt16 _uiRevisionId) {
			// The entry must already be in EntriesById, or the indexer throws. For example, entry
			// 12 at revision 3 gives Assets/<type dir>/12/3.<ext>, and revision 0xFFFF gives
			// Assets/<type dir>/12/Current.<ext>.
			ProjectEntryType type = Project.EntriesById[_uiEntryId].Type;
			string strAssetTypeDirectory = Asset.AssetTypeDirectories[type];
			string strAssetTypeExtension = Asset.AssetTypeExtensions[type];
			string strRevision = (_uiRevisionId == 0xFFFF) ? "Current" : _uiRevisionId.ToString();
			return Path.Combine("Assets", strAssetTypeDirectory, _uiEntryId.ToString(), string.Format("{0}.{1}", strRevision, strAssetTypeExtension));
		}
		/// <summary>
		/// Picks the first unused backup number: if .bak1 and .bak2 exist, the copy goes to .bak3.
		/// A missing source file or directory is ignored, since there is nothing to copy.
		/// </summary>
		void MakeAssetFileBackup(string _strAssetPath) {
			Int32 iBackupNumber = 1;
			while (File.Exists(_strAssetPath + ".bak" + iBackupNumber)) iBackupNumber++;
			try {
				File.Copy(_strAssetPath, _strAssetPath + ".bak" + iBackupNumber);
			} catch (FileNotFoundException) {
			} catch (DirectoryNotFoundException) {
			}
			// Maps keep chunk data in a companion file named after the asset path plus "chunks".
			// It is backed up under the same number so both copies match.
			if (_strAssetPath.EndsWith(".csmap")) {
				try {
					File.Copy(_strAssetPath + "chunks", _strAssetPath + "chunks.bak" + iBackupNumber);
				} catch (FileNotFoundException) {
				}
			}
		}
		#endregion
		#region Project Directory Management
		/// <summary>
		/// Starts from the server root, so the current directory ends up correct even if it changed
		/// after construction. Also creates the project folder if needed.
		/// </summary>
		void SetupProjectDirectory() {
			Directory.SetCurrentDirectory(Server.RootPath);
			string strPath = Path.Combine("Projects", Project.GUID.ToString());
			Directory.CreateDirectory(strPath);
			Directory.SetCurrentDirectory(strPath);
		}
		#endregion
		#region Project Data Management
		/// <summary>
		/// Writes Project.dat from position 0 through the stream held open since construction.
		/// Members, the whiteboard and the assets are then written to paths relative to the project
		/// folder.
		/// </summary>
		public void Save() {
			SetupProjectDirectory();
			ProjectFile.Position = 0;
			BinaryWriter bnwProject = new BinaryWriter(ProjectFile);
			Project.Serialize(bnwProject);
			bnwProject.Flush();
			ProjectFile.Flush();
			//  Save project members
			using (FileStream fswMember = File.OpenWrite("Members.dat")) {
				BinaryWriter bnwMember = new BinaryWriter(fswMember);
				bnwMember.Write(ProjectMember.CurrentFormatVersion);   //  File format version
				IEnumerable<ProjectMember> colMembers = Project.MembersById.Values;
				// Under the Open membership policy, spectators are left out of Members.dat; under
				// other policies every member is written. The count is written before the members
				// and must fit in a UInt16.
				if (Project.MembershipPolicy == Project.ProjectMembershipPolicy.Open)
					colMembers = Project.MembersById.Values.Where(x => x.Role != ProjectMember.MemberRole.Spectator);
				bnwMember.Write((UInt16)colMembers.Count());
				foreach (ProjectMember member in colMembers) member.Serialize(bnwMember, false);
				bnwMember.Flush();
				fswMember.Flush();
			}
			//  Save whiteboard
			mWhiteboard.SaveToFile("Whiteboard.dat");
			//  Save assets
			foreach (Asset asset in Assets.Values) {
				// SaveAsset skips clean assets, so only new or modified ones are written.
				SaveAsset(asset);
			}
		}
		/// <summary>
		/// Every key in Assets must belong to a ProjectAssetEntry in EntriesById; otherwise the
		/// lookup or the cast throws.
		/// </summary>
		void SaveAsset(Asset _asset) {
			ProjectAssetEntry entry = (ProjectAssetEntry)Project.EntriesById[_asset.Id];
			if (entry.NeedsWriteToDisk) {
				string strAssetPath = GetPathForAssetAtRevision(_asset.Id, 0xFFFF);
				Directory.CreateDirectory(Path.GetDirectoryName(strAssetPath));
				_asset.SaveToFile(strAssetPath);
				if (_asset is Map) {
					Map mapAsset = (Map)_asset;
					if (mapAsset.Chunks != null) {
						// The chunks file uses the same "chunks" suffix that MakeAssetFileBackup
						// copies.
						string strMapChunksPath = GetPathForAssetAtRevision(_asset.Id, 0xFFFF);
						mapAsset.SaveChunksToFile(strMapChunksPath + "chunks");
					}
				}
				// The flag is cleared only after the writes succeed, so a throwing save leaves the
				// asset dirty for the next attempt.
				entry.NeedsWriteToDisk = false;
			}
		}
		public void Heartbeat() {
			foreach (ClientManager client in mlClients) {
				client.Heartbeat();
			}
		}
		#endregion
		/// <summary>
		/// Returns false both when no asset has the id and when the asset is not a T; _asset is
		/// null in either case.
		/// </summary>
		public Boolean TryGetAsset<T>(UInt16 _uiAssetId, out T _asset) where T : class {
			_asset = null;
			Asset value;
			if (Assets.TryGetValue(_uiAssetId, out value)) {
				return ((_asset = (value as T)) != null);
			}
			return false;
		}
		/// <summary>
		/// Returns false for revisions never registered by LoadAssetAndRevisions. A registered but
		/// unloaded revision is read from disk on first request and cached in maAssetRevisions.
		/// </summary>
		public Boolean TryGetAssetRevision<T>(UInt16 _uiAssetId, UInt16 _uiRevisionId, out T _assetRevision) where T : Asset {
			_assetRevision = null;
			KeyValuePair<UInt16, UInt16> kvp = new KeyValuePair<UInt16, UInt16>(_uiAssetId, _uiRevisionId);
			Asset asset;
			if (!maAssetRevisions.TryGetValue(kvp, out asset)) return false;
			if (asset == null) {
				//  Load the asset revision
				SetupProjectDirectory();
				string strAssetPath = GetPathForAssetAtRevision(_uiAssetId, _uiRevisionId);
				ProjectEntryType typeAsset = Project.EntriesById[_uiAssetId].Type;
				try {
					asset = Asset.LoadFromFile(_uiAssetId, typeAsset, strAssetPath, true);
				} catch (Exception exc) {
					Console.WriteLine("Could not load asset revision {0} for asset {1} from \"{2}\"", _uiRevisionId, _uiAssetId, strAssetPath);
					Console.WriteLine("An empty revision will be created instead");
					Console.WriteLine(exc.Message);
					Console.WriteLine(exc.StackTrace);
					MakeAssetFileBackup(strAssetPath);
					switch (typeAsset) {
						case ProjectEntryType.Model: asset = new Model(_uiAssetId, true); break;
						case ProjectEntryType.ModelAnimation: asset = new ModelAnimation(_uiAssetId); break;
						case ProjectEntryType.Map: asset = new Map(_uiAssetId, true, Asset.NullEntryId); break;
						case ProjectEntryType.TileSet: asset = new TileSet(_uiAssetId, true, TileSet.DefaultTileSize); break;
						case ProjectEntryType.Scene: asset = new Scene(_uiAssetId); break;
						case ProjectEntryType.Script: asset = new Script(_uiAssetId, true, true); break;
						case ProjectEntryType.Document: asset = new Document(_uiAssetId, true); break;
						case ProjectEntryType.Sound: asset = new Sound(_uiAssetId, true); break;
						case ProjectEntryType.Font: asset = new Font(_uiAssetId, true); break;
						case ProjectEntryType.Sprite: asset = new Sprite(_uiAssetId); break;
						default: throw new NotSupportedException();
					}
				}
				maAssetRevisions[kvp] = asset;
			}
			// A revision of the wrong type returns false but stays cached.
			return ((_assetRevision = (asset as T)) != null);
		}
		#region Message Handlers
		//  Project metadata
		void HandleProjectMetadataMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg) {
			// One permission, CanEditProjectMetadata, covers every metadata message. Each accepted
			// change is applied to Project and broadcast to all connections on channel 0. Input
			// that fails a check throws before anything changes.
			if (!_client.Member.CanEditProjectMetadata) throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
			switch (_msgType) {
				case ClientMessageType.SetProjectType:
					ProjectType typeProject;
					try { typeProject = (ProjectType)_msg.ReadByte(); } catch { throw new ProjectManagerException("Invalid message"); }
					Project.Type = typeProject;
					NetOutgoingMessage msgChangeProjectType = Server.CreateMessage();
					msgChangeProjectType.Write((byte)ServerMessageType.SetProjectType);
					msgChangeProjectType.Write((byte)typeProject);
					Server.SendMessage(msgChangeProjectType, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
					break;
				case ClientMessageType.SetProjectName:
					string strName;
					try { strName = _msg.ReadString(); } catch { throw new ProjectManagerException("Invalid message"); }
					if (strName.Length > Project.MaxNameLength) throw new ProjectManagerException(string.Format("Invalid project name \"{0}\"", strName));
					Project.Name = strName;
					NetOutgoingMessage msgChangeProjectName = Server.CreateMessage();
					msgChangeProjectName.Write((byte)ServerMessageType.SetProjectName);
					msgChangeProjectName.Write(strName);
					Server.SendMessage(msgChangeProjectName, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
					break;

				case ClientMessageType.SetProjectStartupScene:
					UInt16 uiSceneId;
					try { uiSceneId = _msg.ReadUInt16(); } catch { throw new ProjectManagerException("Invalid message"); }
					// Project.NullEntryId clears the startup scene. Any other id must be an
					// existing asset entry of type Scene.
					if (uiSceneId != Project.NullEntryId) {
						ProjectAssetEntry entryScene = GetUpdatableAssetEntry(uiSceneId, false);
						if (entryScene.Type != ProjectEntryType.Scene) throw new ProjectManagerException(string.Format("The specified asset entry {0} is not a scene", uiSceneId));
					}
					SetStartupSceneId(uiSceneId);
					break;

				case ClientMessageType.SetProjectScriptAPIVersion:
					UInt16 uiScriptAPIVersion;
					try { uiScriptAPIVersion = _msg.ReadUInt16(); } catch { throw new ProjectManagerException("Invalid message"); }
					// Versions from 0 up to and including CurrentScriptAPIVersion are accepted.
					if (uiScriptAPIVersion > Project.CurrentScriptAPIVersion) {
						throw new ProjectManagerException(string.Format("The specified Script API version ({0}) is not valid", uiScriptAPIVersion));
					}
					SetScriptAPIVersion(uiScriptAPIVersion);
					break;

				case ClientMessageType.SetProjectMembershipPolicy:
					Project.ProjectMembershipPolicy policy;
					try { policy = (Project.ProjectMembershipPolicy)_msg.ReadByte(); } catch { throw new ProjectManagerException("Invalid message"); }
					Project.MembershipPolicy = policy;
					NetOutgoingMessage msgChangeMembershipPolicy = Server.CreateMessage();
					msgChangeMembershipPolicy.Write((byte)ServerMessageType.SetProjectMembershipPolicy);
					msgChangeMembershipPolicy.Write((byte)policy);
					Server.SendMessage(msgChangeMembershipPolicy, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
					break;

				case ClientMessageType.SetProjectDefaultMemberRole:
					ProjectMember.MemberRole roleDefault;
					try { roleDefault = (ProjectMember.MemberRole)_msg.ReadByte(); } catch { throw new ProjectManagerException("Invalid message"); }
					// The role byte can carry any value, so only the four listed roles are
					// accepted.
					switch (roleDefault) {
						case ProjectMember.MemberRole.Spectator:
						case ProjectMember.MemberRole.Member:
						case ProjectMember.MemberRole.Moderator:
						case ProjectMember.MemberRole.Administrator:
							Project.DefaultMemberRole = roleDefault;
							NetOutgoingMessage msgChangeDefaultRole = Server.CreateMessage();
							msgChangeDefaultRole.Write((byte)ServerMessageType.SetProjectDefaultMemberRole);
							msgChangeDefaultRole.Write((byte)roleDefault);
							Server.SendMessage(msgChangeDefaultRole, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
							break;
						default:
							throw new ProjectManagerException("Tried to set an invalid default member role");
					}
					break;

				case ClientMessageType.SetProjectDescription:
					string strDescription;
					try { strDescription = _msg.ReadString(); } catch { throw new ProjectManagerException("Invalid message"); }
					// An over-long name or description throws without changing the project.
					if (strDescription.Length > Project.MaxDescriptionLength) throw new ProjectManagerException(string.Format("Invalid project description \"{0}\"", strDescription));
					Project.Description = strDescription;
					NetOutgoingMessage msgChangeProjectDescription = Server.CreateMessage();
					msgChangeProjectDescription.Write((byte)ServerMessageType.SetProjectDescription);
					msgChangeProjectDescription.Write(strDescription);
					Server.SendMessage(msgChangeProjectDescription, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
					break;

				default: throw new ProjectManagerException("HandleProjectMetadataMessage: Invalid message routing");
			}
		}
		/// <summary>
		/// Performs no validation; the message handler checks the scene before calling.
		/// </summary>
		void SetStartupSceneId(UInt16 _uiSceneId) {
			Project.StartupSceneId = _uiSceneId;
			NetOutgoingMessage msgChangeStartupScene = Server.CreateMessage();
			msgChangeStartupScene.Write((byte)ServerMessageType.SetProjectStartupScene);
			msgChangeStartupScene.Write(_uiSceneId);
			Server.SendMessage(msgChangeStartupScene, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
		}
		/// <summary>
		/// Performs no validation; the handler rejects versions above CurrentScriptAPIVersion
		/// first.
		/// </summary>
		void SetScriptAPIVersion(UInt16 _uiScriptAPIVersion) {
			Project.ScriptAPIVersion = _uiScriptAPIVersion;
			NetOutgoingMessage msgChangeScriptAPIVersion = Server.CreateMessage();
			msgChangeScriptAPIVersion.Write((byte)ServerMessageType.SetProjectScriptAPIVersion);
			msgChangeScriptAPIVersion.Write(_uiScriptAPIVersion);
			Server.SendMessage(msgChangeScriptAPIVersion, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
		}
		//  Game controls
		void HandleGameControlsMessage(ClientManager _client, ClientMessageType _msgType, NetIncomingMessage _msg) {
			// CanEditGameControls covers all game-control messages. AddGameControl has its own
			// field layout. Every other message starts with a control id, which must exist before
			// any further field is read.
			if (!_client.Member.CanEditGameControls) throw new ProjectManagerException(string.Format("User \"{0}\" is not allowed to perform this action", _client.Member.Username));
			//  AddGameControl is a special case
			if (_msgType == ClientMessageType.AddGameControl) {
				string strName;
				GameControl.ControlType typeControl;
				try {
					strName = _msg.ReadString();
					typeControl = (GameControl.ControlType)_msg.ReadByte();
				} catch { throw new ProjectManagerException("Invalid message"); }
				AddGameControl(strName, typeControl);
			}
			//  Other messages follow the same format
			else {
				UInt16 uiControlId;
				try {
					uiControlId = _msg.ReadUInt16();
				} catch { throw new ProjectManagerException("Invalid message"); }
				GameControl control;
				// An unknown control id throws before the rest of the message is read.
				if (!Project.GameControlsById.TryGetValue(uiControlId, out control)) throw new ProjectManagerException(string.Format("No such game control: {0}", uiControlId));

				switch (_msgType) {
					case ClientMessageType.RemoveGameControl:
						RemoveGameControl(control);
						break;
					case ClientMessageType.ReorderGameControl:
						UInt16 uiNewIndex;
						try {
							uiNewIndex = _msg.ReadUInt16();
						} catch { throw new ProjectManagerException("Invalid message"); }
						ReorderGameControl(control, uiNewIndex);
						break;
					case ClientMessageType.SetGameControlName:
						string strName;
						try {
							strName = _msg.ReadString();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlName(control, strName);
						break;
					case ClientMessageType.SetGameControlType:
						GameControl.ControlType typeControl;
						try {
							typeControl = (GameControl.ControlType)_msg.ReadByte();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlType(control, typeControl);
						break;
					case ClientMessageType.SetGameControlSource:
						GameControl.ControlSource source;
						try {
							source = (GameControl.ControlSource)_msg.ReadByte();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlSource(control, source);
						break;
					case ClientMessageType.SetGameControlKey:
						Boolean bAlternate;
						Keys keyActivator;
						try {
							bAlternate = _msg.ReadBoolean();
							keyActivator = (Keys)_msg.ReadByte();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlKey(control, bAlternate, keyActivator);
						break;
					case ClientMessageType.SetGameControlButtonIndex:
						Boolean bMouse;
						Byte iButton;
						try {
							bMouse = _msg.ReadBoolean();
							iButton = _msg.ReadByte();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlButtonIndex(control, bMouse, iButton);
						break;
					case ClientMessageType.SetGameControlJoystickIndex:
						Byte iJoystick;
						try {
							iJoystick = _msg.ReadByte();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlJoystickIndex(control, iJoystick);
						break;
					case ClientMessageType.SetGameControlJoystickAxisIndex:
						Byte iAxis;
						try {
							iAxis = _msg.ReadByte();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlJoystickAxisIndex(control, iAxis);
						break;
					case ClientMessageType.SetGameControlJoystickAxisDeadZone:
						Single rDeadzone;
						try {
							rDeadzone = _msg.ReadSingle();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlJoystickAxisDeadZone(control, rDeadzone);
						break;
					case ClientMessageType.SetGameControlAxisSensitivity:
						Single rSensitivity;
						try {
							rSensitivity = _msg.ReadSingle();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlAxisSensitivity(control, rSensitivity);
						break;
					case ClientMessageType.SetGameControlAxisGravity:
						Single rGravity;
						try {
							rGravity = _msg.ReadSingle();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlAxisGravity(control, rGravity);
						break;
					case ClientMessageType.SetGameControlAxisSnap:
						Boolean bSnap;
						try {
							bSnap = _msg.ReadBoolean();
						} catch { throw new ProjectManagerException("Invalid message"); }
						SetGameControlAxisSnap(control, bSnap);
						break;
					default: throw new ProjectManagerException("HandleGameControlsMessage: Invalid message routing");
				}
			}
		}
		/// <summary>
		/// The control is stored in both GameControlsById, for lookup by id, and the GameControls
		/// list. It is broadcast only when clients are connected.
		/// </summary>
		void AddGameControl(string _strName, GameControl.ControlType _type) {
			EnsureValidGameControlName(_strName);
			GameControl control = new GameControl(Project.GetNextControlId(), _strName);
			control.Type = _type;
			Project.GameControlsById[control.Id] = control;
			Project.GameControls.Add(control);
			if (mlConnections.Count > 0) {
				NetOutgoingMessage msgAddGameControl = Server.CreateMessage();
				msgAddGameControl.Write((byte)ServerMessageType.AddGameControl);
				control.Serialize(msgAddGameControl);
				Server.SendMessage(msgAddGameControl, mlConnections, NetDeliveryMethod.ReliableOrdered, 0);
			}
		}
		#endregion
	}
}
