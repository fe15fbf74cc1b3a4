using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Imaging;
using System.Threading;
using Ralveto.Drivers.Grabbers.NanEye;
using Ralveto.Algorithms;
namespace Ralveto.Drivers.Grabbers 
{
    /// <summary>
    /// Implementation of Chicago stereo provider using cesys fpga provider
    /// </summary>
    public class ChicagoNanoUSB2StereoProvider : IDataProcessed
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so every member of this wrapper acts
        /// on the same board.
        /// </summary>
        private BravaTix provider = null;

        /// <summary>
        /// ChicagoNanoUSB2StereoProvider contructor
        /// </summary>
        public ChicagoNanoUSB2StereoProvider()
        {
            // The viewer selection is set before the provider is created, so anything the provider
            // reads from Location during construction already sees the Chicago viewer.
            Location.viewer = Viewer.Chicago;
            
            // Size, sensor id and bit depth are all assigned before Initialize, so the board is
            // brought up with these values rather than with the provider's own defaults.
            provider = new BravaTix();
            // BinFile is set here only when no firmware path is configured. A configured path is
            // left as it is, so a user setting wins over the built-in file name.
            if(Location.Paths.BinFile == "")
            {
                // referencing path in the project
                provider.BinFile = "nanousb_chicago_fpga_v03.bin";
            } 
            // The 160 by 160 frame size, sensor id 4 and 10 bits go together with the firmware
            // named above. If one of them changes, the others and the firmware must still match
            // the attached sensor.
            provider.Height = 160;
            provider.Width = 160;
            provider.SenId = 4;
            provider.NumBits = 10;
            // The argument gives the number of FPGAs to bring up. This stereo board uses 2, while
            // the single-sensor wrappers pass 1.
            provider.Initialize(2);
        }

        /// <summary>
        /// AutomaticExpControl
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            // Only forwards the call. Which exposure controller the manId selects is decided by
            // the provider.
            return provider.AutomaticExpControl(manId);
        }

        /// <summary>
        /// ImageTransaction event
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            // Handlers are attached straight to the inner provider, so the sender they receive is
            // the provider and not this wrapper.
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
        ///  ImageProcessed event
        /// </summary>
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed
        {
            // Handlers are attached directly to the provider, so a handler added here is also
            // removed by the same delegate through the matching remove accessor.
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
        /// Exception event
        /// </summary>
        public event EventHandler<OnExceptionEventArgs> Exception
        {
            // Errors raised by the provider reach subscribers of this wrapper unchanged and with
            // the provider as sender.
            add
            {
                provider.Exception += value;
            }

            remove
            {
                provider.Exception -= value;
            }
        }

        /// <summary>
        /// Flag to indicate if the grabber is capturing images
        /// </summary>
        public bool IsCapturing
        {
            // Read on every call from the provider; no capture state is cached in this wrapper.
            get
            {
                return provider.IsCapturing;
            }
        }

        
         /// <summary>
        /// flag to indicate if the grabber is connected
        /// </summary>
        public bool IsConnected
        {
            // Read on every call from the provider, which always reports true.
            get
            {
                return provider.IsConnected; 
            }
        }        

        /// <summary>
        /// Reads a register value from the grabber
        /// </summary>
        /// <param name="payload">Payload for communication</param>
        /// <returns>Register value</returns>
        public int ReadRegister(IRegisterPayload payload)
        {
            // The meaning of the returned value depends on the payload; this wrapper passes it
            // through unchanged.
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Starts capturing images
        /// </summary>
        public void StartCapture()
        {
            // Starting and stopping are delegated as they are. Any rule on calling them repeatedly
            // or in the wrong order is enforced by the provider.
            provider.StartCapture();
        }

        /// <summary>
        ///  Stops capturing images
        /// </summary>
        public void StopCapture()
        {
            provider.StopCapture();
        }

        /// <summary>
        /// Writes a register of the grabber
        /// </summary>
        /// <param name="payload">Register payload</param>
        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        /// <summary>
        /// Disposes all resources consumed by the grabber
        /// </summary>
        public void Dispose()
        {
            // Disposing the provider releases the board. This wrapper owns nothing else, so no
            // other cleanup is needed.
            provider.Dispose();
        }

        /// <summary>
        /// Sets the pattern source for test images on the provider; this wrapper keeps no pattern
        /// state of its own.
        /// </summary>
        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            this.provider.SetPatternSource(pattern);
        }

        /// <summary>
        /// Backing field for Interrupt. Nothing in this class raises it, so handlers are only
        /// stored here.
        /// </summary>
        private EventHandler<InterruptEventArgs> _Interrupt;

        /// <summary>
        /// The add and remove accessors use a lock-free compare-and-swap loop so that subscribing
        /// from several threads at once loses no handler.
        /// </summary>
        public event EventHandler<InterruptEventArgs> Interrupt
        {
            add
            {
                EventHandler<InterruptEventArgs> snapshot;
                // A snapshot of the current list. The loop only publishes its result if the field
                // still holds this snapshot.
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    // Delegate.Combine builds a new list and leaves the old one untouched, so
                    // readers holding the snapshot are unaffected.
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Combine(snapshot, value);
                    // CompareExchange stores updated only if the field still equals snapshot. It
                    // returns what was actually in the field, so a different value means another
                    // thread won the race and the loop retries with the newer list.
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref 
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
            remove
            {
                EventHandler<InterruptEventArgs> snapshot;
                // Same retry scheme as add. Removing a handler that was never added leaves the
                // list unchanged, and the loop then ends after one pass.
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref 
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
        }
    }


    /// <summary>
    /// Provider for the CesysFPGA Provider 
    /// </summary>
    public class NanEyeFiberSource2DNanoUSB2Provider : IDataProcessed
    {
        /// <summary>
        /// The inner single-board provider owns the board. This wrapper only adds the 2D register
        /// defaults on top of it.
        /// </summary>
        private NanEyeFiberSourceNanoUSB2Provider provider = null;

        /// <summary>
        /// NanEyeFiberSource2DNanoUSB2Provider contructor
        /// </summary>
        public NanEyeFiberSource2DNanoUSB2Provider()
        {
            // The inner provider's constructor already loads the firmware and initializes the
            // board, so the register writes below go to a board that is ready.
            provider = new NanEyeFiberSourceNanoUSB2Provider();
            // Default values for REG12/14, External Sync
            try
            {
                // The register defaults are written in this order: 12, 13, 14, then 4. The values
                // are applied as they stand; what they mean is defined by the sensor, not here.
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 12, true, 0, -40));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 13, true, 0, -40));
                // Register 14 receives the same value in the 2D and 2C variants. Only registers 12
                // and 13 differ between them.
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 14, true, 0, 0x00000111));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 4, true, 0, 1750));
            }
            catch { }
        }

        #region ICameraDataProvider Members

        /// <summary>
        /// ImageTransaction event
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            // The forwarding accessors mean subscribers reach the BravaTix held two levels
            // down, with that provider as sender.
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
        ///  ImageProcessed event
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
        /// Exception event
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

        /// <summary>
        /// Flag to indicate if the grabber is capturing images
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        /// <summary>
        /// flag to indicate if the grabber is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        /// <summary>
        /// Reads a register value from the grabber
        /// </summary>
        /// <param name="payload">Payload for communication</param>
        /// <returns>Register value</returns>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Starts capturing images
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        /// <summary>
        ///  Stops capturing images
        /// </summary>
        public void StopCapture()
        {
            provider.StopCapture();
        }

        /// <summary>
        /// Writes a register of the grabber
        /// </summary>
        /// <param name="payload">Register payload</param>
        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        #endregion ICameraDataProvider Members

        /// <summary>
        /// Backing field for Interrupt. Nothing in this class raises it; the accessors below only
        /// keep the list of handlers.
        /// </summary>
        private EventHandler<InterruptEventArgs> _Interrupt;

        /// <summary>
        /// Same lock-free add and remove pattern as in the other wrappers. CompareExchange retries
        /// until no concurrent change has intervened.
        /// </summary>
        public event EventHandler<InterruptEventArgs> Interrupt
        {
            add
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Combine(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
            remove
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Disposing the inner provider in turn disposes the BravaTix it owns.
            provider.Dispose();
        }

        /// <summary>
        /// AutomaticExpControl
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }

        /// <summary>
        /// Sets the Pattern Source
        /// </summary>
        /// <param name="pattern">Pattern that Source generates</param>
        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            this.provider.SetPatternSource(pattern);
        }

        /// <summary>
        /// SetAutomaticExpControl
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            // The list is passed on as given. Checks for an empty or null list, if any, are made
            // further down.
            provider.SetAutomaticExpControl(aecList);
        }
    }
     

    /// <summary>
    /// Provider for the CesysFPGA Provider 
    /// </summary>
    public class NanEyeFiberSource2CNanoUSB2Provider : IDataProcessed
    {
        /// <summary>
        /// Shares the inner provider type with the 2D variant. The two differ only in the register
        /// values written by the constructor.
        /// </summary>
        private NanEyeFiberSourceNanoUSB2Provider provider = null;

        /// <summary>
        /// NanEyeFiberSource2CNanoUSB2provider contructor
        /// </summary>
        public NanEyeFiberSource2CNanoUSB2Provider()
        {
            // Board setup happens inside this constructor call, before any register is written.
            provider = new NanEyeFiberSourceNanoUSB2Provider();

            // Default values for REG12/14, External Sync
            provider.WriteRegister(new NanEyeRegisterPayload(false, 12, true, 0, 30));
            // Unlike the 2D variant, these writes have no try block, so a failing write throws out
            // of the constructor and no wrapper is returned.
            provider.WriteRegister(new NanEyeRegisterPayload(false, 13, true, 0, 30));
            // Same register 14 value as in the 2D variant.
            provider.WriteRegister(new NanEyeRegisterPayload(false, 14, true, 0, 0x00000111));
            // Register 4 gets the same value as in the 2D variant.
            provider.WriteRegister(new NanEyeRegisterPayload(false, 4, true, 0, 1750));
        }

        #region ICameraDataProvider Members

        /// <summary>
        /// ImageTransaction event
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
        ///  ImageProcessed event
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
        /// Exception event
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

        /// <summary>
        /// Flag to indicate if the grabber is capturing images
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        /// <summary>
        /// flag to indicate if the grabber is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        /// <summary>
        /// Reads a register value from the grabber
        /// </summary>
        /// <param name="payload">Payload for communication</param>
        /// <returns>Register value</returns>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Starts capturing images
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        /// <summary>
        ///  Stops capturing images
        /// </summary>
        public void StopCapture()
        {
            provider.StopCapture();
        }

        /// <summary>
        /// Writes a register of the grabber
        /// </summary>
        /// <param name="payload">Register payload</param>
        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        #endregion ICameraDataProvider Members

        
        
        /// <summary>
        /// Backing field for Interrupt. It is only stored here; nothing in this class raises it.
        /// </summary>
        private EventHandler<InterruptEventArgs> _Interrupt;

        public event EventHandler<InterruptEventArgs> Interrupt
        {
            add
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Combine(snapshot, value);
                    // Retries until the swap succeeds against an unchanged snapshot, so concurrent
                    // subscriptions are all kept.
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
            remove
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }
        /// <summary>
        /// AutomaticExpControl
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }

        /// <summary>
        /// Sets the Pattern Source
        /// </summary>
        /// <param name="pattern"> Pattern that Source generates</param>
        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            this.provider.SetPatternSource(pattern);
        }

        /// <summary>
        /// SetAutomaticExpControl
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }
    }

    /// <summary>
    /// Provider for the CesysFPGA Provider 
    /// </summary>
    internal class NanEyeFiberSourceNanoUSB2Provider : IDataProcessed
    {
        /// <summary>
        /// Internal type. It is only reached through the public 2C and 2D wrappers, which add their
        /// own register defaults.
        /// </summary>
        private BravaTix provider = null;

        /// <summary>
        /// NanEyeFiberSourceNanoUSB2provider contructor
        /// </summary>
        public NanEyeFiberSourceNanoUSB2Provider()
        {
            // The provider is created fresh for each instance, so every wrapper brings up its own
            // board connection.
            provider = new BravaTix();

            // A configured firmware path takes precedence. The project file name is used only when
            // the configured path is empty.
            if (Location.Paths.BinFile == "")
            {
                // referencing path in the project
                provider.BinFile = "nanousb2_fpga_v06.bin";
            }

            // The 250 by 250 frame size, sensor id 6 and 10 bits are set before Initialize so the
            // board starts with them.
            provider.Height = 250;
            provider.Width = 250;
            provider.SenId = 6;
            provider.NumBits = 10;
            // One FPGA is brought up. The stereo counterpart of this class passes 2 and is
            // otherwise configured the same way.
            provider.Initialize(1);
        }

        #region ICameraDataProvider Members

        /// <summary>
        /// ImageTransaction event
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add
            {
                // Forwarded straight to the BravaTix, so the outer wrappers also subscribe
                // directly to it.
                provider.ImageTransaction += value;
            }

            remove
            {
                provider.ImageTransaction -= value;
            }
        }

        /// <summary>
        ///  ImageProcessed event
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
        /// Exception event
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

        /// <summary>
        /// Flag to indicate if the grabber is capturing images
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        /// <summary>
        /// flag to indicate if the grabber is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        /// <summary>
        /// Reads a register value from the grabber
        /// </summary>
        /// <param name="payload">Payload for communication</param>
        /// <returns>Register value</returns>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Starts capturing images
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        /// <summary>
        ///  Stops capturing images
        /// </summary>
        public void StopCapture()
        {
            provider.StopCapture();
        }

        /// <summary>
        /// Writes a register of the grabber
        /// </summary>
        /// <param name="payload">Register payload</param>
        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }
        #endregion ICameraDataProvider Members

        /// <summary>
        /// Backing field for Interrupt. It holds subscribers only; this class never invokes it.
        /// </summary>
        private EventHandler<InterruptEventArgs> _Interrupt;

        public event EventHandler<InterruptEventArgs> Interrupt
        {
            add
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Combine(snapshot, value);
                    // The store succeeds only if no other thread changed the field since the
                    // snapshot was taken; otherwise the loop retries.
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
            remove
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }
        /// <summary>
        /// AutomaticExpControl
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }

        /// <summary>
        /// Sets the Pattern Source
        /// </summary>
        /// <param name="pattern">Pattern that Source generates</param>
        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            this.provider.SetPatternSource(pattern);
        }
        /// <summary>
        /// SetAutomaticExpControl
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }
    }

    /// <summary>
    /// Provider for the CesysFPGA Provider 
    /// </summary>
    public class NanEyeFiberSource2DNanoUSB2StereoProvider : IDataProcessed
    {
        /// <summary>
        /// The stereo inner provider drives two FPGAs. This wrapper only adds the 2D register
        /// defaults on top of it.
        /// </summary>
        private NanEyeFiberSourceNanoUSB2StereoProvider provider = null;

        /// <summary>
        /// NanEyeFiberSource2DNanoUSB2StereoProvider contructor
        /// </summary>
        public NanEyeFiberSource2DNanoUSB2StereoProvider()
        {
            // Construction of the inner provider initializes both FPGAs before the defaults are
            // written.
            provider = new NanEyeFiberSourceNanoUSB2StereoProvider();
            // Default values for REG12/14, External Sync
            try
            {
                // The same four defaults and the same order as the single-board 2D wrapper.
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 12, true, 0, -40));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 13, true, 0, -40));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 14, true, 0, 0x00000111));
                this.provider.WriteRegister(new NanEyeRegisterPayload(false, 4, true, 0, 1750));
            }
            catch { }
        }

        #region ICameraDataProvider Members

        /// <summary>
        /// ImageTransaction event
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
        ///  ImageProcessed event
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
        /// Exception event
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

        /// <summary>
        /// Flag to indicate if the grabber is capturing images
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        /// <summary>
        /// flag to indicate if the grabber is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        /// <summary>
        /// Reads a register value from the grabber
        /// </summary>
        /// <param name="payload">Payload for communication</param>
        /// <returns>Register value</returns>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Starts capturing images
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        /// <summary>
        ///  Stops capturing images
        /// </summary>
        public void StopCapture()
        {
            provider.StopCapture();
        }

        /// <summary>
        /// Writes a register of the grabber
        /// </summary>
        /// <param name="payload">Register payload</param>
        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        #endregion ICameraDataProvider Members

        /// <summary>
        /// Backing field for Interrupt. Nothing in this class raises it.
        /// </summary>
        private EventHandler<InterruptEventArgs> _Interrupt;

        public event EventHandler<InterruptEventArgs> Interrupt
        {
            add
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Combine(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
            remove
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }

        /// <summary>
        /// AutomaticExpControl
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }

        /// <summary>
        /// Sets the Pattern Source
        /// </summary>
        /// <param name="pattern">Pattern that Source generates</param>
        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            this.provider.SetPatternSource(pattern);
        }

        /// <summary>
        /// SetAutomaticExpControl
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }
    }


    /// <summary>
    /// Provider for the CesysFPGA Provider 
    /// </summary>
    public class NanEyeFiberSource2CNanoUSB2StereoProvider : IDataProcessed
    {
        /// <summary>
        /// The stereo inner provider is paired here with the 2C register values.
        /// </summary>
        private NanEyeFiberSourceNanoUSB2StereoProvider provider = null;

        /// <summary>
        /// NanEyeFiberSource2CNanoUSB2StereoProvider contructor
        /// </summary>
        public NanEyeFiberSource2CNanoUSB2StereoProvider()
        {
            // The inner constructor loads firmware and initializes two FPGAs before any register
            // write below.
            provider = new NanEyeFiberSourceNanoUSB2StereoProvider();

            // Default values for REG12/14, External Sync
            provider.WriteRegister(new NanEyeRegisterPayload(false, 12, true, 0, 30));
            // The same four defaults as the single-board 2C wrapper.
            provider.WriteRegister(new NanEyeRegisterPayload(false, 13, true, 0, 30));
            // No try block surrounds these writes, so a failing write propagates out of the
            // constructor.
            provider.WriteRegister(new NanEyeRegisterPayload(false, 14, true, 0, 0x00000111));
            provider.WriteRegister(new NanEyeRegisterPayload(false, 4, true, 0, 1750));
        }

        #region ICameraDataProvider Members

        /// <summary>
        /// ImageTransaction event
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
        ///  ImageProcessed event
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
        /// Exception event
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

        /// <summary>
        /// Flag to indicate if the grabber is capturing images
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        /// <summary>
        /// flag to indicate if the grabber is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        /// <summary>
        /// Reads a register value from the grabber
        /// </summary>
        /// <param name="payload">Payload for communication</param>
        /// <returns>Register value</returns>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Starts capturing images
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        /// <summary>
        ///  Stops capturing images
        /// </summary>
        public void StopCapture()
        {
            provider.StopCapture();
        }

        /// <summary>
        /// Writes a register of the grabber
        /// </summary>
        /// <param name="payload">Register payload</param>
        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        #endregion ICameraDataProvider Members

        /// <summary>
        /// Backing field for Interrupt. Nothing in this class raises it.
        /// </summary>
        private EventHandler<InterruptEventArgs> _Interrupt;

        public event EventHandler<InterruptEventArgs> Interrupt
        {
            add
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Combine(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
            remove
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }
        /// <summary>
        /// AutomaticExpControl
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }

        /// <summary>
        /// Sets the Pattern Source
        /// </summary>
        /// <param name="pattern"> Pattern that Source generates</param>
        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            this.provider.SetPatternSource(pattern);
        }

        /// <summary>
        /// SetAutomaticExpControl
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }
    }

    /// <summary>
    /// Provider for the CesysFPGA Provider 
    /// </summary>
    internal class NanEyeFiberSourceNanoUSB2StereoProvider : IDataProcessed
    {
        /// <summary>
        /// Internal type. It is reached only through the public 2C and 2D stereo wrappers.
        /// </summary>
        private BravaTix provider = null;

        /// <summary>
        /// NanEyeFiberSourceNanoUSB2StereoProvider contructor
        /// </summary>
        public NanEyeFiberSourceNanoUSB2StereoProvider()
        {
            provider = new BravaTix();
            // The configured firmware path wins. The project file name is the fallback when that
            // path is empty.
            if (Location.Paths.BinFile == "")
            {
                // referencing path in the project
                provider.BinFile = "nanousb2_fpga_v06.bin";
            }
            // Same frame size, sensor id and bit depth as the single-board provider. Only the FPGA
            // count passed to Initialize differs.
            provider.Height = 250;
            provider.Width = 250;
            provider.SenId = 6;
            provider.NumBits = 10;
            // Two FPGAs are initialized for the stereo pair.
            provider.Initialize(2);
        }

        #region ICameraDataProvider Members

        /// <summary>
        /// ImageTransaction event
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
        ///  ImageProcessed event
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
        /// Exception event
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

        /// <summary>
        /// Flag to indicate if the grabber is capturing images
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        /// <summary>
        /// flag to indicate if the grabber is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        /// <summary>
        /// Reads a register value from the grabber
        /// </summary>
        /// <param name="payload">Payload for communication</param>
        /// <returns>Register value</returns>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Starts capturing images
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        /// <summary>
        ///  Stops capturing images
        /// </summary>
        public void StopCapture()
        {
            provider.StopCapture();
        }

        /// <summary>
        /// Writes a register of the grabber
        /// </summary>
        /// <param name="payload">Register payload</param>
        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }
        #endregion ICameraDataProvider Members

        /// <summary>
        /// Backing field for Interrupt. It only stores handlers; this class never invokes it.
        /// </summary>
        private EventHandler<InterruptEventArgs> _Interrupt;

        public event EventHandler<InterruptEventArgs> Interrupt
        {
            add
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Combine(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
            remove
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }
        /// <summary>
        /// AutomaticExpControl
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }

        /// <summary>
        /// Sets the Pattern Source
        /// </summary>
        /// <param name="pattern">Pattern that Source generates</param>
        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            this.provider.SetPatternSource(pattern);
        }
        /// <summary>
        /// SetAutomaticExpControl
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }
    }

    /// <summary>
    /// Wrapper class for NanEye 3 EFM01 
    /// </summary>
    public class NanEye3EFM01Provider : IDataProcessed
    {
        /// <summary>
        /// Configured once in the constructor. The firmware file name is always assigned here and
        /// a configured path still replaces it in Initialize.
        /// </summary>
        private BravaTix provider = null;

        /// <summary>
        ///  NanEye3EFM01Provider 
        /// </summary>
        public NanEye3EFM01Provider()
        {
            // All properties are assigned before Initialize, so the board is brought up with this
            // sensor id and size.
            provider = new BravaTix();
            // Unlike the other wrappers, this one sets the name even when Location.Paths.BinFile is
            // set; Initialize then replaces it with the configured file.
            provider.BinFile = "efm01_ralveto_viewer_top_NanEye3.bin";            
            provider.Height = 250;
            provider.Width = 250;
            // Sensor id 2 selects this sensor type. It must match the firmware loaded above.
            provider.SenId = 2;
            provider.NumBits = 10;
            provider.Initialize(1); // 1 FPGA only            
        }
        #region IDataProcessed Members

        /// <summary>
        /// ImageTransaction event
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
        ///  ImageProcessed event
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
        /// Exception event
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

        /// <summary>
        /// Flag to indicate if the grabber is capturing images
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        /// <summary>
        /// flag to indicate if the grabber is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        /// <summary>
        /// Reads a register value from the grabber
        /// </summary>
        /// <param name="payload">Payload for communication</param>
        /// <returns>Register value</returns>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Starts capturing images
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        /// <summary>
        ///  Stops capturing images
        /// </summary>
        public void StopCapture()
        {
            provider.StopCapture();
        }

        /// <summary>
        /// Writes a register of the grabber
        /// </summary>
        /// <param name="payload">Register payload</param>
        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        /// <summary>
        /// Disposes all resources consumed by the grabber
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }

        #endregion IDataProcessed Members

        /// <summary>
        /// Sets the Pattern Source
        /// </summary>
        /// <param name="pattern">Pattern that Source generates</param>
        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            this.provider.SetPatternSource(pattern);
        }

        /// <summary>
        /// Backing field for Interrupt. Nothing in this class raises it.
        /// </summary>
        private EventHandler<InterruptEventArgs> _Interrupt;

        public event EventHandler<InterruptEventArgs> Interrupt
        {
            add
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Combine(snapshot, value);
                    // Publishes the combined list only if no other thread has changed the field in
                    // the meantime; otherwise the loop retries.
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref 
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
            remove
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref 
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
        }
    }


    /// <summary>
    /// Wrapper class for NanEye 2C EFM01 
    /// </summary>
    public class NanEye2CEFM01Provider : IDataProcessed
    {
        /// <summary>
        /// Unlike the other wrappers, this one re-raises ImageProcessed itself, so subscribers
        /// receive this wrapper as the sender instead of the inner provider.
        /// </summary>
        private BravaTix provider = null;

        /// <summary>
        ///  NanEye2CEFM01Provider 
        /// </summary>
        public NanEye2CEFM01Provider()
        {
            provider = new BravaTix();
            // The relay is subscribed before Initialize, so an image raised as soon as the board
            // starts is already passed on.
            provider.ImageProcessed += new System.EventHandler<OnImageReceivedBitmapEventArgs>(provider_ImageProcessed);           
            // The firmware name is always set here; a configured path still replaces it in Initialize.
            provider.BinFile = "efm01_ralveto_viewer_top_v06_2D_141103.bin";   
            provider.Height = 250;
            provider.Width = 250;
            // Sensor id 0 is set together with this firmware before the board is initialized.
            provider.SenId = 0;
            provider.NumBits = 10;
            provider.Initialize(1);            
        }
        
        #region IDataProcessed Members

        /// <summary>
        /// ImageTransaction event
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
        /// Holds this wrapper's own ImageProcessed subscribers, kept apart from the provider's
        /// event.
        /// </summary>
        private EventHandler<OnImageReceivedBitmapEventArgs> _ImageProcessed;

        /// <summary>
        ///  ImageProcessed event
        /// </summary>
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed
        {
            // Subscribers are stored locally, not on the provider. The provider only ever sees the
            // one relay handler added in the constructor.
            add
            {
                EventHandler<OnImageReceivedBitmapEventArgs> snapshot;
                EventHandler<OnImageReceivedBitmapEventArgs> handler = this._ImageProcessed;
                do
                {
                    snapshot = handler;
                    EventHandler<OnImageReceivedBitmapEventArgs> updated = (EventHandler<OnImageReceivedBitmapEventArgs>)Delegate.Combine(snapshot, value);
                    // Compare-and-swap retry, so a subscription made while images are arriving on
                    // another thread is not lost.
                    handler = Interlocked.CompareExchange<EventHandler<OnImageReceivedBitmapEventArgs>>(
                        ref 
                        this._ImageProcessed, updated, snapshot);
                }
                while (handler != snapshot);
            }
            remove
            {
                EventHandler<OnImageReceivedBitmapEventArgs> snapshot;
                EventHandler<OnImageReceivedBitmapEventArgs> handler = this._ImageProcessed;
                do
                {
                    snapshot = handler;
                    // Removing a handler that is not in the list leaves the list unchanged, and
                    // the loop ends after one pass.
                    EventHandler<OnImageReceivedBitmapEventArgs> updated = (EventHandler<OnImageReceivedBitmapEventArgs>)Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<OnImageReceivedBitmapEventArgs>>(
                        ref 
                        this._ImageProcessed, updated, snapshot);
                }
                while (handler != snapshot);
            }
        }

        /// <summary>
        /// Runs on whatever thread the provider raises the event on, so subscribers are called on
        /// that same thread.
        /// </summary>
        private void provider_ImageProcessed(object sender, OnImageReceivedBitmapEventArgs e)
        {
            this.GetImages(e);            
        }
        
        /// <summary>
        /// OnImageReceived
        /// </summary>
        protected void OnImageReceived(OnImageReceivedBitmapEventArgs img)
        {
            // The local copy keeps the null check and the call on the same list, so a concurrent
            // unsubscribe cannot make the call hit null.
            EventHandler<OnImageReceivedBitmapEventArgs> handler = this._ImageProcessed;
            if (handler != null)
            {
                // Raised with this wrapper as sender. The event args object is passed on as it is,
                // without being copied.
                handler(this, img);
            }
        }

        /// <summary>
        /// GetImages
        /// </summary>
        public void GetImages(OnImageReceivedBitmapEventArgs img)
        {
            // Public entry point that also lets outside code push an image to this wrapper's
            // subscribers.
            this.OnImageReceived(img);          
        }

        /// <summary>
        /// Exception event
        /// </summary>
        public event EventHandler<OnExceptionEventArgs> Exception
        {
            // The Exception event is still forwarded directly, so its sender is the provider,
            // unlike ImageProcessed above.
            add
            {
                provider.Exception += value;
            }

            remove
            {
                provider.Exception -= value;
            }
        }

        /// <summary>
        /// Flag to indicate if the grabber is capturing images
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                return provider.IsCapturing;
            }
        }

        /// <summary>
        /// flag to indicate if the grabber is connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return provider.IsConnected;
            }
        }

        /// <summary>
        /// Reads a register value from the grabber
        /// </summary>
        /// <param name="payload">Payload for communication</param>
        /// <returns>Register value</returns>
        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }

        /// <summary>
        /// Starts capturing images
        /// </summary>
        public void StartCapture()
        {
            provider.StartCapture();
        }

        /// <summary>
        ///  Stops capturing images
        /// </summary>
        public void StopCapture()
        {
            provider.StopCapture();
        }

        /// <summary>
        /// Writes a register of the grabber
        /// </summary>
        /// <param name="payload">Register payload</param>
        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        /// <summary>
        /// Disposes all resources consumed by the grabber
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }

        #endregion IDataProcessed Members

        /// <summary>
        /// Sets the Pattern Source
        /// </summary>
        /// <param name="pattern">Pattern that Source generates</param>
        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            this.provider.SetPatternSource(pattern);
        }

        /// <summary>
        /// Backing field for Interrupt. Nothing in this class raises it.
        /// </summary>
        private EventHandler<InterruptEventArgs> _Interrupt;

        public event EventHandler<InterruptEventArgs> Interrupt
        {
            add
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Combine(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref 
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
            remove
            {
                EventHandler<InterruptEventArgs> snapshot;
                EventHandler<InterruptEventArgs> handler = this._Interrupt;
                do
                {
                    snapshot = handler;
                    EventHandler<InterruptEventArgs> updated = (
                        EventHandler<InterruptEventArgs>)
                        Delegate.Remove(snapshot, value);
                    handler = Interlocked.CompareExchange<EventHandler<InterruptEventArgs>>(
                        ref 
                        this._Interrupt, updated, snapshot);
                }
                while (handler != snapshot);
            }
        }
        /// <summary>
        /// AutomaticExpControl
        /// </summary>
        public AutomaticExposureControlHardware AutomaticExpControl()
        {
            // Takes no argument and always asks the provider for manId 0.
            return provider.AutomaticExpControl(0);
        }
        /// <summary>
        /// SetAutomaticExpControl
        /// </summary>
        public void SetAutomaticExpControl(List<AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }
    }
}
