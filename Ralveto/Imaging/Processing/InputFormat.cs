/*
 * Lists input sample formats by bit depth, each depth below sixteen having LSB and MSB variants.
 */
namespace Ralveto.Imaging.Processing
{
    public enum InputFormat
    {
        FourBitsLSB,
        FourBitsMSB,
        EightBitsLSB,
        EightBitsMSB,
        TenBitsLSB,
        TenBitsMSB,
        TwelveBitsLSB,
        TwelveBitsMSB,
        FourteenBitsLSB,
        FourteenBitsMSB,
        /// <summary>
        /// Sixteen bits is the only depth with a single variant.
        /// </summary>
        SixteenBits
    };

}
