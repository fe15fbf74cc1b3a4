// Stand-in for the Windows AVIFile wrapper (AviFile): AviManager, the AVI file a video stream
// is added to; written uncompressed by AviWriter.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace AviFile
{
    public class AviManager
    {
        private readonly string fileName;
        private AviWriter writer;

        /// <summary>Only new files are written (open = false); opening an existing file is not stood in for.</summary>
        public AviManager(string fileName, bool open)
        {
            if (open) throw new NotSupportedException("Opening an existing AVI file");
            this.fileName = fileName;
        }

        /// <summary>A stream of firstFrame's size, with firstFrame as its first frame.</summary>
        public VideoStream AddVideoStream(Avi.AVICOMPRESSOPTIONS compressOptions, double frameRate, Bitmap firstFrame)
        {
            writer = new AviWriter(fileName, firstFrame.Width, firstFrame.Height, frameRate);
            VideoStream stream = new VideoStream(writer, frameRate, compressOptions);
            stream.AddFrame(firstFrame);
            return stream;
        }

        /// <summary>
        /// A stream of width x height frames. Frames are stored uncompressed, 24 bits a pixel,
        /// whatever compress, frameSize and format say.
        /// </summary>
        public VideoStream AddVideoStream(bool compress, double frameRate, int frameSize, int width, int height, PixelFormat format)
        {
            writer = new AviWriter(fileName, width, height, frameRate);
            return new VideoStream(writer, frameRate, new Avi.AVICOMPRESSOPTIONS());
        }

        public void Close()
        {
            if (writer != null) writer.Close();
        }
    }
}
