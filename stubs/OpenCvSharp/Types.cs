// Stand-in for the OpenCvSharp 2 API: the enums and CvSize its callers use.
namespace OpenCvSharp
{
    public enum BitDepth
    {
        U8 = 8,
    }

    public enum FlipMode
    {
        /// <summary>Around the vertical axis: a left-right mirror.</summary>
        Y = 1,
    }

    public enum FourCC
    {
        MP42,
    }

    /// <summary>
    /// Bayer mosaic to B, G, R: as in OpenCV, the two letters name the second row's second and third
    /// sites, so BayerBG is R G / G B, BayerGB is G R / B G, BayerRG is B G / G R, BayerGR is G B / R G.
    /// </summary>
    public enum ColorConversion
    {
        BayerBG2BGR = 46,
        BayerGB2BGR = 47,
        BayerRG2BGR = 48,
        BayerGR2BGR = 49,
    }

    public struct CvSize
    {
        public int Width;
        public int Height;

        public CvSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
