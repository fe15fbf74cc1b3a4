using System;

namespace Ralveto.FrameProcessing
{
    /// <summary>
    /// One frame's raw and processed pixels, sized from the static Processing.Width and Height
    /// at construction.
    /// </summary>
    public class ImageData
    {
        /// <summary>
        /// Raw pixels, two bytes each, high byte first.
        /// </summary>
        public byte[] dataRawPixels2Byte;
        public byte[] dataRawPixels1Byte;
        public ushort[] RawData;
        /// <summary>
        /// Processed pixels, four bytes each (B, G, R, A: the memory order of Format32bppArgb).
        /// </summary>
        public byte[] ProcessedDataARGBByte;
        public byte[] ProcessedDataRGBByte;

        public ImageData()
        {
            int size = Processing.Width * Processing.Height;
            dataRawPixels2Byte = new byte[size * 2];
            dataRawPixels1Byte = new byte[size];
            RawData = new ushort[size];
            ProcessedDataARGBByte = new byte[size * 4];
            ProcessedDataRGBByte = new byte[size * 3];
        }

        /// <summary>
        /// The array itself, not a copy.
        /// </summary>
        public byte[] GetProcessedDataARGBByte
        {
            get { return ProcessedDataARGBByte; }
        }

        public byte[] GetProcessedDataRGBByte
        {
            get { return ProcessedDataRGBByte; }
        }

        /// <summary>
        /// A copy, so it does not change with the next frame.
        /// </summary>
        public byte[] GetRawPixels2Byte
        {
            get { return (byte[])dataRawPixels2Byte.Clone(); }
        }

        public ushort[] GetRawPixelsUShort
        {
            get { return RawData; }
        }

        public void SetDataRaw(ushort[] data)
        {
            int shift = Math.Max(Processing.numBits - 8, 0);
            for (int i = 0; i < RawData.Length; i++)
            {
                RawData[i] = data[i];
                dataRawPixels2Byte[i * 2] = (byte)(data[i] >> 8);
                dataRawPixels2Byte[i * 2 + 1] = (byte)data[i];
                dataRawPixels1Byte[i] = (byte)(data[i] >> shift);
            }
        }

        /// <summary>
        /// One byte a pixel is an 8-bit value, raised to the sensor's bit depth; two bytes a
        /// pixel are high byte first.
        /// </summary>
        public void SetDataRaw(byte[] data, int bytesPerPixel)
        {
            int shift = Math.Max(Processing.numBits - 8, 0);
            ushort[] raw = new ushort[RawData.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                if (bytesPerPixel == 2)
                    raw[i] = (ushort)(data[i * 2] << 8 | data[i * 2 + 1]);
                else
                    raw[i] = (ushort)(data[i * bytesPerPixel] << shift);
            }
            SetDataRaw(raw);
        }

        /// <summary>
        /// Raw pixels from raw, processed pixels from argb (four bytes a pixel); the three-byte
        /// array takes the first three bytes of each.
        /// </summary>
        unsafe public void SetProcessedData(ushort* raw, byte[] argb)
        {
            ushort[] data = new ushort[RawData.Length];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = raw[i];
                ProcessedDataRGBByte[i * 3] = argb[i * 4];
                ProcessedDataRGBByte[i * 3 + 1] = argb[i * 4 + 1];
                ProcessedDataRGBByte[i * 3 + 2] = argb[i * 4 + 2];
            }
            SetDataRaw(data);
            Array.Copy(argb, ProcessedDataARGBByte, ProcessedDataARGBByte.Length);
        }
    }
}
