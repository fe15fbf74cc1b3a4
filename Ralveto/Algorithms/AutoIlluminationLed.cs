/*
 * Stores a sensor's automatic illumination LED settings in fields and turns them into ten
 * byte-wide registers at offsets 0x00 to 0x09 from a per-sensor address. The settings are a line
 * and column window, two 16-bit thresholds, an enable value and an ROI display value. Each
 * register-backed setter stores its value and writes only the registers it affects, while SendAll
 * writes all ten. WriteReg does not reach hardware itself: it raises WriteRegister, and a
 * subscribed handler must do the write and set Status. Set SensorId before
 * SetAutomaticIlluminationLed, because the address is recomputed at every write.
 */
using System;
using Ralveto.Drivers.Grabbers;


namespace Ralveto.Algorithms
{
    public class AutoIlluminationLed
    {
        /// <summary>
        /// Sensor index, 0 by default, so BaseAddress equals baseAddress until SensorId is set.
        /// </summary>
        private int SenId;

        /// <summary>
        /// Stored by SetAutomaticIlluminationLed and read at every write, so changing it redirects
        /// later writes but resends nothing.
        /// </summary>
        public uint baseAddress { get; set; }

        /// <summary>
        /// Sensor base address
        /// </summary>
        private UInt32 BaseAddress
        {
            get
            {
                // The product binds before the shift, so the index lands in the top byte:
                // baseAddress 0x1000 with SenId 2 gives 0x02001000. Callers OR register offsets
                // 0x01 to 0x09 into this value.
                return baseAddress + (uint)(SenId * 0x01 << 24);
            }
        }

        public int SensorId
        {
            get
            {
                return SenId;
            }
            set
            {
                // Only stores the index and writes nothing; call SendAll afterwards if the new
                // sensor must receive the current settings.
                SenId = value;

            }
        }

        /// <summary>
        /// Camera Data Provider
        /// </summary>
        private ICameraDataProvider provider;

        /// <summary>
        /// Null until SetAutomaticIlluminationLed runs; this class only stores and exposes it.
        /// </summary>
        public ICameraDataProvider Provider
        {
            get { return provider; }
        }

        /// <summary>
        /// Raised by WriteReg for each register write; the handler performs the transfer and
        /// reports success through the event's Status.
        /// </summary>
        public event EventHandler<RegisterAutoIlluminationLedEvent> WriteRegister;


        /// <summary>
        /// Send to Camera
        /// </summary>
        public void SetAutomaticIlluminationLed(UInt32 _baseAddress, ICameraDataProvider _provider)
        {

            // Both are stored before SendAll because SendAll derives every address from
            // baseAddress.
            this.baseAddress = _baseAddress;
            this.provider = _provider;
            SendAll();

        }

        /// <summary>
        /// Returns false when no handler is attached, since Status starts false and only a handler
        /// sets it. With several handlers, the value left by the last one to set Status is
        /// returned.
        /// </summary>
        public bool WriteReg(uint address, byte value)
        {
            RegisterAutoIlluminationLedEvent evt = new RegisterAutoIlluminationLedEvent(address, value);

            if (WriteRegister != null)
            {
                WriteRegister(this, evt);

            }

            return evt.Status;
        }


        private int initialLine = 0x4B;
        public int InitialLine
        {
            get { return initialLine; }

            set
            {
                initialLine = value;
                // Register 0 sits at the base itself, so no offset is ORed in. The returned status
                // is ignored here, unlike in SendAll.
                WriteReg(BaseAddress, Register00Value);
            }
        }

        /// <summary>
        /// Byte equivalent to initial line
        /// </summary>
        private byte Register00Value
        {
            get
            {
                // The cast keeps only the low byte, so values above 255 wrap: 300 (0x12C) is sent
                // as 0x2C.
                return (byte)(initialLine);
            }
        }

        private int endLine = 0x96;
        public int EndLine
        {
            get { return endLine; }


            set
            {
                endLine = value;
                WriteReg(BaseAddress | 0x01, Register01Value);
            }
        }

        /// <summary>
        /// Byte equivalent to end line
        /// </summary>
        private byte Register01Value
        {
            get
            {
                // Reads through EndLine, which returns the same endLine field.
                return (byte)EndLine;
            }
        }


        private int initialColumn = 0x4B;
        public int InitialColumn
        {
            get { return initialColumn; }


            set
            {
                initialColumn = value;
                WriteReg(BaseAddress | 0x02, Register02Value);
            }
        }

        /// <summary>
        /// Byte equivalent to initial column
        /// </summary>
        private byte Register02Value
        {
            get
            {
                return (byte)initialColumn;
            }
        }


        private int endColumn = 0x96; // 150
        public int EndColumn
        {
            get { return endColumn; }


            set
            {
                endColumn = value;
                WriteReg(BaseAddress | 0x03, Register03Value);
            }
        }

        /// <summary>
        /// Byte equivalent to end column
        /// </summary>
        private byte Register03Value
        {
            get
            {
                return (byte)(endColumn);
            }
        }

        private int SupThr=0x28A; //650
        public int SuperiorThreshold
        {
            get { return SupThr; }


            set
            {
                SupThr = value;
                // Low byte goes to 0x04 and high byte to 0x05 as two separate writes, in that
                // order.
                WriteReg(BaseAddress | 0x04, Register04Value);
                WriteReg(BaseAddress | 0x05, Register05Value);
            }
        }

        /// <summary>
        /// First Byte of the superior threshold value
        /// </summary>
        private byte Register04Value
        {
            get
            {
                // With the default 650 (0x28A) this gives 0x8A, and Register05Value gives 0x02.
                return (byte)(SupThr & 0x00ff);
            }
        }

        /// <summary>
        /// Second Byte of the superior threshold value
        /// </summary>
        private byte Register05Value
        {
            get
            {
                // The mask drops everything above bit 15, so values over 0xFFFF lose their upper
                // part.
                return (byte)((SupThr & 0xff00) >> 8);
            }
        }


        private int InfThrs=0x015e; //350
        public int InferiorThreshold
        {
            get { return InfThrs; }


            set
            {
                InfThrs = value;
                WriteReg(BaseAddress | 0x06, Register06Value);
                WriteReg(BaseAddress | 0x07, Register07Value);
            }
        }

        /// <summary>
        /// First Byte of the inferior threshold value
        /// </summary>
        private byte Register06Value
        {
            get
            {
                // The default 350 (0x15E) splits into 0x5E here and 0x01 in register 0x07.
                return (byte)(InfThrs & 0x00ff);
            }
        }

        /// <summary>
        /// Second Byte of the inferior threshold value
        /// </summary>
        private byte Register07Value
        {
            get
            {
                return (byte)((InfThrs & 0xff00) >> 8);
            }
        }


        private int enable = 0x01; //Enable
        public int Enable
        {
            get { return enable; }


            set
            {
                enable = value;
                WriteReg(BaseAddress | 0x08, Register08Value);
            }
        }

        /// <summary>
        /// Byte equivalent to Enable
        /// </summary>
        private byte Register08Value
        {
            get
            {
                // Any int is truncated to a byte, so 256 would be sent as 0.
                return (byte)enable;
            }
        }


        private int showROI = 0x01; //Show ROI OSD Yes
        public int ShowROI
        {
            get { return showROI; }


            set
            {
                showROI = value;
                WriteReg(BaseAddress | 0x09, Register09Value);
            }
        }

        /// <summary>
        /// Byte equivalent to Show ROI
        /// </summary>
        private byte Register09Value
        {
            get
            {
                return (byte)showROI;
            }
        }


        /// <summary>
        /// Send all registers to the Sensor
        /// </summary>
        public void SendAll()
        {

            // Register 0 acts as a probe. If its write reports failure, including when no handler
            // is attached, the other nine registers are skipped.
            bool status = WriteReg(BaseAddress, Register00Value);

            if (!status)
                return;

            // The remaining registers go out in ascending offset order, and their statuses are not
            // checked.
            WriteReg(BaseAddress | 0x01, Register01Value);
            WriteReg(BaseAddress | 0x02, Register02Value);
            WriteReg(BaseAddress | 0x03, Register03Value);
            WriteReg(BaseAddress | 0x04, Register04Value);
            WriteReg(BaseAddress | 0x05, Register05Value);
            WriteReg(BaseAddress | 0x06, Register06Value);
            WriteReg(BaseAddress | 0x07, Register07Value);
            WriteReg(BaseAddress | 0x08, Register08Value);
            WriteReg(BaseAddress | 0x09, Register09Value);
        }
    }
}
