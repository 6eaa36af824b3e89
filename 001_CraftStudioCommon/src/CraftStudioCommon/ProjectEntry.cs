/*
 * Base for project tree entries, which are folders or assets, carrying identity fields, a binary
 * layout, a disk-write flag and a content hash. Deserialize consumes a leading folder flag before
 * handing off to the folder or asset reader. Setting NeedsWriteToDisk to true marks the hash stale
 * until Hash is assigned again.
 */
using System;

namespace CraftStudioCommon
{
	public abstract class ProjectEntry
	{
		public ushort													Id;
		public ushort													ParentId;
		public string													Name;
		public ProjectEntryType								Type;
		public bool														IsLocked;
		private bool													mbNeedsWriteToDisk;
		private byte[]												mHash;

		protected ProjectEntry( ushort _uiId, ushort _uiParentId, string _strName, ProjectEntryType _type, bool _bIsLocked )
		{
			Id = _uiId;
			ParentId = _uiParentId;
			Name = _strName;
			Type = _type;
			IsLocked = _bIsLocked;
		}

		protected ProjectEntry( )
		{
		}

		#region Serialization
		// Reads an entry written by Serialize, folder or asset
		public static ProjectEntry Deserialize( dynamic _reader, byte _uiFormatVersion )
		{
			// Any nonzero byte counts as a folder; SerializeEntry writes 1 for folders and 0 for
			// assets.
			bool bIsFolder = ( _reader.ReadByte( ) != 0 );
			if ( bIsFolder )
			{
				return ProjectFolderEntry.Deserialize( _reader, _uiFormatVersion );
			}
			return ProjectAssetEntry.Deserialize( _reader, _uiFormatVersion );
		}

		public abstract void Serialize( dynamic _writer, bool _bRecursive );

		protected void SerializeEntry( dynamic _writer, bool _bIsFolder )
		{
			_writer.Write( ( byte ) ( _bIsFolder ? 1 : 0 ) );
			_writer.Write( Id );
			_writer.Write( ParentId );
			_writer.Write( Name );
			_writer.Write( ( byte ) Type );
			_writer.Write( ( byte ) ( IsLocked ? 1 : 0 ) );
		}

		/// <summary>
		/// Reads the fields in SerializeEntry's order but skips the folder flag, which the static
		/// Deserialize has already read.
		/// </summary>
		protected void DeserializeEntry( dynamic _reader, byte _uiFormatVersion )
		{
			Id = _reader.ReadUInt16( );
			ParentId = _reader.ReadUInt16( );
			Name = _reader.ReadString( );
			Type = ( ProjectEntryType ) _reader.ReadByte( );
			IsLocked = ( _reader.ReadByte( ) != 0 );
		}
		#endregion

		#region Db property accessors
		public bool NeedsWriteToDisk
		{
			get
			{
				return this.mbNeedsWriteToDisk;
			}
			set
			{
				this.mbNeedsWriteToDisk = value;
				// Only true invalidates the hash; setting false leaves the hash state as it was.
				if ( this.mbNeedsWriteToDisk )
				{
					this.IsHashUpToDate = false;
				}
			}
		}

		public bool IsHashUpToDate { get; private set; }

		public byte[] Hash
		{
			get
			{
				// A new entry starts stale, because IsHashUpToDate defaults to false, so reading
				// Hash before any assignment throws.
				if ( !this.IsHashUpToDate )
				{
					throw new InvalidOperationException( );
				}
				return this.mHash;
			}
			set
			{
				mHash = value;
				this.IsHashUpToDate = true;
			}
		}
		#endregion
	}
}
