using System;
using System.Runtime.InteropServices;

namespace Ralveto.FrameProcessing
{
    /// <summary>
    /// Unmanaged memory and small numeric helpers used by the processing code.
    /// </summary>
    static unsafe class ProcessingHelpers
    {
        public static void* malloc(uint size)
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)size);
        }

        public static void free(void* data)
        {
            if (data != null)
                Marshal.FreeHGlobal((IntPtr)data);
        }

        public static void delete(void* data)
        {
            free(data);
        }

        /// <summary>
        /// Array allocation: size bytes, zero filled.
        /// </summary>
        public static void* AllocZeroed(uint size)
        {
            byte* data = (byte*)malloc(size);
            for (uint i = 0; i < size; i++)
                data[i] = 0;
            return data;
        }

        /// <summary>
        /// Clamps a running sum of frames to min..ushort.MaxValue: max is one frame's range, which
        /// the sum of several frames passes.
        /// </summary>
        public static ushort ClampSum(ushort value, ushort max, ushort min)
        {
            return (ushort)Processing.clamp(min, ushort.MaxValue, value);
        }

        /// <summary>
        /// Green estimate from the four neighbouring greens: the mean of the middle two, so one
        /// outlier does not pull it.
        /// </summary>
        public static ushort GreenMedian(ushort g1, ushort g2, ushort g3, ushort g4)
        {
            int[] values = { g1, g2, g3, g4 };
            Array.Sort(values);
            return (ushort)((values[1] + values[2]) / 2);
        }
    }

    static unsafe class WrapperStaticAPIHelper
    {
        public static void* malloc(uint size)
        {
            return ProcessingHelpers.malloc(size);
        }

        /// <summary>
        /// A null pointer is allowed and ignored.
        /// </summary>
        public static void free(void* data)
        {
            ProcessingHelpers.free(data);
        }

        public static int Clamp(ushort min, ushort max, int value)
        {
            return Processing.clamp(min, max, value);
        }
    }
}
