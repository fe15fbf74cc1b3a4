// Stand-in for the OpenCvSharp 2 API: the static Cv functions its callers use. The video writer
// writes uncompressed AVI (no codec here) and the HighGUI window is a plain Windows Forms window.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using AviFile;
using OpenCvSharp.Extensions;

namespace OpenCvSharp
{
    public static class Cv
    {
        private static readonly Dictionary<string, Form> windows = new Dictionary<string, Form>();

        /// <summary>The fourcc is not used: frames are stored uncompressed.</summary>
        public static CvVideoWriter CreateVideoWriter(string fileName, string fourcc, double fps, CvSize frameSize)
        {
            return new CvVideoWriter(new AviWriter(fileName, frameSize.Width, frameSize.Height, fps));
        }

        public static CvSize GetSize(IplImage image)
        {
            return new CvSize(image.Width, image.Height);
        }

        /// <summary>Writes a 3-channel B, G, R image of the writer's size as the next frame.</summary>
        public static void WriteFrame(CvVideoWriter writer, IplImage image)
        {
            writer.Writer.AddFrame(image.ImageData, image.WidthStep);
        }

        /// <summary>Finishes the file; null and a writer already released are allowed.</summary>
        public static void ReleaseVideoWriter(CvVideoWriter writer)
        {
            if (writer != null) writer.Writer.Close();
        }

        /// <summary>Mirrors src left-right into dst (FlipMode.Y); src and dst may be the same image.</summary>
        public static unsafe void Flip(IplImage src, IplImage dst, FlipMode flipMode)
        {
            int n = src.NChannels;
            byte[] row = new byte[src.Width * n];
            for (int y = 0; y < src.Height; y++)
            {
                byte* s = (byte*)src.ImageData + y * src.WidthStep;
                byte* d = (byte*)dst.ImageData + y * dst.WidthStep;
                for (int i = 0; i < row.Length; i++) row[i] = s[i];
                for (int x = 0; x < src.Width; x++)
                    for (int c = 0; c < n; c++)
                        d[x * n + c] = row[(src.Width - 1 - x) * n + c];
            }
        }

        /// <summary>
        /// Bilinear demosaic of a 1-channel 8-bit Bayer mosaic into a 3-channel B, G, R image:
        /// each channel a site lacks is the mean of that channel's sites among its eight
        /// neighbours, coordinates clamped at the edges.
        /// </summary>
        public static unsafe void CvtColor(IplImage src, IplImage dst, ColorConversion code)
        {
            // Row and column parity of the red site; blue sits diagonally opposite.
            int ry = code == ColorConversion.BayerRG2BGR || code == ColorConversion.BayerGR2BGR ? 1 : 0;
            int rx = code == ColorConversion.BayerRG2BGR || code == ColorConversion.BayerGB2BGR ? 1 : 0;
            int w = src.Width, h = src.Height;
            int* sum = stackalloc int[3];
            int* count = stackalloc int[3];
            for (int y = 0; y < h; y++)
            {
                byte* d = (byte*)dst.ImageData + y * dst.WidthStep;
                for (int x = 0; x < w; x++)
                {
                    for (int c = 0; c < 3; c++) { sum[c] = 0; count[c] = 0; }
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        int yy = Math.Min(Math.Max(y + dy, 0), h - 1);
                        byte* s = (byte*)src.ImageData + yy * src.WidthStep;
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            int xx = Math.Min(Math.Max(x + dx, 0), w - 1);
                            int c = Site(yy, xx, ry, rx);
                            sum[c] += s[xx];
                            count[c]++;
                        }
                    }
                    int own = Site(y, x, ry, rx);
                    for (int c = 0; c < 3; c++)
                        d[x * 3 + c] = c == own ? ((byte*)src.ImageData)[y * src.WidthStep + x]
                            : (byte)(count[c] == 0 ? 0 : (sum[c] + count[c] / 2) / count[c]);
                }
            }
        }

        /// <summary>The B, G, R channel index (0, 1, 2) of the mosaic site at (y, x).</summary>
        private static int Site(int y, int x, int ry, int rx)
        {
            if ((y & 1) == ry && (x & 1) == rx) return 2;
            if ((y & 1) != ry && (x & 1) != rx) return 0;
            return 1;
        }

        /// <summary>Shows the image in a plain window of that name, made on first use.</summary>
        public static void ShowImage(string name, IplImage image)
        {
            Form window;
            if (!windows.TryGetValue(name, out window) || window.IsDisposed)
            {
                window = new Form { Text = name, BackgroundImageLayout = ImageLayout.Zoom };
                windows[name] = window;
                window.Show();
            }
            Image old = window.BackgroundImage;
            window.BackgroundImage = BitmapConverter.ToBitmap(image);
            if (old != null) old.Dispose();
        }

        public static void DestroyWindow(string name)
        {
            Form window;
            if (windows.TryGetValue(name, out window))
            {
                windows.Remove(name);
                window.Dispose();
            }
        }

        /// <summary>
        /// Pumps the Windows Forms message loop for about delay ms (once for delay &lt;= 0); no key is
        /// ever reported (-1).
        /// </summary>
        public static int WaitKey(int delay)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                if (watch.ElapsedMilliseconds < delay) System.Threading.Thread.Sleep(1);
            } while (watch.ElapsedMilliseconds < delay);
            return -1;
        }
    }
}
