/*
 * Tests image decorators that wrap a PGMImage: sub-image windows, moving-average and median
 * filters, absolute difference, and a visual decorator that picks bits, scales by Contrast, adds
 * Brightness and clamps. The windowed filters clip at the image edges and refuse writes. The
 * sub-image refuses bad bounds both when built and when indexed. Decorators stack: a difference of
 * a median and its source is fed through a visual decorator.
 */
using System;
using System.Drawing;
using Ralveto.Imaging;
using Ralveto.Imaging.Processing;
using Xunit;

namespace Ralveto.Tests
{
    public class ImageDecoratorTests
    {
        static PGMImage Frame()
        {
            // A 3-row by 4-column frame of 10s with a single 100 at row 1, column 1.
            return PGMImage.From2DArray(new[,] { { 10, 10, 10, 10 }, { 10, 100, 10, 10 }, { 10, 10, 10, 10 } });
        }

        // Decorators stacked over a frame and copied into a PGM image.
        [Fact]
        public void DecoratorsStackOverAFrame()
        {
            var frame = Frame();
            var sub = new SubImageDecorator(frame, 1, 1, 3, 2);
            // Reading 100 at sub[0,0] shows that the window starts at frame[1,1].
            Assert.Equal(100, sub[0, 0]);
            // The 3x3 window at [1,1] holds eight 10s and the 100: 180 / 9 = 20.
            Assert.Equal(20, new MovingAverageDecorator(frame, 3, 3)[1, 1]);

            var diff = new AbsDifferenceDecorator(new MedianDecorator(frame, 3, 3), frame);
            PGMImage shown = new VisualDecorator(diff) { Contrast = 2, Brightness = 5 };
            // At [1,1] the median is 10, so the difference is 90, and 2 * 90 + 5 = 185. At [0,0]
            // the clipped window 10, 10, 10, 100 has median 10, giving difference 0 and 5 after
            // brightness.
            Assert.Equal(2 * 90 + 5, shown[1, 1]);
            Assert.Equal(5, shown[0, 0]);
        }

        [Fact]
        public void WindowsAreClippedAtTheEdges()
        {
            var corner = PGMImage.From2DArray(new[,] { { 10, 20 }, { 30, 100 } });
            // Four pixels in the clipped window: the two middle values are averaged.
            Assert.Equal(25, new MedianDecorator(corner, 3, 3)[0, 0]);
            // The mean of the four clipped pixels: (10 + 20 + 30 + 100) / 4 = 40.
            Assert.Equal(40, new MovingAverageDecorator(corner, 3, 3)[0, 0]);
            Assert.Throws<InvalidOperationException>(() => new MedianDecorator(corner, 3, 3)[0, 0] = 1);
            Assert.Throws<InvalidOperationException>(() => new MovingAverageDecorator(corner, 3, 3)[0, 0] = 1);
        }

        [Fact]
        public void SubImageStaysWithinItsBounds()
        {
            var frame = Frame();
            // A window running past the frame and a negative origin are both refused when the
            // decorator is built.
            Assert.Throws<ArgumentException>(() => new SubImageDecorator(frame, 2, 0, 3, 1));
            Assert.Throws<ArgumentException>(() => new SubImageDecorator(frame, 0, -1, 1, 1));
            var sub = new SubImageDecorator(frame, 1, 1, 2, 1);
            // Indexing outside this one-row, two-column window throws, negative indices included.
            Assert.Throws<InvalidOperationException>(() => sub[1, 0]);
            Assert.Throws<InvalidOperationException>(() => sub[0, 2]);
            Assert.Throws<InvalidOperationException>(() => sub[-1, 0]);
        }

        [Fact]
        public void AbsoluteDifferenceKeepsTheWiderDepth()
        {
            var narrow = new PGMImage(1, 1, 8);
            narrow[0, 0] = 30;
            var wide = PGMImage.From2DArray(new[,] { { 1000 } });
            var diff = new AbsDifferenceDecorator(narrow, wide);
            // |30 - 1000| = 970, and the result takes the 16-bit depth of the wider operand.
            Assert.Equal(970, diff[0, 0]);
            Assert.Equal(16, diff.BitsPerPixel);
            // With a null second operand the first operand's value comes through unchanged.
            Assert.Equal(30, new AbsDifferenceDecorator(narrow, null)[0, 0]);
        }

        [Theory]
        [InlineData(InputFormat.TwelveBitsLSB, 1, 0, 0xBCD, 12)]
        [InlineData(InputFormat.TwelveBitsMSB, 1, 0, 0xABC, 12)]
        [InlineData(InputFormat.TenBitsMSB, 1, 0, 0x2AF, 10)]
        [InlineData(InputFormat.SixteenBits, 2, 0, 65535, 16)]
        [InlineData(InputFormat.EightBitsLSB, 1, -300, 0, 8)]
        public void VisualFormatSelectsBitsThenScalesAndClamps(InputFormat format, int contrast, int brightness, int expected, int bits)
        {
            // The source pixel 0xABCD traced per format: the low 12 bits give 0xBCD; the top 12
            // bits give 0xABC; 0xABCD >> 6 = 0x2AF; 16 bits times 2 is 87962, clamped to 65535;
            // the low 8 bits are 205, and 205 - 300 is clamped to 0.
            var visual = new VisualDecorator(PGMImage.From2DArray(new[,] { { 0xABCD } }))
            {
                InFormat = format, Contrast = contrast, Brightness = brightness
            };
            Assert.Equal(expected, visual[0, 0]);
            Assert.Equal(bits, visual.BitsPerPixel);
        }

        [Fact]
        public void VisualFormatClampsToItsRangeAndWritesBack()
        {
            var visual = new VisualDecorator(PGMImage.From2DArray(new[,] { { 1536, 3069, 0 } }))
            {
                // With the low 10 bits, 1536 gives 512 and 3069 gives 1021; times 3 both exceed
                // 1023 and clamp to the maximum, so both pixels paint white.
                InFormat = InputFormat.TenBitsLSB, Contrast = 3
            };
            using (var bmp = visual.ConvertToBitmap())
            {
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(1, 0).ToArgb());
            }
            visual.InFormat = InputFormat.TenBitsMSB;
            visual.Brightness = 10;
            visual[0, 2] = 700;
            // After the format and brightness change, a written value reads back unchanged through
            // the same decorator.
            Assert.Equal(700, visual[0, 2]);
        }
    }
}
