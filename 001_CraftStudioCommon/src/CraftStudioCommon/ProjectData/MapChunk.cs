/*
 * Stores one 32x32x32 chunk of map blocks as two flat byte arrays, block IDs and orientations, and
 * keeps a Deflate-compressed copy of both for saving. Edits through SetBlockAt mark the chunk
 * dirty, and reading CompressedChunkData recompresses only then. Loading stores the compressed
 * bytes as clean and unpacks them with UncompressData, which also upgrades format version 1 data.
 * Blocks are indexed by x + y*width + z*width*height, and reads outside the chunk return 255 and
 * North.
 */
using System;
using System.IO;

// To use GZipStream and DeflateStream
using System.IO.Compression;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
  public class MapChunk
  {
    /// <summary>
    /// Chunk dimensions in blocks; 32 on each axis gives 32768 entries per array.
    /// </summary>
    public static ushort ChunkWidth = 32;
    public static ushort ChunkHeight = 32;
    public static ushort ChunkDepth = 32;
    
    /// <summary>
    /// Static initializers run in declaration order, so ChunkSize sees the three dimensions above
    /// and is built once at type initialization; ChunkSizeVector is its float form.
    /// </summary>
    public static IntVector3 ChunkSize = new IntVector3(ChunkWidth, ChunkHeight, ChunkDepth);
    public static Vector3 ChunkSizeVector = ChunkSize.ToVector3();
    private byte[] mCompressedChunkData;
    private ushort muiFormatVersion;
    /// <summary>
    /// The getter recompresses only when blocks have changed. The private setter marks the data
    /// clean, so loaded bytes are served as-is until the next edit.
    /// </summary>
    public byte[] CompressedChunkData
  {
      get 
    {
        if (mbIsChunkDataDirty) { UpdateCompressedChunkData(); }
        return mCompressedChunkData;
    }
      private set
      {
      mCompressedChunkData = value;
        mbIsChunkDataDirty = false;
      }
    }

    public byte[] BlockIDs { get; private set; }
    public byte[] BlockOrientations { get; private set; }
    /// <summary>
    /// Starts true so a chunk created empty compresses on first access.
    /// </summary>
    private bool mbIsChunkDataDirty = true;

    /// <summary>
    /// With true, every ID is set to 255 (air) and every orientation to 0. With false, both arrays
    /// stay null until UncompressData runs, which Deserialize relies on.
    /// </summary>
    public MapChunk(bool _bCreateEmpty)
    {
      if (_bCreateEmpty)
      {
        BlockIDs = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
        for (int i = 0; i < BlockIDs.Length; i++)
        {
          BlockIDs[i] = 255;  // Air
        }
        BlockOrientations = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
      }
    }

    /// <summary>
    /// Compresses the IDs followed by the orientations into one Deflate stream. The compressor is
    /// disposed before the length is read, because disposal flushes its final block. leaveOpen
    /// keeps the MemoryStream readable afterwards.
    /// </summary>
    private void UpdateCompressedChunkData()
    {
      using (MemoryStream compressedOuput = new MemoryStream(1024))
      {
        using (DeflateStream compressStream = new DeflateStream(compressedOuput, CompressionMode.Compress, true))
        {
          compressStream.Write(BlockIDs, 0, BlockIDs.Length);
          compressStream.Write(BlockOrientations, 0, BlockOrientations.Length);
        }

        // Assigning through the property setter also clears the dirty flag.
        CompressedChunkData = new byte[compressedOuput.Length];
        compressedOuput.Position = 0;
        compressedOuput.Read(CompressedChunkData, 0, (int)compressedOuput.Length);
      }
      mbIsChunkDataDirty = false;
    }

    /// <summary>
    /// Passing false leaves the block arrays as they were (null for a chunk made by Deserialize),
    /// so UncompressData must run before any block access.
    /// </summary>
    public void SetupFromCompressedData(byte[] _compressedData, ushort _uiFormatVersion, bool _bUncompressData = true)
    {
      CompressedChunkData = _compressedData;
      muiFormatVersion = _uiFormatVersion;

      if (_bUncompressData) { UncompressData(); }
    }

    /// <summary>
    /// Inflates the compressed bytes into the two arrays, reading at most 2 * 32768 = 65536 bytes
    /// in 4096-byte pieces. Data that inflates to more is cut off. If it inflates to less, the
    /// unread tail of each array stays 0.
    /// </summary>
    public void UncompressData()
    {
      using (MemoryStream uncompressedOutput = new MemoryStream(ChunkWidth * ChunkHeight * ChunkDepth))
      {
        using (MemoryStream compressedInput = new MemoryStream(CompressedChunkData))
        {
          using (DeflateStream uncompressStream = new DeflateStream(compressedInput, CompressionMode.Decompress))
          {
            // Chunk data holds at most the block IDs followed by the block orientations
            long iRemaining = 2L * ChunkWidth * ChunkHeight * ChunkDepth;
            byte[] buffer = new byte[4096];
            int iRead;
            while (iRemaining > 0
              && (iRead = uncompressStream.Read(buffer, 0, (int)Math.Min(buffer.Length, iRemaining))) > 0)
            {
              uncompressedOutput.Write(buffer, 0, iRead);
              iRemaining -= iRead;
            }
          }
        }
        BlockIDs = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
        uncompressedOutput.Position = 0;
        uncompressedOutput.Read(BlockIDs, 0, BlockIDs.Length);

        // Example: a stored 0 becomes 255 (air) and a stored 5 becomes 4. Dirty is set so the next
        // CompressedChunkData read produces the converted layout.
        if (muiFormatVersion == 1)
        {
          // Block ID format has changed: using to be 1-based indices, new format is 0-based indices
          mbIsChunkDataDirty = true;
          for (int i = 0; i < BlockIDs.Length; i++)
          {
            if (BlockIDs[i] == 0)
            {
              BlockIDs[i] = 255;
            }
            else
            {
              BlockIDs[i]--;
            }
          }
        }

        {
          BlockOrientations = new byte[ChunkWidth * ChunkHeight * ChunkDepth];
          // Version 1 data has no orientations, so they stay 0; later versions read them right
          // after the IDs.
          if (muiFormatVersion > 1)
          {
            uncompressedOutput.Read(BlockOrientations, 0, BlockOrientations.Length);
          }
        }
      }
    }

    /// <summary>
    /// Writes a 32-bit byte count and then the compressed bytes, recompressing first if blocks have
    /// changed.
    /// </summary>
    public void Serialize(BinaryWriter _writer)
    {
      _writer.Write((UInt32)CompressedChunkData.LongLength);
      _writer.Write(CompressedChunkData);
    }

    /// <summary>
    /// Reads the count written by Serialize. It rejects sizes above int.MaxValue, or larger than
    /// the bytes left on a seekable stream, before allocating, then decompresses with the given
    /// format version.
    /// </summary>
    public static MapChunk Deserialize(BinaryReader _reader, ushort _uiFormatVersion)
    {
      MapChunk newChunk = new MapChunk(false);
      UInt32 iByteCount = _reader.ReadUInt32();
      if (iByteCount > int.MaxValue)
      {
        throw new InvalidDataException("Invalid chunk data size");
      }
      Stream baseStream = _reader.BaseStream;
      if (baseStream.CanSeek && iByteCount > baseStream.Length - baseStream.Position)
      {
        throw new EndOfStreamException();
      }
      newChunk.SetupFromCompressedData(_reader.ReadBytes((int)iByteCount), _uiFormatVersion);
      return newChunk;
    }

    public bool IsInBounds(IntVector3 _position)
    {
      return IsInBounds(_position.X, _position.Y, _position.Z);
    }

    /// <summary>
    /// Valid coordinates are 0..31 on each axis; negative or larger values are outside.
    /// </summary>
    public bool IsInBounds(int _iX, int _iY, int _iZ)
    {
      return (0 <= _iX && _iX < ChunkWidth)
          && (0 <= _iY && _iY < ChunkHeight)
          && (0 <= _iZ && _iZ < ChunkDepth);
    }

    public void SetBlockAt(IntVector3 _blockLocation, byte _uiBlockType, BlockOrientation _orientation)
    {
      SetBlockAt(_blockLocation.X, _blockLocation.Y, _blockLocation.Z, _uiBlockType, _orientation);
    }

    /// <summary>
    /// Positions outside the chunk are ignored. Example index: (1,2,3) is 3*1024 + 2*32 + 1 = 3137.
    /// </summary>
    public void SetBlockAt(
      int _iX,
      int _iY,
      int _iZ,
      byte _uiBlockType,
      BlockOrientation _orientation)
    {
      if (!IsInBounds(_iX, _iY, _iZ)) { return; }

      BlockIDs[_iZ * (ChunkWidth * ChunkHeight) + _iY * ChunkWidth + _iX] = _uiBlockType;
      BlockOrientations[_iZ * (ChunkWidth * ChunkHeight) + _iY * ChunkWidth + _iX] = (byte)_orientation;
      mbIsChunkDataDirty = true;
    }

    public byte GetBlockIDAt(IntVector3 _blockLocation)
    {
      return GetBlockIDAt(_blockLocation.X, _blockLocation.Y, _blockLocation.Z);
    }

    /// <summary>
    /// Outside the chunk this reports 255, the value used for air.
    /// </summary>
    public byte GetBlockIDAt(int _iX, int _iY, int _iZ)
    {
      if (!IsInBounds(_iX, _iY, _iZ)) { return 255; }
      return BlockIDs[_iZ * (ChunkWidth * ChunkHeight) + _iY * ChunkWidth + _iX];
    }

    public BlockOrientation GetBlockOrientationAt(IntVector3 _blockLocation)
    {
      return GetBlockOrientationAt(_blockLocation.X, _blockLocation.Y, _blockLocation.Z);
    }

    public BlockOrientation GetBlockOrientationAt(int _iX, int _iY, int _iZ)
    {
      // Outside the chunk this reports North.
      if (!IsInBounds(_iX, _iY, _iZ)) { return BlockOrientation.North; }
      return (BlockOrientation)BlockOrientations[_iZ * (ChunkWidth * ChunkHeight) + _iY * ChunkWidth + _iX];
    }
  }
}
