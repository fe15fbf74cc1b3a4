// Stand-in for the Windows AVIFile wrapper (AviFile): the uncompressed AVI writer behind
// AviManager/VideoStream, shared with the OpenCvSharp stand-in's video writer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace AviFile
{
    /// <summary>
    /// Writes a RIFF 'AVI ' file with one video stream of 24-bit BI_RGB bottom-up frames,
    /// each in a '00db' chunk, with an idx1 index. Frame count and sizes are patched on Close.
    /// </summary>
    public class AviWriter
    {
        private readonly BinaryWriter writer;
        private readonly int width, height, stride;
        private readonly byte[] frame;
        private readonly List<int> offsets = new List<int>();
        private long riffSizePos, totalFramesPos, lengthPos, moviSizePos, moviPos;
        private bool closed;

        public AviWriter(string fileName, int width, int height, double frameRate)
        {
            this.width = width;
            this.height = height;
            stride = (width * 3 + 3) & ~3;
            frame = new byte[stride * height];
            writer = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write));
            int rate = (int)Math.Round(frameRate * 1000);

            Fourcc("RIFF"); riffSizePos = Pos(); writer.Write(0); Fourcc("AVI ");
            Fourcc("LIST"); writer.Write(4 + 8 + 56 + 8 + 4 + 8 + 56 + 8 + 40); Fourcc("hdrl");
            Fourcc("avih"); writer.Write(56);
            writer.Write((int)Math.Round(1000000.0 / frameRate)); // dwMicroSecPerFrame
            writer.Write((int)Math.Round(frame.Length * frameRate)); // dwMaxBytesPerSec
            writer.Write(0);                                  // dwPaddingGranularity
            writer.Write(0x10);                               // dwFlags: AVIF_HASINDEX
            totalFramesPos = Pos(); writer.Write(0);          // dwTotalFrames
            writer.Write(0);                                  // dwInitialFrames
            writer.Write(1);                                  // dwStreams
            writer.Write(frame.Length);                       // dwSuggestedBufferSize
            writer.Write(width);
            writer.Write(height);
            writer.Write(new byte[16]);                       // dwReserved
            Fourcc("LIST"); writer.Write(4 + 8 + 56 + 8 + 40); Fourcc("strl");
            Fourcc("strh"); writer.Write(56);
            Fourcc("vids"); Fourcc("DIB ");
            writer.Write(0);                                  // dwFlags
            writer.Write(0);                                  // wPriority, wLanguage
            writer.Write(0);                                  // dwInitialFrames
            writer.Write(1000);                               // dwScale
            writer.Write(rate);                               // dwRate
            writer.Write(0);                                  // dwStart
            lengthPos = Pos(); writer.Write(0);               // dwLength
            writer.Write(frame.Length);                       // dwSuggestedBufferSize
            writer.Write(-1);                                 // dwQuality
            writer.Write(frame.Length);                       // dwSampleSize
            writer.Write((short)0); writer.Write((short)0);   // rcFrame
            writer.Write((short)width); writer.Write((short)height);
            Fourcc("strf"); writer.Write(40);                 // BITMAPINFOHEADER
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);                             // positive: bottom-up
            writer.Write((short)1);                           // biPlanes
            writer.Write((short)24);                          // biBitCount
            writer.Write(0);                                  // BI_RGB
            writer.Write(frame.Length);                       // biSizeImage
            writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0);
            Fourcc("LIST"); moviSizePos = Pos(); writer.Write(0);
            moviPos = Pos(); Fourcc("movi");
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }

        /// <summary>
        /// Adds one frame from top-down rows of B, G, R bytes, the first row at firstRow and
        /// rowStride bytes between rows.
        /// </summary>
        public void AddFrame(IntPtr firstRow, int rowStride)
        {
            lock (this)
            {
                if (closed) throw new ObjectDisposedException("AviWriter");
                for (int y = 0; y < height; y++)
                    Marshal.Copy(firstRow + y * rowStride, frame, (height - 1 - y) * stride, width * 3);
                offsets.Add((int)(Pos() - moviPos));
                Fourcc("00db"); writer.Write(frame.Length); writer.Write(frame);
            }
        }

        /// <summary>Writes the index and the sizes and closes the file; later calls do nothing.</summary>
        public void Close()
        {
            lock (this)
            {
                if (closed) return;
                closed = true;
                long moviEnd = Pos();
                Fourcc("idx1"); writer.Write(offsets.Count * 16);
                foreach (int offset in offsets)
                {
                    Fourcc("00db"); writer.Write(0x10); writer.Write(offset); writer.Write(frame.Length);
                }
                long end = Pos();
                Patch(riffSizePos, (int)(end - 8));
                Patch(totalFramesPos, offsets.Count);
                Patch(lengthPos, offsets.Count);
                Patch(moviSizePos, (int)(moviEnd - moviPos));
                writer.Close();
            }
        }

        private long Pos() { return writer.BaseStream.Position; }

        private void Fourcc(string code) { writer.Write(Encoding.ASCII.GetBytes(code)); }

        private void Patch(long pos, int value)
        {
            writer.Seek((int)pos, SeekOrigin.Begin);
            writer.Write(value);
        }
    }
}
