/*
 * Holds a project's entries in two views: a flat map from id to entry, and per-type lists of root
 * entries whose folder entries hold their children. Deserialize fills both views together as
 * entries come off the stream, attaching each entry to its parent folder or to its type's root
 * list. Serialize writes the format version and the count of every entry in EntriesById, then
 * visits only the root lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CraftStudioCommon
{
    /// <summary>
    /// Represents the logic model of a project
    /// </summary>
    public class DataPackage
    {
        public Dictionary<ushort, ProjectEntry> EntriesById { get; private set; }

        public Dictionary<ProjectEntryType, List<ProjectEntry>> RootEntriesByType { get; private set; }

        public DataPackage()
        {
            EntriesById = new Dictionary<ushort, ProjectEntry>();

            RootEntriesByType = new Dictionary<ProjectEntryType, List<ProjectEntry>>();
            // Every enum value gets an empty list up front, so Deserialize can add to
            // RootEntriesByType[entry.Type] without checking for a missing key.
            foreach (var type in Enum.GetValues(typeof (ProjectEntryType)).Cast<ProjectEntryType>())
            {
                RootEntriesByType[type] = new List<ProjectEntry>();
            }
        }

        public static DataPackage Deserialize(BinaryReader _reader)
        {
            byte uiFormatVersion = _reader.ReadByte();
            // Streams at or below the current version are accepted, and the version read here is
            // passed to each entry so it can read older layouts.
            if (uiFormatVersion > Project.CurrentFormatVersion)
            {
                throw new NotSupportedException();
            }

            DataPackage project = new DataPackage();

            ushort uiEntryCount = _reader.ReadUInt16();
            for (ushort i = 0; i < uiEntryCount; i++)
            {
                ProjectEntry entry = ProjectEntry.Deserialize(_reader, uiFormatVersion);
                project.EntriesById[entry.Id] = entry;

                // The parent is looked up in EntriesById, so a parent must come before its
                // children in the stream and must be a ProjectFolderEntry; otherwise the lookup or
                // the cast throws.
                if (entry.ParentId != Project.NullEntryId)
                {
                    ((ProjectFolderEntry)project.EntriesById[entry.ParentId]).Children.Add(entry);
                }
                else
                {
                    project.RootEntriesByType[entry.Type].Add(entry);
                }
            }
            return project;
        }

        public void Serialize(BinaryWriter _writer)
        {
            _writer.Write(Project.CurrentFormatVersion);
            _writer.Write((ushort)EntriesById.Count);
            foreach (List<ProjectEntry> aEntries in RootEntriesByType.Values)
            {
                foreach (ProjectEntry entry in aEntries)
                {
                    entry.Serialize(_writer, true);
                }
            }
        }
    }
}
