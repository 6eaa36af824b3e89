/*
 * Computes a texture-space offset for each quad of a block, placing each face's region around a
 * base offset. The public table QuadsPerShape sizes the returned array. The first
 * ComputeUVQuadOffsets picks a layout by unwrap mode, then by shape, adding or subtracting whole,
 * half or quarter tile sizes. The second overload builds the same six-quad cross for a box whose
 * region widths come from a size vector. Neither method keeps state between calls; the only shared
 * state is the static table.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace CraftStudioCommon.ProjectData
{
	/// <summary>
	/// Every member is static, so a result depends only on the arguments and on the current
	/// contents of QuadsPerShape.
	/// </summary>
	public static class BlockLayout
	{
        #region Constants

        /// <summary>
        /// Pane sides are a quarter tile deep: tile size 16 gives 16 / 4 = 4, and the division
        /// truncates, so tile size 10 gives 2.
        /// </summary>
        public const int PaneDepthDivider = 4;
		/// <summary>
		/// Halves the tile for vertical slabs and posts: tile size 16 gives 8, and tile size 15
		/// gives 7 because the division is integral.
		/// </summary>
		public const int SlabDivider = 2;

        #endregion

        #region Fields

        /// <summary>
        /// Quad count per shape, which is also the length of the returned array. Each Full-mode
        /// case writes exactly indices 0 to count minus one. A smaller count would make that case
        /// throw IndexOutOfRangeException, and a larger one would leave trailing entries at (0,0).
        /// A shape missing here throws KeyNotFoundException before the mode is even checked. The
        /// dictionary is public and mutable, so any change to it affects every later call.
        /// </summary>
        public static Dictionary<BlockShape, int> QuadsPerShape = new Dictionary<BlockShape, int> {    { BlockShape.Cube,               6 },
                                                                                                        { BlockShape.Slope,              5 },
                                                                                                        { BlockShape.SlopeCorner,        5 },
                                                                                                        { BlockShape.InvertedSlope,      5 },
                                                                                                        { BlockShape.Stairs,             10},
                                                                                                        { BlockShape.InvertedStairs,     10},
                                                                                                        { BlockShape.StairsCorner,       12},
                                                                                                        { BlockShape.Pane,               6 },
                                                                                                        { BlockShape.PaneCorner,         10},
                                                                                                        { BlockShape.HorizontalSlab,     6 },
                                                                                                        { BlockShape.VerticalSlab,       6 },
                                                                                                        { BlockShape.Post,               6 }
                                                                                                    };

        #endregion

        #region Methods

        /// <summary>
        /// Returns a new array holding one offset per quad of _shape, or null for any mode other
        /// than Full and Collapsed. _uiTileSize is promoted to int in every sum. Regions left of or
        /// above the base are therefore plain subtractions, and they come out negative when the
        /// base is less than a tile from zero.
        /// </summary>
        public static Point[] ComputeUVQuadOffsets( BlockShape               _shape,
                                                    BlockUVUnwrapMode        _unwrapMode,
                                                    Point                    _uvBaseOffset,
                                                    UInt16                   _uiTileSize )
		{
            int                     iCurQuad;
            Point[]                 uvQuadOffsets;

            // Set only by the cases that need a quarter- or half-tile depth, and cast back to
            // UInt16 after the division.
            UInt16 uiDepthOffset, uiPostOffset;

            // Sizing happens before the mode switch, so an unknown shape throws here even for a
            // mode that would return null; entries start at (0,0).
            uvQuadOffsets = new Point[ QuadsPerShape[ _shape ]];
			
            switch( _unwrapMode )
			{
                case BlockUVUnwrapMode.Full:

				    switch( _shape )
				    {
					    // Cube and horizontal slab share one cross layout. With tile size 16 and
					    // base (16,16), quads 0 to 5 land at (16,16), (48,16), (32,16), (32,0),
					    // (0,16) and (16,0). The slab keeps full-tile steps, unlike the vertical
					    // slab, which uses half-tile depth.
					    case BlockShape.Cube:
                        case BlockShape.HorizontalSlab:

						    // Z P
						    // P P P (1)
						    // P x
						    // x (2) P

						    // Y axis slices
						    uvQuadOffsets[ 0 ].X = _uvBaseOffset.X;								    // whole face (0)
						    uvQuadOffsets[ 0 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 1 ].X = _uvBaseOffset.X + _uiTileSize*2;
						    uvQuadOffsets[ 1 ].Y = _uvBaseOffset.Y;

						    // Z axis slices
						    uvQuadOffsets[ 2 ].X = _uvBaseOffset.X + _uiTileSize;				    // (1) bottom slice
						    uvQuadOffsets[ 2 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 3 ].X = _uvBaseOffset.X + _uiTileSize;				    // (1) top slice
						    uvQuadOffsets[ 3 ].Y = _uvBaseOffset.Y - _uiTileSize;

						    // X axis slices
						    uvQuadOffsets[ 4 ].X = _uvBaseOffset.X - _uiTileSize;				    // (2) top slice
						    uvQuadOffsets[ 4 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 5 ].X = _uvBaseOffset.X; 							    // (2) bottom slice
						    uvQuadOffsets[ 5 ].Y = _uvBaseOffset.Y - _uiTileSize;

						    break;

					    case BlockShape.Pane:

						    // Same arrangement as the cube, but thin faces step by the depth
						    // instead of a tile: with tile size 16 and depth 4, quad 1 sits at
						    // X+20, quads 3 and 5 at Y-4, and quad 4 at X-4.
						    uiDepthOffset = (UInt16)( _uiTileSize / PaneDepthDivider );

						    // Z P
				            // P P P (1)
				            // P x
				            // x (2) P

				            // Y axis slices
				            uvQuadOffsets[ 0 ].X = _uvBaseOffset.X;									            // whole face (0)
				            uvQuadOffsets[ 0 ].Y = _uvBaseOffset.Y;

				            uvQuadOffsets[ 1 ].X = _uvBaseOffset.X + _uiTileSize + uiDepthOffset;
				            uvQuadOffsets[ 1 ].Y = _uvBaseOffset.Y;

				            // Z axis slices
				            uvQuadOffsets[ 2 ].X = _uvBaseOffset.X + _uiTileSize;					// (1) bottom slice
				            uvQuadOffsets[ 2 ].Y = _uvBaseOffset.Y;

				            uvQuadOffsets[ 3 ].X = _uvBaseOffset.X + _uiTileSize;					// (1) top slice
				            uvQuadOffsets[ 3 ].Y = _uvBaseOffset.Y - uiDepthOffset;

				            // X axis slices
				            uvQuadOffsets[ 4 ].X = _uvBaseOffset.X - uiDepthOffset;					// (2) top slice
				            uvQuadOffsets[ 4 ].Y = _uvBaseOffset.Y;

				            uvQuadOffsets[ 5 ].X = _uvBaseOffset.X; 								// (2) bottom slice
				            uvQuadOffsets[ 5 ].Y = _uvBaseOffset.Y - uiDepthOffset;

				            break;

					    case BlockShape.PaneCorner:

						    // With depth d = tile / 4, offsets step in multiples of d and d/2. For
						    // tile size 16, d is 4 and d/2 is 2, so quads 1 to 5 sit on the base
						    // row at X-10, X+26, X+20, X+14 and X+10. Quads 6 to 9 share the base
						    // column at Y+16, Y+20, Y-4 and Y-10. Both divisions truncate, so tile
						    // size 20 gives d 5 and d/2 2.
						    uiDepthOffset = (UInt16)( _uiTileSize / PaneDepthDivider );

						    uvQuadOffsets[ 0 ] = _uvBaseOffset;														// "wall" side of pane corner (top)

						    uvQuadOffsets[ 1 ].X = _uvBaseOffset.X - uiDepthOffset*2 - uiDepthOffset/2;             // other slab (slab and corner shapes are exclusize)
						    uvQuadOffsets[ 1 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 2 ].X = _uvBaseOffset.X + uiDepthOffset*2*3 + uiDepthOffset/2;           // 3-fold mirroring of the whole height texture for the pane corner
						    uvQuadOffsets[ 2 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 3 ].X = _uvBaseOffset.X + uiDepthOffset*2*2 + uiDepthOffset;	            // different face of the wall side
						    uvQuadOffsets[ 3 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 4 ].X = _uvBaseOffset.X + uiDepthOffset*2*2 - uiDepthOffset/2;           // mirrored face (after -90degrees rotation)
						    uvQuadOffsets[ 4 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 5 ].X = _uvBaseOffset.X + uiDepthOffset*2 + uiDepthOffset/2;             // this top is also flipped
						    uvQuadOffsets[ 5 ].Y = _uvBaseOffset.Y;

						    // -90, 180, +90
						    uvQuadOffsets[ 6 ].X = _uvBaseOffset.X;                                                 // normal "wall" slice
						    uvQuadOffsets[ 6 ].Y = _uvBaseOffset.Y + _uiTileSize;

						    uvQuadOffsets[ 7 ].X = _uvBaseOffset.X;                                                 // flip of the "wall" slice
						    uvQuadOffsets[ 7 ].Y = _uvBaseOffset.Y + _uiTileSize + uiDepthOffset;

						    uvQuadOffsets[ 8 ].X = _uvBaseOffset.X;                                                 // "wall" inner corner slice
						    uvQuadOffsets[ 8 ].Y = _uvBaseOffset.Y - uiDepthOffset;

						    uvQuadOffsets[ 9 ].X = _uvBaseOffset.X;                                                 // flip
						    uvQuadOffsets[ 9 ].Y = _uvBaseOffset.Y - uiDepthOffset*2 - uiDepthOffset/2;

						    break;

					    case BlockShape.Stairs:

						    // Uses half-tile rows with tile t. Quads 1 to 3 sit one tile right of
						    // the base and quads 6 to 9 one tile left. With tile size 16, the
						    // right column holds rows Y+24, Y+16 and Y+8, the left column rows
						    // Y+8, Y, Y+24 and Y+16, and quad 4 sits at X+24. Since t*3/2
						    // multiplies before dividing, tile size 15 gives 22.
						    uvQuadOffsets[ 0 ] = _uvBaseOffset;

						    uvQuadOffsets[ 1 ].X = _uvBaseOffset.X + _uiTileSize;
						    uvQuadOffsets[ 1 ].Y = _uvBaseOffset.Y + _uiTileSize*3/2;

						    uvQuadOffsets[ 2 ].X = _uvBaseOffset.X + _uiTileSize;
						    uvQuadOffsets[ 2 ].Y = _uvBaseOffset.Y + _uiTileSize;

						    uvQuadOffsets[ 3 ].X = _uvBaseOffset.X + _uiTileSize;
						    uvQuadOffsets[ 3 ].Y = _uvBaseOffset.Y + _uiTileSize/2;

						    uvQuadOffsets[ 4 ].X = _uvBaseOffset.X + _uiTileSize*3/2;
						    uvQuadOffsets[ 4 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 5 ].X = _uvBaseOffset.X;
						    uvQuadOffsets[ 5 ].Y = _uvBaseOffset.Y + _uiTileSize;

						    uvQuadOffsets[ 6 ].X = _uvBaseOffset.X - _uiTileSize;
						    uvQuadOffsets[ 6 ].Y = _uvBaseOffset.Y + _uiTileSize/2;

						    uvQuadOffsets[ 7 ].X = _uvBaseOffset.X - _uiTileSize;
						    uvQuadOffsets[ 7 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 8 ].X = _uvBaseOffset.X - _uiTileSize;
						    uvQuadOffsets[ 8 ].Y = _uvBaseOffset.Y + _uiTileSize*3/2;

						    uvQuadOffsets[ 9 ].X = _uvBaseOffset.X - _uiTileSize;
						    uvQuadOffsets[ 9 ].Y = _uvBaseOffset.Y + _uiTileSize;

						    break;

					    case BlockShape.InvertedStairs:                                 // symmetric to other one, flipped in Y axis

						    // Keeps the Stairs columns but reorders the rows: with tile size 16,
						    // quads 1 to 3 sit at Y, Y+8 and Y+16 instead of Y+24, Y+16 and Y+8,
						    // and quad 4 moves from row Y to Y+24.
						    uvQuadOffsets[ 0 ] = _uvBaseOffset;

						    uvQuadOffsets[ 1 ].X = _uvBaseOffset.X + _uiTileSize;
						    uvQuadOffsets[ 1 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 2 ].X = _uvBaseOffset.X + _uiTileSize;
						    uvQuadOffsets[ 2 ].Y = _uvBaseOffset.Y + _uiTileSize/2;

						    uvQuadOffsets[ 3 ].X = _uvBaseOffset.X + _uiTileSize;
						    uvQuadOffsets[ 3 ].Y = _uvBaseOffset.Y + _uiTileSize;

						    uvQuadOffsets[ 4 ].X = _uvBaseOffset.X + _uiTileSize*3/2;
						    uvQuadOffsets[ 4 ].Y = _uvBaseOffset.Y + _uiTileSize*3/2;

						    uvQuadOffsets[ 5 ].X = _uvBaseOffset.X;
						    uvQuadOffsets[ 5 ].Y = _uvBaseOffset.Y + _uiTileSize;

						    uvQuadOffsets[ 6 ].X = _uvBaseOffset.X - _uiTileSize;
						    uvQuadOffsets[ 6 ].Y = _uvBaseOffset.Y + _uiTileSize;

						    uvQuadOffsets[ 7 ].X = _uvBaseOffset.X - _uiTileSize;
						    uvQuadOffsets[ 7 ].Y = _uvBaseOffset.Y + _uiTileSize*3/2;

						    uvQuadOffsets[ 8 ].X = _uvBaseOffset.X - _uiTileSize;
						    uvQuadOffsets[ 8 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 9 ].X = _uvBaseOffset.X - _uiTileSize;
						    uvQuadOffsets[ 9 ].Y = _uvBaseOffset.Y + _uiTileSize/2;

						    break;

					    case BlockShape.StairsCorner:

						    // Twelve quads in half-tile steps, mostly at smaller Y than the base:
						    // with tile size 16, quad 1 is at (X+8, Y-8), quad 5 at (X+24, Y-16),
						    // and quads 6, 7 and 9 share row Y-24. Odd tile sizes truncate every
						    // half step.
						    uvQuadOffsets[ 0 ].X = _uvBaseOffset.X;
						    uvQuadOffsets[ 0 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 1 ].X = _uvBaseOffset.X + _uiTileSize/2;
						    uvQuadOffsets[ 1 ].Y = _uvBaseOffset.Y - _uiTileSize/2;

						    uvQuadOffsets[ 2 ].X = _uvBaseOffset.X + _uiTileSize;
						    uvQuadOffsets[ 2 ].Y = _uvBaseOffset.Y - _uiTileSize/2;

						    uvQuadOffsets[ 3 ].X = _uvBaseOffset.X + _uiTileSize/2;				// different face of the wall side
						    uvQuadOffsets[ 3 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 4 ].X = _uvBaseOffset.X - _uiTileSize/2;				// mirrored face (after -90degrees rotation)
						    uvQuadOffsets[ 4 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 5 ].X = _uvBaseOffset.X + _uiTileSize*3/2;			// this top is also flipped
						    uvQuadOffsets[ 5 ].Y = _uvBaseOffset.Y - _uiTileSize;

						    // -90, 180, +90
						    uvQuadOffsets[ 6 ].X = _uvBaseOffset.X + _uiTileSize*3/2;			// normal "wall" slice
						    uvQuadOffsets[ 6 ].Y = _uvBaseOffset.Y - _uiTileSize*3/2;

						    uvQuadOffsets[ 7 ].X = _uvBaseOffset.X + _uiTileSize/2;			    // flip of the "wall" slice
						    uvQuadOffsets[ 7 ].Y = _uvBaseOffset.Y - _uiTileSize*3/2;

						    uvQuadOffsets[ 8 ].X = _uvBaseOffset.X - _uiTileSize/2;			    // "wall" inner corner slice
						    uvQuadOffsets[ 8 ].Y = _uvBaseOffset.Y - _uiTileSize;

						    uvQuadOffsets[ 9 ].X = _uvBaseOffset.X - _uiTileSize/2;			    // flip
						    uvQuadOffsets[ 9 ].Y = _uvBaseOffset.Y - _uiTileSize*3/2;

						    uvQuadOffsets[ 10 ].X = _uvBaseOffset.X - _uiTileSize/2;			// normal "slab" top slice
						    uvQuadOffsets[ 10 ].Y = _uvBaseOffset.Y - _uiTileSize/2;

						    uvQuadOffsets[ 11 ].X = _uvBaseOffset.X;			                // "slab" side slice
						    uvQuadOffsets[ 11 ].Y = _uvBaseOffset.Y - _uiTileSize/2;

						    break;

					    // Both shapes get the same five offsets, which are the cube's cross
					    // without its region at X+2t: with tile size 16 and base (16,16), they are
					    // (16,16), (32,16), (32,0), (0,16) and (16,0).
					    case BlockShape.Slope:      // same texturing of both Z and X axis
					    case BlockShape.InvertedSlope:

						    // X axis
						    uvQuadOffsets[ 0 ].X = _uvBaseOffset.X;
						    uvQuadOffsets[ 0 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 1 ].X = _uvBaseOffset.X + _uiTileSize;				// mirror for opposite Z axis face
						    uvQuadOffsets[ 1 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 2 ].X = _uvBaseOffset.X + _uiTileSize;
						    uvQuadOffsets[ 2 ].Y = _uvBaseOffset.Y - _uiTileSize;

						    // Z axis
						    uvQuadOffsets[ 3 ].X = _uvBaseOffset.X - _uiTileSize;
						    uvQuadOffsets[ 3 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 4 ].X = _uvBaseOffset.X; 							// mirror for opposite X axis face
						    uvQuadOffsets[ 4 ].Y = _uvBaseOffset.Y - _uiTileSize;

						    break;

					    // Quads 0 to 3 form one row at X, X+3t, X+2t and X+t, so with tile size 16
					    // they sit 0, 48, 32 and 16 past the base X; quad 4 is one tile further in
					    // Y than quad 3.
					    case BlockShape.SlopeCorner:

						    uvQuadOffsets[ 0 ].X = _uvBaseOffset.X;											// (above) -90 shifted
						    uvQuadOffsets[ 0 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 1 ].X = _uvBaseOffset.X + _uiTileSize * 3;
						    uvQuadOffsets[ 1 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 2 ].X = _uvBaseOffset.X + _uiTileSize * 2;
						    uvQuadOffsets[ 2 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 3 ].X = _uvBaseOffset.X + _uiTileSize;							// (above) 180 shifted
						    uvQuadOffsets[ 3 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 4 ].X = _uvBaseOffset.X + _uiTileSize;							// -90 and +90 shifted (90 is the same, but fliped, for 3 different orientations
						    uvQuadOffsets[ 4 ].Y = _uvBaseOffset.Y + _uiTileSize;

						    break;

					    case BlockShape.VerticalSlab:

						    // Same steps as Pane, but with half-tile depth: tile size 16 gives
						    // depth 8, so quad 1 sits at X+24 and quads 3 to 5 step by 8 instead
						    // of 4.
						    uiDepthOffset = (UInt16)(_uiTileSize / SlabDivider);							// single slab depth-size offset

						    uvQuadOffsets[ 0 ].X = _uvBaseOffset.X;											// whole face (0)
						    uvQuadOffsets[ 0 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 1 ].X = _uvBaseOffset.X + _uiTileSize + uiDepthOffset;
						    uvQuadOffsets[ 1 ].Y = _uvBaseOffset.Y;

						    // Z axis slices
						    uvQuadOffsets[ 2 ].X = _uvBaseOffset.X + _uiTileSize;							// (1) bottom slice
						    uvQuadOffsets[ 2 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 3 ].X = _uvBaseOffset.X + _uiTileSize;							// (1) top slice
						    uvQuadOffsets[ 3 ].Y = _uvBaseOffset.Y - uiDepthOffset;

						    // X axis slices
						    uvQuadOffsets[ 4 ].X = _uvBaseOffset.X - uiDepthOffset;							// (2) top slice
						    uvQuadOffsets[ 4 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 5 ].X = _uvBaseOffset.X; 										// (2) bottom slice
						    uvQuadOffsets[ 5 ].Y = _uvBaseOffset.Y - uiDepthOffset;

						    break;
					
                        case BlockShape.Post:

						    // Every offset steps by p = tile / 2. With tile size 16, quad 1 sits
						    // at X+16, quads 2 and 3 at X+8, quad 4 at X-8, and quads 3 and 5 at
						    // Y-8. For odd tiles the halving truncates, so tile size 15 gives p 7
						    // and puts quad 1 at X+14.
						    uiPostOffset = (UInt16)(_uiTileSize / SlabDivider);								// single post depth-size offset

						    uvQuadOffsets[ 0 ].X = _uvBaseOffset.X;											// whole face (0)
						    uvQuadOffsets[ 0 ].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[ 1 ].X = _uvBaseOffset.X + uiPostOffset*2;
						    uvQuadOffsets[ 1 ].Y = _uvBaseOffset.Y;

						    // Z axis slices
						    uvQuadOffsets[2].X = _uvBaseOffset.X + uiPostOffset;								// (1) bottom slice
						    uvQuadOffsets[2].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[3].X = _uvBaseOffset.X + uiPostOffset;							// (1) top slice
						    uvQuadOffsets[3].Y = _uvBaseOffset.Y - uiPostOffset;

						    // X axis slices
						    uvQuadOffsets[4].X = _uvBaseOffset.X - uiPostOffset;							// (2) top slice
						    uvQuadOffsets[4].Y = _uvBaseOffset.Y;

						    uvQuadOffsets[5].X = _uvBaseOffset.X; 											// (2) bottom slice
						    uvQuadOffsets[5].Y = _uvBaseOffset.Y - uiPostOffset;

						    break;
                    }

					break;

                case BlockUVUnwrapMode.Collapsed:
                    {
                        // modify the vertices in some cases in this mode
                        switch( _shape )
                        {
                            // Both stair shapes share one collapsed layout that still writes all
                            // ten indices. Quads 1, 3, 6 and 8 move half a tile along Y, quad 4
                            // moves half a tile along X, and quads 0, 2, 5, 7 and 9 stay on the
                            // base. With tile size 16 and base (0,0), that gives (0,8) and (8,0).
                            case BlockShape.Stairs:
                            case BlockShape.InvertedStairs:

                                uvQuadOffsets[1].X = _uvBaseOffset.X;
                                uvQuadOffsets[1].Y = _uvBaseOffset.Y + _uiTileSize / 2;

                                uvQuadOffsets[3].X = _uvBaseOffset.X;
                                uvQuadOffsets[3].Y = _uvBaseOffset.Y + _uiTileSize / 2;

                                uvQuadOffsets[6].X = _uvBaseOffset.X;
                                uvQuadOffsets[6].Y = _uvBaseOffset.Y + _uiTileSize / 2;

                                uvQuadOffsets[8].X = _uvBaseOffset.X;
                                uvQuadOffsets[8].Y = _uvBaseOffset.Y + _uiTileSize / 2;

                                uvQuadOffsets[4].X = _uvBaseOffset.X + _uiTileSize / 2;
                                uvQuadOffsets[4].Y = _uvBaseOffset.Y;

                                uvQuadOffsets[0] = _uvBaseOffset;
                                uvQuadOffsets[2] = _uvBaseOffset;
                                uvQuadOffsets[5] = _uvBaseOffset;
                                uvQuadOffsets[7] = _uvBaseOffset;
                                uvQuadOffsets[9] = _uvBaseOffset;
                                break;

                            default:        // all vertices will point to the base uv offset, so just set it and break
                                
                                // collapsed mode, every quad points to the base UV offset when drawing
                                for ( iCurQuad = 0; iCurQuad < uvQuadOffsets.Length; iCurQuad++ )
                                {
                                    // The loop bound is the array length, so it always covers
                                    // however many quads QuadsPerShape gives the shape.
                                    uvQuadOffsets[iCurQuad] = _uvBaseOffset;
                                }

                                break;
                        }
                    }
					break;

                // Any other mode gives the caller null rather than an array, and the array
                // allocated above is dropped.
                default:
                    return null;
			}

            return uvQuadOffsets;
		}

        /// <summary>
        /// Builds the cube's six-quad layout, taking region widths from _vSize instead of a fixed
        /// tile, and returns null for an unknown mode. The array length still comes from the
        /// table's Cube entry, so removing that entry makes this overload throw
        /// KeyNotFoundException.
        /// </summary>
        public static Point[] ComputeUVQuadOffsets(BlockUVUnwrapMode _unwrapMode,
                                                    Point            _uvBaseOffset,
                                                    IntVector3       _vSize )
        {
            int                     iCurQuad;
            Point[]                 uvQuadOffsets;

            uvQuadOffsets = new Point[QuadsPerShape[BlockShape.Cube]];

            switch (_unwrapMode)
            {
                case BlockUVUnwrapMode.Full:

                    // Z P
                    // P P P (1)
                    // P x
                    // x (2) P

                    // Y axis slices
                    uvQuadOffsets[0].X = _uvBaseOffset.X;								        // whole face (0)
                    uvQuadOffsets[0].Y = _uvBaseOffset.Y;

                    // With base (10,10) and a size whose X is 8 and Z is 4, quads 1 to 5 land at
                    // (22,10), (18,10), (18,6), (6,10) and (10,6). Steps along the wide face use
                    // the X size, and every step for the thin faces uses the Z size.
                    uvQuadOffsets[1].X = _uvBaseOffset.X + _vSize.X + _vSize.Z;
                    uvQuadOffsets[1].Y = _uvBaseOffset.Y;

                    // Z axis slices
                    uvQuadOffsets[2].X = _uvBaseOffset.X + _vSize.X;				            // (1) bottom slice
                    uvQuadOffsets[2].Y = _uvBaseOffset.Y;

                    uvQuadOffsets[3].X = _uvBaseOffset.X + _vSize.X;				            // (1) top slice
                    uvQuadOffsets[3].Y = _uvBaseOffset.Y - _vSize.Z;

                    // X axis slices
                    uvQuadOffsets[4].X = _uvBaseOffset.X - _vSize.Z;				            // (2) top slice
                    uvQuadOffsets[4].Y = _uvBaseOffset.Y;

                    uvQuadOffsets[5].X = _uvBaseOffset.X; 							            // (2) bottom slice
                    uvQuadOffsets[5].Y = _uvBaseOffset.Y - _vSize.Z;

                    break;

                // There is no stairs case here; every entry becomes the base offset.
                case BlockUVUnwrapMode.Collapsed:

                    // collapsed mode, every quad points to the base UV offset when drawing
                    for (iCurQuad = 0; iCurQuad < uvQuadOffsets.Length; iCurQuad++)
                    {
                        uvQuadOffsets[iCurQuad] = _uvBaseOffset;
                    }

                break;

                default:
                    return null;
            }

            return uvQuadOffsets;
        }

        #endregion
    }
}
