// Stand-in for the OpenCvSharp 2 API: IplImage, an 8-bit image in an unmanaged pixel buffer.
using System;
using System.Runtime.InteropServices;

namespace OpenCvSharp
{
    public class IplImage : IDisposable
    {
        private IntPtr data;

        /// <summary>Rows of width * channels bytes, each padded to a multiple of 4; zero filled.</summary>
        public IplImage(int width, int height, BitDepth depth, int channels)
        {
            Width = width;
            Height = height;
            NChannels = channels;
            WidthStep = (width * channels + 3) & ~3;
            data = Marshal.AllocHGlobal(WidthStep * height);
            unsafe
            {
                byte* p = (byte*)data;
                for (int i = 0; i < WidthStep * height; i++) p[i] = 0;
            }
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int NChannels { get; private set; }
        public int WidthStep { get; private set; }

        /// <summary>The first pixel.</summary>
        public IntPtr ImageData { get { return data; } }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        ~IplImage()
        {
            Free();
        }

        private void Free()
        {
            if (data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(data);
                data = IntPtr.Zero;
            }
        }
    }
}
