/*
 * Exposes four ready-made camera configurations, each a thin public wrapper around one BravaTix.
 * Each constructor sets the frame size, bit depth, sensor ID and a default bin file on the
 * BravaTix, and only then calls Initialize, which opens the boards, so constructing a provider can
 * throw. Every other member forwards to the wrapped BravaTix, and event handlers are attached to
 * it directly. Three of the four set Location.viewer to Chicago before building their BravaTix.
 * The stereo provider initializes two boards instead of one.
 */
using System;
using Ralveto.Drivers.Grabbers.NanEye;

namespace Ralveto.Drivers.Grabbers
{
    public class Chicago10KNanoUSB2Provider : IDataProcessed, ICameraDataProvider, IDisposable
    {
        /// <summary>
        /// Owned by this wrapper: created in the constructor and disposed in Dispose.
        /// </summary>
        BravaTix provider;

        public Chicago10KNanoUSB2Provider()
        {
            provider = new BravaTix();
            

            // The default bin file is set only when no global one is configured; otherwise
            // Initialize uses Location.Paths.BinFile instead.
            if (Location.Paths.BinFile == "")
            {
                provider.BinFile = "nanousb_chicago_fpga_10k_v08.bin";
            }

            // These must come before Initialize, which reads SenId for every board and passes
            // NumBits, Width and Height to the frame processor.
            provider.Height = 100;
            provider.Width = 100;
            provider.SenId = 5;
            provider.NumBits = 11;
            provider.Initialize(1);
        }

        /// <summary>
        /// Any manId is accepted, and any missing controllers up to that index are created on the
        /// way.
        /// </summary>
        public Ralveto.Algorithms.AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }
        // RAW image transaction
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            // Handlers are added to the BravaTix event itself, so the sender they receive is the
            // BravaTix, not this wrapper.
            add { provider.ImageTransaction += value; }
            remove { provider.ImageTransaction -= value; }
        }

        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed
        {
            // Only the catch-all event is exposed, so frames reach these handlers through the
            // fallback in BravaTix's routing.
            add { provider.ImageProcessed += value; }
            remove { provider.ImageProcessed -= value; }
        }

        public event EventHandler<OnExceptionEventArgs> Exception
        {
            // The sender is the board's manager, because BravaTix forwards it unchanged.
            add { provider.Exception += value; }
            remove { provider.Exception -= value; }
        }

        public bool IsCapturing
        {
            // Reports the first board only.
            get { return provider.IsCapturing; }
        }

        public bool IsConnected
        {
            get { return provider.IsConnected; }
        }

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
            // Only SensorID 0 exists here since one board was initialized; any other ID indexes
            // past BravaTix's lists.
            provider.WriteRegister(payload);
        }

        public void Dispose()
        {
            provider.Dispose();
        }

        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            // Replaces every board's sensor feed with a generated pattern of the frame size set in
            // the constructor.
            provider.SetPatternSource(pattern);
        }

        // Interrupt
        public event EventHandler<InterruptEventArgs> Interrupt;
    }

    public class ChicagoEFM01Provider : IDataProcessed, ICameraDataProvider, IDisposable
    {
        BravaTix provider;

        public ChicagoEFM01Provider()
        {
            // Set before the BravaTix is created; the 10K provider leaves Location.viewer as it
            // is.
            Location.viewer = Viewer.Chicago;
            provider = new BravaTix();
            

            if (Location.Paths.BinFile == "")
            {
                // The stereo provider uses the same default file and sensor settings, and differs
                // only in board count.
                provider.BinFile = "efm01_ralveto_viewer_top_chicago.bin";
            }

            provider.Height = 160;
            provider.Width = 160;
            provider.SenId = 1;
            provider.NumBits = 10;
            provider.Initialize(1);
        }

        public Ralveto.Algorithms.AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }
        // RAW image transaction
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add { provider.ImageTransaction += value; }
            remove { provider.ImageTransaction -= value; }
        }

        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed
        {
            add { provider.ImageProcessed += value; }
            remove { provider.ImageProcessed -= value; }
        }

        public event EventHandler<OnExceptionEventArgs> Exception
        {
            add { provider.Exception += value; }
            remove { provider.Exception -= value; }
        }

        public bool IsCapturing
        {
            get { return provider.IsCapturing; }
        }

        public bool IsConnected
        {
            get { return provider.IsConnected; }
        }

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

        public void Dispose()
        {
            provider.Dispose();
        }

        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            provider.SetPatternSource(pattern);
        }

        // Interrupt
        public event EventHandler<InterruptEventArgs> Interrupt;
    }


    public class ChicagoEFM01StereoProvider : IDataProcessed, ICameraDataProvider, IDisposable
    {
        BravaTix provider;

        public ChicagoEFM01StereoProvider()
        {
            Location.viewer = Viewer.Chicago;
            provider = new BravaTix();


            if (Location.Paths.BinFile == "")
            {
                provider.BinFile = "efm01_ralveto_viewer_top_chicago.bin";
            }

            provider.Height = 160;
            provider.Width = 160;
            provider.SenId = 1;
            provider.NumBits = 10;
            // Two boards: BravaTix creates managers 0 and 1, both loading the same bin file with
            // SenId 1, and one frame processor serves both.
            provider.Initialize(2);
        }

        public Ralveto.Algorithms.AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            // manId 0 and 1 select the two boards; asking for 1 first also creates the controller
            // for 0.
            return provider.AutomaticExpControl(manId);
        }
        // RAW image transaction
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add { provider.ImageTransaction += value; }
            remove { provider.ImageTransaction -= value; }
        }

        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed
        {
            // Frames from both sensors arrive here, with SensorID 0 or 1, because ImageProcessed1
            // and ImageProcessed2 are not exposed and the fallback applies.
            add { provider.ImageProcessed += value; }
            remove { provider.ImageProcessed -= value; }
        }

        public event EventHandler<OnExceptionEventArgs> Exception
        {
            add { provider.Exception += value; }
            remove { provider.Exception -= value; }
        }

        public bool IsCapturing
        {
            get { return provider.IsCapturing; }
        }

        public bool IsConnected
        {
            get { return provider.IsConnected; }
        }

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
            // payload.SensorID 0 or 1 picks the board whose settings change.
            provider.WriteRegister(payload);
        }

        public void Dispose()
        {
            provider.Dispose();
        }

        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            provider.SetPatternSource(pattern);
        }

        // Interrupt
        public event EventHandler<InterruptEventArgs> Interrupt;
    }

    public class ChicagoNanoUSB2Provider : IDataProcessed, ICameraDataProvider, IDisposable
    {
        BravaTix provider;

        public ChicagoNanoUSB2Provider()
        {
            Location.viewer = Viewer.Chicago;
            provider = new BravaTix();


            if (Location.Paths.BinFile == "")
            {
                provider.BinFile = "nanousb_chicago_fpga_v03.bin";
            }

            provider.Height = 160;
            provider.Width = 160;
            // SenId 4 with a 160 by 160, 10-bit frame, whereas the 10K provider uses SenId 5 with
            // a 100 by 100, 11-bit frame.
            provider.SenId = 4;
            provider.NumBits = 10;
            provider.Initialize(1);
        }

        public Ralveto.Algorithms.AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }
        // RAW image transaction
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add { provider.ImageTransaction += value; }
            remove { provider.ImageTransaction -= value; }
        }

        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed
        {
            add { provider.ImageProcessed += value; }
            remove { provider.ImageProcessed -= value; }
        }

        public event EventHandler<OnExceptionEventArgs> Exception
        {
            add { provider.Exception += value; }
            remove { provider.Exception -= value; }
        }

        public bool IsCapturing
        {
            get { return provider.IsCapturing; }
        }

        public bool IsConnected
        {
            get { return provider.IsConnected; }
        }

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

        public void Dispose()
        {
            provider.Dispose();
        }

        public void SetPatternSource(PatternGeneratorSource.PatternType pattern)
        {
            provider.SetPatternSource(pattern);
        }

        // Interrupt
        public event EventHandler<InterruptEventArgs> Interrupt;
    }
}
