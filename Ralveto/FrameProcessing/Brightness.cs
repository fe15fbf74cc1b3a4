/*
 * Scales the three 16-bit colour channels of each packed 64-bit pixel by Value in 8.8 fixed point,
 * in place. Each channel is clamped to Processing.DividingFactor*256-1 and the top 16 bits are set
 * to all ones.
 */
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

        unsafe public long* DoBrightness(long* value)
        {
            if (!Apply)
                return value;
            // Value 1.5 gives finalValue 384, so a channel of 1000 becomes 1000*384>>8 = 1500
            // before clamping. Value 1 gives 256 and leaves channels unchanged up to the clamp.
            int finalValue = (int)(Value * 256);
            for (int i = 0; i < Processing.Width * Processing.Height; i++)
            {
                long blue = *(value + i) & 0xFFFF;
                long green = (*(value + i) >> 16) & 0xFFFF;
                long red = (*(value + i) >> 32) & 0xFFFF;
                blue = WrapperStaticAPIHelper.Clamp(0, (ushort)(Processing.DividingFactor * 256 - 1), (int)(blue * finalValue >> 8));
                green = WrapperStaticAPIHelper.Clamp(0, (ushort)(Processing.DividingFactor * 256 - 1), (int)(green * finalValue >> 8));
                red = WrapperStaticAPIHelper.Clamp(0, (ushort)(Processing.DividingFactor * 256 - 1), (int)(red * finalValue >> 8));
                *(value + i) = (red << 32) | unchecked((long)0xFFFF000000000000) | (green << 16) | blue;
            }
            return value;
        }
    }
}
