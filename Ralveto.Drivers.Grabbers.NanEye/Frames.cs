using System;

namespace Ralveto.Drivers.Grabbers.NanEye
{
    /// <summary>
    /// One sensor's raw frame as GetNextFrame hands it over: 10-bit samples, and the same samples
    /// as bytes, low byte first.
    /// </summary>
    public class RawFrame
    {
        public RawFrame(int width, int height)
        {
            Width = width;
            Height = height;
            Data = new ushort[width * height];
            RawDataByte = new byte[width * height * 2];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public ushort[] Data { get; set; }
        public byte[] RawDataByte { get; set; }
        public byte FrameCounter { get; set; }
        public int SenId { get; set; }
        public int Valid { get; set; }
        public TimeSpan TimeStamp { get; private set; }

        /// <summary>
        /// The board's time stamp is in milliseconds.
        /// </summary>
        public void SetTimeStamp(UInt64 miliseconds)
        {
            TimeStamp = TimeSpan.FromMilliseconds(miliseconds);
        }
    }

    /// <summary>
    /// One sensor's frame as the board's pipeline gives it: one ARGB value per pixel.
    /// </summary>
    public class ArgbFrame
    {
        public ArgbFrame(int width, int height)
        {
            Data = new int[width * height];
        }

        public int[] Data { get; private set; }
        public byte FrameCounter { get; set; }
        public int Valid { get; set; }
        public TimeSpan TimeStamp { get; private set; }

        public void SetTimeStamp(UInt64 miliseconds)
        {
            TimeStamp = TimeSpan.FromMilliseconds(miliseconds);
        }
    }

    public class XyPairInt
    {
        public XyPairInt(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
    }
}
