/*
 * Checks the PGMImage and PPMImage readers and writers for Netpbm greyscale and colour images. It
 * covers binary P5/P6 and text P2/P3 round trips, header parsing, and how the file's maximum
 * sample value sets sample size and scaling. It also covers conversions to and from Bitmap and the
 * refusal of malformed input. Images are built in code or read from ASCII streams; Saved writes an
 * image to memory and rewinds it for FromStream. The image indexers take [row, column], while
 * Bitmap.GetPixel takes (x, y).
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Ralveto.Imaging;
using Xunit;

namespace Ralveto.Tests
{
    public class NetpbmTests
    {
        static MemoryStream Text(string s) { return new MemoryStream(Encoding.ASCII.GetBytes(s)); }

        static MemoryStream Saved(RawImage image)
        {
            var ms = new MemoryStream();
            image.Save(ms);
            // Rewinding lets FromStream read from the header; left at the end, the reader would
            // find no data.
            ms.Position = 0;
            return ms;
        }

        // P5 written and read back, P2 text read back, and the Bitmap conversions both ways.
        [Fact]
        public void PgmRoundTripsThroughP5P2AndBitmap()
        {
            var pgm = new PGMImage(3, 2, 16);
            // 257 × 128 = 32896 is 8-bit grey 128 scaled to 16 bits, just as 255 × 257 = 65535.
            pgm[0, 0] = 0; pgm[0, 2] = 257 * 128; pgm[1, 1] = 65535;
            // Tags are written as header comments and come back from the P5 read.
            pgm.Tags.Add("camera 1");

            var p5 = PGMImage.FromStream(Saved(pgm));
            Assert.Equal(new[] { "camera 1" }, p5.Tags);
            // ToString gives the P2 text form.
            var p2 = PGMImage.FromStream(Text(pgm.ToString()));
            foreach (var back in new[] { p5, p2 })
            {
                Assert.Equal(3, back.Width);
                Assert.Equal(2, back.Height);
                Assert.Equal(257 * 128, back[0, 2]);
                Assert.Equal(65535, back[1, 1]);
            }

            using (Bitmap bmp = pgm)
            {
                // Samples are divided by 257 for the bitmap: 32896 gives grey 128 at x = 2, y = 0,
                // and 65535 gives white.
                Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), bmp.GetPixel(2, 0).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(1, 1).ToArgb());
                // Converting back multiplies by 257, so 128 returns to 32896 exactly and 255
                // returns to 65535.
                var fromBmp = (PGMImage)bmp;
                Assert.Equal(0, fromBmp[0, 0]);
                Assert.Equal(257 * 128, fromBmp[0, 2]);
                Assert.Equal(65535, fromBmp[1, 1]);
            }
        }

        [Fact]
        public void HeaderCommentsAndMaxValueSetTheSampleSize()
        {
            // A comment after the max value ends the header; 255 means one byte per sample.
            var p5 = PGMImage.FromStream(new MemoryStream(
                Encoding.ASCII.GetBytes("P5\n2 1\n255# last\n").Concat(new byte[] { 7, 200 }).ToArray()));
            // The one-byte samples 7 and 200 fill row 0, columns 0 and 1, and the comment text
            // keeps its leading space as the tag.
            Assert.Equal(8, p5.BitsPerPixel);
            Assert.Equal(new[] { " last" }, p5.Tags);
            Assert.Equal(200, p5[0, 1]);

            // Any max value above 255 takes two bytes per sample; 300 needs 9 bits.
            var p2 = PGMImage.FromStream(Text("P2\n# comment\n2 1\n300\n7 300\n"));
            // 2^8 = 256 is too small for 300 and 2^9 = 512 is enough, hence 9 bits; a P3 image
            // with the same maximum takes 3 channels × 16 bits = 48.
            Assert.Equal(9, p2.BitsPerPixel);
            Assert.Equal(300, p2[0, 1]);
            Assert.Equal(48, PPMImage.FromStream(Text("P3\n1 1\n300\n300 0 0\n")).BitsPerPixel);
        }

        [Fact]
        public void PgmFromAFileKeepsItsMaximumGreyValue()
        {
            var p2 = PGMImage.FromStream(Text("P2\n2 1\n1000\n0 1000\n"));
            // The bytes 0, 0 and 15, 255 are two big-endian samples, 0 and 4095.
            var p5 = PGMImage.FromStream(new MemoryStream(
                Encoding.ASCII.GetBytes("P5\n2 1\n4095\n").Concat(new byte[] { 0, 0, 15, 255 }).ToArray()));
            // Saving keeps the maximum read from the file, 1000 and 4095, rather than one derived
            // from the bit depth.
            Assert.StartsWith("P5\n2 1\n1000\n", Encoding.ASCII.GetString(Saved(p2).ToArray()));
            Assert.StartsWith("P5\n2 1\n4095\n", Encoding.ASCII.GetString(Saved(p5).ToArray()));
            // Bitmaps scale against the file's maximum, so 1000 of 1000 and 4095 of 4095 both show
            // as white.
            foreach (var pgm in new[] { p2, p5 })
                using (Bitmap bmp = pgm)
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(1, 0).ToArgb());
            // An image made in code writes the range of its bits per pixel.
            Assert.StartsWith("P5\n1 1\n4095\n", Encoding.ASCII.GetString(Saved(new PGMImage(1, 1, 12)).ToArray()));
        }

        [Fact]
        public void MalformedInputIsRejected()
        {
            // A P6 colour header is refused by the PGM reader.
            Assert.Throws<FormatException>(() => PGMImage.FromStream(Text("P6\n1 1\n255\n\0\0\0")));
            // A 2 × 2 one-byte image needs 4 data bytes and has only 1; the next input ends before
            // its maximum value.
            Assert.Throws<FormatException>(() => PGMImage.FromStream(Text("P5\n2 2\n255\n\0")));
            Assert.Throws<FormatException>(() => PGMImage.FromStream(Text("P5\n2 2\n")));
            // A height that is not a number is refused.
            Assert.Throws<FormatException>(() => PPMImage.FromStream(Text("P3\n1 x\n255\n")));
            Assert.Throws<ArgumentException>(() => PGMImage.FromFile("image.txt"));
            // Four pixels at 8 bits need 4 bytes, not 3; in the next line, row 2 is past a height
            // of 2 and raises InvalidOperationException.
            Assert.Throws<ArgumentException>(() => new PGMImage(2, 2, 8, new byte[3]));
            Assert.Throws<InvalidOperationException>(() => new PGMImage(2, 2, 8)[2, 0]);
        }

        // P6 written and read back, P3 text read back, and the Bitmap conversions both ways.
        [Fact]
        public void PpmRoundTripsThroughP6P3AndBitmap()
        {
            int color = Color.FromArgb(200, 100, 50).ToArgb();
            var ppm = new PPMImage(2, 2, 8);
            // Colours are ARGB integers; ppm[0, 1] is row 0, column 1, which the Bitmap shows at x
            // = 1, y = 0.
            ppm[0, 1] = color;
            ppm[1, 0] = Color.White.ToArgb();

            var p6 = PPMImage.FromStream(Saved(ppm));
            var p3 = PPMImage.FromStream(Text(ppm.ToString()));
            foreach (var back in new[] { p6, p3 })
            {
                Assert.Equal(2, back.Width);
                Assert.Equal(color, back[0, 1]);
                // A pixel that was never set reads back as opaque black.
                Assert.Equal(Color.Black.ToArgb(), back[1, 1]);
            }

            using (Bitmap bmp = ppm)
            {
                Assert.Equal(color, bmp.GetPixel(1, 0).ToArgb());
                Assert.Equal(color, ((PPMImage)bmp)[0, 1]);
            }
        }

        [Fact]
        public void PpmMadeInCodeIsWrittenWithItsSampleRange()
        {
            using (var bmp = new Bitmap(1, 1))
            {
                bmp.SetPixel(0, 0, Color.FromArgb(100, 50, 0));
                Assert.StartsWith("P6\n1 1\n255\n", Encoding.ASCII.GetString(Saved((PPMImage)bmp).ToArray()));
            }
            // An 8-bit image made in code reads back black after saving.
            Assert.Equal(Color.Black.ToArgb(), PPMImage.FromStream(Saved(new PPMImage(1, 1, 8)))[0, 0]);
            var fromFile = PPMImage.FromStream(Text("P3\n1 1\n100\n100 0 0\n"));
            // A file read with maximum 100 is written again with 100.
            Assert.StartsWith("P6\n1 1\n100\n", Encoding.ASCII.GetString(Saved(fromFile).ToArray()));
        }

        // Channels are read and written against the file's maximum, below the range of one or two bytes.
        [Fact]
        public void PpmChannelsFollowTheFileMaximum()
        {
            var p8 = PPMImage.FromStream(Text("P3\n1 1\n100\n100 0 40\n"));
            var p16 = PPMImage.FromStream(Text("P3\n1 1\n1023\n1023 0 409\n"));
            // Channels scale to 0–255 against the maximum: 40 of 100 gives 40 × 255 / 100 = 102,
            // and 409 of 1023 gives 101.95, which reads as 102, so the result is rounded.
            Assert.Equal(Color.FromArgb(255, 0, 102).ToArgb(), p8[0, 0]);
            Assert.Equal(Color.FromArgb(255, 0, 102).ToArgb(), p16[0, 0]);
            int color = Color.FromArgb(200, 100, 50).ToArgb();
            p16[0, 0] = color;
            // The colour written into the image with maximum 1023 survives saving and reading, and
            // the header keeps 1023.
            var back = PPMImage.FromStream(Saved(p16));
            Assert.Equal(1023, back.MaxIntensity);
            Assert.Equal(color, back[0, 0]);
            // Samples are stored high byte first: 1023, 4096, 4096.
            var raw = new PPMImage(1, 1, 16, new byte[] { 3, 255, 16, 0, 16, 0 });
            // For an image built from raw bytes, MaxIntensity and MinIntensity come from the
            // samples themselves: 4096 and 1023.
            Assert.Equal(4096, raw.MaxIntensity);
            Assert.Equal(1023, raw.MinIntensity);
        }

        // A PPM has no alpha: see-through pixels keep their colour; text of a black image made in code reads back.
        [Fact]
        public void PpmFromATransparentBitmapAndBlackImagesAsText()
        {
            using (var bmp = new Bitmap(2, 1))
            {
                bmp.SetPixel(0, 0, Color.FromArgb(128, 200, 100, 50));
                var ppm = (PPMImage)bmp;
                // Alpha 128 is dropped and the colour channels stay as they were; the untouched
                // pixel, transparent black, becomes opaque black.
                Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), ppm[0, 0]);
                Assert.Equal(Color.Black.ToArgb(), ppm[0, 1]);
            }
            Assert.Equal(Color.Black.ToArgb(), PPMImage.FromStream(Text(new PPMImage(1, 1, 8).ToString()))[0, 0]);
            // The text form of a black 12-bit image reads back as 0 with 12 bits per pixel, so the
            // bit depth survives even with no sample above zero.
            var pgm = PGMImage.FromStream(Text(new PGMImage(1, 1, 12).ToString()));
            Assert.Equal(0, pgm[0, 0]);
            Assert.Equal(12, pgm.BitsPerPixel);
        }

        [Fact]
        public void SixteenBitPpmKeepsEightBitColours()
        {
            var ppm = new PPMImage(1, 1, 16);
            int color = Color.FromArgb(1, 128, 255).ToArgb();
            ppm[0, 0] = color;
            // At 16 bits the 8-bit channels 1, 128 and 255 come back exactly, while 0x00123456,
            // whose alpha byte is 0, is refused.
            Assert.Equal(color, ppm[0, 0]);
            Assert.Throws<InvalidOperationException>(() => ppm[0, 0] = 0x00123456);
        }
    }
}
