/*
 * Tests the DisplayAdapter control by painting it into a bitmap with DrawToBitmap and reading
 * pixels back. The image has a white top-left block on grey, so drawing and zoom can be checked by
 * colour. Hit testing maps client points to image rows and columns. A subclass records the bitmap
 * made at paint time to show that painting disposes it.
 */
using System;
using System.Drawing;
using Ralveto.Controls;
using Ralveto.Imaging;
using Xunit;

namespace Ralveto.Tests
{
    /// <summary>
    /// xUnit runs the tests of one named collection one at a time, so these run serially with the
    /// other tests in that collection.
    /// </summary>
    [Collection("Ralveto controls")]
    public class DisplayAdapterTests
    {
        /// <summary>A 64x48 grey image with a white 10x10 block at the top left.</summary>
        static PGMImage Image()
        {
            // The image is 64 wide and 48 high, smaller than the 100x100 control, so part of the
            // control shows its BackColor.
            var image = new PGMImage(64, 48, 8);
            for (int i = 0; i < 48; i++)
                for (int j = 0; j < 64; j++)
                    image[i, j] = i < 10 && j < 10 ? 255 : 100;
            return image;
        }

        /// <summary>A black image that keeps the last bitmap it was converted to.</summary>
        class KeptBitmapImage : PGMImage
        {
            /// <summary>
            /// Last keeps the bitmap handed to the control so the test can check whether it was
            /// disposed.
            /// </summary>
            public Bitmap Last;
            public KeptBitmapImage() : base(64, 48, 8) { }
            public override Bitmap ConvertToBitmap() { return Last = base.ConvertToBitmap(); }
        }

        static Color Painted(DisplayAdapter display, int x, int y)
        {
            // The bitmap matches the control's size and is disposed after the read; the returned
            // Color is a value, so it outlives it.
            using (var bmp = new Bitmap(display.Width, display.Height))
            {
                display.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
                return bmp.GetPixel(x, y);
            }
        }

        // The control paints the image it is given, at one and at two screen pixels per image pixel.
        [Fact]
        public void DrawnImageIsPaintedAndZoomed()
        {
            using (var display = new DisplayAdapter { Size = new Size(100, 100), BackColor = Color.Blue })
            {
                display.DrawImage(Image());
                Assert.Equal(Color.White.ToArgb(), Painted(display, 5, 5).ToArgb());
                Assert.Equal(Color.FromArgb(100, 100, 100).ToArgb(), Painted(display, 15, 15).ToArgb());
                // Point (80,80) lies beyond the 64x48 image, so the blue BackColor shows there.
                Assert.Equal(Color.Blue.ToArgb(), Painted(display, 80, 80).ToArgb());
                display.ZoomIn();
                // At two screen pixels per image pixel, (15,15) maps to image pixel (7,7), inside
                // the white block, and (60,60) maps to (30,30), which is grey.
                Assert.Equal(Color.White.ToArgb(), Painted(display, 15, 15).ToArgb());
                Assert.Equal(Color.FromArgb(100, 100, 100).ToArgb(), Painted(display, 60, 60).ToArgb());
            }
        }

        [Fact]
        public void PaintReleasesTheBitmapItDraws()
        {
            var image = new KeptBitmapImage();
            using (var display = new DisplayAdapter { Size = new Size(100, 100) })
            {
                display.DrawImage(image);
                Assert.Equal(Color.Black.ToArgb(), Painted(display, 5, 5).ToArgb());
                // Reading Width of a disposed Bitmap throws ArgumentException, which shows that
                // painting released the bitmap.
                Assert.Throws<ArgumentException>(() => image.Last.Width);
            }
        }

        [Fact]
        public void ZoomStepsMapClientPointsToPixels()
        {
            using (var display = new DisplayAdapter { Size = new Size(100, 100) })
            {
                int row, col;
                display.DrawImage(Image());
                // Column 70 lies right of the 64-pixel-wide image, so the hit test fails.
                Assert.False(display.HitTestPixel(new Point(70, 10), out row, out col));

                display.ZoomIn(new Point(10, 10));
                Assert.True(display.HitTestPixel(new Point(30, 10), out row, out col));
                // 15 and 5 are 30/2 and 10/2, so zooming in at (10,10) left the view anchored at
                // the image's top-left corner.
                Assert.Equal(15, col);
                Assert.Equal(5, row);

                // An image smaller than the control does not zoom out below one pixel per pixel.
                display.ZoomOut();
                display.ZoomOut();
                display.HitTestPixel(new Point(30, 10), out row, out col);
                // After two zoom-outs the mapping is back to one to one: x 30 gives column 30.
                Assert.Equal(30, col);
                // x 64 lies past the last column, 63, at one to one, so zooming in there is
                // refused.
                Assert.Throws<ArgumentException>(() => display.ZoomIn(new Point(64, 0)));
            }
        }
    }
}
