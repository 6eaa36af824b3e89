/*
 * Holds a map asset: a tile-set id plus a dictionary of chunks keyed by chunk coordinates, where
 * every block edit or lookup first splits a world block coordinate into a chunk key and an offset
 * inside that chunk. Serialize writes only a header of type byte, format version and tile-set id.
 * Chunk data is written and read separately through SaveChunksToFile and LoadChunksFromFile, and
 * Deserialize also reads it when bytes remain after the header. A new map starts with one chunk at
 * the origin holding a single block. A map built with _bNew false has null Chunks until one of the
 * chunk loaders or SetupEmptyChunks assigns it.
 */
using System;
using System.IO;

using CraftStudioCommon;

namespace CraftStudioCommon.ProjectData
{
	public class Map : Asset
	{
		public const ushort CurrentMapFormatVersion = 4;

		public MapChunks Chunks { get; private set; }
		/// <summary>
		/// ushort.MaxValue marks the map as having no tile set; UpdateAssetReferences falls back to
		/// it.
		/// </summary>
		public ushort TileSetId = ushort.MaxValue;
		/// <summary>
		/// Static and mutable, so it is shared by every map; CreateDefaultChunk places its one
		/// block here.
		/// </summary>
		public static IntVector3 InitialBlockPosition = new IntVector3(16, 16, 16);

		/// <summary>
		/// With _bNew false, both Chunks and the tile-set id are left for the caller, and the
		/// editing methods need Chunks to be non-null.
		/// </summary>
		public Map(ushort _uiId, bool _bNew, ushort _uiTileSetId = ushort.MaxValue)
			: base(_uiId)
		{
			if (_bNew)
			{
				Chunks = new MapChunks();
				TileSetId = _uiTileSetId;
				CreateDefaultChunk();
			}
		}

		public override void Serialize(BinaryWriter _writer)
		{
			_writer.Write((byte)ProjectEntryType.Map);
			_writer.Write(CurrentMapFormatVersion);
			_writer.Write(TileSetId);
		}

		public static Map Deserialize(ushort _uiId, BinaryReader _reader)
		{
			ProjectEntryType assetType = (ProjectEntryType)_reader.ReadByte();
			if (assetType != ProjectEntryType.Map)
				throw new InvalidDataException();

			ushort uiFormatVersion = _reader.ReadUInt16();
			// Newer formats are rejected outright rather than read partially.
			if (uiFormatVersion > CurrentMapFormatVersion)
				throw new NotSupportedException();

			Map map = new Map(_uiId, false);

			// Versions 0 and 1 cannot be loaded at all.
			if (uiFormatVersion >= 2)
				map.TileSetId = _reader.ReadUInt16();
			else
				throw new NotSupportedException();

			// Version 3 carries one extra ushort after the tile-set id, which is read only to skip
			// it.
			if (uiFormatVersion == 3)
				_reader.ReadUInt16();

			// Chunk data is optional trailing data. If reading it throws, the message is printed
			// and the map is returned with Chunks still null.
			if (_reader.BaseStream.Position < _reader.BaseStream.Length)
			{
				try
				{
					map.Chunks = MapChunks.Deserialize(_reader);
				}
				catch
				{
					Console.WriteLine("Failed to deserialize chunks from map stream");
				}
			}

			return map;
		}

		public override void UpdateAssetReferences(System.Collections.Generic.Dictionary<ushort, ushort> _aEntryMapping)
		{
			// The out argument writes straight into TileSetId, so a miss sets it to 0. The next
			// line then restores the no-tile-set marker.
			if (!_aEntryMapping.TryGetValue(TileSetId, out TileSetId))
			{
				TileSetId = ushort.MaxValue;
			}
		}

		public void LoadChunksFromFile(string _strFilepath)
		{
			using (FileStream stream = File.OpenRead(_strFilepath))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				DeserializeChunks(reader);
			}
		}

		public void DeserializeChunks(BinaryReader _reader)
		{
			//Load the chunks
			Chunks = MapChunks.Deserialize(_reader);
		}

		public void SetupEmptyChunks()
		{
			Chunks = new MapChunks();
		}

		public void SaveChunksToFile(string _strFilepath)
		{
			using (FileStream stream = File.Create(_strFilepath))
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				Chunks.Serialize(writer);
				// Flushes the writer's buffer into the stream before the stream is flushed and
				// both are disposed.
				writer.Flush();
				stream.Flush();
			}
		}

		private void CreateDefaultChunk()
		{
			// Block type 0, facing north, in chunk (0,0,0).
			MapChunk chunk = new MapChunk(true);
			chunk.SetBlockAt(InitialBlockPosition, 0, BlockOrientation.North);

			Chunks[new IntVector3(0)] = chunk;
		}

		//Editing tasks

		public void SetBlockAt(IntVector3 _blockLocation, byte _uiBlockType, BlockOrientation _orientation)
		{
			// Math.Floor is used instead of integer division so that negative coordinates fall in
			// the lower chunk. For example, X = -1 gives chunk -1 and local X = ChunkWidth - 1,
			// whereas truncation would give chunk 0 and a negative local index.
			IntVector3 chunkLocation = new IntVector3((int)Math.Floor((float)_blockLocation.X / MapChunk.ChunkWidth), (int)Math.Floor((float)_blockLocation.Y / MapChunk.ChunkHeight), (int)Math.Floor((float)_blockLocation.Z / MapChunk.ChunkDepth));
			IntVector3 blockLocationInChunk = _blockLocation - chunkLocation * MapChunk.ChunkSize;

			MapChunk chunk;
			// Setting a block outside every existing chunk creates that chunk on demand.
			if (!Chunks.TryGetValue(chunkLocation, out chunk))
			{
				chunk = new MapChunk(true);
				Chunks[chunkLocation] = chunk;
			}

			chunk.SetBlockAt(blockLocationInChunk, _uiBlockType, _orientation);
		}

		public void SetBlockCuboidAt(IntVector3 _blockStartLocation, IntVector3 _blockEndLocation, byte _uiBlockType, BlockOrientation _orientation)
		{
			// Takes the minimum and maximum per axis, so the two corners may be given in any
			// order; both ends are inclusive.
			IntVector3 blockStartLocation = new IntVector3(Math.Min(_blockStartLocation.X, _blockEndLocation.X), Math.Min(_blockStartLocation.Y, _blockEndLocation.Y), Math.Min(_blockStartLocation.Z, _blockEndLocation.Z));
			IntVector3 blockEndLocation = new IntVector3(Math.Max(_blockStartLocation.X, _blockEndLocation.X), Math.Max(_blockStartLocation.Y, _blockEndLocation.Y), Math.Max(_blockStartLocation.Z, _blockEndLocation.Z));

			// Caches the last chunk used, so the dictionary is queried only when x, y or z crosses
			// into another chunk.
			IntVector3? prevChunkIndex = null;
			MapChunk chunk = null;

			for (int z = blockStartLocation.Z; z <= blockEndLocation.Z; z++)
				for (int y = blockStartLocation.Y; y <= blockEndLocation.Y; y++)
					for (int x = blockStartLocation.X; x <= blockEndLocation.X; x++)
					{
						IntVector3 chunkLocation = new IntVector3((int)Math.Floor((float)x / MapChunk.ChunkWidth), (int)Math.Floor((float)y / MapChunk.ChunkHeight), (int)Math.Floor((float)z / MapChunk.ChunkDepth));

						if (!prevChunkIndex.HasValue || chunkLocation != prevChunkIndex.Value)
						{
							prevChunkIndex = chunkLocation;
							if (!Chunks.TryGetValue(chunkLocation, out chunk))
							{
								chunk = new MapChunk(true);
								Chunks[chunkLocation] = chunk;
							}
						}

						chunk.SetBlockAt(x - chunkLocation.X * MapChunk.ChunkSize.X, y - chunkLocation.Y * MapChunk.ChunkSize.Y, z - chunkLocation.Z * MapChunk.ChunkSize.Z, _uiBlockType, _orientation);
					}
		}

		public byte GetBlockIDAt(IntVector3 _blockLocation)
		{
			IntVector3 chunkLocation = new IntVector3((int)Math.Floor((float)_blockLocation.X / MapChunk.ChunkWidth), (int)Math.Floor((float)_blockLocation.Y / MapChunk.ChunkHeight), (int)Math.Floor((float)_blockLocation.Z / MapChunk.ChunkDepth));
			IntVector3 blockLocationInChunk = _blockLocation - chunkLocation * MapChunk.ChunkSize;

			MapChunk chunk;
			// An absent chunk yields 255 and, unlike SetBlockAt, no chunk is created.
			return (Chunks.TryGetValue(chunkLocation, out chunk)) ? chunk.GetBlockIDAt(blockLocationInChunk) : (byte)255;
		}

		public BlockOrientation GetBlockOrientationAt(IntVector3 _blockLocation)
		{
			IntVector3 chunkLocation = new IntVector3((int)Math.Floor((float)_blockLocation.X / MapChunk.ChunkWidth), (int)Math.Floor((float)_blockLocation.Y / MapChunk.ChunkHeight), (int)Math.Floor((float)_blockLocation.Z / MapChunk.ChunkDepth));
			IntVector3 blockLocationInChunk = _blockLocation - chunkLocation * MapChunk.ChunkSize;

			MapChunk chunk;
			// An absent chunk yields North without creating a chunk.
			return (Chunks.TryGetValue(chunkLocation, out chunk)) ? chunk.GetBlockOrientationAt(blockLocationInChunk) : BlockOrientation.North;
		}
	}
}
