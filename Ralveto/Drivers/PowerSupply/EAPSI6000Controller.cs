/*
 * Drives a power supply over a serial port using fixed 26-byte frames made of a start byte, the
 * device address, a command byte, a 22-byte payload and an additive checksum. Each property or
 * command builds a frame, fills in its checksum with ComputeCheckSum and passes it to SendFrame.
 * SendFrame writes the frame and blocks on waitHandle until OnDataReceived, running on the port's
 * event thread, stores a matching reply in receivedFrame and signals. The getters then decode
 * fields from receivedFrame's payload: the DeviceState query backs the electrical and status
 * properties, and ProductModelInfo backs the identity strings. Open must set the port name and
 * open the port before any frame can be written, and the properties and methods other than Dispose
 * throw ObjectDisposedException once the object is disposed.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Ralveto.Drivers.PowerSupply
{
    public class EAPSI6000Controller : IDisposable
    {
        /// <summary>
        /// Number of writes SendFrame makes without a valid reply before it throws
        /// TimeoutException; WrongCheckSum replies also count against this budget.
        /// </summary>
        private const int maxRetries = 6;
        /// <summary>
        /// Milliseconds each write waits for OnDataReceived to signal before it counts as a failed
        /// attempt.
        /// </summary>
        private const int timeout = 700;
        /// <summary>
        /// Auto-reset event that OnDataReceived sets when an acceptable reply arrives and SendFrame
        /// waits on; a successful WaitOne clears it again.
        /// </summary>
        private AutoResetEvent waitHandle = new AutoResetEvent(false);
        private bool disposed;
        /// <summary>
        /// Device address written into every outgoing frame; OnDataReceived also requires it in
        /// every reply it accepts.
        /// </summary>
        private byte address;
        /// <summary>
        /// Last accepted reply. It is written on the serial event thread and read by the calling
        /// thread once SendFrame returns, so every getter decodes the reply to its own request.
        /// </summary>
        private Frame receivedFrame;
        /// <summary>
        /// Command byte values. The device sends ResponseInfo to report the outcome of a command,
        /// and OnDataReceived also accepts DeviceState and ProductModelInfo as reply commands.
        /// </summary>
        private enum Commands : byte
        {
            ResponseInfo = 0x12, // Response frame to host
            SetRemoteControl = 0x20, // Enable/disable remote control
            SetOutputState = 0x21, // Control switch power output
            SetMaxVoltage = 0x22, // Set the max value of output voltage
            SetOutputVoltage = 0x23, // Set output voltage
            SetOutputCurrent = 0x24, // Set output current
            SetAddress = 0x25, // Set GPIB-RS232 communication address
            DeviceState = 0x26, // Query the output status of power supply
            ProductModelInfo = 0x31, // Query the product model and firmware version information
            EnableLocalKey = 0x37  //Lock/unlock local operation panel keys
        }

        /// <summary>
        /// Status found in payload byte 0 of a ResponseInfo reply; any value other than Ok makes
        /// SendFrame retry or throw.
        /// </summary>
        enum ErrorCodes : byte
        {
            Ok = 0x80,
            WrongCheckSum = 0x90, // Wrong checksum
            WrongParameters = 0xa0, // The supplied parameter/value invalid.
            CommandNotExecuted = 0xb0, // The command could not be executed
            InnefectiveCommand = 0xc0 // Unknown Command
        }

        /// <summary>
        /// Only stores the address and attaches the receive handler; the port stays closed until
        /// Open is called.
        /// </summary>
        public EAPSI6000Controller(byte address)
        {
            this.address = address;
            comPort.DataReceived += OnDataReceived;
        }

        /// <summary>
        /// ReceivedBytesThreshold equals the frame length, so DataReceived fires only once at least
        /// 26 bytes are buffered and the handler can read a whole frame. The port name is left
        /// unset here because Open supplies it.
        /// </summary>
        private SerialPort comPort = new SerialPort
        {
            ReceivedBytesThreshold = Frame.Lenght,
            BaudRate = 9600,
            DataBits = 8,
            StopBits = StopBits.One,
            Parity = Parity.None
        };

        /// <summary>
        /// Passes straight through to the port; no frame is sent, so the device's own rate is not
        /// changed.
        /// </summary>
        public int BaudRate
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                return comPort.BaudRate;
            }
            set
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                comPort.BaudRate = value;
            }
        }

        public byte Address
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                return address;
            }
            set
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                // Payload carries the new address in byte 0, and the other 21 bytes are zero.
                var payload = Enumerable
                    .Range(0, Frame.PayloadLenght)
                    .Select(x =>
                    {
                        switch (x)
                        {
                            case 0:
                                return value;
                            default:
                                return (byte)0;
                        }
                    }).ToArray();


                // The frame still goes to the current address. Because address changes only after
                // SendFrame returns, the reply is also matched against the old address.
                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.SetAddress,
                    Payload = payload
                };
                // The checksum has to be set after all other fields, since it is their sum.
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);
                // If SendFrame throws, the exception reaches the caller and the stored address
                // is kept.
                address = value;
            }
        }

        public int Voltage
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                // The status query carries an all-zero payload. Every status getter sends its own
                // query, so reading several properties costs one round trip each.
                var payload = Enumerable
                    .Range(0, Frame.PayloadLenght)
                    .Select(x => (byte)0).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.DeviceState,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);

                // Decodes payload bytes 2 to 5 as a little-endian 32-bit value; for example bytes
                // 0x10, 0x27, 0x00, 0x00 give 0x2710 = 10000.
                return receivedFrame.Payload[2] +
                    (receivedFrame.Payload[3] << 8) +
                    (receivedFrame.Payload[4] << 16) +
                    (receivedFrame.Payload[5] << 24);


            }

            set
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                // Encodes the value little-endian into payload bytes 0 to 3, so 10000 becomes
                // 0x10, 0x27, 0x00, 0x00, with the rest zero.
                var payload = Enumerable
                    .Range(0, Frame.PayloadLenght)
                    .Select(x =>
                    {
                        switch (x)
                        {
                            case 0:
                            case 1:
                            case 2:
                            case 3:
                                return (byte)(value >> (8 * x));
                            default:
                                return (byte)0;
                        }
                    }).ToArray();


                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.SetOutputVoltage,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);
            }
        }

        /// <summary>
        /// Works like Voltage, but is read from a different part of the status reply and written
        /// with SetMaxVoltage.
        /// </summary>
        public int MaxVoltage
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                   .Range(0, Frame.PayloadLenght)
                   .Select(x => (byte)0).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.DeviceState,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);

                // Payload bytes 9 to 12 hold the limit as a little-endian 32-bit value.
                return receivedFrame.Payload[9] +
                    (receivedFrame.Payload[10] << 8) +
                    (receivedFrame.Payload[11] << 16) +
                    (receivedFrame.Payload[12] << 24);

            }

            set
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                    .Range(0, Frame.PayloadLenght)
                    .Select(x =>
                    {
                        switch (x)
                        {
                            case 0:
                            case 1:
                            case 2:
                            case 3:
                                return (byte)(value >> (8 * x));
                            default:
                                return (byte)0;
                        }
                    }).ToArray();


                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.SetMaxVoltage,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);
            }
        }

        /// <summary>
        /// A 16-bit value that is read from status payload bytes 0 and 1 and written into payload
        /// bytes 0 and 1.
        /// </summary>
        public short Current
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                               .Range(0, Frame.PayloadLenght)
                               .Select(x => (byte)0).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.DeviceState,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);
                // The sum is cast to short, so raw values above 32767 come back negative; for
                // example bytes 0xFF, 0xFF give 65535, which becomes -1.
                return (short)(receivedFrame.Payload[0] +
                               (receivedFrame.Payload[1] << 8));
            }

            set
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                // Only the two bytes of the short are sent, low byte first.
                var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x =>
                                {
                                    switch (x)
                                    {
                                        case 0:
                                        case 1:
                                            return (byte)(value >> (8 * x));
                                        default:
                                            return (byte)0;
                                    }
                                }).ToArray();


                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.SetOutputCurrent,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);
            }
        }

        public OutputStates OutputState
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x => (byte)0).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.DeviceState,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);
                // Bit 0 of status byte 6 gives the output state: 1 maps to On and 0 maps to Off.
                return (OutputStates)(byte)(receivedFrame.Payload[6] & 1);
            }

            set
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x =>
                                {
                                    switch (x)
                                    {
                                        case 0:
                                            // Byte 0 is 1 to switch the output on and 0 to switch
                                            // it off.
                                            return value == OutputStates.On ? (byte)1 : (byte)0;
                                        default:
                                            return (byte)0;
                                    }
                                }).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.SetOutputState,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                // As in the other setters, failures reach the caller.
                SendFrame(frm);
            }
        }

        /// <summary>
        /// The values match bit 0 of status byte 6 so that the getter can cast the masked byte
        /// directly.
        /// </summary>
        public enum OutputStates : byte
        {
            Off = 0,
            On = 1
        }

        public HeatLevel Heat
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x => (byte)0).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.DeviceState,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);
                // Mask 0x2 keeps only bit 1, so the result is 0 or 2, exactly the two HeatLevel
                // values.
                return (HeatLevel)(byte)(receivedFrame.Payload[6] & (0x2));
            }
        }

        public enum HeatLevel : byte
        {
            Normal = 0,
            Abnormal = 2
        }

        public OutputMode Mode
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x => (byte)0).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.DeviceState,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);
                // Mask 0xC keeps bits 2 and 3. A result of 0x4, 0x8 or 0xC maps to CV, CC or
                // Unreg, and a result of 0 has no named member.
                return (OutputMode)(byte)(receivedFrame.Payload[6] & (0x8 + 0x4));
            }
        }

        public enum OutputMode : byte
        {
            CV = 0x4,
            CC = 0x8,
            Unreg = 0xC
        }

        public FanSpeed VentilationSpeed
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x => (byte)0).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.DeviceState,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                SendFrame(frm);
                // Mask 0x70 keeps bits 4 to 6; for example a status byte of 0x25 gives 0x20, which
                // is Level2. The results 0x60 and 0x70 have no named member.
                return (FanSpeed)(byte)(receivedFrame.Payload[6] & (0x10 + 0x20 + (0x40)));
            }
        }

        public enum FanSpeed : byte
        {
            Level0 = 0x00,
            Level1 = 0x10,
            Level2 = 0x20,
            Level3 = 0x30,
            Level4 = 0x40,
            Level5 = 0x50
        }

        public string Model
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x => (byte)0).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.ProductModelInfo,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                // The identity getters turn any failure, such as a timeout, a device error or a
                // short reply, into an empty string instead of throwing; the disposed check above
                // still throws.
                try
                {
                    SendFrame(frm);
                    // The first four payload bytes of the product reply are read as ASCII text.
                    return Encoding.ASCII.GetString(receivedFrame.Payload.Take(4).ToArray());
                }
                catch
                {
                    return "";
                }
            }
        }

        public string SerialNumber
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x => (byte)0).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.ProductModelInfo,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                try
                {
                    SendFrame(frm);
                    // Skips seven bytes, and the TakeWhile index limit of 10 then keeps payload
                    // bytes 7 to 16 as ASCII.
                    return Encoding.ASCII.GetString(receivedFrame.Payload.Skip(7).TakeWhile((myByte, index) => index < 2 + 8).ToArray());
                }
                catch
                {
                    return "";
                }
            }
        }

        public string SoftwareVersion
        {
            get
            {
                if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

                var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x => (byte)0).ToArray();

                var frm = new Frame
                {
                    Start = Frame.StartByte,
                    Address = address,
                    Command = (byte)Commands.ProductModelInfo,
                    Payload = payload
                };
                frm.Checksum = ComputeCheckSum(frm);

                try
                {
                    SendFrame(frm);
                    // Byte 6 is the major part and byte 5 the minor part; for example 1 and 2 give
                    // "1.2".
                    return receivedFrame.Payload[6].ToString() + '.' + receivedFrame.Payload[5].ToString();
                }
                catch
                {
                    return "";
                }
            }
        }

        

        /// <summary>
        /// Adds start, address, command and all 22 payload bytes and keeps the low 8 bits through
        /// the byte cast; the checksum field itself is left out. For example 0xAA + 0x01 + 0x26
        /// with a zero payload is 209, which is 0xD1. The same function both stamps outgoing frames
        /// and checks incoming ones.
        /// </summary>
        private Func<Frame, byte> ComputeCheckSum =
            (frm) => (byte)(frm.Start +
            frm.Address +
            frm.Command +
            frm.Payload.Sum(datum => datum));

        /// <summary>
        /// Runs on the port's event thread. Any exception is swallowed and any frame that fails a
        /// check is dropped, so in both cases SendFrame simply sees no signal and times out into a
        /// retry.
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {

                byte[] buffer = new byte[Frame.Lenght];
                // Exactly one frame length is requested, which lines up with the 26-byte receive
                // threshold.
                comPort.Read(buffer, 0, Frame.Lenght);

                var frm = new Frame(buffer);

                // A reply is accepted only if all of these hold: it has the start byte, it carries
                // this controller's address, its command is one of the three reply kinds and its
                // checksum matches.
                var isCorrectFrame = frm.Start == Frame.StartByte;
                isCorrectFrame &= frm.Address == address;
                isCorrectFrame &= frm.Command == (byte)Commands.ResponseInfo ||
                                  frm.Command == (byte)Commands.DeviceState ||
                                  frm.Command == (byte)Commands.ProductModelInfo;
                isCorrectFrame &= frm.Checksum == ComputeCheckSum(frm);

                if (isCorrectFrame)
                {
                    // The frame is stored before the event is set, so the waiting thread reads the
                    // new reply.
                    receivedFrame = frm;
                    waitHandle.Set();
                }

            }
            catch { }
        }

        /// <summary>
        /// Sends one frame and waits for its reply, retrying on silence and on device checksum
        /// errors. It returns once a reply has no error, or throws TimeoutException or
        /// InvalidOperationException.
        /// </summary>
        private void SendFrame(Frame frame)
        {
            int retries = 0;
            try
            {
                while (true)
                {
                    // A late reply to an earlier frame must not answer this one.
                    waitHandle.Reset();
                    // Each attempt writes the whole 26-byte frame again.
                    comPort.Write(frame.Serialize(), 0, Frame.Lenght);

                    // With six attempts of 700 ms each, a silent device is given about 4.2
                    // seconds, plus the port reopen, before TimeoutException.
                    if (!waitHandle.WaitOne(timeout))
                    {
                        if (++retries < maxRetries)
                        {
                            // After the third silent attempt the port is closed and reopened
                            // before the fourth write; the counter then runs up to 6 and throws.
                            if (retries == 3)
                            {
                                comPort.Close();
                                comPort.Open();
                            }
                            continue;
                        }

                        throw new TimeoutException(String.Format("No response from power supply with address {0}", address));
                    }


                    // Only a ResponseInfo reply with a non-Ok code counts as an error. Ok replies
                    // and DeviceState or ProductModelInfo replies leave the loop through the
                    // break.
                    if (receivedFrame.Command == (byte)Commands.ResponseInfo && // if there is a comm. error
                        receivedFrame.Payload[0] != (byte)ErrorCodes.Ok)
                    {
                        string msg = "";
                        switch ((ErrorCodes)(receivedFrame.Payload[0]))
                        {
                            // Here the device reports that the frame arrived corrupted, so the
                            // frame is resent; this shares the retry budget with timeouts, and the
                            // method throws once the budget is used up.
                            case ErrorCodes.WrongCheckSum:
                                if (retries >= maxRetries)
                                {
                                    msg = String.Format("Excessive noise over communication channel." +
                                        "Transmitted data was corrupted after {0} communication attempts.", maxRetries);
                                    break;
                                }
                                else
                                {
                                    retries++;
                                    continue;
                                }
                            case ErrorCodes.WrongParameters:
                                msg = "The supplied parameter/value invalid.";
                                break;
                            case ErrorCodes.CommandNotExecuted:
                                msg = "The command could not be executed";
                                break;
                            case ErrorCodes.InnefectiveCommand:
                                msg = "UnknownCommand";
                                break;
                        }
                        // A non-Ok code that is not listed above throws with an empty message.
                        throw new InvalidOperationException(msg);
                    }

                    break;
                }
            }
            catch (InvalidOperationException) { throw; }
        }

        /// <summary>
        /// Sequential layout with Pack 1 makes the marshalled size exactly 1+1+1+22+1 = 26 bytes,
        /// in wire order with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Frame
        {
            /// <summary>
            /// Copies the first 26 bytes of buffer into unmanaged memory and marshals them back
            /// into the struct, so the payload becomes a fresh 22-byte array; buffer must hold at
            /// least 26 bytes.
            /// </summary>
            public Frame(byte[] buffer)
            {
                var len = Marshal.SizeOf(typeof(Frame));

                IntPtr pbuffer = Marshal.AllocHGlobal(len);
                Marshal.Copy(buffer, 0, pbuffer, len);
                this = (Frame)Marshal.PtrToStructure(pbuffer, typeof(Frame));

                Marshal.FreeHGlobal(pbuffer);
            }

            byte start;
            byte address;
            byte command;

            /// <summary>
            /// SizeConst 22 makes the marshaller copy the array inline; every payload this class
            /// builds is exactly PayloadLenght elements long to match.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            byte[] payload;

            byte checksum;


            /// <summary>
            /// Must equal the marshalled size of Frame. It is the write count, the read count and
            /// the port's receive threshold.
            /// </summary>
            public static int Lenght
            {
                get
                {
                    return 26;
                }
            }

            public static int PayloadLenght
            {
                get
                {
                    return 22;
                }
            }

            /// <summary>
            /// First byte of every frame in both directions; replies that do not start with it are
            /// dropped.
            /// </summary>
            public static byte StartByte
            {
                get
                {
                    return 0xAA;
                }
            }

            public byte Start
            {
                get { return start; }
                set { start = value; }
            }

            public byte Address
            {
                get { return address; }
                set { address = value; }
            }

            public byte Command
            {
                get { return command; }
                set { command = value; }
            }

            public byte[] Payload
            {
                get { return payload; }
                set { payload = value; }
            }

            public byte Checksum
            {
                get { return checksum; }
                set { checksum = value; }
            }


            /// <summary>
            /// Marshals the struct into a temporary unmanaged block and copies it out as the 26
            /// bytes to write, in field order.
            /// </summary>
            public byte[] Serialize()
            {
                int len = Marshal.SizeOf(this);
                byte[] buffer = new byte[len];
                IntPtr pbuffer = Marshal.AllocHGlobal(len);
                Marshal.StructureToPtr(this, pbuffer, true);
                Marshal.Copy(pbuffer, buffer, 0, len);
                Marshal.FreeHGlobal(pbuffer);

                return buffer;
            }
        }

        #region Disposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the disposing path releases anything. Close runs while disposed is still false,
        /// because Close throws once disposed is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Close();
                    waitHandle.Dispose();
                    disposed = true;
                }
            }
        }

        #endregion

        #region Open/Close Controller

        /// <summary>
        /// Opens the power supply connection
        /// </summary>
        /// <param name="portName">Name of the serial port</param>
        public void Open(string portName)
        {
            if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

            // A null or empty name is rejected before the port is touched.
            if (String.IsNullOrEmpty(portName)) throw new NullReferenceException("PortName cannot be null");

            // If the port is already open, the call returns without applying the new name.
            if (comPort.IsOpen) return;

            comPort.PortName = portName;
            comPort.Open();
        }

        /// <summary>
        /// Closes the power supply connection
        /// </summary>
        public void Close()
        {
            if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

            if (!comPort.IsOpen) return;

            comPort.Close();
        }

        #endregion

        #region Operation Mode Commands

        /// <summary>
        /// Sends SetRemoteControl with 1 in payload byte 0.
        /// </summary>
        public void SetOnRemote()
        {
            if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

            var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x =>
                                {
                                    switch (x)
                                    {
                                        case 0:
                                            return (byte)1;
                                        default:
                                            return (byte)0;
                                    }
                                }).ToArray();


            var frm = new Frame
            {
                Start = Frame.StartByte,
                Address = address,
                Command = (byte)Commands.SetRemoteControl,
                Payload = payload
            };
            frm.Checksum = ComputeCheckSum(frm);

            SendFrame(frm);
        }

        /// <summary>
        /// Sends the same SetRemoteControl command, but with byte 0 left at 0.
        /// </summary>
        public void SetOnLocal()
        {
            if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

            var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x => (byte)0).ToArray();

            var frm = new Frame
            {
                Start = Frame.StartByte,
                Address = address,
                Command = (byte)Commands.SetRemoteControl,
                Payload = payload
            };
            frm.Checksum = ComputeCheckSum(frm);

            SendFrame(frm);
        }

        /// <summary>
        /// Sends EnableLocalKey with byte 0 set to 1 when enabled is true and 0 otherwise.
        /// </summary>
        public void SetLocalKeysLock(bool enabled)
        {
            if (disposed) throw new ObjectDisposedException("EAPSI6000Controller");

            var payload = Enumerable
                                .Range(0, Frame.PayloadLenght)
                                .Select(x =>
                                {
                                    switch (x)
                                    {
                                        case 0:
                                            return enabled ? (byte)1 : (byte)0;
                                        default:
                                            return (byte)0;
                                    }
                                }).ToArray();


            var frm = new Frame
            {
                Start = Frame.StartByte,
                Address = address,
                Command = (byte)Commands.EnableLocalKey,
                Payload = payload
            };
            frm.Checksum = ComputeCheckSum(frm);

            SendFrame(frm);
        }

        #endregion
    }
}
