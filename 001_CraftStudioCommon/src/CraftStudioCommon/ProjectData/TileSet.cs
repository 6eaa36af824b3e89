/*
 * Pairs a square tile size and a texture with 255 block types, each holding a shape, a UV unwrap
 * mode, and per-quad UV offsets and transforms. New tile sets get a texture 16 tiles wide and 16
 * tiles high, and block i points at the i-th tile cell in reading order. Serialize writes format
 * 3. Deserialize reads formats 1 to 3: it fills in defaults for format 1, copies format 2's single
 * UV offset to every quad, and reads the per-quad data stored from format 3 on.
 */
using CraftStudioCommon.Serialization;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.IO;

namespace CraftStudioCommon.ProjectData
{
	public class TileSet : Asset, ITextureAsset
	{
		public const ushort CurrentFormatVersion = 3;
		public const ushort DefaultTileSetWidthMultiplier = 16;
		public const ushort DefaultTileSetHeightMultiplier = 16;
		public const ushort MinimumTileSize = 1;
		public const ushort DefaultTileSize = 16;
		public const ushort MaximumTileSize = 128;

		public ushort TileSize;
		public BlockType[] BlockTypes;

		public Texture Texture
		{
			get;
			set;
		}

		public TileSet(ushort _uiId, bool _bNew, ushort _uiTileSize = DefaultTileSize) : base(_uiId)
		{
			TileSize = _uiTileSize;
			// The number of block types is fixed at 255. No count is stored, so the writer and
			// every reader loop over the whole array.
			BlockTypes = new BlockType[255];

			if (_bNew)
			{
				// For example, a tile size of 16 gives a 256×256 texture, and the largest tile
				// size, 128, gives 2048×2048.
				Texture = new Texture((ushort)(TileSize * DefaultTileSetWidthMultiplier), (ushort)(TileSize * DefaultTileSetHeightMultiplier));
				SetupDefaultBlockTypes();
			}
		}

		/// <summary>
		/// Needs Texture to be set first. With tile size 16 and width 256, block 17 gives x = 272 %
		/// 256 = 16 and y = (272 / 256) × 16 = 16. Each block becomes a cube with six identical
		/// offsets and six default transforms.
		/// </summary>
		public void SetupDefaultBlockTypes()
		{
			for (int i = 0; i < BlockTypes.Length; ++i)
			{
				int rectX = (i * TileSize) % Texture.Image.Width;
				int rectY = ((i * TileSize) / Texture.Image.Width) * TileSize;
				Point rect = new Point(rectX, rectY);

				BlockTypes[i] = new BlockType(BlockShape.Cube, BlockUVUnwrapMode.Collapsed, new Point[6] { rect, rect, rect, rect, rect, rect }, new BlockUVQuadTransform[6]);
			}
		}

		public override void Serialize(BinaryWriter _writer)
		{
			_writer.Write((byte)ProjectEntryType.TileSet);
			_writer.Write(CurrentFormatVersion);

			_writer.Write(TileSize);
			// The texture data sits between the tile size and the block data; Deserialize reads
			// them in this same order.
			Texture.Serialize(_writer);

			foreach (BlockType blockType in BlockTypes)
			{
				_writer.Write((byte)blockType.Shape);
				_writer.Write((byte)blockType.UVUnwrapMode);
				// Writes every entry in the arrays, while format 3 reading expects
				// QuadsPerShape[shape] entries, so the array lengths must match the shape's quad
				// count.
				foreach (Point p in blockType.UVQuadOffsets)
				{
					_writer.Write(p);
				}
				foreach (BlockUVQuadTransform t in blockType.UVQuadTransforms)
				{
					_writer.Write((byte)t);
				}
			}
		}

		public static new TileSet Deserialize(ushort _uiId, BinaryReader _reader)
		{
			ProjectEntryType entryType = (ProjectEntryType)_reader.ReadByte();
			if (entryType != ProjectEntryType.TileSet)
			{
				throw new InvalidDataException();
			}

			// Version 3: BlockType shape is described as a BlockShape enum value. UV mappings are independent offsets and transforms for each quad.
			ushort uiFormatVersion = _reader.ReadUInt16();
			if (uiFormatVersion > CurrentFormatVersion)
			{
				throw new System.NotSupportedException();
			}

			// Passing false skips creating a texture and default blocks, because the texture is
			// read next and the blocks after it.
			TileSet tileSet = new TileSet(_uiId, false, _reader.ReadUInt16());
			tileSet.Texture = Texture.Deserialize(_reader);

			if (uiFormatVersion == 1)
			{
				// No block data is stored in this format version. Give the block types a default set of UV rects.
				tileSet.SetupDefaultBlockTypes();
			}
			else if (uiFormatVersion == 2)
			{
				// Each block type stores its shape and a single UV offset shared by all its quads.
				for (int i = 0; i < tileSet.BlockTypes.Length; ++i)
				{
					BlockShape blockShape = (BlockShape)_reader.ReadByte();
					Point uv = _reader.ReadPoint();

					int uiQuadCount = BlockLayout.QuadsPerShape[blockShape];
					Point[] aUVQuadOffsets = new Point[uiQuadCount];
					BlockUVQuadTransform[] aUVQuadTransforms = new BlockUVQuadTransform[uiQuadCount];
					for (int j = 0; j < aUVQuadOffsets.Length; ++j)
					{
						aUVQuadOffsets[j] = uv;
						aUVQuadTransforms[j] = BlockUVQuadTransform.None;
					}

					// Format 2 stores no unwrap mode, so Collapsed is used.
					tileSet.BlockTypes[i] = new BlockType(blockShape, BlockUVUnwrapMode.Collapsed, aUVQuadOffsets, aUVQuadTransforms);
				}
			}
			else
			{
				for (int i = 0; i < tileSet.BlockTypes.Length; ++i)
				{
					BlockShape blockShape = (BlockShape)_reader.ReadByte();
					BlockUVUnwrapMode unwrapMode = (BlockUVUnwrapMode)_reader.ReadByte();

					int uiQuadOffsetCount = BlockLayout.QuadsPerShape[blockShape];
					Point[] aUVQuadOffsets = new Point[uiQuadOffsetCount];
					BlockUVQuadTransform[] aUVQuadTransforms = new BlockUVQuadTransform[uiQuadOffsetCount];

					for (int j = 0; j < uiQuadOffsetCount; ++j)
					{
						aUVQuadOffsets[j] = _reader.ReadPoint();
					}

					for (int j = 0; j < uiQuadOffsetCount; ++j)
					{
						aUVQuadTransforms[j] = (BlockUVQuadTransform)_reader.ReadByte();
					}

					tileSet.BlockTypes[i] = new BlockType(blockShape, unwrapMode, aUVQuadOffsets, aUVQuadTransforms);
				}
			}

			return tileSet;
		}

		public override void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping)
		{
		}

		/// <summary>
		/// Sets texels one at a time, row by row, from (X, Y) up to but not including X+Width and
		/// Y+Height.
		/// </summary>
		public void SetTexelRect(Rectangle _rect, System.Drawing.Color _color)
		{
			for (ushort y = (ushort)_rect.Y; y < _rect.Y + _rect.Height; ++y)
			{
				for (ushort x = (ushort)_rect.X; x < _rect.X + _rect.Width; ++x)
				{
					Texture.SetPixel(x, y, _color);
				}
			}
		}
	}

	/// <summary>
	/// Describes one block type's shape and how each of its quads maps onto the tile texture: one
	/// offset and one transform per quad.
	/// </summary>
	public class BlockType
	{
		public BlockShape Shape;
		public Point[] UVQuadOffsets;
		public BlockUVQuadTransform[] UVQuadTransforms;

		public BlockUVUnwrapMode UVUnwrapMode
		{
			get;
			private set;
		}

		public BlockType(BlockShape _shape, BlockUVUnwrapMode _uvUnwrapMode, Point[] _uvQuadOffsets, BlockUVQuadTransform[] _uvQuadTransforms)
		{
			Shape = _shape;
			UVUnwrapMode = _uvUnwrapMode;
			UVQuadOffsets = _uvQuadOffsets;
			UVQuadTransforms = _uvQuadTransforms;
		}

		/// <summary>
		/// Sets the unwrap mode and reallocates both arrays when the shape's quad count differs. It
		/// then resets every transform to None and takes the offsets from ComputeUVQuadOffsets,
		/// keeping the current offsets if that returns null.
		/// </summary>
		public void SetupUVQuads(BlockUVUnwrapMode _unwrapMode, Point _uvBaseOffset, ushort _uiTileSize)
		{
			UVUnwrapMode = _unwrapMode;

			int quadCount = BlockLayout.QuadsPerShape[Shape];
			if (UVQuadOffsets.Length != quadCount)
			{
				UVQuadOffsets = new Point[quadCount];
				UVQuadTransforms = new BlockUVQuadTransform[quadCount];
			}

			for (int i = 0; i < UVQuadTransforms.Length; ++i)
			{
				UVQuadTransforms[i] = BlockUVQuadTransform.None;
			}
			UVQuadOffsets = BlockLayout.ComputeUVQuadOffsets(Shape, UVUnwrapMode, _uvBaseOffset, _uiTileSize) ?? UVQuadOffsets;
		}
	}
}
