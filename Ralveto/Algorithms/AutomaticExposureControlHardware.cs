/*
 * Mirrors the configuration of an automatic exposure control block for one sensor. Each setting
 * lives in a private field, and groups of settings are packed into 32-bit words written at byte
 * offsets 0x00, 0x04, 0x08, 0x10, 0x14, 0x18 and 0x1C from a per-sensor address. Each
 * register-backed setter stores its value, rebuilds the whole word that holds it, and writes that
 * word through WriteReg, which raises WriteRegister for a subscriber to carry out. SendAll first
 * sends a reset payload straight to the provider and then writes every word.
 * SetAutomaticExpControl stores the base address and provider and calls SendAll, so set SensorId
 * before calling it.
 */
using System;
using System.Diagnostics;
using Ralveto.Drivers.Grabbers;

namespace Ralveto.Algorithms
{
    public class AutomaticExposureControlHardware
    {
        /// <summary>
        /// Bits 0 to 11 of word 0. Nothing masks the value, so anything over 0xFFF spills into the
        /// Hysteresis bits.
        /// </summary>
        public int TargetGreyValue
        {
            get { return greyValue; }
            set
            {
                greyValue = value;
                // Every word-0 setter rewrites the full word, so changing one setting also resends
                // the current values of the other five.
                WriteReg(BaseAddress, Register00Value);
            }
        }

        /// <summary>
        /// Bits 12 to 21 of word 0, ten bits below where StepSize starts.
        /// </summary>
        public int Hysteresis
        {
            get { return hysteresis; }
            set
            {
                hysteresis = value;
                WriteReg(BaseAddress, Register00Value);
            }
        }

        /// <summary>
        /// Bits 22 to 25 of word 0.
        /// </summary>
        public int StepSize
        {
            get { return stepSize; }
            set
            {
                stepSize = value;
                WriteReg(BaseAddress, Register00Value);
            }
        }

        /// <summary>
        /// With the other word-0 fields at 0, these defaults pack as 0x200 | 0x10000 | 0x2000000 =
        /// 0x02010200.
        /// </summary>
        private int greyValue = 0x200;
        private int hysteresis = 0x10;
        private int stepSize = 0x08;

        /// <summary>
        /// Bits 26 to 29 of word 0.
        /// </summary>
        public int FrameNumber
        {
            get { return frameNumber; }
            set
            {
                frameNumber = value;
                WriteReg(BaseAddress, Register00Value);
            }
        }

        /// <summary>
        /// Bit 31 of word 0. Only the low bit survives the shift, so 2 is sent as 0.
        /// </summary>
        public int ShowROI
        {
            get { return showROI; }
            set
            {
                showROI = value;
                WriteReg(BaseAddress, Register00Value);
            }
        }

        /// <summary>
        /// Bit 30 of word 0. A value of 2 or more also reaches bit 31 through the shift,
        /// overlapping ShowROI.
        /// </summary>
        public int Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                WriteReg(BaseAddress, Register00Value);
            }
        }

        public bool IsEnabled
        {
            // True whenever Enabled is not 0.
            get { return Convert.ToBoolean(enabled); }
        }

        /// <summary>
        /// All three start at 0, so the first SendAll writes Enabled and ShowROI as 0.
        /// </summary>
        private int frameNumber;
        private int enabled;
        private int showROI;

        /// <summary>
        /// Bytes 0,1,2,3 of register 0x00
        /// </summary>
        private UInt32 Register00Value
        {
            get
            {
                // Fields are ORed, not added, so overlapping bits merge instead of carrying. When
                // ShowROI is 1, the shift yields a negative int, and the cast keeps its bit
                // pattern, 0x80000000.
                return (UInt32)(ShowROI << 31 | Enabled << 30 | FrameNumber << 26 | StepSize << 22 | Hysteresis << 12 | TargetGreyValue);
            }
        }

        /// <summary>
        /// Bits 0 to 11 of word 1 at offset 0x04; LeftROI occupies bits 12 and up.
        /// </summary>
        public int RightROI
        {


            get { return rightROI; }
            set
            {
                rightROI = value;
                WriteReg(BaseAddress | 0x4, Register01Value);
            }
        }

        public int LeftROI
        {


            get { return leftROI; }
            set
            {
                leftROI = value;
                WriteReg(BaseAddress | 0x4, Register01Value);
            }
        }

        /// <summary>
        /// These defaults pack as 50 &lt;&lt; 12 | 200 = 0x000320C8.
        /// </summary>
        private int rightROI = 200;
        private int leftROI = 50;

        /// <summary>
        /// Bytes 4,5,6,7 of register 0x01
        /// </summary>
        private UInt32 Register01Value
        {
            get
            {
                return (UInt32)(LeftROI << 12 | RightROI);
            }
        }

        /// <summary>
        /// Shares word 2 at offset 0x08: TopROI is in bits 12 and up, and BottomROI in bits 0 to
        /// 11.
        /// </summary>
        public int TopROI
        {


            get { return topROI; }
            set
            {
                topROI = value;
                WriteReg(BaseAddress | 0x8, Register02Value);
            }
        }

        public int BottomROI
        {


            get { return bottomROI; }
            set
            {
                bottomROI = value;
                WriteReg(BaseAddress | 0x8, Register02Value);
            }
        }

        /// <summary>
        /// These defaults match the horizontal pair, so word 2 also starts as 0x000320C8.
        /// </summary>
        private int bottomROI = 200;
        private int topROI = 50;

        /// <summary>
        /// Bytes 8,9,10,11 of register 0x02
        /// </summary>
        private UInt32 Register02Value
        {
            get
            {
                return (UInt32)(topROI << 12 | bottomROI);
            }
        }

        /// <summary>
        /// Gain 0 has no low-exposure value, so its word at 0x10 holds only min, high and max.
        /// </summary>
        public int MinExpValueGain0
        {

            get { return minExpValueGain0; }
            set
            {
                minExpValueGain0 = value;
                WriteReg(BaseAddress | 0x10, Register04Value);
            }
        }

        public int HighExpValueGain0
        {

            get { return highExpValueGain0; }
            set
            {
                highExpValueGain0 = value;
                WriteReg(BaseAddress | 0x10, Register04Value);
            }
        }

        public int MaxExpValueGain0
        {
            get { return maxExpValueGain0; }
            set
            {
                maxExpValueGain0 = value;
                WriteReg(BaseAddress | 0x10, Register04Value);
            }
        }

        /// <summary>
        /// These pack into word 4 as 0xFA &lt;&lt; 24 | 0xAF &lt;&lt; 16 | 0x06 = 0xFAAF0006.
        /// </summary>
        private int minExpValueGain0 = 0x06;
        private int highExpValueGain0 = 0xAF;
        private int maxExpValueGain0 = 0xFA;

        /// <summary>
        /// Bytes 16,17,18,19 of register 0x04
        /// </summary>
        private UInt32 Register04Value
        {
            get
            {
                // Bits 8 to 15 stay 0. Each field takes one byte position, and nothing masks them,
                // so a value above 0xFF overwrites the byte above it.
                return (UInt32)(MaxExpValueGain0 << 24 | HighExpValueGain0 << 16 | MinExpValueGain0);
            }
        }

        public int MinExpValueGain1
        {

            get { return minExpValueGain1; }
            set
            {
                minExpValueGain1 = value;
                WriteReg(BaseAddress | 0x14, Register05Value);
            }
        }

        public int LowExpValueGain1
        {

            get { return lowExpValueGain1; }
            set
            {
                lowExpValueGain1 = value;
                WriteReg(BaseAddress | 0x14, Register05Value);
            }
        }

        public int HighExpValueGain1
        {

            get { return highExpValueGain1; }
            set
            {
                highExpValueGain1 = value;
                WriteReg(BaseAddress | 0x14, Register05Value);
            }
        }

        public int MaxExpValueGain1
        {
            get { return maxExpValueGain1; }
            set
            {
                maxExpValueGain1 = value;
                WriteReg(BaseAddress | 0x14, Register05Value);
            }
        }

        /// <summary>
        /// These defaults pack word 5 as 0xFAAF967D.
        /// </summary>
        private int minExpValueGain1 = 0x7D;
        private int lowExpValueGain1 = 0x96;
        private int highExpValueGain1 = 0xAF;
        private int maxExpValueGain1 = 0xFA;

        /// <summary>
        /// Bytes 20,21,22,23 of register 0x05
        /// </summary>
        private UInt32 Register05Value
        {
            get
            {
                // Max goes in the top byte, then high, low, and min in the bottom byte.
                return (UInt32)(MaxExpValueGain1 << 24 | HighExpValueGain1 << 16 | LowExpValueGain1 << 8 | MinExpValueGain1);
            }
        }

        public int MinExpValueGain2
        {

            get { return minExpValueGain2; }
            set
            {
                minExpValueGain2 = value;
                WriteReg(BaseAddress | 0x18, Register06Value);
            }
        }

        public int LowExpValueGain2
        {

            get { return lowExpValueGain2; }
            set
            {
                lowExpValueGain2 = value;
                WriteReg(BaseAddress | 0x18, Register06Value);
            }
        }

        public int HighExpValueGain2
        {

            get { return highExpValueGain2; }
            set
            {
                highExpValueGain2 = value;
                WriteReg(BaseAddress | 0x18, Register06Value);
            }
        }

        public int MaxExpValueGain2
        {
            get { return maxExpValueGain2; }
            set
            {
                maxExpValueGain2 = value;
                WriteReg(BaseAddress | 0x18, Register06Value);
            }
        }

        /// <summary>
        /// Same defaults as gain 1, so word 6 also starts as 0xFAAF967D.
        /// </summary>
        private int minExpValueGain2 = 0x7D;
        private int lowExpValueGain2 = 0x96;
        private int highExpValueGain2 = 0xAF;
        private int maxExpValueGain2 = 0xFA;

        /// <summary>
        /// Bytes 24,25,26,27 of register 0x06
        /// </summary>
        private UInt32 Register06Value
        {
            get
            {
                return (UInt32)(MaxExpValueGain2 << 24 | HighExpValueGain2 << 16 | LowExpValueGain2 << 8 | MinExpValueGain2);
            }
        }

        /// <summary>
        /// Gain 3 has no high-exposure value, so bits 16 to 23 of its word at 0x1C stay 0.
        /// </summary>
        public int MinExpValueGain3
        {

            get { return minExpValueGain3; }
            set
            {
                minExpValueGain3 = value;
                WriteReg(BaseAddress | 0x1C, Register07Value);
            }
        }

        public int LowExpValueGain3
        {

            get { return lowExpValueGain3; }
            set
            {
                lowExpValueGain3 = value;
                WriteReg(BaseAddress | 0x1C, Register07Value);
            }
        }

        public int MaxExpValueGain3
        {
            get { return maxExpValueGain3; }
            set
            {
                maxExpValueGain3 = value;
                WriteReg(BaseAddress | 0x1C, Register07Value);
            }
        }

        /// <summary>
        /// These pack word 7 as 0xFA &lt;&lt; 24 | 0x96 &lt;&lt; 8 | 0x7D = 0xFA00967D.
        /// </summary>
        private int minExpValueGain3 = 0x7D;
        private int lowExpValueGain3 = 0x96;
        private int maxExpValueGain3 = 0xFA;

        /// <summary>
        /// Bytes 28,29,30,31 of register 0x07
        /// </summary>
        private UInt32 Register07Value
        {
            get
            {
                return (UInt32)(MaxExpValueGain3 << 24 | LowExpValueGain3 << 8 | MinExpValueGain3);
            }
        }

        /// <summary>
        /// Returns the Base Address for a given Sensor
        /// </summary>
        private UInt32 BaseAddress
        {
            // The sensor index is shifted into bits 24 and up: SenId 1 with baseAddress 0x4000
            // gives 0x01004000. Callers OR word offsets onto this value.
            get { return baseAddress + (uint)(SenId * 0x01 << 24); }
        }

        /// <summary>
        /// Base Address of the Hardware Ip
        /// </summary>
        public uint baseAddress { get; set; }

        /// <summary>
        /// Only stores the index. The next write, or SendAll, targets the new sensor's address.
        /// </summary>
        public int SensorId
        {
            get { return SenId; }
            set
            {
                SenId = value;
            }
        }

        /// <summary>
        /// Camera Data Provider
        /// </summary>
        private ICameraDataProvider provider;

        /// <summary>
        /// Null until SetAutomaticExpControl runs. WriteReg uses it only as a success check, while
        /// SendAll calls it directly for the reset.
        /// </summary>
        public ICameraDataProvider Provider
        {
            get { return provider; }
        }

        /// <summary>
        /// Raised once per word write with the full 32-bit value; with no handler attached, nothing
        /// is written.
        /// </summary>
        public event EventHandler<RegisterEvent> WriteRegister;


        /// <summary>
        /// Starts at 0, so BaseAddress equals baseAddress until SensorId is set. It is also passed
        /// to the reset payload in SendAll.
        /// </summary>
        private int SenId;

        public void SetAutomaticExpControl(UInt32 _baseAddress, ICameraDataProvider _provider)
        {
            // Both are stored first because SendAll reads the base address and the provider.
            this.baseAddress = _baseAddress;
            this.provider = _provider;
            SendAll();

        }

        /// <summary>
        /// Names must match exactly and case-sensitively. Unknown names, including Gain0_LowExp and
        /// Gain3_HighExp, are ignored.
        /// </summary>
        public void SetGainValues(object name, object _value)
        {
            int intVal = 0;
            try
            {
                // Convert.ToInt32 returns 0 for null, so a null value sets the field to 0. A
                // string such as "120" is parsed.
                intVal = Convert.ToInt32(_value);
            }
            catch
            {
                // Input that cannot be converted, such as non-numeric text or a number outside int
                // range, leaves every setting unchanged.
                return;
            }

            switch (Convert.ToString(name))
            {
                case "Gain0_MinExp":
                    // Each assignment goes through the property setter, so one call here writes
                    // exactly one packed word.
                    MinExpValueGain0 = intVal;
                    break;
                case "Gain0_HighExp":
                    HighExpValueGain0 = intVal;
                    break;
                case "Gain0_MaxExp":
                    MaxExpValueGain0 = intVal;
                    break;
                case "Gain1_MinExp":
                    MinExpValueGain1 = intVal;
                    break;
                case "Gain1_LowExp":
                    LowExpValueGain1 = intVal;
                    break;
                case "Gain1_HighExp":
                    HighExpValueGain1 = intVal;
                    break;
                case "Gain1_MaxExp":
                    MaxExpValueGain1 = intVal;
                    break;
                case "Gain2_MinExp":
                    MinExpValueGain2 = intVal;
                    break;
                case "Gain2_LowExp":
                    LowExpValueGain2 = intVal;
                    break;
                case "Gain2_HighExp":
                    HighExpValueGain2 = intVal;
                    break;
                case "Gain2_MaxExp":
                    MaxExpValueGain2 = intVal;
                    break;
                case "Gain3_MinExp":
                    MinExpValueGain3 = intVal;
                    break;
                case "Gain3_LowExp":
                    LowExpValueGain3 = intVal;
                    break;
                case "Gain3_MaxExp":
                    MaxExpValueGain3 = intVal;
                    break;
                default:
                    break;
            }
        }

        public bool WriteReg(uint address, uint value)
        {
            // The event object and the trace line are created only when a handler is attached.
            if (WriteRegister != null)
            {
                var evt = new RegisterEvent(address, value);
                WriteRegister(this, evt);
                Trace.Write("AEC | WriteReg | Add: " + address + " | Val: " + value + "\n");
            }

            // The result reflects only whether a provider is set, not whether any handler ran or
            // succeeded.
            if (Provider == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Send all registers to the Sensor
        /// </summary>
        public void SendAll()
        {
            // This payload goes straight to the provider's own WriteRegister rather than through
            // the event; SenId selects the sensor.
            var reg = new RegisterPayload(0,true, SenId, 0x02); //reset on the current sensor
            try
            {
                // Any exception is swallowed, including the NullReferenceException from a null
                // provider, so the register writes below still run.
                provider.WriteRegister(reg);
            }
            catch
            {
            }
            // Word 0 decides the rest. With no provider, WriteReg still raises the event but
            // returns false, and the other six words are skipped.
            bool status = WriteReg(BaseAddress, Register00Value);
            if (!status)
                return;
            // Offset 0x0C is never written; the sequence jumps from word 2 to word 4.
            WriteReg(BaseAddress | 0x04, Register01Value);
            WriteReg(BaseAddress | 0x08, Register02Value);
            WriteReg(BaseAddress | 0x10, Register04Value);
            WriteReg(BaseAddress | 0x14, Register05Value);
            WriteReg(BaseAddress | 0x18, Register06Value);
            WriteReg(BaseAddress | 0x1C, Register07Value);
        }
    }
}
