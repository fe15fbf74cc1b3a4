/*
 * Simulates a line-scan camera that generates noisy 12-bit frames on a background thread and
 * raises them to subscribers. StartCapture starts a thread running GenerateImage, which loops
 * while the volatile isCapturing flag is set; StopCapture clears the flag and joins the thread.
 * Each frame is built from the current property values and sent to every ImageTransaction handler
 * by BeginInvoke. A ticket counter drops new frames while any handler from the previous frame is
 * still running. WriteRegister and ReadRegister map register addresses onto the same properties,
 * so a register write changes the next frame generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ralveto.Drivers.Grabbers
{
    /// <summary>
    /// Simulates a linear data provider.
    /// </summary>
    public sealed class LinearCameraModel : ICameraDataProvider
    {
        #region Members

        /// <summary>
        /// Written by StartCapture and StopCapture on the caller's thread and polled by the
        /// generation thread for each pixel. The volatile read lets StopCapture interrupt a frame
        /// partway instead of waiting for a whole frame.
        /// </summary>
        volatile bool isCapturing;
        bool disposed;

        /// <summary>
        /// Built once by the static constructor and shared by all instances. Each pixel picks
        /// random entries from it rather than generating new deviates, so values repeat across
        /// pixels and frames.
        /// </summary>
        static double[] gaussVec;
        System.Threading.Thread capture;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a LinearCameraModel instance.
        /// </summary>
        /// <remarks>Remember to explicitly inform the object of the thread that is ready to receive an event.</remarks>
        public LinearCameraModel()
        {
            disposed = false;
            isCapturing = false;

            this.Width = 2048;
            this.Height = 30;
            this.BitsPerPixel = 12;

            this.QuantumEfficiency = 0.60;
            this.FullWellCapacity = 46000;
            this.DarkOffset = 200;
            this.DarkNoise = 22.0;
            this.OffsetNoise = 78.0;
            this.GainNoise = 0.01;

            this.ExposureTime = 118;
            this.Irradiance = 380;
            this.PixelArea = 49;
            this.Wavelenght = 550;
        }

        #endregion

        static LinearCameraModel()
        {
            GaussianDeviate g = new GaussianDeviate();
            gaussVec = new double[13000];
            for (int i = 0; i < gaussVec.Length; i++)
                gaussVec[i] = g.GenerateNumber();
        }

        #region Properties

        public bool IsCapturing { get { return isCapturing; } }
        public bool IsConnected { get { return true; } }

        public ushort Width { get; set; }
        public ushort Height { get; set; }
        public byte BitsPerPixel { get; set; }

        public double QuantumEfficiency { get; set; }
        public double FullWellCapacity { get; set; }
        public ushort DarkOffset { get; set; }

        public double ExposureTime { get; set; }
        public double Irradiance { get; set; }
        public double PixelArea { get; set; }
        public double Wavelenght { get; set; }

        public double DarkNoise { get; set; }
        public double OffsetNoise { get; set; }
        [System.Obsolete]
        public double GainNoise { get; set; }

        EventHandler<ImageReceivedEventArgs> imageTransaction;
        /// <summary>
        /// Lock-free add and remove: the field is read, a combined delegate is built, and
        /// CompareExchange installs it only if the field is unchanged. Otherwise the loop retries
        /// with the value another thread just stored.
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add
            {
                EventHandler<ImageReceivedEventArgs> previousValue = imageTransaction;
                EventHandler<ImageReceivedEventArgs> valueBeforeMutation;
                EventHandler<ImageReceivedEventArgs> newValue;

                do
                {
                    valueBeforeMutation = previousValue;
                    newValue = (EventHandler<ImageReceivedEventArgs>)System.Delegate.Combine(valueBeforeMutation, value);
                    previousValue = Interlocked.CompareExchange(ref imageTransaction, newValue, valueBeforeMutation);
                }
                while (previousValue != valueBeforeMutation);
            }
            remove
            {
                EventHandler<ImageReceivedEventArgs> previousValue = imageTransaction;
                EventHandler<ImageReceivedEventArgs> valueBeforeMutation;
                EventHandler<ImageReceivedEventArgs> newValue;
                do
                {
                    valueBeforeMutation = previousValue;
                    newValue = (EventHandler<ImageReceivedEventArgs>)System.Delegate.Remove(valueBeforeMutation, value);
                    previousValue = Interlocked.CompareExchange(ref imageTransaction, newValue, valueBeforeMutation);
                }
                while (previousValue != valueBeforeMutation);
            }
        }

        /// <summary>
        /// Subscriptions are discarded, so handlers attached here are never called by this model.
        /// </summary>
        public event EventHandler<InterruptEventArgs> Interrupt
        {
            add { }
            remove { }
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            if (disposed)
                return;

            // A running capture thread is stopped first; once disposed, StopCapture refuses.
            StopCapture();
            disposed = true;
        }

        /// <summary>
        /// tickets gates frame delivery: it is 1 while handlers for a frame are still running, and
        /// 0 once all have finished. asyncFiredEvt counts handlers that have not yet completed.
        /// </summary>
        private void GenerateImage()
        {
            int tickets = 0, asyncFiredEvt = 0;
            byte frameID = 0;
            DateTime sinceEpoch = DateTime.Now;
            Random r = new Random();

            while(isCapturing)
            {
                // Settings read once, so the event reports the size and depth the frame was built
                // with. max is the full-scale code; 12 bits gives 4095.
                byte bitsPerPixel = this.BitsPerPixel;
                // With the defaults and noise ignored: photons ≈ 60833, electrons ≈ 36500, plus
                // DarkOffset 200 gives 36700. That is scaled by 4095/46000 to an intensity of
                // about 3267.
                int width = this.Width, height = this.Height, max = (1 << bitsPerPixel) - 1;
                byte[] image = new byte[width * height * 2];

                double photons = 50.34 * PixelArea * (ExposureTime * 0.001) * (Wavelenght * 0.001) * Irradiance;
                double electrons = QuantumEfficiency * photons;

                for (int i = 0; i < height && isCapturing; i++)
                {
                    for (int j = 0; j < width && isCapturing; j++)
                    {
                        double value = electrons;
                        value += Math.Sqrt(electrons) * gaussVec[r.Next(gaussVec.Length)]; //shot
                        value += DarkOffset;
                        value += DarkNoise * gaussVec[r.Next(gaussVec.Length)];
                        value += OffsetNoise * gaussVec[r.Next(gaussVec.Length)];
                        // Scales electrons to counts so that FullWellCapacity maps to max, then
                        // applies a random gain factor around 1.
                        value *= ((double)max / FullWellCapacity) * (1.0 + GainNoise * gaussVec[r.Next(gaussVec.Length)]);
                        // Clamps to [0, max]; negative noise gives 0 and saturation gives max.
                        int intensity = value > 0.0 ? (value > max ? max : (int)value) : 0;
                        // Two bytes per pixel, row-major, most significant byte first. With width
                        // 2048, row 1, column 3: 1*4096 + 6 = 4102.
                        int idx = i * width * 2 + (j * 2);
                        image[idx] = (byte)(intensity >> 8);
                        image[idx + 1] = (byte)(intensity);
                    }
                }

                // Read once, so a last subscriber leaving on another thread cannot null it between
                // the check and the invocation list read.
                var handlers = imageTransaction;
                // A frame cut short by StopCapture is never raised, because isCapturing is checked
                // again here.
                if(isCapturing && handlers != null)
                    if(Interlocked.Increment(ref tickets) == 1)
                    {
                        // Byte counter, so frame numbers wrap from 255 back to 0.
                        byte frameNumber = frameID++;
                        // Elapsed milliseconds times 1000 gives microseconds since the thread
                        // started, truncated to uint.
                        ImageReceivedEventArgs eventArgs = new ImageReceivedEventArgs(frameNumber, width, height, bitsPerPixel, (uint)(((DateTime.Now - sinceEpoch).TotalMilliseconds) * 1000.0), image);

                        var invocationList = handlers.GetInvocationList();
                        // Added for the whole list before any handler starts, so an
                        // early-finishing handler cannot bring the count to zero and release the
                        // ticket while others are still being dispatched.
                        Interlocked.Add(ref asyncFiredEvt, invocationList.Length);
                        foreach(Delegate d in invocationList)
                        {
                            EventHandler<ImageReceivedEventArgs> h = d as EventHandler<ImageReceivedEventArgs>;
                            h.BeginInvoke(this, eventArgs, iar =>
                            {
                                // The last handler to finish returns tickets to 0, which lets the
                                // next frame be delivered.
                                if(Interlocked.Decrement(ref asyncFiredEvt) == 0)
                                    Interlocked.Decrement(ref tickets);

                                try
                                {
                                    // The delegate passed as the state argument is recovered here
                                    // so that EndInvoke is called on the same delegate. Exceptions
                                    // thrown by handlers are swallowed, so a failing handler does
                                    // not stop the generation thread.
                                    EventHandler<ImageReceivedEventArgs> del = iar.AsyncState as EventHandler<ImageReceivedEventArgs>;
                                    del.EndInvoke(iar);
                                }
                                catch { }
                            }, d);

                        }
                    }
                    else Interlocked.Decrement(ref tickets);
            }
        }

        /// <summary>
        /// Starts image capture.
        /// </summary>
        /// <remarks>If the instance is already grabbing images an exception is thrown.</remarks>
        /// <exception cref="System.ObjectDisposedException">Thrown when the object has already been disposed.</exception>
        public void StartCapture()
        {
            if (disposed)
                throw new ObjectDisposedException("LinearCameraModel");
            // A second call while capturing returns without starting another thread.
            if (isCapturing) return;

            isCapturing = true;
            capture = new Thread(new ThreadStart(GenerateImage));
            capture.Priority = ThreadPriority.Normal;
            // As a background thread, it does not keep the process alive.
            capture.IsBackground = true;
            capture.Name = "LinearCameraModel.ImageGeneration";
            capture.Start();
        }

        public void StopCapture()
        {
            if (disposed)
                throw new ObjectDisposedException("LinearCameraModel");
            if (!isCapturing) return;

            isCapturing = false;
            // Waits for GenerateImage to leave its loop. Handlers already dispatched by
            // BeginInvoke can still be running after this returns.
            capture.Join();
        }

        public void WriteRegister(IRegisterPayload payload)
        {
            if (disposed)
                throw new ObjectDisposedException("LinearCameraModel");

            try
            {
                // Register values are integers, so QuantumEfficiency (0x03) and GainNoise (0x0C)
                // are written in hundredths: a value of 60 sets 0.60.
                switch (payload.Address)
                {
                    case 0x00:
                        // checked casts throw OverflowException for values outside the target
                        // type, such as a width above 65535. The catch below turns that into
                        // RegisterOperationException.
                        this.Width = checked((ushort)payload.Value);
                        break;
                    case 0x01:
                        this.Height = checked((ushort)payload.Value);
                        break;
                    case 0x02:
                        this.BitsPerPixel = checked((byte)payload.Value);
                        break;
                    case 0x03:
                        this.QuantumEfficiency = payload.Value / 100.0;
                        break;
                    case 0x04:
                        this.FullWellCapacity = payload.Value;
                        break;
                    case 0x05:
                        this.DarkOffset = checked((ushort)payload.Value);
                        break;
                    case 0x06:
                        this.ExposureTime = payload.Value;
                        break;
                    case 0x07:
                        this.Irradiance = payload.Value;
                        break;
                    case 0x08:
                        this.PixelArea = payload.Value;
                        break;
                    case 0x09:
                        this.Wavelenght = payload.Value;
                        break;
                    case 0x0A:
                        this.DarkNoise = payload.Value;
                        break;
                    case 0x0B:
                        this.OffsetNoise = payload.Value;
                        break;
                    case 0x0C:
                        this.GainNoise = payload.Value / 100.0;
                        break;
                    default:
                        throw new RegisterOperationException("Invalid address.");
                }
            }
            catch (OverflowException)
            {
                throw new RegisterOperationException("Invalid value.");
            }
        }

        public int ReadRegister(IRegisterPayload payload)
        {
            if (disposed)
                throw new ObjectDisposedException("LinearCameraModel");
            // Returns the same units WriteRegister accepts. The double properties are truncated by
            // the int cast, except the two percentage registers, which are rounded.
            switch (payload.Address)
            {
                case 0x00:
                    return this.Width;
                case 0x01:
                    return this.Height;
                case 0x02:
                    return this.BitsPerPixel;
                case 0x03:
                    // Rounding matters because 0.60 * 100 is not exactly 60 in binary floating
                    // point, and truncation could read back 59.
                    return (int) Math.Round(this.QuantumEfficiency * 100);
                case 0x04:
                    return (int) this.FullWellCapacity;
                case 0x05:
                    return this.DarkOffset;
                case 0x06:
                    return (int) this.ExposureTime;
                case 0x07:
                    return (int) this.Irradiance;
                case 0x08:
                    return (int) this.PixelArea;
                case 0x09:
                    return (int) this.Wavelenght;
                case 0x0A:
                    return (int) this.DarkNoise;
                case 0x0B:
                    return (int) this.OffsetNoise;
                case 0x0C:
                    return (int) Math.Round(this.GainNoise * 100);
                default:
                    throw new RegisterOperationException("Invalid address.");
            }
        }

        #endregion

        #region Internal types

        /// <summary>
        /// Draws Poisson-distributed integers by multiplying uniform numbers until the product
        /// falls to e^-expectation or below. One less than the number of factors used is returned.
        /// For expectation 1.0 the limit is about 0.368.
        /// </summary>
        internal class PoissonDeviate
        {
            static System.Random randGen;
            double expectation;

            public PoissonDeviate() : this(1.0) { }
            public PoissonDeviate(double expectation) { this.expectation = expectation; }

            static PoissonDeviate()
            {
                long seed = System.DateTime.Now.Ticks;
                // Folds the 64-bit tick count into an int seed by XORing its low and high halves.
                randGen = new Random((int)seed ^ (int)(seed >> 32));
            }

            public double Expectation { get { return expectation; } set { expectation = value; } }

            public int GenerateNumber()
            {
                double limit = Math.Exp((-1.0) * expectation);
                int count = 0;
                double z = 1.0;
                do
                {
                    count++;
                    z *= randGen.NextDouble();
                }
                while (z > limit);
                return count - 1;
            }
        }

        internal class GaussianDeviate
        {
            static Random rand = new Random();

            /// <summary>
            /// Rejection loop: i is kept nonzero so that both the division and Log(i) are defined.
            /// r1 is returned once r1 squared does not exceed -4 ln i.
            /// </summary>
            public double GenerateNumber()
            {
                double i, k;
                double r1, r2, r, f;
                do
                {
                    i = 0;
                    k = rand.NextDouble();
                    while (i == 0) i = rand.NextDouble();
                    r1 = Math.Sqrt(2.9430355293715387) * (k - 0.5) / i; //1.7155277699214135
                    r2 = r1 * r1;
                    r = (-4 * Math.Log(i));
                }
                while (r2 > r);
                return r1;
            }

            /// <summary>
            /// Polar method: picks a point strictly inside the unit circle and transforms it into
            /// two independent standard normal values. Points with s of 1 or more are rejected.
            /// </summary>
            public Tuple<double, double> GenerateTuple()
            {
                double v1, v2, s;

                do
                {
                    v1 = 2.0 * rand.NextDouble() - 1.0;
                    v2 = 2.0 * rand.NextDouble() - 1.0;
                    s = v1 * v1 + v2 * v2;
                }
                while (s >= 1.0);

                return Tuple.Create<double, double>
                (
                    v1 * Math.Sqrt((-2 * Math.Log(s)) / s),
                    v2 * Math.Sqrt((-2 * Math.Log(s)) / s)
                );
            }
        }
        #endregion
    }
}
