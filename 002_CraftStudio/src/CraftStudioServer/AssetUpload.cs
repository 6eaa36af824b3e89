/*
 * Collects one asset's upload in a memory buffer. StartUpload sets the ticket and expected size
 * and creates the buffer, so it must run before AppendData or GetData.
 */
using System;
using System.IO;

using CraftStudioCommon;

namespace CraftStudioServer
{
    class AssetUpload
    {
        public ProjectAssetEntry AssetEntry;
        public ushort TicketId = UInt16.MaxValue;
        public Int32 Size;

        MemoryStream mMemoryStream;
        BinaryWriter mWriter;

        public AssetUpload(ProjectAssetEntry _assetEntry)
        {
            AssetEntry = _assetEntry;
        }

        public void StartUpload(ushort _uiTicketId, Int32 _iSize)
        {
            TicketId = _uiTicketId;
            Size = _iSize;

            mMemoryStream = new MemoryStream();
            mWriter = new BinaryWriter(mMemoryStream);
        }

        /// <summary>
        /// Returns true once the bytes written reach Size. For example, with Size 100, chunks of 60
        /// then 40 give false, then true.
        /// </summary>
        public bool AppendData(byte[] _data)
        {
            mWriter.Write(_data);

            // This upload is complete
            return mMemoryStream.Position >= Size;
        }

        public byte[] GetData()
        {
            return mMemoryStream.ToArray();
        }
    }
}
