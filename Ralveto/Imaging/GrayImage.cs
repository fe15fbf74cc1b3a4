/*
 * Base for single-channel images that holds the sample bit depth and renders the pixels as a
 * 24-bit gray bitmap. ConvertToBitmap reads each pixel through the indexer and scales it against
 * FullScale to 0..255. It then writes that byte to all three color slots of a locked bitmap
 * buffer.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System;

namespace Ralveto.Imaging
{
    public abstract class GrayImage : RawImage
    {
        /// <summary>
        /// This depth is used until a subclass sets another; the setter accepts only 1 to 16.
        /// </summary>
        private int bitsPerPixel = 16;

        public sealed override int BitsPerPixel
        {
            get { return this.bitsPerPixel; }
            protected set
            {
                if (value > 16 || value < 1)
                    throw new ArgumentException("Invalid number of bytes per pixel.");
                bitsPerPixel = value;
            }
        }

        /// <summary>
        /// Sample value shown as white: the full range of BitsPerPixel.
        /// </summary>
        protected virtual int FullScale
        {
            // For example, 12 bits gives 4095.
            get { return (1 << bitsPerPixel) - 1; }
        }

        public override Bitmap ConvertToBitmap()
        {
            int width = this.Width;
            int height = this.Height;
            int dynRange = FullScale;

            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);

            IntPtr ptr = bmpData.Scan0;
            // The buffer spans every padded row, so copying it back covers the whole locked area.
            int size = Math.Abs(bmpData.Stride) * bmp.Height;
            byte[] rgb = new byte[size];
            int position;
            byte grayValue;
            for (int i = 0; i < height; i++)
            {
                int j = 0;
                while (j < width)
                {
                    // For example, a 12-bit sample of 2048 becomes 2048 * 255 / 4095 = 127.
                    grayValue = (byte)(this[i, j] * 255 / dynRange);
                    position = i * bmpData.Stride + j * 3;
                    rgb[position] = grayValue;
                    rgb[position + 1] = grayValue;
                    rgb[position + 2] = grayValue;
                    j++;
                }
            }
            // The copy must happen before UnlockBits, while Scan0 still points at the locked
            // pixels.
            System.Runtime.InteropServices.Marshal.Copy(rgb, 0, ptr, size);

            bmp.UnlockBits(bmpData);

            return bmp;
        }
    }
}
