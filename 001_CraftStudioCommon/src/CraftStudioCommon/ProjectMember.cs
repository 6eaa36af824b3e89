/*
 * Holds one project member's id, username, account type, role and presence, with a binary encoding
 * and role-based permission checks. Serialize and Deserialize must be given the same presence
 * flag, because the presence byte is written and read only when that flag is set. Every permission
 * property derives its answer from Role alone.
 */
using CraftStudioCommon;
using CraftStudioMasterCommon;

namespace CraftStudioCommon {
	public class ProjectMember {
		/// <summary>
		/// Serialize always writes the account-type byte, so its output has the version 1 layout;
		/// Deserialize reads that byte only for versions above 0.
		/// </summary>
		public const byte CurrentFormatVersion								= 1;

		public enum MemberRole {
			RequestPendingApproval											= 0,
			Spectator														= 1,
			Member															= 2,
			Moderator														= 3,
			Administrator													= 4,
			Blacklisted														= 5,
		}

		public enum MemberPresence {
			Offline															= 0,
			Online															= 1,
			/// <summary>
			/// Count is not a state a member can have; it equals the number of states declared
			/// before it.
			/// </summary>
			Count															= 2
		}

		public ushort										Id												= 0;
		public string										Username										= null;
		public UserAccountType								AccountType										= UserAccountType.Free;
		public MemberRole									Role											= MemberRole.RequestPendingApproval;
		public MemberPresence								Presence										= MemberPresence.Offline;

		public ProjectMember(ushort _uiMemberId, string _strUsername, UserAccountType _accountType, MemberRole _role)
			: this(_uiMemberId, _strUsername, _accountType, _role, MemberPresence.Offline) {

		}

		public ProjectMember(ushort _uiMemberId, string _strUsername, UserAccountType _accountType, MemberRole _role, MemberPresence _presence) {
			Id																= _uiMemberId;
			Username														= _strUsername;
			AccountType														= _accountType;
			Role															= _role;
			Presence														= _presence;
		}

		/// <summary>
		/// Through dynamic, any reader with ReadUInt16, ReadString and ReadByte works. Arguments
		/// are evaluated left to right, which matches the write order in Serialize. Version 0 data
		/// has no account byte, so such members become Free.
		/// </summary>
		public static ProjectMember Deserialize(dynamic _reader, bool _bPresence, byte _uiFormatVersion) {
			return new ProjectMember(
				_reader.ReadUInt16(),
				_reader.ReadString(),
				(_uiFormatVersion > 0) ? (UserAccountType)_reader.ReadByte() : UserAccountType.Free,
				(MemberRole)_reader.ReadByte(),
				_bPresence ? (MemberPresence)_reader.ReadByte() : MemberPresence.Offline
			);
		}

		/// <summary>
		/// Each enum is narrowed to a byte, which holds every declared value (0 to 5).
		/// </summary>
		public void Serialize(dynamic _writer, bool _bPresence) {
			_writer.Write(Id);
			_writer.Write(Username);
			_writer.Write((byte)AccountType);
			_writer.Write((byte)Role);
			if(_bPresence) {
				_writer.Write((byte)Presence);
			}
		}

		/// <summary>
		/// Member, Moderator and Administrator pass; pending requests, spectators and blacklisted
		/// members do not.
		/// </summary>
		public bool CanEditAssets {
			get {
				switch(Role) {
					case MemberRole.Member:
					case MemberRole.Moderator:
					case MemberRole.Administrator:
						return true;

					default:
						return false;
				}
			}
		}

		public bool CanEditGameControls {
			get {
				switch(Role) {
					case MemberRole.Member:
					case MemberRole.Moderator:
					case MemberRole.Administrator:
						return true;

					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Moderators and administrators only, the same group as the whiteboard, member, deletion
		/// and locked-asset checks.
		/// </summary>
		public bool CanAccessModeratorChat {
			get {
				return(Role == MemberRole.Administrator || Role == MemberRole.Moderator);
			}
		}

		/// <summary>
		/// Administrators only; moderators are refused.
		/// </summary>
		public bool CanEditProjectMetadata {
			get {
				return(Role == MemberRole.Administrator);
			}
		}

		public bool CanEditProjectWhiteboard {
			get {
				return(Role == MemberRole.Administrator || Role == MemberRole.Moderator);
			}
		}

		public bool CanManageMembers {
			get {
				return(Role == MemberRole.Administrator || Role == MemberRole.Moderator);
			}
		}

		public bool CanDeleteAssets {
			get {
				return(Role == MemberRole.Administrator || Role == MemberRole.Moderator);
			}
		}

		public bool CanManageLockedAssets {
			get {
				return(Role == MemberRole.Administrator || Role == MemberRole.Moderator);
			}
		}
	}
}
