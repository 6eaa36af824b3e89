/*
 * Stores server options and saves or loads them as a small versioned binary file. The file starts
 * with a format version, followed by the administrators string, the port, the authentication flag
 * and the unacked message limit. ReadFromFile reads only the fields the stored version holds and
 * leaves the rest at their current values.
 */
using System.IO;
using CraftStudioCommon;

namespace CraftStudioCommon
{
    public class ServerSettings
    {
        public const ushort CurrentFormatVersion = 4;

        public ushort Port = Network.Port;
        public string ServerAdministrators = "";
        public bool DisableClientAuthentication = false;
        public ushort StreamingMaxUnackedMessages = 4;

        public void WriteToFile(string _strPath)
        {
            using (FileStream fileStream = File.OpenWrite(_strPath))
            {
                using (BinaryWriter writer = new BinaryWriter(fileStream))
                {
                    writer.Write(ServerSettings.CurrentFormatVersion);
                    writer.Write(this.ServerAdministrators);
                    writer.Write(this.Port);
                    writer.Write(this.DisableClientAuthentication);
                    writer.Write(this.StreamingMaxUnackedMessages);
                }
            }
        }

        public void ReadFromFile(string _strPath)
        {
            // A missing file is not an error and the settings keep their current values; other I/O
            // and read errors still propagate.
            try
            {
                using (FileStream fileStream = File.OpenRead(_strPath))
                {
                    using (BinaryReader reader = new BinaryReader(fileStream))
                    {
                        ushort uiFormatVersion = reader.ReadUInt16();
                        
                        // A file written in a newer format is ignored entirely, so every setting
                        // keeps its current value.
                        if (uiFormatVersion > ServerSettings.CurrentFormatVersion)
                        {
                            return;
                        }

                        // A format 1 file holds only the authentication flag after the version, so
                        // every other field keeps its current value.
                        if (uiFormatVersion >= 2)
                        {
                            this.ServerAdministrators = reader.ReadString();
                        }

                        if (uiFormatVersion >= 3)
                        {
                            this.Port = reader.ReadUInt16();
                        }

                        this.DisableClientAuthentication = reader.ReadBoolean();

                        if (uiFormatVersion >= 4)
                        {
                            this.StreamingMaxUnackedMessages = reader.ReadUInt16();
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
        }
    }
}
