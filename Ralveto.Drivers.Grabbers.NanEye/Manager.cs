/*
 * Wraps a native camera core (CppInterface) in Manager objects, one per native manager number,
 * kept in a static list whose index is that number. GetInstance builds managers in ascending
 * order, and building manager 0 starts the single background polling thread on that instance. On
 * each pass the thread sizes its per-slot buffers to the manager list under a lock, pulls one
 * frame per manager through GetNextFrame, runs the matching ProcessingWrapper processor, and
 * raises ProcessedFrame and ImageTransaction on manager 0. Source, Destination and Sensor build
 * the native config objects that SetSource, AddDestination and ConfigureSensor hand down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using Ralveto.FrameProcessing;
using Ralveto.Drivers.Grabbers.NanEye;
using System.Drawing.Imaging;

namespace Ralveto.Drivers.Grabbers.NanEye
{
    #region Manager

    /// <summary>
    /// Each instance addresses one native manager through its number, while the static members hold
    /// the shared list and the single polling thread. Because that thread runs on instance 0, its
    /// events, IsCapturing flag, frame buffers and push-button state are all manager 0's.
    /// </summary>
    public class Manager
    {
        #region " Variables"

        //Multi connections

        private int _managerNumber = 0;

        /// <summary>
        /// There is one thread for all managers. Constructing manager 0 replaces it, and Free,
        /// ClearManager and the finalizer abort it.
        /// </summary>
        private static Thread thrPoolImages;

        //Source
        private Source src;

        //Sensor
        private Sensor sen;

        /// <summary>
        /// SetSource registers this delegate with the native side. Holding it in a field keeps it
        /// reachable for as long as the manager is, which a native callback requires.
        /// </summary>
        private RetryBoardEvent retryBoardEvent;

        #endregion

        #region "Public Functions"
        /// <summary>
        /// Writes to sen, so ConfigureSensor must have stored a sensor first. The zeroed exposure
        /// exists only in the managed object until that sensor is passed to the native side again.
        /// </summary>
        public int GetNumberDevices()
        {
            // Clear exposure
            sen.Exposure = 0;

            return CppInterface.NumberDevices();
        }
        #region RetryBoardEvent

        /// <summary>
        /// Runs when the native side calls back through retryBoardEvent. It runs on the thread the
        /// native side uses and does nothing more than print when no handler is attached.
        /// </summary>
        private void GotErrorEvent()
        {
            Console.WriteLine("Got error on awcore.dll -> Passing to higher level");

            if (BoardErrorEvent != null)
            {
                BoardErrorEvent(this, new System.EventArgs());
            }
        }

        #endregion
        #endregion

        #region "Events"

        /// <summary>
        /// Only the polling loop raises these two frame events, and it raises them on manager 0.
        /// Handlers attached to other managers therefore receive no frames, and the sensor index
        /// travels inside the event arguments.
        /// </summary>
        public event System.EventHandler<OnImageReceivedBitmapEventArgs> ProcessedFrame;
        /// <summary>
        /// Reports failures caught in either catch block of the polling loop, which keeps running
        /// afterwards.
        /// </summary>
        public event System.EventHandler<OnExceptionEventArgs> Exception;
        public event System.EventHandler<ImageReceivedEventArgs> ImageTransaction;
        public event System.EventHandler BoardErrorEvent;

        #endregion

        #region "Properties"


        private bool _isCapturing;
        /// <summary>
        /// The polling loop reads only manager 0's flag. When it is false, frames are still pulled
        /// from the boards and push-button changes still fire, but nothing is processed and no
        /// frame events are raised.
        /// </summary>
        public bool IsCapturing
        {
            get { return _isCapturing; }
            set { _isCapturing = value; }
        }

        #endregion

        #region "Public Methods"

        public void SetCorrectionLine(Sensor _sen,bool state)
        {
            // The last argument is always 0, so this call targets manager 0 whichever instance it
            // is called on.
            CppInterface.SetLineCorrection(_sen.CallStruct, state, 0);
        }
        #endregion

        #region " Private Methods"

        private void PoolImages()
        {
            // The 250 defaults are overwritten by manager 0's dimensions, which are read once
            // between two one-second waits. Every buffer made below, including slots added later,
            // keeps that size.
            int Frame_width = 250;
            int Frame_height = 250;
            Thread.Sleep(1000);
            CppInterface.GetFrameDimensions(out Frame_width, out Frame_height, 0);
            Thread.Sleep(1000);
            
            Stopwatch swProcessing;

            int cFrames = 0;

            // These are fields of the instance running the loop. Each list starts with one slot,
            // and the lock block below grows or trims it.
            rawFrame = new List<RawFrame>();
            argbFrame = new List<ArgbFrame>();
            rawFrame.Add(new RawFrame(Frame_width,Frame_height));
            argbFrame.Add(new ArgbFrame(Frame_width,Frame_height));
            // Reported processing time in milliseconds. A slower run raises it, and on a counter
            // value divisible by 30 it is reset to the latest run, so runs of 5 then 3 ms keep it
            // at 5 until such a counter, when it drops to 3.
            float MaxMiliseconds = 1;
            // Holds the processed image per sensor index. GetNextFrame sets SenId to the slot
            // index, so im[senId] and im[c] below refer to the same slot.
            List<ImageData> im = new List<ImageData>();
            imageReceived = new List<OnImageReceivedBitmapEventArgs>();
            ImageTransactionFrame = new List<ImageReceivedEventArgs>();
            im.Add(new ImageData());
            
            List<System.Drawing.Bitmap> ims = new List<System.Drawing.Bitmap>();
            ims.Add(new Bitmap(Frame_width,Frame_height,System.Drawing.Imaging.PixelFormat.Format32bppRgb));

            // Both values are in milliseconds from the frame time stamps. The first rate divides
            // by the whole first time stamp, because lastTimestamp starts at 0.
            double lastFps = 0;
            double lastTimestamp = 0;

            // Runs until the thread is aborted. As a background thread it also ends with the
            // process.
            while (true)
            {
                try
                {
                    // The number of processors. While it is zero the pass only sleeps, and
                    // otherwise it caps which SenId values are processed.
                    int sensors = ProcessingWrapper.pr.Count;
                    if (sensors > 0)
                    {
                        // Keeps rawFrame, argbFrame, ims and im the same length as Instances,
                        // because GetNextFrame and the event loop index all of them by instance
                        // position. The lock keeps Instances unchanged until the frames are read.
                        bool isvalid;
                        lock (thisLock)
                        {
                            // For example, with three listed managers and one slot, two slots are
                            // added. After ReleaseInstances drops the list to two, the last slot
                            // is removed on the next pass.
                            while (rawFrame.Count != Instances.Count)
                            {
                                if (rawFrame.Count < Instances.Count)
                                {
                                    rawFrame.Add(new RawFrame(Frame_width, Frame_height));
                                    argbFrame.Add(new ArgbFrame(Frame_width, Frame_height));
                                    ims.Add(new Bitmap(Frame_width, Frame_height, System.Drawing.Imaging.PixelFormat.Format32bppRgb));
                                    im.Add(new ImageData());
                                }
                                else
                                {
                                    rawFrame.RemoveAt(rawFrame.Count - 1);
                                    argbFrame.RemoveAt(argbFrame.Count - 1);
                                    ims.RemoveAt(ims.Count - 1);
                                    im.RemoveAt(im.Count - 1);
                                }
                            }
                        
                            // This runs on manager 0 but reads every listed manager by index.
                            // GetNextFrame returns true when at least one slot got a frame.
                            isvalid = GetNextFrame(argbFrame,rawFrame);
                        }
                        cFrames++;
                        try
                        {
                            if (IsCapturing)
                            {
                                if (isvalid)
                                {
                                    // Slot 0's hardware counter decides for the whole pass. With
                                    // FramesNumber 3, counters 3 and 6 go through while 4 and 5
                                    // skip every sensor's processing and events. The continue also
                                    // skips the 1 ms sleep at the end of the loop.
                                    if (rawFrame[0].FrameCounter % (ProcessingWrapper.pr[rawFrame[0].SenId].skipFrames.FramesNumber) != 0)
                                    {
                                        _frameCounter++;
                                        continue;
                                    }

                                    // The rate is measured only on sensor 0's frames; a pass without
                                    // one still processes the frames the other sensors delivered.
                                    if (rawFrame[0].SenId==0 && rawFrame[0].Valid==1)
                                    {
                                        // With time stamps of 1000 ms and then 1033.3 ms this
                                        // gives 1000 / 33.3, about 30 frames per second.
                                        lastFps = 1000/(rawFrame[0].TimeStamp.TotalMilliseconds-lastTimestamp);
                                        lastTimestamp = rawFrame[0].TimeStamp.TotalMilliseconds;
                                    }
                                    // The counter is a byte, so after 255 it wraps to 0. Both the
                                    // value in the events and the every-30 reset of MaxMiliseconds
                                    // follow that wrap.
                                    _frameCounter++;
                                    foreach (RawFrame f in rawFrame)
                                    {
                                        // Only sensors that have a matching processor and a valid
                                        // frame are processed. senId and frameMiliseconds are left
                                        // holding the last sensor processed, and the events below
                                        // use its time stamp.
                                        if ((f.SenId < sensors) && (f.Valid==1))
                                        {
                                            // Convert.ToUInt32 rounds the double to the nearest
                                            // integer. It throws OverflowException for values
                                            // outside the uint range, which lands in the inner
                                            // catch.
                                            frameMiliseconds = Convert.ToUInt32(f.TimeStamp.TotalMilliseconds);
                                            senId = f.SenId;
                                            // The stopwatch times only the processing run and the
                                            // copy of its output into im.
                                            swProcessing = Stopwatch.StartNew();
                                            ProcessingWrapper.pr[senId].RunImageProcessingAlgorithms(f.Data, 1);
                                            im[senId] = ProcessingWrapper.pr[senId].imageData;
                                            swProcessing.Stop();

                                            // measures time
                                            if (swProcessing.ElapsedMilliseconds > MaxMiliseconds || _frameCounter % 30 == 0)
                                            {
                                                MaxMiliseconds = swProcessing.ElapsedMilliseconds;
                                            }
                                        }
                                    }
                                    int c = 0;
                                    // Raises one event pair per new frame. The slot index c is used
                                    // as the sensor index for im and for the FPGA address.
                                    foreach (RawFrame f in rawFrame)
                                    {
                                        if (this.ProcessedFrame != null && f.Valid == 1)
                                        {
                                            // A valid slot skipped above because it has no
                                            // processor still raises these events and carries
                                            // whatever im[c] held before. The time stamp belongs
                                            // to the last sensor processed.
                                            this.ProcessedFrame(this, new OnImageReceivedBitmapEventArgs(_frameCounter, f.Width, f.Height, 10, frameMiliseconds, MaxMiliseconds, im[c], c, GetFpgaSensorAddress(c)));
                                        }
                                        if (ImageTransaction != null && f.Valid == 1)
                                        {
                                            // Carries the processed image's two-byte raw pixels,
                                            // not the raw frame read from the board.
                                            ImageTransaction(this, new ImageReceivedEventArgs(_frameCounter, f.Width, f.Height, 10, frameMiliseconds, im[c].dataRawPixels2Byte, c));
                                        }

                                        c++;
                                    }
                                    c = 0;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while processing or in a handler is reported, and the loop
                            // continues with the next pass after the 1 ms wait.
                            Thread.Sleep(1);
                            if (Exception != null)
                            {
                                Exception(this, new OnExceptionEventArgs(ex));
                            }
                        }

                    }

                    Thread.Sleep(1);
                }
                catch (Exception ex)
                {
                    // Handles failures outside the processing block, such as in slot resizing or
                    // GetNextFrame. If capture is on, manager 0's last sensor is sent again
                    // through ConfigureSensor, then the loop waits 100 ms before the next pass.
                    if (Exception != null)
                    {
                        Exception(this, new OnExceptionEventArgs(ex));
                    }
                    try
                    {
                        if (IsCapturing)
                        {
                            this.ConfigureSensor(sen);
                        }
                    }
                    catch
                    {

                    }
                    Thread.Sleep(100);
                }
            }
        }

        #endregion

        #region "Fields"
        /// <summary>
        /// Guards Instances, which callers change while the polling thread reads it.
        /// </summary>
        private static object thisLock = new Object();
        /// <summary>
        /// A manager's position in this list equals the number passed to ManagerInit. Constructing
        /// manager 0 replaces the list with an empty one, and GetInstance then adds managers to
        /// that new list.
        /// </summary>
        private static List<Manager> Instances = new List<Manager>();
        /// <summary>
        /// Only GetInstance calls this constructor. The native interface version must match the
        /// constant exactly before any native manager is initialized, and a mismatch throws
        /// BadImageFormatException.
        /// </summary>
        private Manager(int ManagerNumber)
        {
            try
            {
                int interfaceVersion = CppInterface.GetDllVersion();
                if (interfaceVersion != 0x03000000)
                    throw new BadImageFormatException("Ralveto core DLL has different interface version.");
                // The delegate is created before ManagerInit, so it already exists when SetSource
                // registers it.
                retryBoardEvent = new RetryBoardEvent(this.GotErrorEvent);
                CppInterface.HandleError(CppInterface.ManagerInit(ManagerNumber));
                CppInterface.IsSourceDefined = true;

                if (ManagerNumber == 0)
                {
                    Instances = new List<Manager>();
                    try
                    {
                        // On the first manager 0 there is no thread yet. The catch absorbs that
                        // failure and prints a line.
                        thrPoolImages.Abort();
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Trying to abort thrPoolImages thread");
                    }
                    // The thread runs PoolImages on this instance. That is why the loop's buffers,
                    // flags and events belong to manager 0.
                    thrPoolImages = new Thread(this.PoolImages);
                    thrPoolImages.IsBackground = true;
                    thrPoolImages.Priority = ThreadPriority.Highest;
                    thrPoolImages.Start();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The finalizer tears down all native managers and the shared thread. A manager no longer
        /// listed was released when it left the list (or never came up), and the managers and
        /// thread now running belong to others, so it leaves them alone.
        /// </summary>
        ~Manager()
        {
            if (!Instances.Contains(this))
                return;
            // Deinitializes every listed native manager by index, then stops the shared thread.
            for (int i = 0; i < Instances.Count; i++)
            {
                CppInterface.HandleError(CppInterface.ManagerDeInit(i));
            }
            thrPoolImages.Abort();
        }

        /// <summary>
        /// Deinitializes every listed native manager and aborts the thread without taking the lock
        /// or emptying the list. GetInstance keeps returning the same instances afterwards, because
        /// their numbers are still below the count.
        /// </summary>
        public static void Free()
        {
            for (int i = 0; i < Instances.Count; i++)
            {
                CppInterface.HandleError(CppInterface.ManagerDeInit(i));
            }
            thrPoolImages.Abort();
        }

        /// <summary>
        /// Keeps the first NumSen managers and disposes the rest. For example, with four managers
        /// and NumSen 2, managers 2 and 3 are disposed and two entries are removed. The lock covers
        /// the whole if statement, and the polling loop trims its slots on the next pass.
        /// </summary>
        public static void ReleaseInstances(int NumSen)
        {
            lock (thisLock)
            if (Instances.Count > NumSen)
            {
                for (int i = NumSen; i < Instances.Count; i++)
                {
                    Instances[i].Dispose();
                }
                Instances.RemoveRange(NumSen, Instances.Count - NumSen);
            }
        }

        /// <summary>
        /// Empties the list under the lock after deinitializing every manager and aborting the
        /// thread. The next GetInstance then rebuilds the list from manager 0, whose constructor
        /// starts a new thread.
        /// </summary>
        public static void ClearManager()
        {
            lock (thisLock)
            {
                for (int i = 0; i < Instances.Count; i++)
                {
                    CppInterface.HandleError(CppInterface.ManagerDeInit(i));
                }
                thrPoolImages.Abort();
                Instances.RemoveRange(0,Instances.Count);
            }
        }

        #endregion

        #region "Interface"

        /// <summary>
        /// Creates any missing managers in ascending order up to the one asked for, so with one
        /// listed manager GetInstance(3) creates managers 1, 2 and 3. If a constructor throws, the
        /// managers already added stay listed and the failing one is not.
        /// </summary>
        public static Manager GetInstance(int managerNumber = 0)
        {
            lock (thisLock)
            {
                if (managerNumber >= Instances.Count)
                {
                    for (int i = Instances.Count; i < managerNumber + 1; i++)
                    {
                        Manager m = new Manager(i);
                        m._managerNumber = i;
                        Instances.Add(m);
                    }
                }
                return Instances[managerNumber];
            }
        }

        public int GetManagerNumber()
        {
            return _managerNumber;
        }

        /// <summary>
        /// Registers the source's config, starts the source on this manager number, which the
        /// source then remembers for Stop and queries, stores it, and finally registers the error
        /// callback.
        /// </summary>
        public void SetSource(Source source)
        {
            CppInterface.HandleError(CppInterface.SetSource(source.CallStruct, _managerNumber));
            source.Start(_managerNumber);
            this.src = source;
            CppInterface.HandleError(CppInterface.SetEventHandler(_managerNumber, retryBoardEvent));
        }

        /// <summary>
        /// This and the wrappers below pass their arguments to the native call for this manager
        /// number and give the return code to HandleError.
        /// </summary>
        public void SetBinFile(string file)
        {
            CppInterface.HandleError(CppInterface.SetBinFile(file, _managerNumber));
        }

        public void IsDebug(bool debug)
        {
            CppInterface.HandleError(CppInterface.IsDebug(debug, _managerNumber));
        }

        public void ActivateLineCorrection(bool value)
        {
            // The bool becomes 1 for true and 0 for false.
            CppInterface.HandleError(CppInterface.ActivateCorrectionMode(Convert.ToUInt32(value), _managerNumber));
        }

        public void SetSensor(int id)
        {
            CppInterface.HandleError(CppInterface.SetSensor(id, _managerNumber));
        }

        public void SetFPGAValue(uint address, uint value)
        {
            CppInterface.HandleError(CppInterface.SetFPGAData(address, value, _managerNumber));
        }

        public int GetFpgaSensorAddress()
        {
            return CppInterface.GetFpgaSensorAddress(_managerNumber);
        }

        /// <summary>
        /// Takes any manager index. The polling loop uses it with the slot index to tag each frame
        /// event.
        /// </summary>
        private int GetFpgaSensorAddress(int manId)
        {
            return CppInterface.GetFpgaSensorAddress(manId);
        }

        /// <summary>
        /// The parameter hides the field, so the target is the manager number passed in, not this
        /// instance's. Flags are stored as 0 or 1, and the native return code comes back unchecked
        /// by HandleError.
        /// </summary>
        public int SetPipeConfig(PipeConfig pip, int _managerNumber)
        {
            pip.CallStruct.BadPixelReplacementThreshold = pip.BadPixelReplacement.Value;
            pip.CallStruct.BadPixelReplacement = Convert.ToInt32(pip.BadPixelReplacement.Apply);
            pip.CallStruct.BlackLevelCorrection = Convert.ToInt32(pip.BlackLevelCorrection.Apply);
            pip.CallStruct.DeMosaic = Convert.ToInt32(pip.DeMosaic.Enable);
            pip.CallStruct.PixelAdjustRed = pip.DeMosaic.PixelAdjustRed;
            pip.CallStruct.PixelAdjustGreen1 = pip.DeMosaic.PixelAdjustGreen1;
            pip.CallStruct.PixelAdjustGreen2 = pip.DeMosaic.PixelAdjustGreen2;
            pip.CallStruct.PixelAdjustBlue = pip.DeMosaic.PixelAdjustBlue;
            pip.CallStruct.RedMatrixCol0 = pip.DeMosaic.RedMatrixCol0;
            pip.CallStruct.RedMatrixCol1 = pip.DeMosaic.RedMatrixCol1;
            pip.CallStruct.RedMatrixCol2 = pip.DeMosaic.RedMatrixCol2;
            pip.CallStruct.GreenMatrixCol0 = pip.DeMosaic.GreenMatrixCol0;
            pip.CallStruct.GreenMatrixCol1 = pip.DeMosaic.GreenMatrixCol1;
            pip.CallStruct.GreenMatrixCol2 = pip.DeMosaic.GreenMatrixCol2;
            pip.CallStruct.BlueMatrixCol0 = pip.DeMosaic.BlueMatrixCol0;
            pip.CallStruct.BlueMatrixCol1 = pip.DeMosaic.BlueMatrixCol1;
            pip.CallStruct.BlueMatrixCol2 = pip.DeMosaic.BlueMatrixCol2;
            pip.CallStruct.Brightness = pip.Brightness;
            return CppInterface.SetPipeConfig(pip.CallStruct, _managerNumber);
        }

        /// <summary>
        /// Any failure here, including a native error, is swallowed, so callers get no signal. The
        /// processor updated is this manager's, the one at its manager number.
        /// </summary>
        public void ConfigureSensor(Sensor sensor)
        {
                try
                {
                    CppInterface.HandleError(CppInterface.ConfigureSensor(sensor.CallStruct, _managerNumber));
                    // Stored after the native call, so the polling loop's retry resends the last
                    // sensor passed here.
                    sen = sensor;
                    // The processing wrapper may not exist yet, or may have fewer processors than
                    // managers; the native configuration has still been applied in those cases.
                    if (ProcessingWrapper.pr == null)
                        return;
                    if (ProcessingWrapper.pr.Count <= _managerNumber)
                        return;
                    // Gain goes both to the processor and to its reset-line sensor, and exposure
                    // becomes the reset line's RowsInReset.
                    ProcessingWrapper.pr[_managerNumber].SensorGain = sen.Gain;
                    ProcessingWrapper.pr[_managerNumber].resetLine.sensor.RowsInReset = sen.Exposure;
                    ProcessingWrapper.pr[_managerNumber].resetLine.sensor.Gain = sen.Gain;
                }
                catch
                {
                }
            
        }

        public void AddDestination(Destination destination)
        {
            // Recorded so that GetDestinationInfo later queries the same manager.
            destination._manager = _managerNumber;
            // The native call fills the handle through the out argument. Until then it stays -1.
            CppInterface.HandleError(CppInterface.AddDestination(out destination._handle, destination.CallStruct, _managerNumber));
        }

        public void FinishDestination(Destination destination)
        {
            // Uses this manager's number, not the one recorded on the destination.
            CppInterface.HandleError(CppInterface.FinishDestination(destination._handle, _managerNumber));
        }

        public XyPairInt GetFrameDimensions()
        {
            int width = 0;
            int height = 0;
            CppInterface.HandleError(CppInterface.GetFrameDimensions(out width, out height, _managerNumber));
            return new XyPairInt(width, height);
        }

        #region " Private Variable"
        private System.Collections.Generic.List<ArgbFrame> argbFrame;
        private System.Collections.Generic.List<RawFrame> rawFrame;
        private System.Collections.Generic.List<OnImageReceivedBitmapEventArgs> imageReceived;
        private System.Collections.Generic.List<ImageReceivedEventArgs> ImageTransactionFrame;
        /// <summary>
        /// A byte that wraps from 255 to 0. It counts frames that the skip check passed, plus the
        /// passes it skipped.
        /// </summary>
        private Byte _frameCounter;
        private UInt32 frameMiliseconds;
        private int senId;
        #endregion

        /// <summary>
        /// Pulls at most one frame from each listed manager into slot i. The caller must supply
        /// lists at least as long as Instances, which the polling loop ensures under its lock. The
        /// result is true when any slot received a frame.
        /// </summary>
        public bool GetNextFrame(System.Collections.Generic.List<ArgbFrame> argbFrame, System.Collections.Generic.List<RawFrame> rawFrame)
        {
            UInt64 timestamp;
            int validframe = 0;
            byte counter, pushbtn;
            // Both sizes come from this instance's manager, through two native calls, and are used
            // for every slot.
            int width = GetFrameDimensions().X;
            int height = GetFrameDimensions().Y;
            int isvalid = 0;
            for (int i = 0; i < Instances.Count; i++)
            {
                
                // For 250 by 250 pixels this allocates 62,500 ushorts and 125,000 bytes. Fresh
                // arrays are made for each slot on each pass.
                ushort[] rawData = new ushort[width * height];
                byte[] rawDataByte = new byte[width * height*2];

                CppInterface.HandleError(CppInterface.GetNextFrame(argbFrame == null ? null : argbFrame[i].Data, rawFrame == null ? null : rawData, out timestamp, rawFrame == null ? null : rawDataByte, out counter, out pushbtn, out isvalid, i));
                // A board without a new frame leaves its slot not valid, so no stale frame is used again.
                rawFrame[i].Valid = isvalid;argbFrame[i].Valid = isvalid;

                if (isvalid == 1)
                {
                    if (argbFrame != null)
                        argbFrame[i].SetTimeStamp(timestamp);
                    if (rawFrame != null)
                        rawFrame[i].SetTimeStamp(timestamp);
                    rawFrame[i].FrameCounter = counter;
                    argbFrame[i].FrameCounter = counter;
                    rawFrame[i].SenId = i;
                    rawFrame[i].Data = (ushort[])rawData.Clone();
                    rawFrame[i].RawDataByte = (byte[])rawDataByte.Clone();
                    // With several valid slots, the last one's button value wins. A change raises
                    // OnPushButton on this instance.
                    this.pushButton = pushbtn;
                    validframe = isvalid;
                }
                else
                    System.Threading.Thread.Sleep(10);

            }
            // validframe becomes 1 at the first valid slot and never goes back to 0, so one valid
            // slot is enough.
            return Convert.ToBoolean(validframe);
        }
        #region  "Event pushButton"
        private byte _pushButton;
        public event System.EventHandler OnPushButton;
        protected virtual void pushButtonChanged()
        {
            if (this.OnPushButton != null)
            {
                this.OnPushButton(this, System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// The event fires only on a change. A move from 0 to 1 raises it once, and further reads
        /// of 1 raise nothing.
        /// </summary>
        public byte pushButton
        {
            get
            {
                return _pushButton;
            }
            set
            {
                if ((_pushButton != value))
                {
                    _pushButton = value;
                    this.pushButtonChanged();
                }
            }
        }
        #endregion
        #endregion

        #region " Start, Stop and Dispose"

        /// <summary>
        /// Only sets the flag. The polling loop reads manager 0's flag, so calling this on another
        /// manager does not start processing.
        /// </summary>
        public void StartCapture()
        {
            IsCapturing = true;
        }

        public void StopCapture()
        {
            IsCapturing = false;
        }

        /// <summary>
        /// Deinitializes this manager's native manager only, so the others stay in use. Native
        /// return codes are ignored here.
        /// </summary>
        public void Dispose()
        {
            System.Console.WriteLine("ENTERING DISPOSE");
            CppInterface.ManagerDeInit(_managerNumber);

        }

        #endregion

    }
    #endregion

    #region " Source"

    /// <summary>
    /// Builds the native source config once at construction. Subclasses choose the type code and
    /// the name string, and the internal constructor keeps construction inside this assembly.
    /// </summary>
    public abstract class Source
    {
        #region "Const"

        internal const int SourceSensor = 0;
        internal const int SourceFile = 1;
        internal const int SourcePatternGenerator = 2;

        #endregion

        /// <summary>
        /// Device index used by Stop, Pause, Seek and GetSourceInfo: the one given at construction
        /// until Start, then the one the source was started on.
        /// </summary>
        private int __deviceId;
        /// <summary>
        /// Its members are set through this property after assignment, so it is a reference type
        /// shared with the native calls.
        /// </summary>
        internal CppInterface.SourceConfig CallStruct { get; private set; }

        internal Source(int type, string sourceName, int _deviceId = 0)
        {
            __deviceId = _deviceId;
            CppInterface.SourceConfig sourceConfig = new CppInterface.SourceConfig();
            sourceConfig.Type = type;
            sourceConfig.SourceName = sourceName;
            this.CallStruct = sourceConfig;
        }

        #region "Properties"

        /// <summary>
        /// Called by Manager.SetSource with the manager number, which the source's other calls
        /// then address.
        /// </summary>
        public void Start(int deviceId)
        {
            __deviceId = deviceId;
            CppInterface.HandleError(CppInterface.Start(deviceId));
            
        }

        public void Stop()
        {
            CppInterface.HandleError(CppInterface.Stop(__deviceId));
        }

        public void Pause()
        {
            CppInterface.HandleError(CppInterface.Pause(__deviceId));
        }

        public void Seek(int frame)
        {
            CppInterface.HandleError(CppInterface.Seek(frame, __deviceId));
        }

        /// <summary>
        /// Each of these properties makes its own native query through GetSourceInfo, so reading
        /// three of them makes three calls.
        /// </summary>
        public bool Pausable
        {
            get { return CppInterface.ToBool(GetSourceInfo().Pauseable); }
        }

        public bool Seekable
        {
            get { return CppInterface.ToBool(GetSourceInfo().Seekable); }
        }

        public int Fps
        {
            get { return GetSourceInfo().Fps; }
        }

        public int FrameCount
        {
            get { return GetSourceInfo().FrameCount; }
        }

        public int Current
        {
            get { return GetSourceInfo().Current; }
        }

        #endregion

        #region "Interface"

        public int Type
        {
            get { return this.CallStruct.Type; }
        }

        private String SourceName
        {
            get { return this.CallStruct.SourceName; }
        }

        /// <summary>
        /// Queries the device index held in __deviceId, which is the manager number once Start has
        /// run.
        /// </summary>
        internal CppInterface.SourceInfo GetSourceInfo()
        {
            CppInterface.SourceInfo sourceInfo = new CppInterface.SourceInfo();
            CppInterface.HandleError(CppInterface.GetSourceInfo(sourceInfo, __deviceId));
            return sourceInfo;
        }

        #endregion
    }

    public class SensorSource : Source
    {
        /// <summary>
        /// The source type is always SourceSensor.
        /// </summary>
        public SensorSource(int deviceId)
            : base(SourceSensor, "", deviceId)
        {
        }
    }

    public class FileSource : Source
    {
        /// <summary>
        /// The device index stays 0 until Start gives it the manager number.
        /// </summary>
        public FileSource(string fileName)
            : base(SourceFile, fileName)
        {
        }
    }

    public class PatternGeneratorSource : Source
    {
        public enum PatternType
        {
            White = 0,
            Blue = 1,
            Green = 2,
            Red = 3,
            WhiteBpr = 4,
            RunningLine = 5
        }

        /// <summary>
        /// The name joins width, height and pattern name with colons. For example, 320, 240 and
        /// Blue give "320:240:Blue".
        /// </summary>
        public PatternGeneratorSource(int width, int height, PatternType type)
            : base(SourcePatternGenerator, String.Format("{0}:{1}:{2}", width, height, type.ToString()))
        {
        }
    }

    #endregion

    #region " Destination"

    /// <summary>
    /// Holds the native destination config. The handle and manager number are filled in by
    /// Manager.AddDestination.
    /// </summary>
    public abstract class Destination
    {
        #region "Const"

        internal const int DestinationFile = 0;

        #endregion

        internal CppInterface.DestinationConfig CallStruct { get; private set; }
        /// <summary>
        /// Stays -1 until AddDestination gives it the native handle.
        /// </summary>
        internal int _handle = -1;
        /// <summary>
        /// The manager Manager.AddDestination added the destination to.
        /// </summary>
        internal int _manager;

        internal Destination(int type, string destinationName)
        {
            CppInterface.DestinationConfig destinationConfig = new CppInterface.DestinationConfig();
            destinationConfig.Type = type;
            destinationConfig.DestinationName = destinationName;
            this.CallStruct = destinationConfig;
        }

        /// <summary>
        /// Queries the manager the destination was added to.
        /// </summary>
        internal CppInterface.DestinationInfo GetDestinationInfo()
        {
            CppInterface.DestinationInfo destinationInfo = new CppInterface.DestinationInfo();
            CppInterface.HandleError(CppInterface.GetDestinationInfo(_handle, destinationInfo, _manager));
            return destinationInfo;
        }

        public int FrameCount
        {
            get { return GetDestinationInfo().FrameCount; }
        }
    }

    public class FileDestination : Destination
    {
        public FileDestination(string fileName)
            : base(DestinationFile, fileName)
        {
        }
    }

    #endregion

    #region " Sensor"

    /// <summary>
    /// Wraps the native sensor object that ConfigureSensor sends to a board. Setters only change
    /// that object, so a change reaches the board only when the sensor is passed to ConfigureSensor
    /// again.
    /// </summary>
    public class Sensor
    {
        internal CppInterface.Sensor CallStruct { get; private set; }

        public Sensor(int gain, int offset, int exposure, double digiPot)
        {
            CppInterface.Sensor sensor = new CppInterface.Sensor();
            sensor.Gain = gain;
            sensor.Offset = offset;
            sensor.Exposure = exposure;
            sensor.DigiPot = digiPot;
            this.CallStruct = sensor;
            // Set through CallStruct after the assignment, which changes the same object the
            // native calls receive. Both of the first two constructors do this.
            this.CallStruct.DoLineCorrectionChange = true;
        }
        public Sensor(int gain, int offset, int exposure, int vref_cds, int vrst_pixel, double digiPot)
        {
            CppInterface.Sensor sensor = new CppInterface.Sensor();
            sensor.Gain = gain;
            sensor.Offset = offset;
            sensor.Exposure = exposure;
            sensor.vref_cds = vref_cds;
            sensor.vrst_pixel = vrst_pixel;
            sensor.DigiPot = digiPot;
            this.CallStruct = sensor;
            this.CallStruct.DoLineCorrectionChange = true;
        }
        public int Gain
        {
            get { return this.CallStruct.Gain; }
            set { this.CallStruct.Gain = value; }
        }

        public int Offset
        {
            get { return this.CallStruct.Offset; }
            set { this.CallStruct.Offset = value; }
        }

        public int Exposure
        {
            get { return this.CallStruct.Exposure; }
            set { this.CallStruct.Exposure = value; }
        }

        public double DigiPot
        {
            get { return this.CallStruct.DigiPot; }
            set { this.CallStruct.DigiPot = value; }
        }

        public int Vref_Cds
        {
            get { return this.CallStruct.vref_cds; }
            set { this.CallStruct.vref_cds = value; }
        }

        public int Vrst_Pixel
        {
            get { return this.CallStruct.vrst_pixel; }
            set { this.CallStruct.vrst_pixel = value; }
        }

        public int UpdateRegister
        {
            get { return this.CallStruct.UpdateRegister; }
            set { this.CallStruct.UpdateRegister = value; }
        }

        public int UpdateDigipot
        {
            get { return this.CallStruct.UpdateDigipot; }
            set { this.CallStruct.UpdateDigipot = value; }
        }

        public int Address
        {
            get { return this.CallStruct.Address; }
            set { this.CallStruct.Address = value; }
        }

        public int LedValue
        {
            get { return this.CallStruct.LedValue; }
            set { this.CallStruct.LedValue = value; }
        }

        public bool LedState
        {
            get { return this.CallStruct.LedState; }
            set { this.CallStruct.LedState = value; }
        }

        public bool DoLineCorrectionChange
        {
            get { return this.CallStruct.DoLineCorrectionChange; }
            set { this.CallStruct.DoLineCorrectionChange = value; }
        }
        public double DAC_DREG0
        {
            get { return this.CallStruct.DAC_DREG0; }
            set { this.CallStruct.DAC_DREG0 = value; }
        }
        public double DAC_DREG1
        {
            get { return this.CallStruct.DAC_DREG1; }
            set { this.CallStruct.DAC_DREG1 = value; }
        }
        public double DAC_DREG2
        {
            get { return this.CallStruct.DAC_DREG2; }
            set { this.CallStruct.DAC_DREG2 = value; }
        }
        public int DAC_DREGEN_REG {
            get { return this.CallStruct.DAC_DREGEN_REG; }
            set { this.CallStruct.DAC_DREGEN_REG = value; }
        }

        public double DAC_DSTEP1
        {
            get { return this.CallStruct.DAC_DSTEP1; }
            set { this.CallStruct.DAC_DSTEP1 = value; }
        }

        public double DAC_DSTEP2 {
            get { return this.CallStruct.DAC_DSTEP2; }
            set { this.CallStruct.DAC_DSTEP2 = value; }
        }

        /// <summary>
        /// Fills a different set of registers and leaves DoLineCorrectionChange, Gain and Exposure
        /// at the object's defaults. ConfigureSensor still copies Gain and Exposure into the
        /// processor.
        /// </summary>
        public Sensor(int _ADCGain, int _VrstPixDAC, int _CVCCurrent, int _ADCMode, int _LVDSCurrent,
            int _Exposure3A, int _DelayProg, int _MCLK_DIV, int _UpdateRegister, int _UpdateDigipot)
        {
            CppInterface.Sensor sensor = new CppInterface.Sensor();
            sensor.ADCGain = _ADCGain;
            sensor.VrstPixDAC = _VrstPixDAC;
            sensor.CVCCurrent = _CVCCurrent;
            sensor.ADCMode = _ADCMode;
            sensor.LVDSCurrent = _LVDSCurrent;
            sensor.Exposure3A = _Exposure3A;
            sensor.DelayProg = _DelayProg;
            sensor.MCLK_DIV = _MCLK_DIV;
            sensor.UpdateRegister = _UpdateRegister;
            sensor.UpdateDigipot = _UpdateDigipot;
            this.CallStruct = sensor;
        }

        public int ADCGain
        {
            get { return this.CallStruct.ADCGain; }
            set { this.CallStruct.ADCGain = value; }
        }

        public int VrstPixDAC
        {
            get { return this.CallStruct.VrstPixDAC; }
            set { this.CallStruct.VrstPixDAC = value; }
        }

        public int CVCCurrent
        {
            get { return this.CallStruct.CVCCurrent; }
            set { this.CallStruct.CVCCurrent = value; }
        }

        public int ADCMode
        {
            get { return this.CallStruct.ADCMode; }
            set { this.CallStruct.ADCMode = value; }
        }

        public int LVDSCurrent
        {
            get { return this.CallStruct.LVDSCurrent; }
            set { this.CallStruct.LVDSCurrent = value; }
        }

        public int Exposure3A
        {
            get { return this.CallStruct.Exposure3A; }
            set { this.CallStruct.Exposure3A = value; }
        }

        public int DelayProg
        {
            get { return this.CallStruct.DelayProg; }
            set { this.CallStruct.DelayProg = value; }
        }

        public int MCLK_DIV
        {
            get { return this.CallStruct.MCLK_DIV; }
            set { this.CallStruct.MCLK_DIV = value; }
        }
    }

    /// <summary>
    /// A callback with no arguments. Manager wraps GotErrorEvent in it and registers it with the
    /// native side in SetSource.
    /// </summary>
    public delegate void RetryBoardEvent();
    #endregion
}
