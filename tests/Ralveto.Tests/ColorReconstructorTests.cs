using System.Drawing;
using System.IO;
using Ralveto.Imaging;
using Ralveto.Imaging.ColorProcessing;
using Xunit;

namespace Ralveto.Tests
{
    public class ColorReconstructorTests
    {
        static readonly int Orange = Color.FromArgb(200, 100, 50).ToArgb();

        /// <summary>An 8x8 mosaic of one colour (red 200, green 100, blue 50) laid out in the given pattern.</summary>
        static PGMImage Mosaic(DebayerDecorator.Pattern pattern, int bits)
        {
            // Colour of the top-left 2x2 cell, row by row, for each pattern.
            int[][] cells = { new[] { 200, 100, 100, 50 }, new[] { 100, 200, 50, 100 },
                              new[] { 50, 100, 100, 200 }, new[] { 100, 50, 200, 100 } };
            var image = new PGMImage(8, 8, bits);
            for (int i = 0; i < 8; i++)
                for (int j = 0; j < 8; j++)
                    image[i, j] = cells[(int)pattern][(i % 2) * 2 + j % 2] << (bits - 8);
            return image;
        }

        static PPMImage SavedAsPpm(ColorReconstructor colour)
        {
            var ms = new MemoryStream();
            colour.Save(ms);
            ms.Position = 0;
            return PPMImage.FromStream(ms);
        }

        // A Bayer frame debayered and a four-line-sequential frame reconstructed, both saved as PPM.
        [Fact]
        public void ReconstructedColourIsSavedAsPpm()
        {
            var debayered = SavedAsPpm(new DebayerDecorator(Mosaic(DebayerDecorator.Pattern.RGGB, 8), DebayerDecorator.Pattern.RGGB));
            Assert.Equal(8, debayered.Width);
            Assert.Equal(Orange, debayered[3, 4]);

            // Source rows repeat: unused, red, green, blue.
            var lines = new PGMImage(2, 8, 12);
            for (int i = 0; i < 8; i++)
                for (int j = 0; j < 2; j++)
                    lines[i, j] = new[] { 0, 200, 100, 50 }[i % 4] << 4;
            var interpolated = SavedAsPpm(new LinearInterpolator4LS(lines));
            Assert.Equal(6, interpolated.Height);
            for (int i = 0; i < 6; i++)
                Assert.Equal(Orange, interpolated[i, 1]);
        }

        [Theory]
        [InlineData(DebayerDecorator.Pattern.RGGB, 8)]
        [InlineData(DebayerDecorator.Pattern.GRBG, 16)]
        [InlineData(DebayerDecorator.Pattern.BGGR, 10)]
        [InlineData(DebayerDecorator.Pattern.GBRG, 12)]
        public void EachPatternAndDepthGivesTheSameColourInside(DebayerDecorator.Pattern pattern, int bits)
        {
            var colour = new DebayerDecorator(Mosaic(pattern, bits), pattern);
            for (int i = 2; i < 6; i++)
                for (int j = 2; j < 6; j++)
                    Assert.Equal(Orange, colour[i, j]);
        }

        // Each output row stores its own channel in its source row, at the source's depth.
        [Fact]
        public void ColourWrittenToFourLineSequentialReadsBack()
        {
            var colour = new LinearInterpolator4LS(new PGMImage(1, 8, 12));
            for (int i = 0; i < colour.Height; i++)
                colour[i, 0] = Orange;
            for (int i = 0; i < colour.Height; i++)
                Assert.Equal(Orange, colour[i, 0]);
        }

        // A white 4x4 square on black: its centre stays white and the black around it stays dark.
        [Fact]
        public void DebayerClampsInsteadOfWrapping()
        {
            var square = new PGMImage(8, 8, 8);
            for (int i = 2; i < 6; i++)
                for (int j = 2; j < 6; j++)
                    square[i, j] = 255;
            var colour = new DebayerDecorator(square, DebayerDecorator.Pattern.RGGB);
            for (int i = 0; i < 8; i++)
                for (int j = 0; j < 8; j++)
                    if (i >= 3 && i < 5 && j >= 3 && j < 5)
                        Assert.Equal(Color.White.ToArgb(), colour[i, j]);
                    else if (square[i, j] == 0)
                        Assert.Equal(0, colour[i, j] & 0x808080);
        }
    }
}
