using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

using Ralveto.Drivers.Grabbers;
using Ralveto.Imaging;

namespace Ralveto.Components
{
    /// <summary>
    /// MicroXtract sensor/camera controller
    /// </summary>
    /// <remarks>
    /// Abstracts camera connectivity and data processing. Exposes an API for common camera event handling and data manipulation
    /// </remarks>
    /// <seealso cref="IProcessor" />
    /// <seealso cref="ValkyrieCamera2"/>
    public sealed class CameraController: ICameraDataProvider, IComponent, IDisposable
    {
        #region Fields

        #region Events
        /// <summary>
        /// Handles image transaction events. Chained with the events coming from the its installed proxy <seealso cref="myProvider"/>
        /// </summary>
        /// <remarks>Intercepts bayer captions and debayer image.</remarks>
        private EventHandler<ImageReceivedEventArgs> imgTransaction;
        #endregion

        #region Data Members
        /// <summary>
        /// Interface to proxy
        /// </summary>
        private ICameraDataProvider myProvider;
        #endregion

        #region Locker
        /// <summary>
        /// Thread sync
        /// </summary>
        object locker;
        #endregion

        #region Misc
        /// <summary>
        /// Set once and never cleared, so repeated Dispose calls do nothing and Disposed is raised
        /// at most once.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Dispatch gate for ImageProcessed: 0 when idle and 1 while a round of handlers is still
        /// running. An arrival that raises it to 2 is undone at once and its frame is not
        /// delivered.
        /// </summary>
        private int imgProcTickets = 0;
        /// <summary>
        /// Same gate as imgProcTickets, for the raw ImageTransaction round.
        /// </summary>
        private int imgTransacTickets = 0;
        #endregion

        #region Buffer props.
        /// <summary>
        /// Sized height * width * bytes per pixel, where depths above 8 bits take 2 bytes. Example:
        /// 256 x 256 at 16 bits is 131072 bytes; 832 x 256 at 16 bits is 425984.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Bytes filled so far, kept within 0..buffer.Length; reaching buffer.Length completes a
        /// frame.
        /// </summary>
        private int byteCtr = 0;
        
        private int height;
        private int width;        
        private int bitsPerPixel;

        /// <summary>
        /// Shifted on every transaction, not every frame, so FrameRate is the inverse of the last
        /// transaction interval read as microseconds. Example: a 33333 interval gives about 30.
        /// With equal stamps the float division yields positive infinity rather than an exception.
        /// </summary>
        private uint curTimestampt;
        private uint prevTimestampt;

        /// <summary>
        /// Copied from the last transaction, not counted here, so it wraps at 255 as a byte.
        /// </summary>
        private byte frameCnt;
       #endregion
       #endregion

        #region Events

        /// <summary>
        /// This event is raised by <see cref="CameraController"/> when it has been destroyed
        /// </summary>
        public event EventHandler Disposed;
        
        public event EventHandler<ImageProcessedEventArgs> ImageProcessed;
             
        // explicit declarations for interface
        event EventHandler<InterruptEventArgs> ICameraDataProvider.Interrupt
        {
            // Subscriptions go straight to the current provider, which must be set first. They
            // stay with that provider when Controller is replaced.
            add { myProvider.Interrupt += value; }
            remove { myProvider.Interrupt -= value; }
        }

        event EventHandler<ImageReceivedEventArgs> ICameraDataProvider.ImageTransaction
        {
            // Subscribers here only see completed frames from Append, never the provider's partial
            // transactions.
            add { imgTransaction += value; }
            remove { imgTransaction -= value; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the height of the expected image in pixels. The maximum value is 1024
        /// </summary>
        /// <value>The height. The default is 256</value>
        /// <remarks>Changing this property resizes the buffer, keeping as much pending data as fits.</remarks>
        [DefaultValue(256)]
        [Browsable(true)]
        public int Height
        {
            get { return this.height; }
            set
            {
                // Equal values return early, so setting the same size never resizes or touches
                // pending data.
                if (this.height == value)
                    return;

                this.height = value;

                // with autogrow, the buffer resizes whenever width, height or bits per pixel suffer modifications
                ResizeBuffer(true);
            }
            
        }

        /// <summary>
        /// Gets or sets the width of the expected image in pixels. The typical value is 832. Maximum allowed value is 1024
        /// </summary>
        /// <value>The width. The default is 256</value>
        /// <remarks>This property should be set to match the expected width. Changing width resizes the buffer, keeping as much pending data as fits</remarks>
        [Browsable(true)]
        [DefaultValue(256)]
        public int Width
        {
            get { return this.width; }
            set
            {
                if (this.width == value)
                    return;

                this.width = value;

                // with autogrow, the buffer resizes whenever width, height or bits per pixel suffer modifications
                ResizeBuffer(true);
            }
        }

        /// <summary>
        /// Gets the bit resolution.
        /// </summary>
        /// <value>The bits per pixel expected</value>
        /// <remarks>Since this is a read only property, its value will be populated by the connected driver.
        /// Resizes the buffer to accommodate captured data</remarks>
        [Browsable(false)]
        public int BitsPerPixel
        {
            get { return bitsPerPixel; }
            private set
            {
                // Called on every transaction with the driver's depth. A change discards pending
                // bytes, because data laid out at the old depth cannot be kept.
                if (bitsPerPixel == value)
                    return;

                // with autogrow, the buffer resizes whenever width, height or bits per pixel suffer modifications
                bitsPerPixel = value;
                ResizeBuffer(false);
            }
        }

        /// <summary>
        /// Gets or sets the interface to the data provider object.
        /// </summary>
        /// <value>Instance for the data provider complement. Usually a driver for a compliant framework DLL. 
        /// <example>
        /// To use .NET LibUSB framework with Valkyrie camera:
        /// myController.Controller = new ValkyrieCam(new LibUsbDotNet.UsbDevice());
        /// </example>
        /// </value>
        /// <remarks>
        /// Will reset its state if there is any ongoing communication (upon presumable transaction completion)
        /// Binds events from the data provider to the controller
        /// </remarks>
        [DefaultValue(null)]
        [Browsable(false)]
        public ICameraDataProvider Controller
        {
            get
            {
                return this.myProvider;
            }
            set
            {
                try
                {
                    // Reassigning the same provider must return here, or the using block below
                    // would dispose it while keeping it.
                    if (object.ReferenceEquals(this.myProvider, value))
                        return;

                    // The using statement captures the old provider, so the old one is disposed on
                    // exit and the new one is not. A null old provider skips disposal.
                    using (myProvider)
                    {
                        // only clear existing data provider proxy from memory if we know there is an invocation instance
                        if (this.myProvider != null)
                        {
                            // Capture is stopped before unhooking and disposing, so the old
                            // provider stops producing transactions first.
                            if (this.myProvider.IsCapturing)
                                this.myProvider.StopCapture();

                            // Unhooked so late callbacks from the old provider cannot append into
                            // this buffer.
                            this.myProvider.ImageTransaction -= myProvider_ImageTransaction;
                        }

                        this.myProvider = value;

                        if (this.myProvider != null)
                            this.myProvider.ImageTransaction += myProvider_ImageTransaction;
                    
                        // implicit dispose
                    }
                }
                catch (Exception ex) { throw; }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="CameraController"/> is acquiring.
        /// </summary>
        /// <value><c>true</c> if acquiring; otherwise, <c>false</c>.</value>
        /// <remarks>Works as a grabber wrapper. If no grabber is to be associated, this property will
        /// return always false</remarks>
        [Browsable(false)]
        public bool IsCapturing
        {
            get
            {
                if (myProvider == null)
                    return false;
                else
                    return myProvider.IsCapturing;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="CameraController"/> is connected with the grabber hardware.
        /// </summary>
        /// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
        /// <remarks>Works as a grabber wrapper. If no grabber is to be associated, this property will
        /// return always false</remarks>
        [Browsable(false)]
        public bool IsConnected
        {
            get
            {
                if (myProvider == null)
                    return false;
                else return myProvider.IsConnected;
            }
        }

        /// <summary>
        /// Gets or sets the frame count.
        /// </summary>
        /// <value>The frame count.</value>
        /// <returns>
        /// If this counter ever rolls back to the first frame index value, it is recommended to reset the buffer by calling <see cref="CameraController.ResizeBuffer"/> with parameter set to false
        /// </returns>
        [Browsable(false)]
        public byte FrameCount { get { return this.frameCnt; } }
        
        /// <summary>
        /// Gets the capture frame rate currently used by this camera and associated grabber
        /// </summary>
        /// <value>The current frame rate</value>
        [Browsable(false)]
        public float FrameRate { get { return (1.0f / (1E-6f * (float)(curTimestampt - prevTimestampt))); } }

        #endregion

        #region IComponent Interface Implementation

        [Browsable(false)]
        public ISite Site { get; set; }

        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Defaults to a 256 x 256 frame at 16 bits, i.e. 131072 bytes.
        /// </summary>
        public CameraController()
            : this(256, 256)
        {
        }

        public CameraController(IContainer container)
            :this()
        {
            //
            // Adding to cointainer currently only propagates external disposal calls.
            // If internal disposal occurs first, the external container isn't notified
            //
            container.Add(this);
        }

        /// <summary>
        /// Fields are assigned directly rather than through the properties, because the setters
        /// call ResizeBuffer, which locks on locker, not yet created here.
        /// </summary>
        public CameraController(int width, int height)
        {
            this.height = height;
            this.width = width;
            // Assumes 2 bytes per pixel until the first transaction reports the real depth.
            bitsPerPixel = 16;

            locker = new object();
            InitializeBuffer();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~CameraController()
        {
            Dispose(false);
        }

        /// <summary>
        /// Managed members are released only when disposing is true, since from the finalizer the
        /// provider may already be finalized. Disposed is raised on both paths.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                //
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing && !object.ReferenceEquals(this.myProvider, null))
                {
                    // Unhooked before disposal so a provider raising during its own disposal does
                    // not reach Append.
                    this.myProvider.ImageTransaction -= myProvider_ImageTransaction;
                    myProvider.Dispose();
                }

                // Note disposing has been done.
                disposed = true;

                // raise event
                if (this.Disposed != null)
                {
                    this.Disposed(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Stores received pixel data (usually occurs per scan-line) reading bytes from a <seealso cref="ImageReceivedEventArgs"/> into a buffer
        /// When the buffer is full, raises <seealso cref="ImageProcessedEventArgs"/>, used to signal completion of an acquisition
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Transaction information</param>
        /// <remarks>
        /// After each frame has been processed, a new buffer is allocated
        /// </remarks>
        private void myProvider_ImageTransaction(object sender, ImageReceivedEventArgs e)
        {
            // check whether bits per pixel have changed
            // this will resize the buffer before any further processing takes place
            BitsPerPixel = e.BitsPerPixel;

            // keep track of frames, to assert any datagram misses
            this.frameCnt = e.FrameCount;
            this.prevTimestampt = this.curTimestampt;
            this.curTimestampt = e.TimeStamp;

            // Serialises appends against resizes from the Width, Height and BitsPerPixel setters.
            lock (locker)
            {
                Append(e.PixelData);
            }
        }
        #endregion


        #region Utility Functions

        private void InitializeBuffer()
        { 
            byteCtr = 0;
            // A new array is allocated rather than the old one being zeroed, so the array just
            // handed to subscribers is not written by later transactions.
            buffer = new byte[height * width * (bitsPerPixel > 8 ? 2 : 1)];
        }

        /// <summary>
        /// Resize the data buffer 
        /// </summary>
        /// <param name="keepData">if set to <c>true</c>, keeps old data.</param>
        /// <remarks>
        /// If the old buffer is shrinked during the operation, appended data is truncated from its upper limits
        /// Otherwise, the buffer usually grows.
        /// 
        /// To flush buffer data and free up buffer memory, use reset for this. Just do set parameter to false when resizing buffer
        /// </remarks>
        private void ResizeBuffer(bool keepData)
        {
            lock (locker)
            {
                // Same size formula as InitializeBuffer.
                Array.Resize<byte>(ref buffer, height * width * (bitsPerPixel > 8 ? 2 : 1));
                // Clamps the fill count to the new length. Example: 100000 pending bytes, then a
                // shrink to 65536, leaves 65536 and a full buffer. That frame is signalled only on
                // the next Append, whose bytes are discarded.
                byteCtr = keepData ? (buffer.Length < byteCtr ? buffer.Length : byteCtr) : 0;
            }
        }

        private void OnImageProcessed(ImageProcessedEventArgs e)
        {
            // this shields invocation in case there are no subscribers
            if (ImageProcessed != null)
            {
                // Only the caller that moves the gate from 0 to 1 dispatches. The ticket is
                // released by the last handler callback, not here.
                if (Interlocked.Increment(ref this.imgProcTickets) == 1)
                {
                    Delegate[] eventSubSet = ImageProcessed.GetInvocationList();

                    // Captured by the callbacks, so each completion decrements this shared count
                    // and the last one releases the ticket.
                    int numFiredEvt = eventSubSet.Length;

                    foreach (EventHandler<ImageProcessedEventArgs> evt_handler_method in eventSubSet)
                    {
                        // Delegate BeginInvoke runs each handler on a thread pool thread, so
                        // handlers do not run under locker even though Append holds it. The
                        // handler is passed as state so the callback can call EndInvoke on it.
                        evt_handler_method.BeginInvoke(this, e, iar =>
                        {
                            if (Interlocked.Decrement(ref numFiredEvt) == 0)
                                Interlocked.Decrement(ref this.imgProcTickets);

                            // [rant] Please Microsoft, add an Exception property to IAsyncResult. This javascript smells.
                            try
                            {
                                EventHandler<ImageProcessedEventArgs> eh = iar.AsyncState as EventHandler<ImageProcessedEventArgs>;
                                // EndInvoke rethrows a handler's exception. It is swallowed here
                                // so one failing subscriber does not end the process from a pool
                                // thread.
                                eh.EndInvoke(iar);
                            }
                            catch { /* exception is already signaled upstream */ }

                        }, evt_handler_method);
                    }

                }
                else
                    Interlocked.Decrement(ref this.imgProcTickets);
            }
        }

        /// <summary>
        /// Duplicated image received event
        /// </summary>
        /// <param name="e">Transaction information</param>
        /// <remarks>
        /// Inverts control since this object acts as a proxy to upstream clients (i.e. PixelControl in the Medipix detector or the ImageBuilder class)
        /// Just issue an ImageTransaction += delegate instead of referencing CameraController.Controller member directly 
        /// </remarks>
        private void OnImageTransaction(ImageReceivedEventArgs e)
        {
            // this shields invocation in case there are no subscribers
            if (imgTransaction != null)
            {
                // Same single-round gate as in OnImageProcessed.
                if (Interlocked.Increment(ref this.imgTransacTickets) == 1)
                {
                    Delegate[] eventSubSet = imgTransaction.GetInvocationList();

                    int numFiredEvt = eventSubSet.Length;

                    foreach (EventHandler<ImageReceivedEventArgs> evt_handler_method in eventSubSet)
                    {
                        evt_handler_method.BeginInvoke(this, e, iar =>
                        {
                            if (Interlocked.Decrement(ref numFiredEvt) == 0)
                                Interlocked.Decrement(ref this.imgTransacTickets);

                            // [rant] Please Microsoft, add an Exception property to IAsyncResult. This javascript smells.
                            try
                            {
                                EventHandler<ImageReceivedEventArgs> eh = iar.AsyncState as EventHandler<ImageReceivedEventArgs>;
                                eh.EndInvoke(iar);
                            }
                            catch { /* exception is already signaled upstream */ }

                        }, evt_handler_method);
                    }

                }
                else
                    Interlocked.Decrement(ref this.imgTransacTickets);
            }
            
        }

        /// <summary>
        /// Appends the specified bytes into the buffer
        /// </summary>
        /// <param name="bytes">The bytes to append</param>
        /// <remarks>
        /// Appends at the end of current buffer.
        /// If new bytes exceed buffer dimension, discard excess bytes.
        /// Once the buffer is full this location requests buffer refresh
        /// </remarks>
        private void Append(byte[] bytes)
        {
            // A zero width or height gives an empty buffer: data is ignored and no frame is ever
            // signalled.
            if (buffer.Length == 0)
                return;

            // An exact fit takes the else branch, which copies the same count. Example: 130000 of
            // 131072 filled plus 2000 bytes copies 1072; the other 928 are dropped, not carried
            // into the next frame.
            if (bytes.Length < (buffer.Length - byteCtr))
            {
                Buffer.BlockCopy(bytes, 0, buffer, byteCtr, bytes.Length);
                this.byteCtr += bytes.Length;
            }
            else
            {
                Buffer.BlockCopy(bytes, 0, buffer, byteCtr, buffer.Length - byteCtr);
                this.byteCtr += (buffer.Length - byteCtr);
            }

            // upon buffer full, signal
            if (byteCtr == this.buffer.Length)
            {
                // signal that an image is acquired
                // remark: imaging module does bitdepth-to-8 scaling
                this.OnImageProcessed(new ImageProcessedEventArgs(new PGMImage(this.width, this.height, this.bitsPerPixel, this.buffer)));

                // allow clients to profit from raw data. One transaction wise this is a duplication of data cause the buffer is being changed soon after (as below).
                // We are copying by reference I think so there is no overhead except mirroring.
                OnImageTransaction(new ImageReceivedEventArgs(this.frameCnt, this.width, this.height, (byte)this.bitsPerPixel, curTimestampt, this.buffer, 0));

                // Must follow both dispatches, since they read this.buffer; it also resets byteCtr
                // to 0.
                this.InitializeBuffer();
            }
        }

        #endregion

        #region Acquisition Control
        /// <summary>
        /// Signals the start of the data stream
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when no <seealso cref="Controller"/> driver is specified</exception>
        /// <remarks>
        /// Clears any old buffer object and prepares it to receive new data. Old data is not saved
        /// </remarks>
        public void StartCapture()
        {
            if (myProvider == null)
                throw new InvalidOperationException("Unspecified Driver");

            if (!myProvider.IsCapturing)
            {
                // Pending data is discarded only when starting from idle. Calling this while
                // already capturing keeps the partial frame.
                InitializeBuffer();
                myProvider.StartCapture();
            }
        }

        /// <summary>
        /// Finilizes the acquisition transaction
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown when no <seealso cref="Controller"/> driver is specified</exception>
        /// <remarks>
        /// No more incoming packets will be accepted by this connection after this message is issued until <see cref="CameraController.StartCapture"/> is called </remarks>
        public void StopCapture()
        {
            if (myProvider == null)
                throw new InvalidOperationException("Unspecified Driver");

            if(myProvider.IsCapturing)
                myProvider.StopCapture();
        }
        #endregion

        #region ASIC Register Operations

        /// <summary>
        /// Writes the provided register
        /// </summary>
        /// <param name="register">The register</param>
        /// <exception cref="System.InvalidOperationException">Thrown when no <seealso cref="Controller"/> driver is specified</exception>
        /// <exception cref="CameraOperationException">Thrown on communication error.</exception>
        public void WriteRegister(IRegisterPayload register)
        {
            if (myProvider == null)
                    throw new InvalidOperationException("Unspecified Driver");
            
            try
            {
                myProvider.WriteRegister(register);
                Trace.TraceInformation("Camera Transaction Complete.");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error on Camera Transaction.");
                // Any provider failure is rethrown as CameraOperationException carrying only the
                // message text.
                throw new CameraOperationException(ex.Message);
            }
        }

        /// <summary>
        /// Reads the register
        /// </summary>
        /// <param name="register">The register template</param>
        /// <returns>The value fetched from the ASIC</returns>
        /// <exception cref="System.InvalidOperationException">Thrown when no <seealso cref="Controller"/> driver is specified</exception>
        /// <exception cref="CameraOperationException">Thrown on communication error.</exception>
        public int ReadRegister(IRegisterPayload register)
        {
            if (myProvider == null)
                throw new InvalidOperationException("Unspecified Driver");

            int readBack;
            try
            {
                readBack = myProvider.ReadRegister(register);
                Trace.TraceInformation(string.Format("Camera Transaction Complete. Read back value: {0}", readBack));
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error on Camera Transaction.");
                // Same wrapping as WriteRegister; readBack is returned only when the provider call
                // succeeds.
                throw new CameraOperationException(ex.Message);
            }

            return readBack;
        }

        #endregion
    }
}
