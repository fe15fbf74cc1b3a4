/*
 * Presents a gray image as a color image with three output rows for every four source rows. The
 * source rows are treated as carrying red, green and blue samples in turn. Each output row is tied
 * to one source row, whose own channel is copied. Its other two channels are interpolated linearly
 * from the nearest source rows of those colors in the same column, weighted by row distance. Near
 * the top and bottom a missing neighbour is replaced by the other one, and a channel with neither
 * stays at zero.
 */
namespace Ralveto.Imaging.ColorProcessing
{
    public class LinearInterpolator4LS : ColorReconstructor
    {
        /// <summary>
        /// Right shift from the source bit depth to 8 bits, e.g. 4 for a 12-bit image.
        /// </summary>
        private int bits2Discard;

        public LinearInterpolator4LS(GrayImage image)
            : base(image)
        {
            this.bits2Discard = this.image.BitsPerPixel - 8;
        }

        public override int Height
        {
            // Example: 400 source rows give 300 output rows.
            get { return (3 * image.Height) / 4; }
        }

        public override int this[int i, int j]
        {
            get
            {
                int pixel = unchecked((int)0xFF000000);

                // Maps output row i to source row x: i = 0, 1, 2 give x = 1, 2, 3, and i = 3, 4, 5
                // give x = 5, 6, 7. Source rows at multiples of four are never a centre, and none
                // of the neighbours read below land on them either.
                int x = (4 * i + 3) / 3;

                // rem 0, 1 and 2 mean that x holds red, green or blue, at offsets 1, 2 and 3
                // within each block of four source rows.
                int rem = i % 3;

                // Red pixel
                if (rem == 0)
                {
                    pixel |= ((image[x, j] >> bits2Discard) & 0xFF) << 16;
                    // Green rows lie 3 above and 1 below a red row; when neither exists the green
                    // byte stays zero.
                    if (((x - 3) < 0) && ((x + 1) >= image.Height))
                        pixel &= unchecked((int)0xFFFF00FF);
                    else
                    {
                        // With both neighbours present, green is (1 × above + 3 × below) / 4, so
                        // the nearer row weighs more; e.g. 12-bit samples 1000 and 2000 give 7000
                        // >> 6 = 109.
                        if ((x - 3) < 0)
                            pixel |= (((image[x + 1, j] >> bits2Discard) & 0xFF)) << 8;
                        else if ((x + 1) >= image.Height)
                            pixel |= (((image[x - 3, j] >> bits2Discard) & 0xFF)) << 8;
                        else
                            pixel |= (((image[x - 3, j] + 3 * image[x + 1, j]) >> (2 + bits2Discard)) & 0xFF) << 8;
                    }
                    // Blue rows lie 2 above and 2 below, so both count equally and the extra 1-bit
                    // shift halves their sum.
                    if (((x - 2) < 0) && ((x + 2) >= image.Height))
                        pixel &= unchecked((int)0xFFFFFF00);
                    else if ((x - 2) < 0)
                        pixel |= ((image[x + 2, j] >> bits2Discard) & 0xFF);
                    else if ((x + 2) >= image.Height)
                        pixel |= ((image[x - 2, j] >> bits2Discard) & 0xFF);
                    else
                        pixel |= (((image[x - 2, j] + image[x + 2, j]) >> (1 + bits2Discard)) & 0xFF);
                }
                // Green pixel
                else if (rem == 1)
                {
                    // Red lies 1 above (weight 3) and 3 below (weight 1).
                    if (((x - 1) < 0) && ((x + 3) >= image.Height))
                        pixel &= unchecked((int)0xFF00FFFF);
                    else
                    {
                        if ((x - 1) < 0)
                            pixel |= ((image[x + 3, j] >> bits2Discard) & 0xFF) << 16;
                        else if ((x + 3) >= image.Height)
                            pixel |= ((image[x - 1, j] >> bits2Discard) & 0xFF) << 16;
                        else
                            pixel |= ((((3 * image[x - 1, j] + image[x + 3, j]) >> (2 + bits2Discard)) & 0xFF)) << 16;
                    }
                    pixel |= ((image[x, j] >> bits2Discard) & 0xFF) << 8;
                    // Blue lies 3 above (weight 1) and 1 below (weight 3).
                    if (((x - 3) < 0) && ((x + 1) >= image.Height))
                        pixel &= unchecked((int)0xFFFFFF00);
                    else if ((x - 3) < 0)
                        pixel |= (((image[x + 1, j] >> bits2Discard) & 0xFF));
                    else if ((x + 1) >= image.Height)
                        pixel |= (((image[x - 3, j] >> bits2Discard) & 0xFF));
                    else
                        pixel |= (((image[x - 3, j] + 3 * image[x + 1, j]) >> (2 + bits2Discard)) & 0xFF);
                }
                // Blue pixel
                else
                {
                    // Red lies 2 above and 2 below and is averaged equally.
                    if (((x - 2) < 0) && ((x + 2) >= image.Height))
                        pixel &= unchecked((int)0xFF00FFFF);
                    else if ((x - 2) < 0)
                        pixel |= ((image[x + 2, j] >> bits2Discard) & 0xFF) << 16;
                    else if ((x + 2) >= image.Height)
                        pixel |= ((image[x - 2, j] >> bits2Discard) & 0xFF) << 16;
                    else
                        pixel |= (((image[x - 2, j] + image[x + 2, j]) >> (1 + bits2Discard)) & 0xFF) << 16;
                    // Green lies 1 above (weight 3) and 3 below (weight 1).
                    if (((x - 1) < 0) && ((x + 3) >= image.Height))
                        pixel &= unchecked((int)0xFFFF00FF);
                    else
                    {
                        if ((x - 1) < 0)
                            pixel |= ((image[x + 3, j] >> bits2Discard) & 0xFF) << 8;
                        else if ((x + 3) >= image.Height)
                            pixel |= ((image[x - 1, j] >> bits2Discard) & 0xFF) << 8;
                        else
                            pixel |= (((3 * image[x - 1, j] + image[x + 3, j]) >> (2 + bits2Discard)) & 0xFF) << 8;
                    }
                    pixel |= ((image[x, j] >> bits2Discard) & 0xFF);
                }
                return pixel;
            }
            set
            {
                // Writes go to the same source row the getter reads for this output row, storing
                // the channel chosen by i % 3 back at the source's bit depth.
                int x = (4 * i + 3) / 3;
                int rem = i % 3;

                if (rem == 0)
                {
                    // Set red channel
                    image[x, j] = ((value >> 16) & 0xFF) << bits2Discard;
                }
                else if (rem == 1)
                {
                    // Set green channel
                    image[x, j] = ((value >> 8) & 0xFF) << bits2Discard;
                }
                else
                {
                    // Set blue channel
                    image[x, j] = (value & 0xFF) << bits2Discard;
                }
            }
        }

    }
}
