// Stand-in for the Windows AVIFile wrapper (AviFile): VideoStream, the video stream frames are
// added to.
using System.Drawing;
using System.Drawing.Imaging;

namespace AviFile
{
    public class VideoStream
    {
        private readonly AviWriter writer;
        private readonly double frameRate;
        private readonly Avi.AVICOMPRESSOPTIONS compressOptions;

        internal VideoStream(AviWriter writer, double frameRate, Avi.AVICOMPRESSOPTIONS compressOptions)
        {
            this.writer = writer;
            this.frameRate = frameRate;
            this.compressOptions = compressOptions;
        }

        public Avi.AVICOMPRESSOPTIONS CompressOptions { get { return compressOptions; } }

        public double FrameRate { get { return frameRate; } }

        /// <summary>Adds the bitmap (of the stream's size, any pixel format) as the next frame.</summary>
        public void AddFrame(Bitmap bitmap)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, writer.Width, writer.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                writer.AddFrame(data.Scan0, data.Stride);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
