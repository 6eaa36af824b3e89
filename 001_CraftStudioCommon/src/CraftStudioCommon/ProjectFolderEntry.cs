/*
 * A project-tree entry that owns an ordered list of child entries. Deserialize creates it through
 * the private constructor and then calls DeserializeEntry. Serialize writes this entry first and,
 * when asked, then each child in list order, with folder children recursing the same way. The
 * stream is therefore parent-first and depth-first.
 */
using System.Collections.Generic;

namespace CraftStudioCommon
{
    public class ProjectFolderEntry : ProjectEntry
    {
        #region Fields
        
        public List<ProjectEntry>   Children;

        #endregion

        #region Constructor

        public ProjectFolderEntry(ushort _uiId, ushort _uiParentId, string _strName, ProjectEntryType _type, bool _bIsLocked) : base(_uiId, _uiParentId, _strName, _type, _bIsLocked)
        {
            this.Children = new List<ProjectEntry>();
        }

        private ProjectFolderEntry() : base()
        {
            this.Children = new List<ProjectEntry>();
        }

        #endregion

        #region Static Methods

        public static ProjectFolderEntry Deserialize(dynamic _reader, byte _uiFormatVersion)
        {
            ProjectFolderEntry entry = new ProjectFolderEntry();

            // Only this entry's own data is read here; Children keeps the empty list the private
            // constructor gave it.
            entry.DeserializeEntry(_reader, _uiFormatVersion);

            return entry;
        }

        #endregion

        #region Methods

        public override void Serialize(dynamic _writer, bool _bRecursive)
        {
            SerializeEntry(_writer, true);
            if (_bRecursive)
            {
                for (int i = 0; i < Children.Count; i++)
                {
                    Children[i].Serialize(_writer, _bRecursive);
                }
            }
        }

        #endregion
    }
}
