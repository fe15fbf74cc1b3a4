using System;
using Ralveto.FrameProcessing;

namespace Ralveto.Drivers.Grabbers
{
    /// <summary>
    /// One processed frame of one sensor.
    /// </summary>
    public class OnImageReceivedBitmapEventArgs : EventArgs
    {
        public OnImageReceivedBitmapEventArgs(byte frameCount, int width, int height, byte bitsPerPixel, uint timeStamp,
            float processingTime, ImageData imageData, int sensorId, int boardId)
        {
            FrameCount = frameCount;
            Width = width;
            Height = height;
            BitsPerPixel = bitsPerPixel;
            TimeStamp = timeStamp;
            ProcessingTime = processingTime;
            GetImageData = imageData;
            SensorID = sensorId;
            BoardId = boardId;
        }

        public byte FrameCount { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public byte BitsPerPixel { get; private set; }
        /// <summary>
        /// Board time stamp of the frame, in milliseconds.
        /// </summary>
        public uint TimeStamp { get; private set; }
        /// <summary>
        /// Milliseconds the processing took; FramesTime is the same value.
        /// </summary>
        public float ProcessingTime { get; private set; }
        public float FramesTime { get { return ProcessingTime; } }
        public ImageData GetImageData { get; private set; }
        public int SensorID { get; private set; }
        public int BoardId { get; private set; }
    }
}
