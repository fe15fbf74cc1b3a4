/*
 * Subtracts a per-row dark level from a 16-bit frame in place. In each row the pixels in columns
 * PixelStart..PixelEnd are averaged, and that mean is subtracted from the pixels from column
 * PixelEnd+1 onward. The pixels used for the mean are left as they are.
 */
using System;

namespace Ralveto.FrameProcessing
{
    public class OffsetSubtraction
    {
        public int PixelStart;
        public int PixelEnd;
        public bool Apply;

        public OffsetSubtraction()
        {
            Apply = false;
            PixelStart = 0;
            PixelEnd = 0;
        }

        unsafe public UInt16* DoOffsetSubtraction(UInt16* framePixels)
        {
            if (!Apply)
            {
                return framePixels;
            }
            float sum = 0.0f;
            int value;
            bool doneSum = false;

            for (int i = 0; i < Processing.Width * Processing.Height; i++)
            {
                value = i % Processing.Width;
                // The sum is reset at column 0, before column 0 is added, so each row uses only its
                // own mean.
                if (value == 0)
                {
                    sum = 0;
                }
                if (value >= PixelStart && value <= PixelEnd)
                {
                    doneSum = false;
                    sum = sum + *(framePixels + i);
                }
                else if ((i % Processing.Width) == PixelEnd + 1)
                {
                    // The mean is taken once per row, on reaching column PixelEnd+1. With
                    // PixelStart 0, PixelEnd 3 and pixels 100, 102, 98 and 100, the mean is 100.
                    sum = sum / (float)(PixelEnd - PixelStart + 1);
                    doneSum = true;
                }
                if (doneSum)
                {
                    *(framePixels + i) = (UInt16)(uint)(*(framePixels + i) - sum);
                    // A pixel darker than the mean wraps through the uint cast to a large value.
                    // Any result above 65000 is set to 0.
                    if ((*(framePixels + i)) < 0 || (*(framePixels + i) > 65000))
                    {
                        // Prevent going over the value
                        *(framePixels + i) = 0;
                    }
                }
            }

            return framePixels;
        }
    }
}
