/*
 * Holds a map's chunks keyed by chunk position. It writes a format version, a 32-bit count, and
 * then each key followed by its chunk. Deserialize passes the stored version down so version 1
 * chunks get converted, and a repeated key replaces the earlier chunk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CraftStudioCommon;
using CraftStudioCommon.Serialization;

namespace CraftStudioCommon.ProjectData
{
  public class MapChunks : Dictionary<IntVector3, MapChunk>
  {
    public const ushort CurrentChunkFormatVersion = 2;

    public void Serialize(BinaryWriter _writer)
    {
      _writer.Write(CurrentChunkFormatVersion);
      _writer.Write((UInt32)Count);

      foreach (KeyValuePair<IntVector3, MapChunk> kvPair in this)
      {
        _writer.Write(kvPair.Key);
        kvPair.Value.Serialize(_writer);
      }
    }

    public static MapChunks Deserialize(BinaryReader _reader)
    {
      MapChunks newChunks = new MapChunks();
      ushort uiFormatVersion = _reader.ReadUInt16();

      UInt32 iChunkCount = _reader.ReadUInt32();
      for (UInt32 i = 0; i < iChunkCount; i++)
      {
        IntVector3 chunkWorldPosition = _reader.ReadIntVector3();
        newChunks[chunkWorldPosition] = MapChunk.Deserialize(_reader, uiFormatVersion);
      }
      return newChunks;
    }
  }
}
