using System;
using System.Linq;

namespace Ralveto.Drivers.Grabbers
{
    /// <summary>
    /// Provides data associated with an image transaction.
    /// </summary>
    public class ImageReceivedEventArgs : EventArgs
    {
        private byte frameCtr;
        private int width;
        private int height;
        private byte bitsPerPixel;
        private uint timeStamp;
        private byte[] image;
        private int sensorID;

        /// <summary>
        /// Creates an ImageReceivedEventArgs.
        /// </summary>
        /// <param name="frameCtr">Frame serial number.</param>
        /// <param name="width">Image width, expressed in pixels.</param>
        /// <param name="height">Image height, expressed in pixels.</param>
        /// <param name="timeStamp">Acquisition time for the first pixel. The time counter is reseted during camera initialization.</param>
        /// <param name="bitsPerPixel">Number of bits used to represent a pixel. Valid values are within [1, 16] range.</param>
        /// <param name="image">Image represented as an array of bytes in big-endian format.</param>
        /// <param name="sensorID">Camera ID</param>
        public ImageReceivedEventArgs(byte frameCtr, int width, int height, byte bitsPerPixel, uint timeStamp, byte[] image, int sensorID = 0)
        {
            // The array reference is kept as given, so the caller's buffer and this object share
            // data.
            this.frameCtr = frameCtr;
            this.width = width;
            this.height = height;
            this.bitsPerPixel = bitsPerPixel;
            this.timeStamp = timeStamp;
            this.image = image;
            this.sensorID = sensorID;
        }

        /// <summary>
        /// Frame serial number.
        /// </summary>
        public byte FrameCount { get { return frameCtr; } }

        /// <summary>
        /// Image width, expressed in pixels.
        /// </summary>
        public int Width { get { return width; } }
        
        /// <summary>
        /// Image height, expressed in pixels.
        /// </summary>
        public int Height { get { return height; } }

        /// <summary>
        /// Number of bits used to represent a pixel. Valid values are within <see cref="System.Byte"/> range.
        /// </summary>
        public byte BitsPerPixel { get { return bitsPerPixel; } }
        
        /// <summary>
        ///  Acquisition time for the first pixel. The time counter is reseted during camera initialization.
        /// </summary>
        public uint TimeStamp { get { return timeStamp; } }

        /// <summary>
        /// Image represented as an array of bytes in big-endian format.
        /// </summary>
        public byte[] PixelData { get { return image; } }
        
        /// <summary>
        /// Camera ID of the image slot. Value from 0 to n, being n the total number of cameras that integrate the sensor - 1.
        /// If the sensor only integrates 1 camera (ex: LUPA300) ID is always 0.
        /// </summary>
        public int SensorID { get { return sensorID; } }
    }
}
