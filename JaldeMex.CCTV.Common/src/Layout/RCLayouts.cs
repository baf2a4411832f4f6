/*
 * Defines fixed screen layouts as arrays of rectangles on an integer cell grid, where X and Y are
 * the column and row and Width and Height are spans in cells. Large tiles span several cells and
 * single cells fill the rest, so each layout here covers its whole grid with no overlap.
 * GetUniformLayout builds a plain grid of any size row by row. The nested Wide class groups
 * layouts whose grids are wider than they are tall, and two of its fields reuse the outer
 * instances.
 */
using System;
using System.Collections.Generic;

using System.Drawing;

namespace JaldeMex.CCTV.Layout
{
	public static class RCLayouts
	{
        /// <summary>
        /// A 2x2 tile at the top left of a 3x3 grid, then singles down the right column from the
        /// top, then along the bottom row from the left: 4 + 5 = 9 cells.
        /// </summary>
        public static readonly RCLayout OnePlusFive = new RCLayout(new Rectangle[] {
            new Rectangle(0, 0, 2, 2),
            new Rectangle(2, 0, 1, 1),
            new Rectangle(2, 1, 1, 1),
            new Rectangle(2, 2, 1, 1),
            new Rectangle(0, 2, 1, 1),
            new Rectangle(1, 2, 1, 1)
        });

        /// <summary>
        /// Nine single cells in row order, the same cells that GetUniformLayout(3, 3) yields.
        /// </summary>
        public static readonly RCLayout ThreeByThree = new RCLayout(new Rectangle[] {
            new Rectangle(0, 0, 1, 1),
            new Rectangle(1, 0, 1, 1),
            new Rectangle(2, 0, 1, 1),
            new Rectangle(0, 1, 1, 1),
            new Rectangle(1, 1, 1, 1),
            new Rectangle(2, 1, 1, 1),
            new Rectangle(0, 2, 1, 1),
            new Rectangle(1, 2, 1, 1),
            new Rectangle(2, 2, 1, 1)
        });

        /// <summary>
        /// Sixteen singles in row order, matching GetUniformLayout(4, 4).
        /// </summary>
        public static readonly RCLayout FourByFour = new RCLayout(new Rectangle[]
                                                                    {
            new Rectangle(0, 0, 1, 1),
            new Rectangle(1, 0, 1, 1),
            new Rectangle(2, 0, 1, 1),
            new Rectangle(3, 0, 1, 1),
            new Rectangle(0, 1, 1, 1),
            new Rectangle(1, 1, 1, 1),
            new Rectangle(2, 1, 1, 1),
            new Rectangle(3, 1, 1, 1),
            new Rectangle(0, 2, 1, 1),
            new Rectangle(1, 2, 1, 1),
            new Rectangle(2, 2, 1, 1),
            new Rectangle(3, 2, 1, 1),
            new Rectangle(0, 3, 1, 1),
            new Rectangle(1, 3, 1, 1),
            new Rectangle(2, 3, 1, 1),
            new Rectangle(3, 3, 1, 1)
        });

        /// <summary>
        /// Four columns by three rows in row order, matching GetUniformLayout(4, 3).
        /// Wide.FourByThree is this same instance.
        /// </summary>
        public static readonly RCLayout FourByThree = new RCLayout(new Rectangle[] {
            new Rectangle(0, 0, 1, 1),
            new Rectangle(1, 0, 1, 1),
            new Rectangle(2, 0, 1, 1),
            new Rectangle(3, 0, 1, 1),
            new Rectangle(0, 1, 1, 1),
            new Rectangle(1, 1, 1, 1),
            new Rectangle(2, 1, 1, 1),
            new Rectangle(3, 1, 1, 1),
            new Rectangle(0, 2, 1, 1),
            new Rectangle(1, 2, 1, 1),
            new Rectangle(2, 2, 1, 1),
            new Rectangle(3, 2, 1, 1)
        });

        /// <summary>
        /// A 2x2 tile with two singles stacked in the third column, filling a 3x2 grid.
        /// </summary>
        public static readonly RCLayout OnePlusTwo = new RCLayout(new Rectangle[] {
            new Rectangle(0, 0, 2, 2),
            new Rectangle(2, 0, 1, 1),
            new Rectangle(2, 1, 1, 1)
        });
        
        /// <summary>
        /// One cell covering a 1x1 grid. Wide.OneUp is this same instance.
        /// </summary>
        public static readonly RCLayout OneUp = new RCLayout(new Rectangle[] {
            new Rectangle(0, 0, 1, 1)
        });

        /// <summary>
        /// Four singles in row order, matching GetUniformLayout(2, 2).
        /// </summary>
        public static readonly RCLayout TwoByTwo = new RCLayout(new Rectangle[] {
            new Rectangle(0, 0, 1, 1),
            new Rectangle(1, 0, 1, 1),
            new Rectangle(0, 1, 1, 1),
            new Rectangle(1, 1, 1, 1)
        });
        
        /// <summary>
        /// A 3x3 tile in a 4x4 grid. Singles run down the right column, including the corner at
        /// (3,3), then along the bottom row from the left, so the corner is listed only once: 9 + 7
        /// = 16 cells.
        /// </summary>
        public static readonly RCLayout OnePlusSeven = new RCLayout(new Rectangle[] {
            new Rectangle(0, 0, 3, 3),
            new Rectangle(3, 0, 1, 1),
            new Rectangle(3, 1, 1, 1),
            new Rectangle(3, 2, 1, 1),
            new Rectangle(3, 3, 1, 1),
            new Rectangle(0, 3, 1, 1),
            new Rectangle(1, 3, 1, 1),
            new Rectangle(2, 3, 1, 1),
        });

        /// <summary>
        /// The same pattern on a 5x5 grid: a 4x4 tile, five singles down the right column and four
        /// along the bottom, for 16 + 9 = 25 cells.
        /// </summary>
        public static readonly RCLayout OnePlusNine = new RCLayout(new Rectangle[] {
            new Rectangle(0, 0, 4, 4),
            new Rectangle(4, 0, 1, 1),
            new Rectangle(4, 1, 1, 1),
            new Rectangle(4, 2, 1, 1),
            new Rectangle(4, 3, 1, 1),
            new Rectangle(4, 4, 1, 1),
            new Rectangle(0, 4, 1, 1),
            new Rectangle(1, 4, 1, 1),
            new Rectangle(2, 4, 1, 1),
            new Rectangle(3, 4, 1, 1),
        }); 

        /// <summary>
        /// Here the large tile is centred: a 2x2 block at (1,1) of a 4x4 grid, listed first,
        /// followed by the twelve edge cells row by row.
        /// </summary>
        public static readonly RCLayout OnePlusTwelve = new RCLayout( new Rectangle[] {
            new Rectangle(1,1,2,2),
            new Rectangle(0,0,1,1),
            new Rectangle(1,0,1,1),
            new Rectangle(2,0,1,1),
            new Rectangle(3,0,1,1),
            new Rectangle(0,1,1,1),
            new Rectangle(3,1,1,1),
            new Rectangle(0,2,1,1),
            new Rectangle(3,2,1,1),
            new Rectangle(0,3,1,1),
            new Rectangle(1,3,1,1),
            new Rectangle(2,3,1,1),
            new Rectangle(3,3,1,1),
        });

        /// <summary>
        /// Two 2x2 tiles side by side on rows 0 and 1 of a 4x4 grid, with eight singles on rows 2
        /// and 3.
        /// </summary>
        public static readonly RCLayout TwoTopPlusEight = new RCLayout(new Rectangle[] {
            new Rectangle(0,0,2,2), new Rectangle(2,0,2,2), 
            new Rectangle(0,2,1,1), new Rectangle(1,2,1,1), new Rectangle(2,2,1,1), new Rectangle(3,2,1,1),            
            new Rectangle(0,3,1,1), new Rectangle(1,3,1,1), new Rectangle(2,3,1,1), new Rectangle(3,3,1,1)
        });

        /// <summary>
        /// The tile pair sits on rows 1 and 2, with singles on rows 0 and 3. The tiles are still
        /// listed first.
        /// </summary>
        public static readonly RCLayout TwoMidPlusEight = new RCLayout(new Rectangle[] {
            new Rectangle(0,1,2,2), new Rectangle(2,1,2,2),
            new Rectangle(0,0,1,1), new Rectangle(1,0,1,1), new Rectangle(2,0,1,1), new Rectangle(3,0,1,1),
            new Rectangle(0,3,1,1), new Rectangle(1,3,1,1), new Rectangle(2,3,1,1), new Rectangle(3,3,1,1)
        });

        /// <summary>
        /// The tile pair sits on rows 2 and 3, with singles on rows 0 and 1.
        /// </summary>
        public static readonly RCLayout TwoBotPlusEight = new RCLayout(new Rectangle[] {
            new Rectangle(0,2,2,2), new Rectangle(2,2,2,2),
            new Rectangle(0,0,1,1), new Rectangle(1,0,1,1), new Rectangle(2,0,1,1), new Rectangle(3,0,1,1),
            new Rectangle(0,1,1,1), new Rectangle(1,1,1,1), new Rectangle(2,1,1,1), new Rectangle(3,1,1,1)
        });

		/// <summary>
		/// Width is used as the column count and Height as the row count.
		/// </summary>
		public static RCLayout GetUniformLayout(Size size)
		{
			return GetUniformLayout(size.Width, size.Height);
		}

		public static RCLayout GetUniformLayout(int width, int height)
		{
			// Zero or negative sizes throw. There is no upper bound, so the number of rectangles
			// built is width times height.
			if(width < 1 || height < 1)
			{
				throw new ArgumentException("Height and width must both be positive values");
			}

			List<Rectangle> rects = new List<Rectangle>();
			// Row-major order: width 3 and height 2 yield (0,0), (1,0), (2,0), (0,1), (1,1),
			// (2,1), the same cells as Wide.ThreeByTwo.
			for(int row = 0 ; row < height ; ++row)
			{
				for(int col = 0 ; col < width ; ++col)
				{
					rects.Add(new Rectangle(col, row, 1, 1));
				}
			}
			return new RCLayout(rects.ToArray());
		}

        /// <summary>
        /// Layouts on grids wider than they are tall. OneUp and FourByThree refer to the outer
        /// instances rather than copies.
        /// </summary>
        public static class Wide
        {
            public static readonly RCLayout OneUp = RCLayouts.OneUp;
            public static readonly RCLayout ThreeByTwo = new RCLayout(new Rectangle[] {new Rectangle(0,0,1,1),
																			            new Rectangle(1,0,1,1),
																			            new Rectangle(2,0,1,1),
																			            new Rectangle(0,1,1,1),
																			            new Rectangle(1,1,1,1),
																			            new Rectangle(2,1,1,1)});
            public static readonly RCLayout FourByThree = RCLayouts.FourByThree;
            /// <summary>
            /// A 2x2 tile at the top left of a 4x3 grid, a 2x2 block of singles beside it in row
            /// order, then the full bottom row: 4 + 4 + 4 = 12 cells.
            /// </summary>
            public static readonly RCLayout OnePlusEight = new RCLayout(new Rectangle[] {
                                                             new Rectangle(0,0,2,2),
                                                             new Rectangle(2,0,1,1),                                                             
                                                             new Rectangle(3,0,1,1),
                                                             new Rectangle(2,1,1,1),                                                             
                                                             new Rectangle(3,1,1,1),
                                                             new Rectangle(0,2,1,1),
                                                             new Rectangle(1,2,1,1),
                                                             new Rectangle(2,2,1,1),
                                                             new Rectangle(3,2,1,1)});
            /// <summary>
            /// A 2x2 tile in columns 1 and 2 of the top two rows, with singles in columns 0 and 3
            /// beside it and the full bottom row below. Rectangles are listed row by row, so the
            /// tile comes second.
            /// </summary>
            public static readonly RCLayout OneOverEight = new RCLayout(new Rectangle[] {
                                                                     new Rectangle(0,0,1,1),new Rectangle(1,0,2,2),new Rectangle(3,0,1,1),
                                                                     new Rectangle(0,1,1,1),new Rectangle(3,1,1,1),
																	 new Rectangle(0,2,1,1),new Rectangle(1,2,1,1),new Rectangle(2,2,1,1),new Rectangle(3,2,1,1)                                                                     
                                                                 });
            /// <summary>
            /// Two 2x2 tiles across the top of a 4x3 grid, with four singles along the bottom row.
            /// </summary>
            public static readonly RCLayout TwoPlusFour = new RCLayout(new Rectangle[] {
                                                               new Rectangle(0,0,2,2), new Rectangle(2,0,2,2),
                                                               new Rectangle(0,2,1,1), new Rectangle(1,2,1,1), new Rectangle(2,2,1,1), new Rectangle(3,2,1,1)                                                             
                                                           });
            
        }
	}
}
