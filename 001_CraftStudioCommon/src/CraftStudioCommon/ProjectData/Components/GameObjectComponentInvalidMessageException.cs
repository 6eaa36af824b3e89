/*
 * An exception that only forwards its message string to the base Exception constructor.
 */
using System;

namespace CraftStudioCommon.ProjectData.Components
{
    public class GameObjectComponentInvalidMessageException : Exception
    {
        public GameObjectComponentInvalidMessageException(string _strMessage)
            : base(_strMessage)
        {
        }
    }
}
