using System;

namespace Ralveto.FrameProcessing
{
    /// <summary>
    /// One element of the unmanaged square table behind AutomaticExposureControlSoftware.AllSquares.
    /// </summary>
    public struct Square
    {
    }

    /// <summary>
    /// A correction frame per sensor gain (0..3): a dark frame for BlackCorrection, a flat field
    /// for WhiteCorrection. With no frame loaded for the gain, the input is returned unchanged.
    /// </summary>
    public class Mask
    {
        public ushort[][] MaskData = new ushort[4][];

        /// <summary>
        /// Subtracts the dark frame, stopping at 0.
        /// </summary>
        unsafe public ushort* BlackCorrection(ushort* data, int sensorGain)
        {
            ushort[] mask = MaskData[sensorGain];
            if (mask == null) return data;
            for (int i = 0; i < Processing.Width * Processing.Height; i++)
            {
                data[i] = (ushort)Math.Max(0, data[i] - mask[i]);
            }
            return data;
        }

        /// <summary>
        /// Flat-field gain: each pixel is scaled by the flat field's mean over its own value, so a
        /// pixel half as sensitive as the mean is doubled. Results stop at 65535.
        /// </summary>
        unsafe public ushort* WhiteCorrection(ushort* data, int sensorGain)
        {
            ushort[] mask = MaskData[sensorGain];
            if (mask == null) return data;
            int size = Processing.Width * Processing.Height;
            double mean = 0;
            for (int i = 0; i < size; i++) mean += mask[i];
            mean /= size;
            for (int i = 0; i < size; i++)
            {
                if (mask[i] != 0)
                    data[i] = (ushort)Math.Min(65535.0, data[i] * mean / mask[i]);
            }
            return data;
        }
    }

    /// <summary>
    /// Look-up table on the raw values; identity while Table is null. Values past the table's end
    /// are kept.
    /// </summary>
    public class LUT
    {
        public ushort[] Table;

        unsafe public ushort* DoLUT(ushort* data)
        {
            if (Table == null) return data;
            for (int i = 0; i < Processing.Width * Processing.Height; i++)
            {
                if (data[i] < Table.Length)
                    data[i] = Table[data[i]];
            }
            return data;
        }
    }

    /// <summary>
    /// Only frames whose counter is a multiple of FramesNumber are processed.
    /// </summary>
    public class SkipFrames
    {
        public int FramesNumber = 1;
    }
}
