/*
 * Wraps a BravaTix grabber in providers for eFM01 and NanoUSB2 boards, each behind the
 * IDataProcessed, ICameraDataProvider and IDisposable interfaces. Each provider sets up its
 * underlying object once in the constructor, then passes capture control, register access, pattern
 * source, exposure control and disposal straight through to it. Frames reach subscribers by one of
 * two routes: some classes catch the BravaTix ImageProcessed event and raise it again with
 * themselves as sender, while others add subscribers to the BravaTix event directly. The public
 * NanoUSB2 classes are built on the internal NanEyeNanoUSB2Provider, which owns the BravaTix and
 * has already initialized it before they write their startup registers.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Marshal = System.Runtime.InteropServices.Marshal;
using Ralveto.Drivers;
using Ralveto.Drivers.Grabbers;
using Ralveto.Algorithms;

#endregion Using Directives

namespace Ralveto.Drivers.Grabbers
{
    #region eFM01_2D_Provider
    /// <summary>
    /// eFM01 board with a single sensor. Frames come from the Bravatix and are raised again
    /// from this object, so subscribers see this provider as the sender.
    /// </summary>
    public class NanEye2DEFM01Provider : IDataProcessed, ICameraDataProvider, IDisposable
    {
        #region Variables

        
        /// <summary>
        /// The single BravaTix this provider owns; it is created and set up in the constructor, and
        /// every member below forwards to it.
        /// </summary>
        BravaTix provider;

        #endregion

        #region Constructor

        /// <summary>
        /// Bin file, 250x250 frame size, sensor id 0 and 10 bits are all set before Initialize(1)
        /// is called. The frame handler is attached only after Initialize returns.
        /// </summary>
        public NanEye2DEFM01Provider()
        {
            this.provider = new BravaTix();
            // The default image name is assigned only when Location.Paths.BinFile is empty;
            // otherwise the BravaTix keeps its own BinFile.
            if (Location.Paths.BinFile == "") this.provider.BinFile = "efm01_ralveto_viewer_top_v06_2D_141103.bin";
            this.provider.Height = 250;
            this.provider.Width = 250;
            this.provider.SenId = 0;
            this.provider.NumBits = 10;
            this.provider.Initialize(1);
            // Sends every BravaTix frame through provider_ImageProcessed and GetImages to
            // OnImageReceived, where it is raised again from this object.
            this.provider.ImageProcessed += new EventHandler<OnImageReceivedBitmapEventArgs>(this.provider_ImageProcessed);
        }

        #endregion Constructor

        #region EventHandlers

        /// <summary>
        /// Handlers are added to the BravaTix itself, so they receive the BravaTix as sender rather
        /// than this provider.
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add
            {
                provider.ImageTransaction += value;
            }
            remove
            {
                provider.ImageTransaction -= value;
            }
        }

        /// <summary>
        /// Raised from OnImageReceived once for each BravaTix frame, with this provider as sender.
        /// </summary>
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed;
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed1;
        /// <summary>
        /// Drops the BravaTix sender and passes the same event args object on.
        /// </summary>
        private void provider_ImageProcessed(object sender, OnImageReceivedBitmapEventArgs e)
        {
            GetImages(e);
        }

        /// <summary>
        /// The delegate is copied to a local before the null test, so a handler removed on another
        /// thread between the test and the call cannot cause a null call. When there are no
        /// subscribers, the frame is dropped.
        /// </summary>
        protected void OnImageReceived(OnImageReceivedBitmapEventArgs img)
        {
            EventHandler<OnImageReceivedBitmapEventArgs> handler = ImageProcessed;
            if (handler != null)
                handler(this, img);
        }

        /// <summary>
        /// Also reachable from outside the class: a caller can push a frame through here, and it is
        /// delivered exactly like a BravaTix frame.
        /// </summary>
        public void GetImages(OnImageReceivedBitmapEventArgs img)
        {
            OnImageReceived(img);
        }

        /// <summary>
        /// Handlers are added to the BravaTix directly, so the BravaTix is the sender of any
        /// exception event.
        /// </summary>
        public event EventHandler<OnExceptionEventArgs> Exception
        {
            add
            {
                provider.Exception += value;
            }
            remove
            {
                provider.Exception -= value;
            }
        }

        #endregion EventHandlers

        #region Properties

        /// <summary>
        /// Read from the BravaTix on every access; this class caches no state.
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The payload is passed unchanged, and the BravaTix result is returned as is.
        /// </summary>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Once capture starts, frames arrive through the handler chain set up in the constructor.
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        public void StopCapture()
        {
            provider.StopCapture();
        }

        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        #endregion Methods

        #region IDispose Members

        /// <summary>
        /// Disposes the owned BravaTix. The field is left set, so later calls still go to that same
        /// instance.
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }

        #endregion
        #region Pattern Source Generator

        /// <summary>
        /// Forwarded unchanged to the BravaTix.
        /// </summary>
        public void SetPatternSource(NanEye.PatternGeneratorSource.PatternType pattern)
        {
            provider.SetPatternSource(pattern);
        }

        public event EventHandler<InterruptEventArgs> Interrupt;

        #endregion
        #region Automatic Exposure Control

        /// <summary>
        /// Always asks for index 0. The stereo provider has an overload that takes the index.
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl()
        {
            return provider.AutomaticExpControl(0);
        }
        /// <summary>
        /// The whole list is handed to the BravaTix; its length is not checked here.
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }

        #endregion
    }
    #endregion eFM01_2D_Provider
    
    #region eFM01_Stereo_Provider
    /// <summary>
    /// Two-sensor eFM01 board. Unlike the 2D provider, it forwards ImageProcessed directly to the
    /// Bravatix, so handlers get that provider as sender.
    /// </summary>
    public class NanEyeEFM01StereoProvider : IDataProcessed, ICameraDataProvider, IDisposable
    {
        #region Variables

        
        /// <summary>
        /// The single BravaTix this provider owns; every member forwards to it.
        /// </summary>
        BravaTix provider;

        #endregion

        #region Constructor

        /// <summary>
        /// Uses the same bin file, frame size, sensor id and bit depth as the 2D eFM01 provider. No
        /// local frame handler is attached, because the events below subscribe to the BravaTix
        /// directly.
        /// </summary>
        public NanEyeEFM01StereoProvider()
        {
            this.provider = new BravaTix();
            // The default image name is set only when Location.Paths.BinFile is empty.
            if(Location.Paths.BinFile == "") this.provider.BinFile = "efm01_ralveto_viewer_top_v06_2D_141103.bin";
            this.provider.Height = 250;
            this.provider.Width = 250;
            this.provider.SenId = 0;
            this.provider.NumBits = 10;
            // 2 makes the Bravatix run two sensors over one board, with the same 250x250
            // 10-bit setup as the single-sensor version.
            this.provider.Initialize(2);
        }

        #endregion Constructor

        #region Automatic Exposure Control

        /// <summary>
        /// Passes manId straight through, so exposure control can be read per sensor. The
        /// parameterless overload further down always uses 0.
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Handlers go onto the BravaTix, which is their sender.
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add
            {
                provider.ImageTransaction += value;
            }
            remove
            {
                provider.ImageTransaction -= value;
            }
        }

        /// <summary>
        /// Because there is no step that raises the event again, handlers see the BravaTix as
        /// sender, and removing one takes it off the BravaTix.
        /// </summary>
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed
        {
            add
            {
                provider.ImageProcessed += value;
            }
            remove
            {
                provider.ImageProcessed -= value;
            }
        }

        /// <summary>
        /// Handlers are attached to the BravaTix directly.
        /// </summary>
        public event EventHandler<OnExceptionEventArgs> Exception
        {
            add
            {
                provider.Exception += value;
            }
            remove
            {
                provider.Exception -= value;
            }
        }

        #endregion EventHandlers

        #region Properties

        /// <summary>
        /// Read live from the BravaTix on each access.
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        #endregion Properties

        #region Methods
        /// <summary>
        /// The payload is passed unchanged; the BravaTix result is returned.
        /// </summary>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Frames then go straight to ImageProcessed subscribers, because they are attached to the
        /// BravaTix.
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        public void StopCapture()
        {
            provider.StopCapture();
        }

        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        #endregion Methods

        #region IDispose Members

        /// <summary>
        /// Disposes the owned BravaTix; the field keeps pointing at it afterwards.
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }

        #endregion

        #region Pattern Source Generator

        /// <summary>
        /// Forwarded unchanged to the BravaTix.
        /// </summary>
        public void SetPatternSource(NanEye.PatternGeneratorSource.PatternType pattern)
        {
            provider.SetPatternSource(pattern);
        }

        #endregion
        #region Automatic Exposure Control

        /// <summary>
        /// Same as calling AutomaticExpControl(0).
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl()
        {
            return provider.AutomaticExpControl(0);
        }
        /// <summary>
        /// The list is passed whole; which entry applies to which sensor is up to the BravaTix.
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }
        #endregion
        public event EventHandler<InterruptEventArgs> Interrupt;
    }
    #endregion eFM01_Stereo_Provider

        #region NanoUSB2 2D Provider
    /// <summary>
    /// Single NanEye sensor over NanoUSB2. It sits on NanEyeNanoUSB2Provider rather than on
    /// BravaTix directly, so the board is already initialized before the constructor writes
    /// registers.
    /// </summary>
    public class NanEye2DNanoUSB2Provider : IDataProcessed, ICameraDataProvider, IDisposable
    {
        #region Variables

        
        /// <summary>
        /// The internal NanoUSB2 wrapper, which owns the BravaTix; this class reaches the BravaTix
        /// only through it.
        /// </summary>
        NanEyeNanoUSB2Provider provider;

        #endregion

        #region Constructor

        /// <summary>
        /// The wrapper's constructor has already called Initialize, so the register writes below go
        /// to a BravaTix that is already set up.
        /// </summary>
        public NanEye2DNanoUSB2Provider()
        {
            this.provider = new NanEyeNanoUSB2Provider();
            // Only the wrapper's ImageProcessed is hooked: its ImageProcessed1 is raised by the
            // same Bravatix event, so hooking both would bring every frame here twice. Each frame
            // goes out on both ImageProcessed and ImageProcessed2.
            this.provider.ImageProcessed += new EventHandler<OnImageReceivedBitmapEventArgs>(this.provider_ImageProcessed);

            // Registers 12, 13, 14 and 4 are written in that order, and then exposure control is
            // switched off. If any step throws, the remaining steps are skipped, the exception is
            // discarded and the constructor still finishes.
            try
            {
                // Registers 12 and 13 get -40 here and 30 in the 2C provider. Registers 14 and 4
                // get the same values in both.
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 12, true, 0, -40));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 13, true, 0, -40));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 14, true, 0, 273));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 4, true, 0, 1745));
                // Sets Enabled on the object the wrapper returns for index 0; only this 2D variant
                // takes this step.
                this.provider.AutomaticExpControl().Enabled = 0;
            }
            catch { }
        }
        /// <summary>
        /// Passed through the wrapper to the BravaTix.
        /// </summary>
        public void SetDebug(bool debug)
        {
            this.provider.SetDebug(debug);
        }
        #endregion Constructor

        #region EventHandlers

        /// <summary>
        /// The sender here is the BravaTix, because the wrapper's ImageProcessed attaches to it
        /// directly. It is dropped, and the args are passed on.
        /// </summary>
        private void provider_ImageProcessed(object sender, OnImageReceivedBitmapEventArgs e)
        {
            GetImages(e);
        }

        /// <summary>
        /// ImageProcessed is raised first and ImageProcessed2 second, with the same args object and
        /// this provider as sender. Each delegate is copied before its null test. If an
        /// ImageProcessed handler throws, ImageProcessed2 is not raised for that frame.
        /// </summary>
        protected void OnImageReceived(OnImageReceivedBitmapEventArgs img)
        {
            EventHandler<OnImageReceivedBitmapEventArgs> handler = ImageProcessed;
            if (handler != null)
                handler(this, img);
            EventHandler<OnImageReceivedBitmapEventArgs> handlerR = ImageProcessed2;
            if (handlerR != null)
                handlerR(this, img);
        }

        public void GetImages(OnImageReceivedBitmapEventArgs img)
        {
            OnImageReceived(img);
        }

        /// <summary>
        /// Passed through the wrapper, which attaches the handlers to the BravaTix.
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add
            {
                provider.ImageTransaction += value;
            }
            remove
            {
                provider.ImageTransaction -= value;
            }
        }
        /// <summary>
        /// Raised from OnImageReceived with this provider as sender.
        /// </summary>
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed;

        /// <summary>
        /// Raised right after ImageProcessed for every frame, with the same args.
        /// </summary>
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed2;

        /// <summary>
        /// Passed through the wrapper to the BravaTix, which is the sender.
        /// </summary>
        public event EventHandler<OnExceptionEventArgs> Exception
        {
            add
            {
                provider.Exception += value;
            }
            remove
            {
                provider.Exception -= value;
            }
        }
        public event EventHandler<InterruptEventArgs> Interrupt;
        #endregion EventHandlers

        #region Properties

        /// <summary>
        /// Read through the wrapper from the BravaTix on each access.
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The payload is passed through the wrapper to the BravaTix unchanged.
        /// </summary>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Frames then reach OnImageReceived through the handler attached in the constructor.
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        public void StopCapture()
        {
            provider.StopCapture();
        }

        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        #endregion Methods

        #region IDispose Members

        /// <summary>
        /// Disposing the wrapper disposes the BravaTix it owns.
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }

        #endregion

        #region Automatic Exposure Control

        /// <summary>
        /// The wrapper always asks for index 0.
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl()
        {
            return provider.AutomaticExpControl();
        }

        #endregion
        #region Pattern Source Generator

        /// <summary>
        /// Passed through the wrapper to the BravaTix.
        /// </summary>
        public void SetPatternSource(NanEye.PatternGeneratorSource.PatternType pattern)
        {
            provider.SetPatternSource(pattern);
        }
        #endregion

        /// <summary>
        /// The list is passed whole through the wrapper.
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }
    }
    #endregion NanoUSB2 2D Provider

    #region NanoUSB2 Provider
    public class NanEye2CNanoUSB2Provider : IDataProcessed, ICameraDataProvider, IDisposable
    {
        #region Variables

        
        /// <summary>
        /// The internal NanoUSB2 wrapper, which owns the BravaTix; this class reaches it only
        /// through the wrapper.
        /// </summary>
        NanEyeNanoUSB2Provider provider;

        #endregion

        #region Constructor

        /// <summary>
        /// Built on the same initialized wrapper as the 2D NanoUSB2 provider. It differs only in
        /// the values written to registers 12 and 13, and it leaves exposure control as it is.
        /// </summary>
        public NanEye2CNanoUSB2Provider()
        {
            this.provider = new NanEyeNanoUSB2Provider();
            // Only the wrapper's ImageProcessed is hooked here, not ImageProcessed1. Because that
            // event forwards to the Bravatix, each frame reaches this handler once.
            this.provider.ImageProcessed += new EventHandler<OnImageReceivedBitmapEventArgs>(this.provider_ImageProcessed);
            // Registers 12, 13, 14 and 4 are written in order. A throw skips the remaining writes
            // and is discarded, so construction still succeeds.
            try
            {
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 12, true, 0, 30));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 13, true, 0, 30));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 14, true, 0, 273));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 4, true, 0, 1745));
            }
            catch { }
        }
        #endregion Constructor

        #region EventHandlers

        /// <summary>
        /// Drops the BravaTix sender and passes the same args on to OnImageReceived.
        /// </summary>
        private void provider_ImageProcessed(object sender, OnImageReceivedBitmapEventArgs e)
        {
            GetImages(e);
        }

        /// <summary>
        /// Only ImageProcessed is raised, with this provider as sender. The delegate is copied
        /// before the null test so that removing a handler concurrently cannot cause a null call.
        /// </summary>
        protected void OnImageReceived(OnImageReceivedBitmapEventArgs img)
        {
            EventHandler<OnImageReceivedBitmapEventArgs> handler = ImageProcessed;
            if (handler != null)
                handler(this, img);
        }

        public void GetImages(OnImageReceivedBitmapEventArgs img)
        {
            OnImageReceived(img);
        }

        /// <summary>
        /// Passed through the wrapper, so the BravaTix is the sender.
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add
            {
                provider.ImageTransaction += value;
            }
            remove
            {
                provider.ImageTransaction -= value;
            }
        }

        /// <summary>
        /// Raised once per frame from OnImageReceived, with this provider as sender.
        /// </summary>
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed;
        /// <summary>
        /// Passed through the wrapper to the BravaTix.
        /// </summary>
        public event EventHandler<OnExceptionEventArgs> Exception
        {
            add
            {
                provider.Exception += value;
            }
            remove
            {
                provider.Exception -= value;
            }
        }

        #endregion EventHandlers

        #region Properties

        /// <summary>
        /// Read through the wrapper from the BravaTix on each access.
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The payload is passed through the wrapper unchanged.
        /// </summary>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        public void StartCapture()
        {
            provider.StartCapture();
        }

        public void StopCapture()
        {
            provider.StopCapture();
        }

        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        #endregion Methods
        public event EventHandler<InterruptEventArgs> Interrupt;
        #region IDispose Members

        /// <summary>
        /// Disposing the wrapper disposes the BravaTix it owns.
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }

        #endregion

        #region Automatic Exposure Control

        /// <summary>
        /// The wrapper always asks for index 0.
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl()
        {
            return provider.AutomaticExpControl();
        }

        #endregion
        #region Pattern Source Generator

        /// <summary>
        /// Passed through the wrapper to the BravaTix.
        /// </summary>
        public void SetPatternSource(NanEye.PatternGeneratorSource.PatternType pattern)
        {
            provider.SetPatternSource(pattern);
        }
        #endregion

        /// <summary>
        /// The list is passed whole through the wrapper.
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }
    }
    #endregion NanoUSB2 Provider

    #region NanoUSB2 Provider
    /// <summary>
    /// Provider for NanoUSB
    /// </summary>
    class NanEyeNanoUSB2Provider : IDataProcessed, ICameraDataProvider, IDisposable
    {
        #region Variables

        /// <summary>
        /// The BravaTix owned by this wrapper; the public NanoUSB2 classes reach it only through
        /// this class.
        /// </summary>
        BravaTix provider;

        #endregion

        #region Properties

        #endregion

        #region Constructor

        /// <summary>
        /// Bin file, frame size, sensor id and bit depth are set before Initialize(1), and the
        /// frame handler is attached last.
        /// </summary>
        public NanEyeNanoUSB2Provider()
        {
            this.provider = new BravaTix();
            // The default FPGA image name is assigned only when no bin file path is configured.
            // Otherwise BinFile is left as BravaTix sets it.
            if(Location.Paths.BinFile == "") this.provider.BinFile = "nanousb2_fpga_v07.bin";
            this.provider.Height = 250;
            this.provider.Width = 250;
            // Sensor id 3 is used here, while the eFM01 providers use 0. Frame size and bit depth
            // are the same as theirs.
            this.provider.SenId = 3;
            this.provider.NumBits = 10;
            this.provider.Initialize(1);
            // The Bravatix's ImageProcessed feeds ImageProcessed1. ImageProcessed on this
            // class also adds subscribers to that same source event, so both events fire for every
            // frame.
            this.provider.ImageProcessed += new EventHandler<OnImageReceivedBitmapEventArgs>(this.provider_ImageProcessed);
        }
        /// <summary>
        /// Forwarded unchanged to the BravaTix.
        /// </summary>
        public void SetDebug(bool debug)
        {
            this.provider.SetDebug(debug);
        }
        #endregion Constructor

        #region EventHandlers

        /// <summary>
        /// Raised from OnImageReceived with this wrapper as sender, unlike ImageProcessed, whose
        /// sender is the BravaTix.
        /// </summary>
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed1;

        /// <summary>
        /// Drops the BravaTix sender and passes the args on, so ImageProcessed1 fires once per
        /// frame.
        /// </summary>
        private void provider_ImageProcessed(object sender, OnImageReceivedBitmapEventArgs e)
        {
            GetImages(e);
        }

        /// <summary>
        /// The delegate is copied to a local before the null test. With no subscribers, the frame
        /// is dropped here.
        /// </summary>
        protected void OnImageReceived(OnImageReceivedBitmapEventArgs img)
        {
            EventHandler<OnImageReceivedBitmapEventArgs> handler = ImageProcessed1;
            if (handler != null)
                handler(this, img);
        }

        /// <summary>
        /// Delivers a frame exactly as a BravaTix frame would be delivered.
        /// </summary>
        public void GetImages(OnImageReceivedBitmapEventArgs img)
        {
            OnImageReceived(img);
        }

        /// <summary>
        /// Handlers go onto the BravaTix, which is their sender.
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add
            {
                provider.ImageTransaction += value;
            }
            remove
            {
                provider.ImageTransaction -= value;
            }
        }

        /// <summary>
        /// Add and remove pass straight to the Bravatix. Subscribers are therefore called
        /// with the Bravatix as sender, not this object.
        /// </summary>
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed
        {
            add
            {
                provider.ImageProcessed += value;
            }
            remove
            {
                provider.ImageProcessed -= value;
            }
        }

        /// <summary>
        /// Handlers go onto the BravaTix, which is their sender.
        /// </summary>
        public event EventHandler<OnExceptionEventArgs> Exception
        {
            add
            {
                provider.Exception += value;
            }
            remove
            {
                provider.Exception -= value;
            }
        }

        #endregion EventHandlers

        #region Properties

        /// <summary>
        /// Read live from the BravaTix on each access.
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The payload is passed unchanged; the BravaTix result is returned.
        /// </summary>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Frames then fire both ImageProcessed and ImageProcessed1.
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        public void StopCapture()
        {
            provider.StopCapture();
        }

        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }
        public event EventHandler<InterruptEventArgs> Interrupt;
        #endregion Methods

        #region IDispose Members

        /// <summary>
        /// Disposes the owned BravaTix; the field keeps pointing at it afterwards.
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }

        #endregion

        #region Automatic Exposure Control

        /// <summary>
        /// Always passes index 0; none of the NanoUSB2 classes takes an index.
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl()
        {
            return provider.AutomaticExpControl(0);
        }

        #endregion
        #region Pattern Source Generator

        /// <summary>
        /// Forwarded unchanged to the BravaTix.
        /// </summary>
        public void SetPatternSource(NanEye.PatternGeneratorSource.PatternType pattern)
        {
            provider.SetPatternSource(pattern);
        }


        #endregion

        /// <summary>
        /// The list is handed to the BravaTix whole.
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }
    }
    #endregion
}
