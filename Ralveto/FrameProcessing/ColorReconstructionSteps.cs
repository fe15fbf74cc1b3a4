using System;

namespace Ralveto.FrameProcessing
{
    /// <summary>
    /// The steps of DoColorReconstruction. Packed pixels hold R in bits 32-47, G in 16-31, B in
    /// 0-15 and 65535 in 48-63.
    /// </summary>
    public unsafe partial class ColorReconstruction
    {
        private const long AlphaBits = unchecked((long)0xFFFF000000000000);

        /// <summary>
        /// Bit position of a colour letter's channel in the packed word.
        /// </summary>
        private static int ChannelShift(sbyte colour)
        {
            if (colour == (sbyte)'R') return 32;
            if (colour == (sbyte)'B') return 0;
            return 16;
        }

        /// <summary>
        /// Places each mosaic site's value in its own channel, times the pre-gain of its site
        /// (RedGain, Green1Gain, Green2Gain or BlueGain) when ApplyPreGain is set.
        /// </summary>
        private long* PixelAdjustment(ushort* _data, long* _framePixels)
        {
            int width = Processing.Width;
            int height = Processing.Height;
            long max = (1L << Processing.numBits) - 1;
            float[] gains = GetPixelGainRalvetoAlgorithm;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = y * width + x;
                    int site = ((y & 1) << 1) | (x & 1);
                    long value = _data[i];
                    if (ApplyPreGain)
                        value = Math.Min(max, (long)(value * gains[site]));
                    _framePixels[i] = (value << ChannelShift(rgbOrder[site])) | AlphaBits;
                }
            }
            return _framePixels;
        }

        /// <summary>
        /// Demosaic. Every pixel first gets the bilinear demosaic on the IPP grid (algorithm 2);
        /// with algorithm 0 or 1 the pixels three or more away from the edges are then rebuilt by
        /// colorProcessing, whose neighbours reach three rows and columns.
        /// </summary>
        private long* ConstructColor(ushort* _data, long* _framePixels)
        {
            int width = Processing.Width;
            int height = Processing.Height;
            Demosaic(_framePixels, width, height);

            int algorithm = ColorReconstructionProcessing.ColorReconstructionAlgorithm;
            if (algorithm == 0 || algorithm == 1)
            {
                for (int y = 3; y < height - 3; y++)
                {
                    for (int x = 3; x < width - 3; x++)
                    {
                        int i = y * width + x;
                        switch (rgbOrder[((y & 1) << 1) | (x & 1)])
                        {
                            case (sbyte)'R': colorProcessing.GrabRed(i, _framePixels); break;
                            case (sbyte)'G': colorProcessing.GrabGreen1(i, _framePixels); break;
                            case (sbyte)'H': colorProcessing.GrabGreen2(i, _framePixels); break;
                            case (sbyte)'B': colorProcessing.GrabBlue(i, _framePixels); break;
                        }
                    }
                }
            }
            return _framePixels;
        }

        /// <summary>
        /// Bilinear demosaic in place: each missing channel is the mean of the 3x3 neighbours that
        /// carry it (inside the frame). Only the sites' own channels are read, and a pixel keeps
        /// its own, so the pass can overwrite as it goes.
        /// </summary>
        private void Demosaic(long* pixels, int width, int height)
        {
            string sites;
            switch (GetIppiBayerGrid())
            {
                case IPP.IppiBayerGrid.ippiBayerBGGR: sites = "BGGR"; break;
                case IPP.IppiBayerGrid.ippiBayerRGGB: sites = "RGGB"; break;
                case IPP.IppiBayerGrid.ippiBayerGRBG: sites = "GRBG"; break;
                default: sites = "GBRG"; break;
            }
            int[] shifts = new int[4];
            for (int s = 0; s < 4; s++)
                shifts[s] = ChannelShift((sbyte)sites[s]);

            long[] sum = new long[3];
            int[] count = new int[3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int own = shifts[((y & 1) << 1) | (x & 1)];
                    Array.Clear(sum, 0, 3);
                    Array.Clear(count, 0, 3);
                    for (int ny = Math.Max(y - 1, 0); ny <= Math.Min(y + 1, height - 1); ny++)
                    {
                        for (int nx = Math.Max(x - 1, 0); nx <= Math.Min(x + 1, width - 1); nx++)
                        {
                            int shift = shifts[((ny & 1) << 1) | (nx & 1)];
                            if (shift == own) continue;
                            sum[shift / 16] += (pixels[ny * width + nx] >> shift) & 65535;
                            count[shift / 16]++;
                        }
                    }
                    int i = y * width + x;
                    long word = (pixels[i] & (65535L << own)) | AlphaBits;
                    for (int c = 0; c < 3; c++)
                    {
                        if (count[c] > 0)
                            word |= (sum[c] / count[c]) << (c * 16);
                    }
                    pixels[i] = word;
                }
            }
        }

        /// <summary>
        /// colorAdjustmentMatrix (row-major, rows giving R, G, B) on each pixel, clamped to the
        /// sensor range, then GammaCorrection (which does nothing unless its Apply is set).
        /// </summary>
        private long* ColorMatrixAdjustment(long* _framePixels)
        {
            float[] m = colorAdjustmentMatrix;
            int max = (1 << Processing.numBits) - 1;
            for (int i = 0; i < Processing.Width * Processing.Height; i++)
            {
                long r = (_framePixels[i] >> 32) & 65535;
                long g = (_framePixels[i] >> 16) & 65535;
                long b = _framePixels[i] & 65535;
                long nr = GammaCorrection.DoGamma((ushort)Processing.clamp(0, max, (int)(m[0] * r + m[1] * g + m[2] * b)));
                long ng = GammaCorrection.DoGamma((ushort)Processing.clamp(0, max, (int)(m[3] * r + m[4] * g + m[5] * b)));
                long nb = GammaCorrection.DoGamma((ushort)Processing.clamp(0, max, (int)(m[6] * r + m[7] * g + m[8] * b)));
                _framePixels[i] = (nr << 32) | AlphaBits | (ng << 16) | nb;
            }
            return _framePixels;
        }
    }
}
