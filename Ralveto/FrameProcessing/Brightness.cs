namespace Ralveto.FrameProcessing
{
    public class Brightness
    {
        public bool Apply;

        // Work in 8bits
        public float Value;

        public Brightness()
        {

            Apply = true;
            Value = 1; // from 0 to 20 where 1 is the default
        }

        /// <summary>
        /// Each long packs three 16-bit channels in bits 0-47. The top 16 bits are forced to all
        /// ones on write-back.
        /// </summary>
        unsafe public long* DoBrightness(long* value)
        {
            if (!Apply)
                return value;
            // Fixed-point gain with 8 fractional bits; Value 1.5 gives 384, so 100 becomes
            // 100*384>>8 = 150.
            int finalValue = (int)(Value * 256);
            for (int i = 0; i < Processing.Width * Processing.Height; i++)
            {
                long tmp = *(value + i) & 0xFFFF;
                long newTmp2 = (*(value + i) >> 16) & 0xFFFF;
                long newTmp3 = (*(value + i) >> 32) & 0xFFFF;
                // Clamped to DividingFactor*256-1, for example 1023 when the factor is 4.
                tmp = Ralveto.FrameProcessing.WrapperStaticAPIHelper.Clamp((ushort)(0), (ushort)(Processing.DividingFactor * 256 - 1), (int)(tmp * finalValue >> 8));
                newTmp2 = Ralveto.FrameProcessing.WrapperStaticAPIHelper.Clamp((ushort)(0), (ushort)(Processing.DividingFactor * 256 - 1), (int)(newTmp2 * finalValue >> 8));
                newTmp3 = Ralveto.FrameProcessing.WrapperStaticAPIHelper.Clamp((ushort)(0), (ushort)(Processing.DividingFactor * 256 - 1), (int)(newTmp3 * finalValue >> 8));
                *(value + i) = (newTmp3 << 32) | unchecked((long)0xFFFF000000000000) | (newTmp2 << 16) | tmp;
            }
            return value;
        }
    }
}
