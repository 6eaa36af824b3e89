/*
 * Describes where a project lives and what to show for it in a list. A ProjectAddress names a
 * host, port and project GUID. A ProjectListEntry pairs that address with the project type and
 * name given at construction. FeaturedProjects is a static list of six such entries, built once
 * when the class is first used.
 */
using System;
using System.Collections.Generic;

namespace CraftStudioCommon
{
	/// <summary>
	/// Because this is a struct, assigning it copies all three fields.
	/// </summary>
	public struct ProjectAddress
	{
		public string Hostname;
		public int Port;
		public Guid ProjectGUID;

		public ProjectAddress( string _strHostname, int _iPort, Guid _projectGUID )
		{
			this.Hostname = _strHostname;
			this.Port = _iPort;
			this.ProjectGUID = _projectGUID;
		}
	};

	public class ProjectListEntry
	{
		public ProjectAddress	Address;
		public ProjectType		CachedType;
		public string			CachedName;
		
		public ProjectListEntry( ProjectAddress _address, ProjectType _type, string _strName )
		{
			this.Address = _address;
			this.CachedType = _type;
			this.CachedName = _strName;
		}

		/// <summary>
		/// All six entries share one hostname and Network.Port, each has type Game, and they differ
		/// in GUID and name.
		/// </summary>
		public static List< ProjectListEntry > FeaturedProjects = new List< ProjectListEntry >
		{
			new ProjectListEntry( new ProjectAddress( "projects.example", Network.Port, new Guid( "7d141019-895a-4517-86b3-541c610ff9f7" ) ), ProjectType.Game, "Community Hub" ),
			new ProjectListEntry( new ProjectAddress( "projects.example", Network.Port, new Guid( "130af7de-4f79-49ca-88f4-fadadb27b4a8" ) ), ProjectType.Game, "Doomsday Carrot Rampage" ),
			new ProjectListEntry( new ProjectAddress( "projects.example", Network.Port, new Guid( "c6825c2e-7645-4c07-9474-00d518ad3bf2" ) ), ProjectType.Game, "Porté par le Vent" ),
			new ProjectListEntry( new ProjectAddress( "projects.example", Network.Port, new Guid( "adde6982-e16d-488e-acae-d0ded4dffa40" ) ), ProjectType.Game, "CraftFighter" ),
			new ProjectListEntry( new ProjectAddress( "projects.example", Network.Port, new Guid( "e0018529-309c-4972-bd1c-961e3168bb96" ) ), ProjectType.Game, "RoboSnake" ),
			new ProjectListEntry( new ProjectAddress( "projects.example", Network.Port, new Guid( "6b4b0096-1325-4fb9-a02e-787e820a3072" ) ), ProjectType.Game, "CraftStudioKart" ),
		};
	};
}
