/*
 * Maps pixel values through a gamma curve kept in a lookup table of 2^Processing.numBits entries.
 * The table is rebuilt by SetRamp only when Value differs from the value it was last built for.
 */
using System;
using System.Linq;

namespace Ralveto.FrameProcessing
{
    public class Gamma
    {
        /// <summary>
        /// Starts at 0, so the first DoGamma call with the default Value of 1 builds the table.
        /// </summary>
        double PreviousGamma;

        public bool Apply;

        // Work in 8bits
        public float Value;

        public int[] rampValues;
        public int[] gammaGain;

        private void SetRamp()
        {
            if (Apply && PreviousGamma != Value)
            {
                gammaGain[0] = 1;

                // LUT alternative
                float maxValue = (float)(Math.Pow(2, Processing.numBits) - 1);
                for (int i = 1; i < maxValue + 1; i++)
                {
                    // Entry i is round(max * (i/max)^(1/Value)), capped at max. With 8 bits and
                    // Value 2, i = 64 gives round(255 * sqrt(64/255)) = 128.
                    int aux = (int)((float)(maxValue * Math.Pow((float)i / maxValue, 1 / Value) + 0.5f));
                    rampValues[i] = Math.Min((int)maxValue, (int)((float)(maxValue * Math.Pow((float)i / maxValue, 1 / Value) + 0.5f)));
                    if (aux > maxValue)
                        aux = (int)maxValue;
                    if (aux < 0)
                        aux = 0;
                    // Output-to-input ratio scaled by max, kept beside the ramp. DoGamma reads
                    // only rampValues.
                    gammaGain[i] = (int)(((float)rampValues[i] / (float)i) * maxValue);
                }
                PreviousGamma = Value;
            }
        }

        public Gamma()
        {
            Apply = true;
            Value = 1;

            rampValues = new int[(int)(Math.Pow(2, Processing.numBits))];
            gammaGain = new int[(int)(Math.Pow(2, Processing.numBits))];
        }

        unsafe public UInt16 DoGamma(UInt16 value)
        {
            if (!Apply)
                return value;
            SetRamp();
            // value must be below 2^numBits. Entry 0 is never written by SetRamp, so 0 maps to 0.
            return (UInt16)rampValues[value];
        }
    }
}
