/*
 * Drives one or more frame-grabber boards as a single camera. Initialize builds a Manager, a
 * source and a Sensor settings object for each board, keeps them at the same index in three
 * parallel lists, and hooks the Manager's events. Raw and processed frames from the managers are
 * re-raised on thread-pool threads through this class's events, with processed frames routed by
 * sensor ID. WriteRegister either edits the stored Sensor settings and re-sends them, or writes
 * high addresses straight to the FPGA; a board error re-sends the stored settings and exposure
 * values. Width, Height, NumBits, SenId and BinFile must be set before Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ralveto.Drivers.Grabbers.NanEye;
using System.IO.Ports;

namespace Ralveto.Drivers.Grabbers
{
    internal partial class BravaTix : IDataProcessed, ICameraDataProvider, IDisposable
    {
        /// <summary>
        /// Indexed by board: entry i of manager, sensorSource and sensor all belong to board i,
        /// because Initialize adds them together in one loop.
        /// </summary>
        List<Manager> manager;
        List<Source> sensorSource;
        /// <summary>
        /// Holds the last settings written for each board. WriteRegister edits these objects and
        /// ConfigureSensor re-sends the whole object, which lets a board error restore them.
        /// </summary>
        List<Sensor> sensor;

        Ralveto.FrameProcessing.ProcessingWrapper processingWrapper;
        /// <summary>
        /// Created in the constructor rather than in Initialize, so exposure controllers can be
        /// requested or set before the boards are initialised.
        /// </summary>
        List<AutomaticExposureControlNanoUSB> autoExpControl;
        public int Width;
        public int Height;
        public int NumBits;
        /// <summary>
        /// When Location.Paths.BinFile is not empty, Initialize replaces this value with it. The
        /// file is looked up under Location.Paths.FpgaFilesDirectory.
        /// </summary>
        public string BinFile;
        public int SenId;
        public BravaTix()
        {
            autoExpControl = new List<AutomaticExposureControlNanoUSB>();
        }
        /// <summary>
        /// NumSen boards are created with indices 0 to NumSen-1. Each one reads SenId and BinFile,
        /// so those must already be set.
        /// </summary>
        public void Initialize(int NumSen)
        {
            try
            {

                try
                {
                    // A failure to release earlier instances is ignored, so setup still continues.
                    Manager.ReleaseInstances(NumSen);
                }
                catch(Exception x)
                {
                }
            

                manager = new List<Manager>();
                sensorSource = new List<Source>();
                sensor = new List<Sensor>();

                for (int i = 0; i < NumSen; i++)
                {
                    manager.Add(Manager.GetInstance(i));
                    if (Location.Paths.BinFile != "")
                    {
                        BinFile = Location.Paths.BinFile;
                    }             
                    // Every board gets the same bin file and the same SenId.
                    manager[i].SetBinFile(Location.Paths.FpgaFilesDirectory + BinFile);
                    manager[i].SetSensor(SenId);

                    sensorSource.Add(new SensorSource(0));
                    manager[i].SetSource(sensorSource[i]);

                    sensor.Add(new Sensor(0, 0, 0, 0, 0, 1.8));

                    manager[i].ConfigureSensor(sensor[i]);

                    // The same handlers serve every board. The event args carry SensorID, and
                    // BoardId for processed frames, so handlers can tell the boards apart.
                    manager[i].ImageTransaction += new EventHandler<ImageReceivedEventArgs>(OnFrameReceived);
                    manager[i].ProcessedFrame += new EventHandler<OnImageReceivedBitmapEventArgs>(OnframeProcessed);
                    manager[i].Exception += new EventHandler<OnExceptionEventArgs>(manager_OnException);
                    manager[i].OnPushButton += new EventHandler(BravaTix_OnPushButton);
                    manager[i].BoardErrorEvent += new EventHandler(BravaTix_BoardErrorEvent);
                }
                // Built once after the loop, for all NumSen boards, using the frame geometry the
                // caller set beforehand.
                processingWrapper = new Ralveto.FrameProcessing.ProcessingWrapper(NumBits, Width, Height, NumSen);
            }
            catch (Exception e)
            {
                // Shows the inner exception when there is one, then rethrows so the caller also
                // sees the failure.
                System.Windows.Forms.MessageBox.Show((e.InnerException ?? e).ToString(),"Initialialization");
                throw e;
            }
        }

        public void SetDebug(bool debug)
        {
            // Only the first board's debug mode is changed.
            manager[0].IsDebug(debug);
        }

        /// <summary>
        /// Re-sends each board's stored Sensor settings, and calls SendAll on the exposure
        /// controller at the same index when one exists. The try wraps the whole loop, so an
        /// exception is swallowed and the remaining boards are skipped.
        /// </summary>
        void BravaTix_BoardErrorEvent(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < manager.Count; i++)
                {
                    manager[i].ConfigureSensor(sensor[i]);
                    if (autoExpControl != null)
                    {
                        if (autoExpControl.Count > i)
                        {
                            autoExpControl[i].aec.SendAll();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        void BravaTix_OnPushButton(object sender, EventArgs e)
        {
            System.Console.WriteLine("Button pushed " + manager[0].pushButton);
        }

        public void SetPatternSource(PatternGeneratorSource.PatternType pattern) //func to call when we want the image generated by the fpga
        {
            // Every old source is stopped, each on its own board, before any new one starts.
            for (int i = 0; i < manager.Count; i++)
            {
                sensorSource[i].Stop();
            }
            for (int i = 0; i < manager.Count; i++)
            {
                sensorSource[i] = new PatternGeneratorSource(Width, Height, pattern); //construtor que recebe o tipo de pattern que iremos usar
                manager[i].SetSource(sensorSource[i]);
            }
        }

        /// <summary>
        /// Forwards with the manager as sender, not this object.
        /// </summary>
        void manager_OnException(object sender, OnExceptionEventArgs e) { if (Exception != null) Exception(sender, e); }

        public event EventHandler<OnExceptionEventArgs> Exception;

        /// <summary>
        /// Subscribers run on a thread-pool thread rather than the manager's, so frames may reach
        /// them out of order. The subscription and IsCapturing are checked only when the work item
        /// runs, so a frame queued before StopCapture is dropped if capture has stopped by then.
        /// </summary>
        public void OnFrameReceived(object sender, ImageReceivedEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                if (ImageTransaction != null)
                    if (IsCapturing)
                        ImageTransaction(this, new ImageReceivedEventArgs(e.FrameCount, e.Width, e.Height, e.BitsPerPixel, e.TimeStamp, e.PixelData, e.SensorID));
            });
        }


        private void OnframeProcessed(object sender, OnImageReceivedBitmapEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                // Passes when any of the three events has a subscriber, even if the one matching
                // the frame's sensor has none; OnImageReceived then decides.
                if (ImageProcessed != null || ImageProcessed1 != null || ImageProcessed2 != null)
                    if (IsCapturing)
                        GetImages(new OnImageReceivedBitmapEventArgs(e.FrameCount, e.Width, e.Height, e.BitsPerPixel, e.TimeStamp, e.ProcessingTime, e.GetImageData, e.SensorID, e.BoardId));
            });
        }

        /// <summary>
        /// OnImageReceived passes the input <paramref name="img"/> to ImageProcessed1 or ImageProcessed2 according to its sensor, falling back to ImageProcessed.
        /// </summary>
        /// <param name="img">Input <see cref="OnImageReceivedBitmapEventArgs"/> object.</param>
        protected void OnImageReceived(OnImageReceivedBitmapEventArgs img)
        {
            // A frame with a SensorID other than 0 or 1 raises nothing. Example: a sensor-1 frame
            // with only ImageProcessed1 subscribed passes the check in OnframeProcessed but is
            // dropped here.
            if (img.SensorID == 0)
            {
                if (ImageProcessed1 != null)
                    ImageProcessed1(this, img);
                else if (ImageProcessed != null)
                    ImageProcessed(this, img);
            }
            else if (img.SensorID == 1)
            {
                if (ImageProcessed2 != null)
                    ImageProcessed2(this, img);
                else if (ImageProcessed != null)
                    ImageProcessed(this, img);
            }
        }

        public void GetImages(OnImageReceivedBitmapEventArgs img)
        {
            OnImageReceived(img);
        }

        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed;
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed1;
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed2;

        // RAW image transaction
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction;

        // Interrupt
        public event EventHandler<InterruptEventArgs> Interrupt;


        /// <summary>
        /// Reflects board 0 only, and throws before Initialize while manager is still null.
        /// </summary>
        public bool IsCapturing
        {
            get { return manager[0].IsCapturing; }
        }

        public bool IsConnected
        {
            get { return true; }
        }

        public void StartCapture()
        {

            // Boards start one after another in index order.
            for (int i = 0; i < manager.Count; i++)
            {
                manager[i].StartCapture();
            }
        }

        public void StopCapture()
        {
            for (int i = 0; i < manager.Count; i++)
            {
                manager[i].StopCapture();
            }

        }

        /// <summary>
        /// Addresses 1 to 14 update one field of the stored Sensor for payload.SensorID, and
        /// several of them scale the value. Example: address 4 with value 1800 gives DigiPot 1.8,
        /// and address 9 with value 500 gives DAC_DREG0 0.5.
        /// </summary>
        public void WriteRegister(IRegisterPayload payload)
        {
            switch (payload.Address)
            {
                case 1:
                    sensor[payload.SensorID].Gain = payload.Value;
                    break;

                case 2:
                    sensor[payload.SensorID].Offset = payload.Value;
                    break;

                case 3:
                    // Inverted against 250: value 0 gives Exposure 250, value 50 gives 200, and
                    // value 250 gives 0.
                    sensor[payload.SensorID].Exposure = 250 - payload.Value;
                    break;

                case 4:
                    sensor[payload.SensorID].DigiPot = (double)payload.Value / 1000;
                    break;

                case 5:
                    // Any nonzero value turns the LED state on.
                    sensor[payload.SensorID].LedState = Convert.ToBoolean(payload.Value);
                    break;

                case 6:
                    sensor[payload.SensorID].LedValue = payload.Value;
                    break;

                case 7:
                    sensor[payload.SensorID].Vrst_Pixel = payload.Value;
                    break;

                case 8:
                    sensor[payload.SensorID].Vref_Cds = payload.Value;
                    break;

                case 9:
                    sensor[payload.SensorID].DAC_DREG0 = (double)payload.Value / 1000;
                    break;

                case 10:
                    sensor[payload.SensorID].DAC_DREG1 = (double)payload.Value / 1000;
                    break;

                case 11:
                    sensor[payload.SensorID].DAC_DREG2 = (double)payload.Value / 1000;
                    break;

                case 12:
                    sensor[payload.SensorID].DAC_DSTEP1 = (double)payload.Value / 1000;
                    break;

                case 13:
                    sensor[payload.SensorID].DAC_DSTEP2 = (double)payload.Value / 1000;
                    break;

                case 14:
                    sensor[payload.SensorID].DAC_DREGEN_REG = payload.Value;
                    break;
            }
             // Addresses from 0x00100000 (1048576) upward go straight to the board's FPGA and are
             // remembered per (sensor, address) pair. Everything below that, including addresses
             // that matched no case, re-sends the whole Sensor object.
             if(payload.Address>=0x00100000)
            {   
                manager[payload.SensorID].SetFPGAValue((UInt32)payload.Address, (UInt32)payload.Value);
                fpgaValues[new KeyValuePair<int, int>(payload.SensorID, payload.Address)] = payload.Value;
            }
            else
            {
                manager[payload.SensorID].ConfigureSensor(sensor[payload.SensorID]);
            }
            
        }

        /// <summary>
        /// Disposes every board. The Clear call goes through the ProcessingWrapper type, not
        /// through this object's processingWrapper field.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < manager.Count; i++) 
            {
                manager[i].Dispose();  
            }
            Ralveto.FrameProcessing.ProcessingWrapper.pr.Clear();
        }

        /// <summary>
        /// Controllers are appended until there is one at manId, each for the sensor at its index.
        /// </summary>
        public Ralveto.Algorithms.AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            // Example: with no controllers and manId 1, two are added with SensorId 0 and 1, and
            // controller 1's aec is returned. Indices that already exist are returned as they are.
            while (autoExpControl.Count <= manId)
                autoExpControl.Add(new AutomaticExposureControlNanoUSB(new Ralveto.Algorithms.AutomaticExposureControlHardware { SensorId = autoExpControl.Count }, this));
            return autoExpControl[manId].aec;
        }
        /// <summary>
        /// Null entries leave the controller at that index unchanged. A new controller is appended
        /// to the end, so it lands at index i only when the list already holds i entries.
        /// </summary>
        public void SetAutomaticExpControl(List<Ralveto.Algorithms.AutomaticExposureControlHardware> aecList)
        {
            for (int i = 0; i < aecList.Count; i++)
            {
                if (aecList[i] != null)
                {
                    if (autoExpControl.Count - 1 < i)
                    {
                        autoExpControl.Add(new AutomaticExposureControlNanoUSB(aecList[i], this));
                    }
                    else
                    {
                        autoExpControl[i] = new AutomaticExposureControlNanoUSB(aecList[i], this);
                    }
                }
            }
        }
    }
}
