using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using OpenCvSharp;
using Ralveto.Imaging;

namespace Ralveto.FrameProcessing
{
    public partial class Processing
    {
        public static int clamp(int lo, int hi, int value)
        {
            if (value < lo) return lo;
            if (value > hi) return hi;
            return value;
        }

        /// <summary>
        /// The OpenCV path: the 8-bit mosaic (two bytes a pixel, high byte first, are reduced to
        /// 8 bits) goes through bad-pixel removal, the OpenCV Bayer conversion of
        /// GetOpenCvBayerGrid() and brightness into imageData's processed arrays, in the layout of
        /// the Ralveto path. The raw arrays are left to the caller.
        /// </summary>
        private unsafe byte[] DoOpenCVProcessing(byte[] data, int bytesPerPixel)
        {
            int size = Width * Height;
            int bitShift = (numBits < 8) ? (8) : (numBits);
            byte[] mosaic = new byte[size];
            for (int i = 0; i < size; i++)
            {
                mosaic[i] = (bytesPerPixel == 2) ? (byte)clamp(0, 255, (data[i * 2] << 8 | data[i * 2 + 1]) >> bitShift - 8) : data[i * bytesPerPixel];
            }
            fixed (byte* p = mosaic)
            {
                RemoveBadPixel.BadPixelRemoval(p);
            }

            using (IplImage src = new IplImage(Width, Height, BitDepth.U8, 1))
            using (IplImage dst = new IplImage(Width, Height, BitDepth.U8, 3))
            {
                for (int y = 0; y < Height; y++)
                {
                    Marshal.Copy(mosaic, y * Width, src.ImageData + y * src.WidthStep, Width);
                }
                Cv.CvtColor(src, dst, (ColorConversion)colorReconstruction.GetOpenCvBayerGrid());

                byte[] row = new byte[Width * 3];
                int finalValue = brightness.Apply ? (int)(brightness.Value * 256) : 256;
                for (int y = 0; y < Height; y++)
                {
                    Marshal.Copy(dst.ImageData + y * dst.WidthStep, row, 0, row.Length);
                    for (int x = 0; x < Width; x++)
                    {
                        int i = y * Width + x;
                        // GetOpenCvBayerGrid()'s codes take each grid's red sites for blue ones,
                        // so OpenCV's B, G, R output holds the scene's R, G, B.
                        for (int c = 0; c < 3; c++)
                        {
                            byte value = (byte)clamp(0, 255, row[x * 3 + 2 - c] * finalValue >> 8);
                            imageData.ProcessedDataRGBByte[i * 3 + c] = value;
                            imageData.ProcessedDataARGBByte[i * 4 + c] = value;
                        }
                        imageData.ProcessedDataARGBByte[i * 4 + 3] = 255;
                    }
                }
            }

            if (awVideo.pixelFormat == PixelFormat.Undefined) awVideo.pixelFormat = pixelFormat;
            if (awVideo.RecordingProcessed)
            {
                awVideo.AddFrame(CreateBitmap(imageData.ProcessedDataARGBByte, rotation, Width, Height));
            }

            if (awRawVideo.RecordingRaw)
            {
                awRawVideo.AddFrame(imageData.dataRawPixels2Byte);
            }

            if (GetRawProcessedData)
            {
                GetProcessedImage = CreateBitmap(imageData.ProcessedDataARGBByte, rotation, Width, Height);
                rawImg = new PGMImage(Width, Height, numBits, imageData.GetRawPixels2Byte);
            }

            return imageData.ProcessedDataRGBByte;
        }
    }
}
