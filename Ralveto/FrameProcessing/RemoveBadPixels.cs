/*
 * Replaces outlier pixels with the median of a five-sample cross: the pixel itself plus the
 * samples two places left and right and two rows up and down. A pixel is replaced when it differs
 * from that median by more than Value, and numPixelsChanged counts replacements in the last frame.
 * The byte overload widens an 8-bit frame by four, runs the 16-bit pass and shifts back.
 * Corrections are collected in a separate array, so every median is taken from the frame's values
 * before any change.
 */
using System;

namespace Ralveto.FrameProcessing
{
    public class RemoveBadPixels
    {
        public bool Apply;

        int[] sortedValues;
        int Width;
        int Height;
        int numPixelsChanged;

        public int Value;

        public int GetNumPixelsChanged
        {
            get
            {
                return numPixelsChanged;
            }
        }

        public RemoveBadPixels()
        {
            sortedValues = new int[5];
        }

        /// <summary>
        /// With Apply false, each byte passes through *4 and &gt;&gt;2 unchanged. The temporary
        /// 16-bit buffer is freed before returning.
        /// </summary>
        unsafe public byte* BadPixelRemoval(byte* framePixels)
        {
            Width = Processing.Width;
            Height = Processing.Height;

            UInt16* correctedPixels = (UInt16*)WrapperStaticAPIHelper.malloc((uint)(Width * Height * 2));

            for (int i = 0; i < Width * Height; i++)
            {
                *(correctedPixels + i) = (UInt16)(*(framePixels + i) * 4);
            }

            correctedPixels = BadPixelRemoval(correctedPixels);

            for (int i = 0; i < Width * Height; i++)
            {
                *(framePixels + i) = (byte)(*(correctedPixels + i) >> 2);
            }

            WrapperStaticAPIHelper.free(correctedPixels);

            return framePixels;
        }

        unsafe public UInt16* BadPixelRemoval(UInt16* framePixels)
        {
            if (!Apply) return framePixels;
            Width = Processing.Width;
            Height = Processing.Height;

            // The cross uses steps of two, so the neighbours are two columns or two rows away and
            // the adjacent samples are skipped.
            int rNeighbour0 = (-2) * Width;
            int rNeighbour1 = -2;
            int rNeighbour2 = 0;
            int rNeighbour3 = 2;
            int rNeighbour4 = (2) * Width;

            ushort[] badPixelCorrected = new ushort[Width * Height];
            for (int i = 0; i < (Height) * Width; i++)
            {
                numPixelsChanged += *(framePixels + i);
            }
            // Zeroed before the pass, so GetNumPixelsChanged reports only the frame just
            // processed.
            numPixelsChanged = 0;

            {
                // Replace the pixels in array with candidates

                for (int m = 0; m < Height; m++)
                {
                    for (int n = 0; n < Width; n++)
                    {
                        int index = (m) * Width + n;
                        int neighbour0;

                        // Only the ends of the buffer are checked: a neighbour before the first or
                        // past the last pixel is replaced by the pixel itself. At the left and
                        // right edges the horizontal neighbours come from the adjacent row.
                        if (index + rNeighbour0 >= 0)
                        {
                            neighbour0 = index + rNeighbour0;
                        }
                        else
                        {
                            neighbour0 = index;
                        }
                        sortedValues[0] = *(framePixels + neighbour0);

                        int neighbour1;
                        if (index + rNeighbour1 >= 0)
                        {
                            neighbour1 = index + rNeighbour1;
                        }
                        else
                        {
                            neighbour1 = index;
                        }
                        sortedValues[1] = *(framePixels + neighbour1);

                        sortedValues[2] = *(framePixels + index + rNeighbour2);

                        int neighbour3;
                        if (index + rNeighbour3 < Width * Height)
                        {
                            neighbour3 = index + rNeighbour3;
                        }
                        else
                        {
                            neighbour3 = index;
                        }
                        sortedValues[3] = *(framePixels + neighbour3);

                        int neighbour4;
                        if (index + rNeighbour4 < Width * Height)
                        {
                            neighbour4 = index + rNeighbour4;
                        }
                        else
                        {
                            neighbour4 = index;
                        }
                        sortedValues[4] = *(framePixels + neighbour4);
                        {
                            // insertion sort
                            for (int i = 1; i < 5; i++)
                            {
                                int x = sortedValues[i];
                                int j = i - 1;
                                while (j >= 0 && x < sortedValues[j])
                                {
                                    sortedValues[j + 1] = sortedValues[j];
                                    j = j - 1;
                                    if (j < 0)
                                        break;
                                }
                                sortedValues[j + 1] = x;
                            }

                            int candidates = sortedValues[2]; // valor do meio

                            int difference = Math.Abs(*(framePixels + index) - candidates);
                            // Strict comparison: a difference exactly equal to Value keeps the
                            // pixel.
                            if (difference > Value)
                            {
                                badPixelCorrected[index] = (ushort)candidates;
                                numPixelsChanged++;
                            }
                            else
                            {
                                badPixelCorrected[index] = *(framePixels + index);
                            }
                        }
                    }
                }

                // The copy back comes after every median is taken, so a correction never affects a
                // neighbour's median.
                for (int l = 0; l < Height * Width; l++)
                {
                    *(framePixels + l) = badPixelCorrected[l];
                }
            }
            return framePixels;
        }
    }
}
