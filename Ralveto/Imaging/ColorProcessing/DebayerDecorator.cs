/*
 * Reconstructs a full-color ARGB value for each position of a single-channel Bayer mosaic, on
 * demand, through a read-only indexer. The indexer picks one of four per-site routines from the
 * row and column parity and the chosen pattern. Each routine keeps the site's own sample, scaled
 * to 8 bits, and estimates the two missing channels by running a weighted kernel over the
 * surrounding raw samples. The kernels are shared static tables of (row offset, column offset,
 * weight). The shift that normalizes their sums is fixed once in the constructor from the source
 * bit depth.
 */
using System;

namespace Ralveto.Imaging.ColorProcessing
{
    public class DebayerDecorator : ColorReconstructor
    {
        /// <summary>
        /// Right shift applied to kernel sums: four bits to divide by the weight total of 16 that
        /// every table shares, plus the bits above 8 in the source samples.
        /// </summary>
        private int discardedBitsQnty;
        /// <summary>
        /// Right shift that brings a raw source sample down to 8 bits; it is also added into
        /// discardedBitsQnty.
        /// </summary>
        private int truncateTo8Bit;
        private Pattern pattern;

        /// <summary>
        /// The letters give the colors of the top-left 2x2 block read row by row: even row even
        /// column, even row odd column, odd row even column, odd row odd column.
        /// </summary>
        public enum Pattern
        {
            RGGB,
            GRBG,
            BGGR,
            GBRG
        }

        /// <summary>
        /// At a red or blue site the green estimate gives the four adjacent greens weight 4, the
        /// centre 8, and the same-color samples two away -2; the weights sum to 16.
        /// </summary>
        private static Tuple<int, int, int>[] greenKernelAtRedPixel =
        {
            Tuple.Create(-2, 0, -2),
            Tuple.Create(-1, 0, +4),
            Tuple.Create(0, -2, -2),
            Tuple.Create(0, -1, +4),
            Tuple.Create(0, 0, +8),
            Tuple.Create(0, +1, +4),
            Tuple.Create(0, +2, -2),
            Tuple.Create(+1, 0, +4),
            Tuple.Create(+2, 0, -2)
        };
        /// <summary>
        /// Same array instance, because a blue site has the same green neighbour layout as a red
        /// site.
        /// </summary>
        private static Tuple<int, int, int>[] greenKernelAtBluePixel = greenKernelAtRedPixel;

        /// <summary>
        /// Used at a green site whose row also holds red, so the reds sit left and right at (0, ±1)
        /// with weight 8.
        /// </summary>
        private static Tuple<int, int, int>[] redKernelAtGreenTopPixel =
        {
            Tuple.Create(-2, +0, +1),
            Tuple.Create(-1, -1, -2),
            Tuple.Create(-1, +1, -2),
            Tuple.Create(0, -2, -2),
            Tuple.Create(0, -1, +8),
            Tuple.Create(0, +0, +10),
            Tuple.Create(0, +1, +8),
            Tuple.Create(0, +2, -2),
            Tuple.Create(+1, -1, -2),
            Tuple.Create(+1, +1, -2),
            Tuple.Create(+2, +0, +1)
        };
        /// <summary>
        /// Reused because a green site on a blue row has its blues left and right, the same
        /// geometry as the reds around a green on a red row.
        /// </summary>
        private static Tuple<int, int, int>[] blueKernelAtGreenBottomPixel = redKernelAtGreenTopPixel;

        /// <summary>
        /// For a green site on a blue row, the reds are directly above and below at (±1, 0) with
        /// weight 8.
        /// </summary>
        private static Tuple<int, int, int>[] redKernelAtGreenBottomPixel =
        {
            Tuple.Create(-2, +0, -2),
            Tuple.Create(-1, -1, -2),
            Tuple.Create(-1, +0, +8),
            Tuple.Create(-1, +1, -2),
            Tuple.Create(0, -2, +1),
            Tuple.Create(0, +0, +10),
            Tuple.Create(0, +2, +1),
            Tuple.Create(+1, -1, -2),
            Tuple.Create(+1, +0, +8),
            Tuple.Create(+1, +1, -2),
            Tuple.Create(+2, +0, -2)
        };
        private static Tuple<int, int, int>[] blueKernelAtGreenTopPixel = redKernelAtGreenBottomPixel;

        /// <summary>
        /// At a blue site the nearest reds are the four diagonals at weight 4; the centre and the
        /// blues two away correct for local brightness.
        /// </summary>
        private static Tuple<int, int, int>[] redKernelAtBluePixel =
        {
            Tuple.Create(-2, 0, -3),
            Tuple.Create(-1, -1, +4),
            Tuple.Create(-1, +1, +4),
            Tuple.Create(0, -2, -3),
            Tuple.Create(0, +0, +12),
            Tuple.Create(0, +2, -3),
            Tuple.Create(+1, -1, +4),
            Tuple.Create(+1, +1, +4),
            Tuple.Create(+2, 0, -3)
        };
        /// <summary>
        /// A red site sees blues on its diagonals just as a blue site sees reds, so the same table
        /// serves both.
        /// </summary>
        private static Tuple<int, int, int>[] blueKernelAtRedPixel = redKernelAtBluePixel;

        public DebayerDecorator(GrayImage image, Pattern pattern)
            : base(image)
        {
            this.pattern = pattern;
            // 3 + 1 gives the 4 bits that divide by 16, then BitsPerPixel - 8 is added; a 12-bit
            // source yields truncateTo8Bit 4 and discardedBitsQnty 8.
            this.discardedBitsQnty = 3;
            this.discardedBitsQnty += 1;
            // Conversion from original to 8-bits
            this.discardedBitsQnty += truncateTo8Bit = this.image.BitsPerPixel - 8;
        }

        public override int this[int i, int j]
        {
            get
            {
                // i is the row and j the column (RunKernel bounds them by Height and Width); their
                // parity decides which color the mosaic holds at this site.
                bool evenLine = i % 2 == 0; // 0, 2...
                bool evenColumn = j % 2 == 0; // 0, 2...

                switch (pattern)
                {
                    // Even rows: red, green // (ODD COLUMNS (ODD RED),  EVEN  COLUMNS (EVEN GREEN))
                    // Odd  rows: graen, blue// (ODD COLUMNS (ODD GREEN), EVEN  COLUMNS (EVEN BLUE)) 
                    case Pattern.RGGB:
                    // Any value outside the four named patterns is decoded as RGGB.
                    default:
                        // RGGB: even/even is red, even/odd is green on a red row, odd/even is
                        // green on a blue row, and odd/odd is blue.
                        if (evenLine)
                        {
                            if (evenColumn)
                                return ArgbFromRedPixel(i, j);
                        }
                        else
                        {
                            if (evenColumn)
                                return ArgbFromGreenBottomPixel(i, j);
                            else
                                return ArgbFromBluePixel(i, j);
                        }
                        // Reached only for an even row with an odd column.
                        return ArgbFromGreenTopPixel(i, j);

                    // ODD COLUMNS (ODD GREEN), EVEN COLUMNS (EVEN RED)
                    // ODD COLUMNS (ODD BLUE),  EVEN COLUMNS (EVEN GREEN)
                    case Pattern.GRBG:
                        // GRBG: even/even is green on a red row, even/odd is red, odd/even is
                        // blue, and odd/odd is green on a blue row.
                        if (evenLine)
                        {
                            if (evenColumn)
                                return ArgbFromGreenTopPixel(i, j);
                        }
                        else
                        {
                            if (evenColumn)
                                return ArgbFromBluePixel(i, j);
                            else
                                return ArgbFromGreenBottomPixel(i, j);
                        }
                        // Reached only for an even row with an odd column, which holds red in this
                        // layout.
                        return ArgbFromRedPixel(i, j);

                    // ODD COLUMNS (ODD BLUE),  EVEN COLUMNS (EVEN GREEN)
                    // ODD COLUMNS (ODD GREEN), EVEN COLUMNS (EVEN RED)
                    case Pattern.BGGR:
                        // BGGR: even/even is blue, even/odd is green on a blue row, odd/even is
                        // green on a red row, and odd/odd is red.
                        if (evenLine)
                        {
                            if (evenColumn)
                                return ArgbFromBluePixel(i, j);
                        }
                        else
                        {
                            if (evenColumn)
                                return ArgbFromGreenTopPixel(i, j);
                            else
                                return ArgbFromRedPixel(i, j);
                        }
                        // Even row, odd column: a green sharing its row with blue.
                        return ArgbFromGreenBottomPixel(i, j);

                    // ODD COLUMNS (ODD GREEN), EVEN COLUMNS (EVEN BLUE)
                    // ODD COLUMNS (ODD RED),  EVEN COLUMNS (EVEN GREEN)
                    case Pattern.GBRG:
                        // GBRG: even/even is green on a blue row, even/odd is blue, odd/even is
                        // red, and odd/odd is green on a red row.
                        if (evenLine)
                        {
                            if (evenColumn)
                                return ArgbFromGreenBottomPixel(i, j);
                        }
                        else
                        {
                            if (evenColumn)
                                return ArgbFromRedPixel(i, j);
                            else
                                return ArgbFromGreenTopPixel(i, j);
                        }
                        return ArgbFromBluePixel(i, j);
                }

            }
            set
            {
                // This color view is read-only, so writes throw rather than reaching the wrapped
                // image.
                throw new InvalidOperationException("Assignment operation is not permitted");
            }
        }

        /// <summary>
        /// Taps outside the image are skipped rather than mirrored, so the sum is smaller near
        /// edges; negative weights can push it below zero, and the result is clamped to 0..255.
        /// </summary>
        private int RunKernel(int i, int j, Tuple<int, int, int>[] kernel)
        {
            int val, x, y;
            val = 0;
            for (int t = 0; t < kernel.Length; t++)
            {
                Tuple<int, int, int> tuple = kernel[t];
                x = i + tuple.Item1;
                y = j + tuple.Item2;
                // Taps that fall outside the image add nothing, so kernels near edges sum to less
                // than 16 times the local level.
                if (x >= 0 && y >= 0 && x < image.Height && y < image.Width)
                    val += tuple.Item3 * image[x, y];
            }

            // Example with a 12-bit source (shift 8): a flat area of 2048 sums to 16 * 2048 =
            // 32768, and 32768 >> 8 = 128, matching the site's own sample 2048 >> 4.
            return Math.Max(0, Math.Min(255, val >> discardedBitsQnty));
        }

        private int ArgbFromRedPixel(int i, int j)
        {
            // Alpha is fixed at 255; the literal needs unchecked because it exceeds int's range.
            // Red goes to bits 16-23, green to bits 8-15 and blue to bits 0-7.
            int pixel = unchecked((int)0xFF000000);
            // The site's own color comes straight from its sample, shifted to 8 bits and masked to
            // one byte.
            pixel |= ((image[i, j] >> truncateTo8Bit) & 0xFF) << 16;
            pixel |= RunKernel(i, j, greenKernelAtRedPixel) << 8;
            pixel |= RunKernel(i, j, blueKernelAtRedPixel);
            return pixel;
        }

        /// <summary>
        /// Green site on a row that also holds red; red comes from the horizontal neighbours and
        /// blue from the vertical ones.
        /// </summary>
        private int ArgbFromGreenTopPixel(int i, int j)
        {
            int pixel = unchecked((int)0xFF000000);
            pixel |= RunKernel(i, j, redKernelAtGreenTopPixel) << 16;
            pixel |= ((image[i, j] >> truncateTo8Bit) & 0xFF) << 8;
            pixel |= RunKernel(i, j, blueKernelAtGreenTopPixel);
            return pixel;
        }

        private int ArgbFromBluePixel(int i, int j)
        {
            int pixel = unchecked((int)0xFF000000);
            pixel |= RunKernel(i, j, redKernelAtBluePixel) << 16;
            pixel |= RunKernel(i, j, greenKernelAtBluePixel) << 8;
            pixel |= ((image[i, j] >> truncateTo8Bit) & 0xFF);
            return pixel;
        }

        /// <summary>
        /// Green site on a row that also holds blue; it differs from ArgbFromGreenTopPixel only in
        /// which tables supply red and blue.
        /// </summary>
        private int ArgbFromGreenBottomPixel(int i, int j)
        {
            int pixel = unchecked((int)0xFF000000);
            pixel |= RunKernel(i, j, redKernelAtGreenBottomPixel) << 16;
            pixel |= ((image[i, j] >> truncateTo8Bit) & 0xFF) << 8;
            pixel |= RunKernel(i, j, blueKernelAtGreenBottomPixel);
            return pixel;
        }

    }
}
