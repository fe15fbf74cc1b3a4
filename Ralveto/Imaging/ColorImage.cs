/*
 * Base for three-channel images that limits the bit depth to multiples of three from 24 to 48 and
 * renders pixels into a 24-bit GDI+ bitmap. ConvertToBitmap reads each packed pixel through the
 * subclass indexer and writes its low three bytes into the bitmap rows.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace Ralveto.Imaging
{
    /// <summary>
    /// Represents a image that has 3 components per pixel [RGB or YCbCr]
    /// </summary>
    public abstract class ColorImage : RawImage
    {
        /// <summary>
        /// Starts at 24, the lowest depth the setter allows.
        /// </summary>
        private int bitsPerPixel = 24;

        public sealed override int BitsPerPixel
        {
            get { return bitsPerPixel; }
            protected set
            {
                // Accepts 24, 27 and so on up to 48; for example 30 passes, while 25 fails the
                // modulo test and 51 fails the upper bound.
                if ((value % 3 != 0) || (value > 48) || (value < 24))
                    throw new ArgumentException("Invalid number of bytes per pixel.");

                this.bitsPerPixel = value;
            }
        }

        public override Bitmap ConvertToBitmap()
        {
            int width = Width;
            int height = Height;
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);

            IntPtr ptr = bmpData.Scan0;

            // The buffer covers whole strides, row padding included; at 24 bits a row is rounded
            // up to a multiple of 4 bytes, so a width of 5 needs 15 bytes but has a stride of 16.
            int bytes = Math.Abs(bmpData.Stride) * bitmap.Height;
            byte[] rgbValues = new byte[bytes];

            // Rows are filled in parallel, and each one writes only its own stride slice of the
            // shared buffer.
            Parallel.For(0, height, i =>
            {
                int k = 0;
                int j = 0;
                while (j < width)
                {
                    // s is the row start plus 3 bytes per column.
                    int s = i * bmpData.Stride + k;

                    // Bits 0 to 7 go into the first byte, which Format24bppRgb treats as blue;
                    // bits 24 and up are dropped by the byte casts.
                    rgbValues[s] = (byte)this[i, j];
                    rgbValues[s + 1] = (byte)(this[i, j] >> 8);
                    rgbValues[s + 2] = (byte)(this[i, j] >> 16);
                    j++;
                    k += 3;
                }
            });

            // The buffer is copied in one block after all rows are done, and the bitmap is
            // unlocked afterwards.
            Marshal.Copy(rgbValues, 0, ptr, bytes);

            bitmap.UnlockBits(bmpData);

            return bitmap;
        }
    }
}
