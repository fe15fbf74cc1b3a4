using System;
using System.Collections.Generic;

namespace Ralveto.Drivers.Grabbers
{
    internal partial class BravaTix
    {
        /// <summary>
        /// Last value written to each FPGA address, per sensor; the board has no native read.
        /// </summary>
        private Dictionary<KeyValuePair<int, int>, int> fpgaValues = new Dictionary<KeyValuePair<int, int>, int>();

        /// <summary>
        /// Sensor registers 1 to 14 are read back from the stored sensor settings, mapped back the
        /// way WriteRegister maps them; FPGA addresses give what was last written there, or 0.
        /// </summary>
        public int ReadRegister(IRegisterPayload payload)
        {
            NanEye.Sensor s = sensor[payload.SensorID];
            switch (payload.Address)
            {
                case 1: return s.Gain;
                case 2: return s.Offset;
                case 3: return 250 - s.Exposure;
                case 4: return (int)Math.Round(s.DigiPot * 1000);
                case 5: return Convert.ToInt32(s.LedState);
                case 6: return s.LedValue;
                case 7: return s.Vrst_Pixel;
                case 8: return s.Vref_Cds;
                case 9: return (int)Math.Round(s.DAC_DREG0 * 1000);
                case 10: return (int)Math.Round(s.DAC_DREG1 * 1000);
                case 11: return (int)Math.Round(s.DAC_DREG2 * 1000);
                case 12: return (int)Math.Round(s.DAC_DSTEP1 * 1000);
                case 13: return (int)Math.Round(s.DAC_DSTEP2 * 1000);
                case 14: return s.DAC_DREGEN_REG;
            }
            int value;
            fpgaValues.TryGetValue(new KeyValuePair<int, int>(payload.SensorID, payload.Address), out value);
            return value;
        }
    }
}
