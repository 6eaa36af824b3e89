/*
 * Adds a trashed flag and a map of revision IDs to names on top of a project entry, and stores
 * them in a fixed binary layout. Serialize writes the base fields, then the trashed byte, the next
 * revision ID, a count and each ID/name pair. Deserialize reads them back in that same order, so
 * any change to one must be matched in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CraftStudioCommon
{
	public class ProjectAssetEntry : ProjectEntry
	{
		public const int    MaxRevisionNameLength = 80;
		public SortedDictionary< ushort, string >   Revisions;
		protected ushort											NextRevisionID;
		public bool														IsTrashed;

		#region Serialization
		/// <summary>
		/// Returns the counter, then bumps it: 0 gives 0 and leaves 1. At 65535 it stops, and every
		/// later call returns 65535.
		/// </summary>
		public ushort GetNextRevisionID( )
		{
			if ( NextRevisionID < ushort.MaxValue )
			{
				return NextRevisionID++;
			}
			else
			{
				return ushort.MaxValue;
			}
		}

		public ProjectAssetEntry( ushort _uiId, ushort _uiParentId, string _strName, ProjectEntryType _type, bool _bIsLocked )
			: base( _uiId, _uiParentId, _strName, _type, _bIsLocked )
		{
			Revisions         = new SortedDictionary< ushort, string >( );
			NextRevisionID    = 0;
			IsTrashed         = false;
		}

		/// <summary>
		/// Only Deserialize uses this, and the other fields stay at their defaults until read from
		/// the stream.
		/// </summary>
		private ProjectAssetEntry( )
		{
			Revisions = new SortedDictionary< ushort, string >( );
		}
		
		// Deserialize
		public static ProjectAssetEntry Deserialize( dynamic _reader, byte _uiFormatVersion )
		{
			ProjectAssetEntry entry = new ProjectAssetEntry( );
			entry.DeserializeEntry( _reader, _uiFormatVersion );
			// Trashed flag
			entry.IsTrashed = ( _reader.ReadByte( ) != 0 );
			// Revisions
			entry.NextRevisionID = _reader.ReadUInt16( );
			ushort uiRevisionCount = _reader.ReadUInt16( );
			// A repeated ID overwrites the earlier name, so the map may end up smaller than the
			// count read.
			for( ushort revision = 0; revision < uiRevisionCount; ++revision )
			{
				ushort uiRevisionID = _reader.ReadUInt16( );
				string strName = _reader.ReadString( );
				// register the name under its revision ID
				entry.Revisions[ uiRevisionID ] = strName;
			}
			
			return entry;
		}

		public override void Serialize( dynamic _writer, bool _bRecursive )
		{
			SerializeEntry( _writer, false );
			// Trashed flag
			_writer.Write( ( byte ) ( IsTrashed ? 1 : 0 ) );
			// Revisions
			_writer.Write( this.NextRevisionID );
			_writer.Write( ( ushort ) this.Revisions.Count );
			foreach( KeyValuePair< ushort, string > nameInRevision in this.Revisions )
			{
				_writer.Write( nameInRevision.Key );
				_writer.Write( nameInRevision.Value );
			}
		}
		#endregion
	}
}
