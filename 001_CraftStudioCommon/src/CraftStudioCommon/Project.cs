/*
 * Holds one project's metadata, game controls, members and entry tree, and converts it to and from
 * a versioned binary layout. Deserialize reads a format byte, rejects newer formats, and builds an
 * empty project. It then reads metadata, controls (or installs defaults for old formats), the
 * entry id counter and the entries, attaching each entry to its parent folder, a root list or the
 * trash. Serialize writes the same sections in the same order at the current format. Members are
 * loaded separately by DeserializeMembers, and the three id counters hand out increasing ushort
 * values, keeping ushort.MaxValue as the "none" marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;
using Microsoft.Xna.Framework.Input;

namespace CraftStudioCommon
{
    public class Project
    {
        public enum ProjectMembershipPolicy
        {
            MembershipRequest,
            Closed,
            Open            
        }

        /// <summary>
        /// Equal to ushort.MaxValue, the value Deserialize treats as "no parent" and StartupSceneId
        /// starts with; the id counters stop before reaching it, so no real id collides with it.
        /// </summary>
        public const ushort NullEntryId = ushort.MaxValue;
        public const int MaxNameLength = 100;
        public const int MaxDescriptionLength = 500;

        /// <summary>
        /// Stamped on new projects; projects loaded from formats older than 8 get 0 instead.
        /// </summary>
        public const ushort CurrentScriptAPIVersion = 5;
        /// <summary>
        /// Written first by Serialize; Deserialize refuses any stream whose first byte is larger.
        /// </summary>
        public const byte CurrentFormatVersion = 9;

        /// <summary>
        /// The project guid
        /// </summary>
        public readonly Guid GUID;
        /// <summary>
        /// The type of the project
        /// </summary>
        public ProjectType Type;
        /// <summary>
        /// The name of the project
        /// </summary>
        public string Name;
        /// <summary>
        /// The description of the project
        /// </summary>
        public string Description = "";
        /// <summary>
        /// Next available id for game controls
        /// </summary>
        public ushort muiNextControlId = 0;
        /// <summary>
        /// Start-up scene's id
        /// </summary>
        public ushort StartupSceneId = ushort.MaxValue;
        /// <summary>
        /// The API version that is targetted by scripts in this project.
        /// </summary>
        public ushort ScriptAPIVersion = CurrentScriptAPIVersion;
        /// <summary>
        /// New member policy for this project
        /// </summary>
        public ProjectMembershipPolicy MembershipPolicy;
        /// <summary>
        /// Role assigned to a new member
        /// </summary>
        public ProjectMember.MemberRole DefaultMemberRole = ProjectMember.MemberRole.Member;
        /// <summary>
        /// Next available id for project members
        /// </summary>
        private ushort muiNextMemberId = 0;
        /// <summary>
        /// Amount of project members currently connected
        /// </summary>
        public ushort OnlineMembers = 0;
        /// <summary>
        /// Next available id for project entries
        /// </summary>
        private ushort muiNextEntryId = 0;
        /// <summary>
        /// The list of game controls by id
        /// </summary>
        public Dictionary<ushort, GameControl> GameControlsById { get; private set; }
        /// <summary>
        /// The list of game controls
        /// </summary>
        public List<GameControl> GameControls { get; private set; }
        /// <summary>
        /// The list of project members by id
        /// </summary>
        public Dictionary<ushort, ProjectMember> MembersById { get; private set; }
        /// <summary>
        /// The list of project members by username
        /// </summary>
        public Dictionary<string, ProjectMember> MembersByName { get; private set; }
        /// <summary>
        /// The list of project entries by id
        /// </summary>
        public Dictionary<ushort, ProjectEntry> EntriesById { get; private set; }
        /// <summary>
        /// The list of project entries by type (includes root folders)
        /// </summary>
        public Dictionary<ProjectEntryType, List<ProjectEntry>> RootEntriesByType { get; private set; }
        /// <summary>
        /// The list of trashed asset entries
        /// </summary>
        public List<ProjectAssetEntry> TrashedAssetEntries { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_guid">The Guid of the project</param>
        /// <param name="_bNew">Whether the project is new and gets the default game controls</param>
        public Project(Guid _guid, bool _bNew)
        {
            // The two game control collections are created before SetupDefaultGameControls runs,
            // because that method clears and fills them.
            GUID = _guid;
            Description = "";
            OnlineMembers = 0;

            GameControlsById = new Dictionary<ushort, GameControl>();
            GameControls = new List<GameControl>();
            if (_bNew)
            {
                SetupDefaultGameControls();
            }
            MembersById = new Dictionary<ushort, ProjectMember>();
            MembersByName = new Dictionary<string, ProjectMember>();
            EntriesById = new Dictionary<ushort, ProjectEntry>();
            RootEntriesByType = new Dictionary<ProjectEntryType, List<ProjectEntry>>();
            // Every entry type gets an empty root list up front, so Deserialize can index
            // RootEntriesByType by any entry's type without checking for a missing key.
            foreach (ProjectEntryType eType in Enum.GetValues(typeof(ProjectEntryType)).Cast<ProjectEntryType>())
            {
                RootEntriesByType[eType] = new List<ProjectEntry>();
            }
            TrashedAssetEntries = new List<ProjectAssetEntry>();
        }

        /// <summary>
        /// Resets the control counter to 0, so the three defaults always get ids 0, 1 and 2 and the
        /// counter ends at 3; any existing controls are discarded.
        /// </summary>
        private void SetupDefaultGameControls()
        {
            GameControls.Clear();
            GameControlsById.Clear();

            muiNextControlId = 0;

            GameControl h = new GameControl(GetNextControlId(), "Horizontal");
            h.Type = GameControl.ControlType.Axis;
            h.Source = GameControl.ControlSource.Keyboard;
            h.PositiveKey = Keys.D;
            h.NegativeKey = Keys.A;

            GameControlsById[h.Id] = h;
            GameControls.Add(h);

            GameControl v = new GameControl(GetNextControlId(), "Vertical");
            v.Type = GameControl.ControlType.Axis;
            v.Source = GameControl.ControlSource.Keyboard;
            v.PositiveKey = Keys.W;
            v.NegativeKey = Keys.S;

            GameControlsById[v.Id] = v;
            GameControls.Add(v);

            GameControl f = new GameControl(GetNextControlId(), "Fire");
            f.Type = GameControl.ControlType.Button;
            f.Source = GameControl.ControlSource.MouseButton;
            // Button index 0 on the mouse source; the axis controls above use key pairs instead.
            f.PositiveButtonIndex = 0;

            GameControlsById[f.Id] = f;
            GameControls.Add(f);
        }

        public static Project Deserialize(Guid _projectGuid, BinaryReader _reader)
        {
            byte uiProjectFormatVersion = _reader.ReadByte();
            // Older formats are accepted and their missing fields are filled with defaults; only
            // formats newer than this code understands throw.
            if(uiProjectFormatVersion > Project.CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }

            // Passing false skips the default controls, since they are either read from the stream
            // or installed below for formats before 7.
            Project project = new Project(_projectGuid, false);

            project.DeserializeMetadata(_reader, uiProjectFormatVersion);
            if(uiProjectFormatVersion >= 7)
            {
                project.DeserializeControls(_reader, uiProjectFormatVersion);
            }
            else
            {
                project.SetupDefaultGameControls();
            }
            // The entry counter is stored rather than derived from the entries read, unlike the
            // member counter in DeserializeMembers.
            project.muiNextEntryId = _reader.ReadUInt16();

            ushort uiProjectEntryCount = _reader.ReadUInt16();
            for(ushort iEntry = 0; iEntry < uiProjectEntryCount; iEntry++)
            {
                ProjectEntry projectEntry = ProjectEntry.Deserialize(_reader, uiProjectFormatVersion);
                // Trashed entries are also indexed here, so EntriesById holds every entry,
                // including those kept out of the tree below.
                project.EntriesById[projectEntry.Id] = projectEntry;

                ProjectAssetEntry assetEntry = projectEntry as ProjectAssetEntry;
                if (assetEntry == null || !assetEntry.IsTrashed)
                {
                    if (projectEntry.ParentId != ushort.MaxValue)
                    {
                        // The parent must already be in EntriesById, so a parent folder has to
                        // appear in the stream before its children; otherwise the dictionary
                        // indexer throws, and a parent that is not a folder fails the cast.
                        ProjectFolderEntry projectFolderEntry = (ProjectFolderEntry)project.EntriesById[projectEntry.ParentId];
                        projectFolderEntry.Children.Add(projectEntry);
                    }
                    else
                    {
                        project.RootEntriesByType[projectEntry.Type].Add(projectEntry);
                    }
                }
                else
                {
                    // Trashed assets are kept apart and never attached to a folder or root list,
                    // even if they record a parent id.
                    project.TrashedAssetEntries.Add(assetEntry);
                }
            }

            return project;
        }

        public void Serialize(BinaryWriter _writer)
        {
            _writer.Write(CurrentFormatVersion);

            SerializeMetadata(_writer);
            SerializeControls(_writer);

            _writer.Write(muiNextEntryId);
            // The total count of entries, including trashed ones, tells Deserialize how many
            // entries to read back. The entries then follow by root list and then the trash.
            _writer.Write((ushort)EntriesById.Count);
            foreach (List<ProjectEntry> projectEntryList in RootEntriesByType.Values)
            {
                foreach (ProjectEntry projectEntry in projectEntryList)
                {
                    projectEntry.Serialize(_writer, true);
                }
            }
            foreach (ProjectAssetEntry assetEntry in TrashedAssetEntries)
            {
                assetEntry.Serialize(_writer, true);
            }
        }

        /// <summary>
        /// Takes a dynamic writer so any object with matching Write overloads can be used, with
        /// overloads chosen at run time from the argument types. Every field is written
        /// unconditionally at the current layout, in the order DeserializeMetadata reads them.
        /// </summary>
        public void SerializeMetadata(dynamic _writer)
        {
            _writer.Write((byte)Type);
            _writer.Write(Name);
            _writer.Write(StartupSceneId);
            _writer.Write(ScriptAPIVersion);
            _writer.Write((byte)MembershipPolicy);
            _writer.Write((byte)DefaultMemberRole);
            _writer.Write(Description);
        }

        /// <summary>
        /// Reads fields in the same order SerializeMetadata writes them, skipping those absent from
        /// older formats. Example: a format 5 stream keeps StartupSceneId at ushort.MaxValue, sets
        /// ScriptAPIVersion to 0, reads the policy and role, and leaves Description empty.
        /// </summary>
        public void DeserializeMetadata(dynamic _reader, ushort _uiFormatVersion)
        {
            Type = (ProjectType)_reader.ReadByte();
            Name = _reader.ReadString();

            if (_uiFormatVersion >= 6)
            {
                StartupSceneId = _reader.ReadUInt16();
            }
            ScriptAPIVersion = _uiFormatVersion < 8 ? (ushort)0 : _reader.ReadUInt16();
            if(_uiFormatVersion >= 3)
            {
                MembershipPolicy = (ProjectMembershipPolicy)_reader.ReadByte();
                DefaultMemberRole = (ProjectMember.MemberRole)_reader.ReadByte();
            }
            if (_uiFormatVersion >= 9)
            {
                Description = _reader.ReadString();
            }
        }

        /// <summary>
        /// The stored count comes from the dictionary while the controls are written from the list,
        /// so both collections are expected to hold the same controls.
        /// </summary>
        public void SerializeControls(dynamic _writer)
        {
            _writer.Write(muiNextControlId);
            _writer.Write((ushort)GameControlsById.Count);

            foreach(GameControl control in GameControls)
            {
                control.Serialize(_writer);
            }
        }

        /// <summary>
        /// Appends to the existing collections, so it relies on them starting empty, as they do for
        /// a project built with _bNew false.
        /// </summary>
        public void DeserializeControls(dynamic _reader, ushort _uiProjectFormatVersion)
        {
            // Next ID
            muiNextControlId = _reader.ReadUInt16();

            // Control count
            ushort uiControlCount = _reader.ReadUInt16();
            for (ushort iControl = 0; iControl < uiControlCount; iControl++)
            {
                // Each control is read with GameControl's current format version rather than the
                // project format version passed in.
                GameControl control = GameControl.Deserialize(_reader, GameControl.CurrentFormatVersion);
                GameControls.Add(control);
                GameControlsById[control.Id] = control;
            }
        }

        /// <summary>
        /// Reads its own leading format byte, separate from the project stream, and fills both
        /// member lookups; a repeated username or id overwrites the earlier entry.
        /// </summary>
        public void DeserializeMembers(BinaryReader _reader)
        {
            byte uiProjectFormatVersion = _reader.ReadByte();

            ushort uiProjectMemberCount = _reader.ReadUInt16();

            ushort uiMaxId = 0;
            for (ushort iMember = 0; iMember < uiProjectMemberCount; iMember++)
            {
                ProjectMember projectMember = ProjectMember.Deserialize(_reader, false, uiProjectFormatVersion);
                if (projectMember.Id > uiMaxId)
                {
                    uiMaxId = projectMember.Id;
                }
                MembersById[projectMember.Id] = projectMember;
                MembersByName[projectMember.Username] = projectMember;
            }
            // The next member id is one past the highest id read. Example: ids 0, 3 and 5 give 6,
            // and an empty list gives 1. If the highest id is already ushort.MaxValue, the counter
            // stays there so GetNextMemberId throws instead of wrapping to 0.
            if (uiMaxId < ushort.MaxValue)
            {
                muiNextMemberId = (ushort)(uiMaxId + 1);
            }
            else
            {
                muiNextMemberId = ushort.MaxValue;
            }
        }

        /// <summary>
        /// Returns the current counter and then increments it, so a counter at 0 returns 0 and
        /// moves to 1. Once it reaches ushort.MaxValue it throws, leaving ids 0 to 65534 usable.
        /// </summary>
        public ushort GetNextControlId()
        {
            if (muiNextControlId < ushort.MaxValue)
            {
                return muiNextControlId++;
            }
            throw new InvalidOperationException("Maximum game control count has been reached. Can't create new game control.");
        }

        /// <summary>
        /// Same scheme as GetNextControlId. The last id it hands out is 65534, so no entry ever
        /// gets the ushort.MaxValue "no parent" marker.
        /// </summary>
        public ushort GetNextEntryId()
        {
            if (muiNextEntryId < ushort.MaxValue)
            {
                return muiNextEntryId++;
            }
            throw new InvalidOperationException("Maximum entry count has been reached. Can't create new project entry.");
        }

        /// <summary>
        /// Same scheme again, seeded by DeserializeMembers from the highest loaded member id.
        /// </summary>
        public ushort GetNextMemberId()
        {
            if (muiNextMemberId < ushort.MaxValue)
            {
                return muiNextMemberId++;
            }
            throw new InvalidOperationException("Maximum member count has been reached. Can't add new project member to project.");
        }
    }
}
