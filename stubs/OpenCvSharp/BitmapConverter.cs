// Stand-in for the OpenCvSharp 2 API (OpenCvSharp.Extensions): BitmapConverter, copies between
// Bitmap and 3-channel B, G, R IplImage.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        /// <summary>Copies src's pixels, as B, G, R, into dst, a 3-channel image of the same size.</summary>
        public static void CopyFrom(IplImage dst, Bitmap src)
        {
            if (src.Width != dst.Width || src.Height != dst.Height)
                throw new ArgumentException("The bitmap and the image differ in size");
            BitmapData data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                Copy(data.Scan0, data.Stride, dst.ImageData, dst.WidthStep, dst.Width * 3, dst.Height);
            }
            finally
            {
                src.UnlockBits(data);
            }
        }

        /// <summary>A Format24bppRgb copy of a 3-channel image.</summary>
        public static Bitmap ToBitmap(IplImage src)
        {
            Bitmap bitmap = new Bitmap(src.Width, src.Height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                Copy(src.ImageData, src.WidthStep, data.Scan0, data.Stride, src.Width * 3, src.Height);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        private static unsafe void Copy(IntPtr from, int fromStride, IntPtr to, int toStride, int rowBytes, int rows)
        {
            for (int y = 0; y < rows; y++)
            {
                byte* s = (byte*)from + y * fromStride;
                byte* d = (byte*)to + y * toStride;
                for (int i = 0; i < rowBytes; i++) d[i] = s[i];
            }
        }
    }
}
