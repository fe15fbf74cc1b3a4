/*
 * Wraps another GrayImage and forwards size, bit depth and pixel access to it, so subclasses
 * change behaviour by overriding the indexer. The implicit conversion to PGMImage materializes the
 * image by reading every pixel through this object's indexer. Save and ToString both build that
 * copy first. ConvertToBitmap renders the same pixels as gray, one row per parallel task.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System;
using System.IO;

namespace Ralveto.Imaging.Processing
{
    public class GenericImageDecorator : GrayImage
    {
        protected GrayImage image;

        public GenericImageDecorator(GrayImage image)
        {
            // A null base is rejected up front, since every member dereferences image.
            if (image == null)
                throw new ArgumentException("Parameter image cannot be null");
            this.image = image;
            // Copying the depth runs the 1..16 check in GrayImage's setter.
            this.BitsPerPixel = image.BitsPerPixel;
        }

        public override int Width
        {
            get { return image.Width; }
        }

        public override int Height
        {
            get { return image.Height; }
        }

        public override int this[int i, int j]
        {
            get { return image[i, j]; }
            set { image[i, j] = value; }
        }

        public static implicit operator PGMImage(GenericImageDecorator src)
        {
            PGMImage dst = new PGMImage(src.Width, src.Height, src.BitsPerPixel);

            // Rows run in parallel, and each task writes only row i of dst. The src indexer, and
            // any decorators beneath it, are read from several threads at once.
            Parallel.For(0, dst.Height, (i) =>
            {
                for (int j = 0; j < dst.Width; j++)
                    dst[i, j] = src[i, j];
            });

            return dst;
        }

        public override void Save(string filename)
        {
            // The local hides the image field: this converts the decorator itself, so the saved
            // pixels reflect any overridden indexer.
            PGMImage image = this;
            image.Save(filename);
        }

        public override void Save(Stream stream)
        {
            PGMImage image = this;
            image.Save(stream);
        }

        public override Bitmap ConvertToBitmap()
        {
            int width = this.Width;
            int height = this.Height;
            // Computed from BitsPerPixel directly rather than through FullScale.
            int dynRange = (1 << this.BitsPerPixel) - 1;

            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);

            IntPtr ptr = bmpData.Scan0;
            int size = Math.Abs(bmpData.Stride) * bmp.Height;
            byte[] rgbValues = new byte[size];
            // Each row writes the disjoint byte range that starts at i * Stride, and the scratch
            // variables are declared inside the lambda, so tasks share none of them.
            Parallel.For(0, height, (i) =>
            {
                int position;
                byte grayValue;
                int j = 0;
                int m = 0;
                while (j < width)
                {
                    grayValue = (byte)(this[i, j] * 255 / dynRange);
                    position = i * bmpData.Stride + m;
                    rgbValues[position] = grayValue;
                    rgbValues[position + 1] = grayValue;
                    rgbValues[position + 2] = grayValue;
                    j++;
                    m += 3;
                }
            });

            // Parallel.For returns only after every row finishes, so the buffer is complete here.
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, ptr, size);

            bmp.UnlockBits(bmpData);

            return bmp;
        }

        public override string ToString()
        {
            // Builds a full PGMImage copy on each call.
            return ((PGMImage)this).ToString();
        }
    }
}
