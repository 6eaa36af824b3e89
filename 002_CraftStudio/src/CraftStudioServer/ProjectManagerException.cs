/*
 * Exception type whose sole constructor passes the caller's message to Exception.
 */
using System;

namespace CraftStudioServer
{
	class ProjectManagerException : Exception
	{
		/// <summary>
		/// The text becomes this exception's Message property.
		/// </summary>
		public ProjectManagerException(string _strMessage)
			: base(_strMessage)
		{}
	}
}
