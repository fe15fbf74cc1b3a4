/*
 * Runs a camera viewer: the constructor sets up a capture provider and the shared processing
 * settings in ProcessingWrapper.pr[0], and the Play button starts or stops capture and switches
 * the other controls on or off. Each processed frame reaches provider_ImageProcessed. That handler
 * checks it, clears its border, mirrors and rotates it as set, and shows it as the video box
 * background. A one-second timer hands TimeWork to the UI thread to show the frame rate, a running
 * time and the error state that provider_Exception stores. Screenshots save the latest frame as a
 * JPEG. Recording loops inside its click handler, writing an AVI through OpenCV and pumping
 * messages in WaitKey, so other handlers can run inside that loop.
 */
using Ralveto.Drivers.Grabbers;
using Ralveto.FrameProcessing;
using OpenCvSharp;
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Diagnostics;
using System.Threading;
using OpenCvSharp.Extensions;
using System.IO;
using System.Timers;
using System.Media;

namespace iDOLPHIN
{
    public partial class IDOLPHIN : Form
    {

        /// <summary>
        /// Created in AWAIBADLL. It sends frames to provider_ImageProcessed and errors to
        /// provider_Exception, and it is passed by reference to the effects dialog.
        /// </summary>
        NanEye2DNanoUSB2Provider provider;

        /// <summary>
        /// Zoom level from 0 to 3. The zoom buttons refuse to step past either end, and ZoomControl
        /// maps each level to a square video box of 250, 500, 750 or 1000 pixels.
        /// </summary>
        private int Zoom;    // zoom
        /// <summary>
        /// Direction of the last zoom step. ZoomControl reads it to move the box up and left when
        /// it grows, and down and right when it shrinks.
        /// </summary>
        private bool bZoom = true;
        /// <summary>
        /// bPlay is true while capture runs, and bRecording is the record toggle. bRecordingLoop is
        /// true only while the loop in BRecording_Click runs, so closing can wait for that loop.
        /// </summary>
        private bool bPlay, bRecording, bRecordingLoop;
        /// <summary>
        /// Toggled by Alt+F1. TimeWork writes FPSBox only while this is true.
        /// </summary>
        private bool FPSContStat;
        /// <summary>
        /// BRotation_Click counts this from 1 to 4. The frame handler turns 1 into 90 degrees, 2
        /// into 180 and 3 into -90; 0 and 4 leave the frame unrotated.
        /// </summary>
        private int Rotation;
        private bool bReverse;
        private CvVideoWriter CVwriter;
        private string ErrorTxt;
        /// <summary>
        /// CountFPS counts frames since the last timer tick and is zeroed on each tick. CountStatus
        /// counts consecutive ticks that had an error. second counts every tick since the timer
        /// started. RecodingSecond counts ticks while bRecording is true.
        /// </summary>
        private int CountFPS, CountStatus, second, RecodingSecond;
        /// <summary>
        /// BitmapIMG holds the newest frame built by the frame handler, and screenshots save it.
        /// BitmapIMG1 holds the frame last shown, and recording writes it. Both start as blank
        /// 250x250 bitmaps.
        /// </summary>
        private Bitmap BitmapIMG = new Bitmap(250, 250);
        private Bitmap BitmapIMG1 = new Bitmap(250, 250);
        private byte CountFPSAPI;
        private float CountTimeAPI;
        /// <summary>
        /// Raises Elapsed on a thread-pool thread, so its handler must reach the UI thread before
        /// it touches any control.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// Root folder for screenshots and recordings. MKDir creates it at start, and the folder
        /// button creates it again if it is missing.
        /// </summary>
        private string pathName;
        /// <summary>
        /// Rebuilt on every screenshot and every recording from pathName and the current time.
        /// </summary>
        private string saveFileDirectory;
        private string saveFile;
        /// <summary>
        /// Effect settings shared by reference with EffectsForm: [0] is the target grey value, [1]
        /// to [4] are the four colour gains times 100, and [5] to [7] are the values last written
        /// by three register payloads.
        /// </summary>
        private int[] EffectValue = new int[8];

        public IDOLPHIN()
        {
            InitializeComponent();

            // The timer starts at construction, so the second counter runs from form creation and
            // not from Play.
            timer.Interval = 1000;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            timer.Start();

            // transparent image
            Bitmap normalFish = new Bitmap(VideoBox.Image);
            // DimGray areas of the overlay become transparent, so the frame drawn as the
            // background image shows through them.
            normalFish.MakeTransparent(Color.DimGray);
            VideoBox.Image = normalFish;
            Thread.Sleep(100);

            pathName = @"C:\iDOLPHIN_IMG";


            // The controls stay disabled until Play. The provider must exist before Play calls
            // StartCapture, and the image folder must exist before anything is saved.
            ModePause();
            AWAIBADLL();
            MKDir();
        }

       


        /**************(START FUNCTION)***************/

        private void ModePlay()
        {
            // Enables the eight controls that need a running capture. BDICOM and BInformation are
            // not touched here and keep the disabled state the designer gives them.
            BZoomIn.Enabled = true;
            BZoomOut.Enabled = true;
            BRotation.Enabled = true;
            BReverse.Enabled = true;
            BRecording.Enabled = true;
            BScreenshot.Enabled = true;
            BEffects.Enabled = true;
            BFolder.Enabled = true;
        }


        private void ModePause()
        {
            BZoomIn.Enabled = false;
            BZoomOut.Enabled = false;
            BRotation.Enabled = false;
            BReverse.Enabled = false;
            BRecording.Enabled = false;
            BScreenshot.Enabled = false;
            BEffects.Enabled = false;
            BFolder.Enabled = false;
        }


        /// <summary>
        /// Creates pathName when it is missing. DirectoryInfo.Create also creates any missing
        /// parent folders.
        /// </summary>
        private void MKDir()
        {
            DirectoryInfo DI = new DirectoryInfo(pathName);

            if (!(DI.Exists))
            {
                DI.Create();
            }
        }


        /// <summary>
        /// Builds the provider, hooks its two events and writes the starting processing, exposure
        /// and register settings. EffectValue is filled alongside so it matches what was written.
        /// </summary>
        private void AWAIBADLL()
        {

            Ralveto.Drivers.Grabbers.Location.Paths.FpgaFilesDirectory = "";

            Ralveto.Drivers.Grabbers.Location.Paths.BinFile = "v2_106146.bin";

            provider = new NanEye2DNanoUSB2Provider();

            provider.ImageProcessed += provider_ImageProcessed;

            provider.Exception += provider_Exception;


            #region Initial Setting
            // Initial Value
            ProcessingWrapper.pr[0].RemoveBadPixel.Apply = true;
            ProcessingWrapper.pr[0].RemoveBadPixel.Value = 50;

            ProcessingWrapper.pr[0].colorReconstruction.Apply = true;
            ProcessingWrapper.pr[0].colorReconstruction.RedGain = 1f;
            ProcessingWrapper.pr[0].colorReconstruction.Green1Gain = 0.86f;
            ProcessingWrapper.pr[0].colorReconstruction.Green2Gain = 0.85f;
            ProcessingWrapper.pr[0].colorReconstruction.BlueGain = 1.25f;

            // The gains are stored times 100, so 1f, 0.86f, 0.85f and 1.25f become 100, 86, 85 and
            // 125.
            EffectValue[1] = 100;
            EffectValue[2] = 86;
            EffectValue[3] = 85;
            EffectValue[4] = 125;


            // bayer Grid 
            ProcessingWrapper.pr[0].colorReconstruction.SetBayerGrid(2);

            // Correction Color Matrix
            ProcessingWrapper.pr[0].colorReconstruction.colorAdjustmentMatrix = new float[9]{1.2f, -0.1f, -0.1f,
	                                                                                  -0.1f, 1.2f, -0.1f,
	                                                                                  -0.1f, -0.1f, 1.2f};

            // gammaCorrection
            ProcessingWrapper.pr[0].colorReconstruction.GammaCorrection.Value = 1.1f;
            // Each row of the colour matrix set above sums to 1.0 (1.2 - 0.1 - 0.1). A grey pixel
            // with equal channels therefore keeps its value, while gaps between channels grow by
            // 1.3: (100, 50, 50) becomes (110, 45, 45).
            ProcessingWrapper.pr[0].colorReconstruction.GammaCorrection.Apply = true;

            // Bright 
            ProcessingWrapper.pr[0].brightness.Value = 1.2f;
            // 1.2 matches the brightness slider's starting value of 120, which
            // trackBarBrigtness_Scroll divides by 100.
            ProcessingWrapper.pr[0].brightness.Apply = true;

            // frame mean
            ProcessingWrapper.pr[0].framesMean.ImagesToDoMean = 50;
            ProcessingWrapper.pr[0].framesMean.ThresholdValue = 10;
            ProcessingWrapper.pr[0].framesMean.ApplyFiniteAlgorithm = true;

            // Set current real-time
            ProcessingWrapper.pr[0].skipFrames.FramesNumber = 1;
            ProcessingWrapper.pr[0].fpAlgorithm = 0;

            #endregion

            //setting default exposureGain               
            provider.AutomaticExpControl().TargetGreyValue = 400;
            // EffectValue[0] copies the target grey value. The automatic exposure fields below are
            // filled in, but Enabled is set to 0.
            EffectValue[0] = 400;
            provider.AutomaticExpControl().Hysteresis = 16;
            provider.AutomaticExpControl().StepSize = 8;
            provider.AutomaticExpControl().FrameNumber = 0;
            provider.AutomaticExpControl().Enabled = 0;
            provider.AutomaticExpControl().ShowROI = 0;

            provider.AutomaticExpControl().TopROI = 50;
            provider.AutomaticExpControl().BottomROI = 150;
            provider.AutomaticExpControl().LeftROI = 50;
            provider.AutomaticExpControl().RightROI = 150;

            //default 

            provider.WriteRegister(new NanEyeRegisterPayload(false, 1, true, 0, 2));  //field2 - zoom 
            provider.WriteRegister(new NanEyeRegisterPayload(false, 2, true, 0, 3)); //Rotation 
            // EffectValue[5], [6] and [7] copy the last argument of the payloads written just
            // before each of them. The payload written with second argument 1 has no slot.
            EffectValue[5] = 3;
            provider.WriteRegister(new NanEyeRegisterPayload(false, 7, true, 0, 1));  //field1 - res
            EffectValue[6] = 1;
            provider.WriteRegister(new NanEyeRegisterPayload(false, 8, true, 0, 2));
            EffectValue[7] = 2;




        }

        /// <summary>
        /// BeginInvoke queues TimeWork on the UI thread and returns without waiting, so this
        /// pool-thread handler never touches controls itself.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.BeginInvoke(new TimerEventFiredDelegate(TimeWork));
        }

        /// <summary>
        /// Splits a count of seconds, with no zero padding. For 3725 seconds: 62 minutes and 5
        /// seconds, then 1 hour and 2 minutes, giving "1 : 2 : 5".
        /// </summary>
        private string TimeFormat(int value)
        {
            int secs = value;
            int mins = secs / 60;
            secs %= 60;
            int hour = mins / 60;
            mins %= 60;

            return string.Format("{0} : {1} : {2}", hour, mins, secs);
        }


        // delegate
        private delegate void TimerEventFiredDelegate();
        /// <summary>
        /// Runs once a second on the UI thread. Because CountFPS is zeroed at the end, the FPS
        /// shown is the number of frames received in the last second.
        /// </summary>
        private void TimeWork()
        {
           

            second++;

            if (bRecording)
            {
                RecodingSecond++;
            }

            if (FPSContStat == true)
            {
                FPSBox.Text = string.Format("FPS = {0} / Play Time: ", CountFPS) + TimeFormat(second);
            }

            // Capture Error Message
            // connect or disconnect Error Message
            if (ErrorTxt != null)
            {
                // Only the first five characters are compared, to tell the two kinds of error
                // apart.
                string tempString = ErrorTxt.Substring(0, 5);

                // CountStatus is 0 on the first tick with an error and 1 on the second, so a
                // message appears only on the third consecutive tick and stays while errors keep
                // coming.
                if(CountStatus > 1)
                {
                    if (tempString == "There")
                    {
                        Text = "iDOLPHIN Viewer v2.0 - No USB connected";
                        // Replaces the last frame shown with a new blank bitmap while no USB
                        // device is connected.
                        BitmapIMG = new Bitmap(250, 250, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                        VideoBox.BackgroundImage = BitmapIMG;
                    }
                    else
                    {
                        Text = "iDOLPHIN Viewer v2.0 - No images from the sensor";

                    }
                }

            
                // ErrorTxt is cleared once read, so it holds only the errors since the previous
                // tick: one that keeps coming counts CountStatus up, and the first tick without
                // one restores the plain title.
                ErrorTxt = null;
                CountStatus++;
            }
            else
            {
                Text = "iDOLPHIN Viewer v2.0 ";
                CountStatus = 0;
            }
            
            CountFPS = 0;
        }


        /// <summary>
        /// Counts each frame for the FPS display, drops it when its 0xDD count is too high, and
        /// zeroes the outermost pixels. It then builds the bitmap, mirrors and rotates it, shows it
        /// and releases the frame it replaced. Any exception inside the try drops the frame
        /// silently.
        /// </summary>
        void provider_ImageProcessed(object sender, OnImageReceivedBitmapEventArgs e)
        {
        
            CountTimeAPI = e.FramesTime;
            CountFPSAPI = e.FrameCount;
            CountFPS++;


            byte[] data = e.GetImageData.dataRawPixels2Byte;


            // Signal Length Control

            var i = 0;
            var LengthIndex = 0;
            bool NormalSize = true;

            // Counts bytes equal to 0xDD at odd indices 1, 3, 5 and so on. On the 750th match the
            // frame is marked abnormal and the scan stops, so only frames with 749 or fewer
            // matches are drawn.
            for (i = 1; i < data.Length; i++, i++)
            {
                if (data[i] == 0xDD)
                {
                    LengthIndex++;
                    NormalSize = true;
                }
                if (LengthIndex == 750)
                {
                    NormalSize = false;
                    break;
                }
            }



            // clear the border pixels

            int pointI = 0;
            int pointJ = 0;
            // ProcessedDataARGBByte is treated as 250 rows of 250 four-byte pixels. pointI walks
            // rows 0 and 249 and pointJ walks columns 0 and 249. For i1 = 3 and edge 249: pointI =
            // 249000 + 12 = 249012 and pointJ = 3000 + 996 = 3996. All four bytes, alpha included,
            // are set to 0.
            int[] Edges = new int[2] { 0, 249 };

            for (int i1 = 0; i1 < 250; i1++)
            {
                for (int j = 0; j < 2; j++)
                {
                    pointI = 250 * Edges[j] * 4 + i1 * 4;
                    pointJ = 250 * i1 * 4 + Edges[j] * 4;

                    for (int x = 0; x < 4; x++)
                    {
                        e.GetImageData.ProcessedDataARGBByte[pointI + x] = 0;
                        e.GetImageData.ProcessedDataARGBByte[pointJ + x] = 0;
                    }
                }
            }



            if (NormalSize == true)
            {

                BitmapIMG = ProcessingWrapper.pr[0].CreateProcessedBitmap(e.GetImageData);

                try
                {
                    if (e.Width != 250 || e.Height != 250)
                        return;

                    // The frame shown until now is kept here, so it can be released only after its
                    // replacement is stored in BitmapIMG1 and the video box.
                    Bitmap shown = BitmapIMG1;

                    if (!bReverse)
                    {
                        switch (Rotation)
                        {
                            case 1:
                                BitmapIMG = AdjustRotateImage(BitmapIMG, 90);
                                break;
                            case 2:
                                BitmapIMG = AdjustRotateImage(BitmapIMG, 180);
                                break;
                            case 3:
                                BitmapIMG = AdjustRotateImage(BitmapIMG, -90);
                                break;
                        }

                        VideoBox.BackgroundImage = BitmapIMG;
                        BitmapIMG1 = BitmapIMG;

                    }
                    else if (bReverse == true)
                    {

                        // Mirroring comes before rotation, so when both are set it is the mirrored
                        // image that gets turned.
                        BitmapIMG = AdjucstInvertImage(BitmapIMG);

                        switch (Rotation)
                        {
                            case 1:
                                BitmapIMG = AdjustRotateImage(BitmapIMG, 90);
                                break;
                            case 2:
                                BitmapIMG = AdjustRotateImage(BitmapIMG, 180);
                                break;
                            case 3:
                                BitmapIMG = AdjustRotateImage(BitmapIMG, -90);
                                break;
                        }

                        VideoBox.BackgroundImage = BitmapIMG;
                        BitmapIMG1 = BitmapIMG;
                    }

                    // Both assignments above come before the check is queued, so when the check
                    // runs the new frame is in BitmapIMG1 and the video box, and the old frame is
                    // disposed.
                    ReleaseFrame(shown);
                }

                catch
                {
                }
            }
        }



        /// <summary>
        /// The output swaps width and height. The transforms move the centre to the origin, rotate,
        /// and move back, so the image stays centred. In GDI+ a positive angle turns clockwise on
        /// screen, and a 250x250 input stays 250x250. The input frame is released.
        /// </summary>
        private Bitmap AdjustRotateImage(Bitmap b, float angle)
        {
            Bitmap rotated = new Bitmap(b.Height, b.Width);
            Graphics graphics = Graphics.FromImage(rotated);
            // For a 250x250 frame the three transforms map a point p to (p - 125) rotated, plus
            // 125. At 90 degrees the top-left corner (0, 0) goes to (-125, -125), then to (125,
            // -125), and lands at (250, 0), the top-right corner.
            graphics.TranslateTransform((float)rotated.Width / 2, (float)rotated.Height / 2);
            graphics.RotateTransform(angle);
            graphics.TranslateTransform(-(float)b.Width / 2, -(float)b.Height / 2);
            graphics.DrawImage(b, new Point(0, 0));
            graphics.Dispose();
            ReleaseFrame(b);

            return rotated;

        }


        /// <summary>
        /// Flips around the vertical axis, giving a left-right mirror. The copy goes through a
        /// 3-channel 8-bit image and comes back as a 32-bit bitmap, which the video box draws.
        /// The input frame is released.
        /// </summary>
        private Bitmap AdjucstInvertImage(Bitmap b)
        {
            Bitmap c;

            using (IplImage iplOriginal = new IplImage(b.Width, b.Height, BitDepth.U8, 3))
            using (IplImage iplOutPut = new IplImage(b.Width, b.Height, BitDepth.U8, 3))
            {
                BitmapConverter.CopyFrom(iplOriginal, b);
                Cv.Flip(iplOriginal, iplOutPut, FlipMode.Y);
                // new Bitmap(flipped) makes a separate copy, so the result outlives the
                // converter's bitmap, which the using statement disposes.
                using (Bitmap flipped = BitmapConverter.ToBitmap(iplOutPut))
                    c = new Bitmap(flipped);
            }
            ReleaseFrame(b);

            return c;
        }

        /// <summary>
        /// Disposes a frame the frame handler has replaced. This runs on the UI thread, which paints
        /// the video box, records and takes screenshots, so none of them is reading it then; a frame
        /// BitmapIMG, BitmapIMG1 or the video box still holds is kept.
        /// </summary>
        private void ReleaseFrame(Bitmap old)
        {
            BeginInvoke(new MethodInvoker(delegate
            {
                if (old != BitmapIMG && old != BitmapIMG1 && old != VideoBox.BackgroundImage)
                    old.Dispose();
            }));
        }

        
        /// <summary>
        /// Only stores the message for TimeWork to read on its next tick. A later error before that
        /// tick overwrites an earlier one.
        /// </summary>
        void provider_Exception(object sender, OnExceptionEventArgs e)
        {
            Console.WriteLine(e.ex.Message);
            ErrorTxt = e.ex.Message;
        }

    
    

        /// <summary>
        /// Call this after Zoom has been stepped and bZoom set. Each step changes the side by 250,
        /// and the 125 shift keeps the centre in place: the designer's box at (262, 272), 250 wide,
        /// has centre (387, 397); after zooming in it sits at (137, 147), 500 wide, with the same
        /// centre. Each level then loads its overlay and makes DimGray transparent, as the
        /// constructor does.
        /// </summary>
        private void ZoomControl()
        {
            Point point = VideoBox.Location;
            int MinusScale = 125;

            if (bZoom == true)
            {
                point.X -= MinusScale;
                point.Y -= MinusScale;
            }
            else if (bZoom == false)
            {
                point.X += MinusScale;
                point.Y += MinusScale;
            }

            VideoBox.Location = point;


            if (Zoom == 0)
            {

                VideoBox.Image = Properties.Resources.by250;
                VideoBox.Size = new Size(250, 250);

                // transparent image
                Bitmap normalFish = new Bitmap(VideoBox.Image);
                normalFish.MakeTransparent(Color.DimGray);
                VideoBox.Image = normalFish;
            }
            else if (Zoom == 1)
            {

                VideoBox.Image = Properties.Resources.by500;
                VideoBox.Size = new Size(500, 500);

                // transparent image
                Bitmap normalFish = new Bitmap(VideoBox.Image);
                normalFish.MakeTransparent(Color.DimGray);
                VideoBox.Image = normalFish;
            }
            else if (Zoom == 2)
            {

                VideoBox.Image = Properties.Resources.by750;
                VideoBox.Size = new Size(750, 750);

                // transparent image
                Bitmap normalFish = new Bitmap(VideoBox.Image);
                normalFish.MakeTransparent(Color.DimGray);
                VideoBox.Image = normalFish;
            }
            else if (Zoom == 3)
            {

                VideoBox.Image = Properties.Resources.by1000;
                VideoBox.Size = new Size(1000, 1000);

                // transparent image
                Bitmap normalFish = new Bitmap(VideoBox.Image);
                normalFish.MakeTransparent(Color.DimGray);
                VideoBox.Image = normalFish;
            }
        }

        private void BZoomIn_Click(object sender, EventArgs e)
        {

            // Level 3 is the largest. A refused click returns before bZoom or the box changes.
            if (Zoom > 2)
                return;

            bZoom = true;
            Zoom++;

            ZoomControl();

        }

        private void BZoomOut_Click(object sender, EventArgs e)
        {

            if (Zoom < 1)
                return;

            bZoom = false;
            Zoom--;

            ZoomControl();

        }

        private void BRotation_Click(object sender, EventArgs e)
        {
            // From 0, clicks give 1, 2, 3, 4 and then wrap to 1. The value 4 matches no case in
            // the frame handler, so the frame shows unrotated, as it did at 0.
            if (Rotation == 4)
            {
                Rotation = 0;
            }

            Rotation += 1;
        }

        private void BPlayMouseMove(object sender, MouseEventArgs e)
        {
            if (!bPlay)
            {
                BPlay.Image = Properties.Resources.Play_MouseHover;
            }
            else if (bPlay)
                BPlay.Image = Properties.Resources.Pause_MouseHover;
        }

        private void BPlayMouseLeave(object sender, EventArgs e)
        {
            if (!bPlay)
                BPlay.Image = Properties.Resources.Play;

            else if (bPlay == true)
                BPlay.Image = Properties.Resources.Pause;
        }

        /// <summary>
        /// Starting sets bPlay and TopMost, starts capture and enables the controls. Stopping ends
        /// any recording, clears the frame, stops capture and disables the controls.
        /// </summary>
        private void BPlayMouseClick(object sender, EventArgs e)
        {
            if (!bPlay)
            {
                BPlay.Image = Properties.Resources.Play;
                bPlay = true;
                this.TopMost = true;
                provider.StartCapture();
                ModePlay();
            }

            else if (bPlay)
            {
                BPlay.Image = Properties.Resources.Pause;

                // BRecording is enabled whenever capture runs, so the writer, once a recording made
                // one, is released on every pause. bRecording is then forced false whatever the
                // toggle left.
                if(BRecording.Enabled == true)
                {
                    bRecording = !bRecording;
                    BRecording.Image = Properties.Resources.Record;
                    if (CVwriter != null)
                        Cv.ReleaseVideoWriter(CVwriter);
                    Cv.DestroyWindow("Recording Start");
                }
                 RecodingSecond = 0;
                 BRecording.Text = null;
                 // The recording loop pumps messages in WaitKey, so this handler can run inside
                 // it. Clearing bRecording here makes that loop end once WaitKey returns.
                 bRecording = false;

                bPlay = false;
                VideoBox.BackgroundImage = null;
                provider.StopCapture();
                ModePause();
            }

        }

        private void BEffects_Click(object sender, EventArgs e)
        {
            // provider and EffectValue are passed by reference, so the dialog works on the live
            // provider and on the same settings array. ShowDialog blocks until the dialog closes.
            EffectsForm eff = new EffectsForm(ref provider, ref EffectValue);
            eff.ShowDialog();
        }

        private void BFolder_Click(object sender, EventArgs e)
        {
            DirectoryInfo DI = new DirectoryInfo(pathName);

            OpenFileDialog Filedilg = new OpenFileDialog();

            Filedilg.InitialDirectory = (pathName);
            Filedilg.Filter = "모든 파일 (*.*) | *.*";

            // A missing folder is recreated and the dialog is skipped for this click. The file
            // dialog opens only when the folder already exists.
            if (!(DI.Exists))
            {
                MessageBox.Show("Folder does not exist. \nIt created the folder again.");
                DI.Create();
            }
            else if (Filedilg.ShowDialog() == DialogResult.OK)
            {
                string filePath = Filedilg.FileName;
                // With TopMost cleared, the window that explorer opens can come in front. The
                // quotes keep a path that contains spaces as a single argument.
                this.TopMost = false;

                Process.Start("explorer.exe", "\"" + filePath + "\"");
            }


        }

        private void BDICOM_Click(object sender, EventArgs e)
        {
            DICOMForm form = new DICOMForm();
            form.ShowDialog();
        }

        private void BInformation_Click(object sender, EventArgs e)
        {
            InformationForm form = new InformationForm();
            form.ShowDialog();
        }

        private void BReverse_Click(object sender, EventArgs e)
        {
            // The frame handler reads this on its next frame.
            bReverse = !bReverse;
        }

        private void trackBarBrigtness_Scroll(object sender, EventArgs e)
        {
            float value = trackBarBrigtness.Value;
            // The slider runs from 0 to 500, so the brightness factor runs from 0 to 5.0; the
            // starting value of 120 gives 1.2.
            ProcessingWrapper.pr[0].brightness.Value = value / 100;
        }

        private void BZoomInMouseLeave(object sender, EventArgs e)
        {
            BZoomIn.Image = Properties.Resources.Zoom_In;
        }

        private void BZoomInMouseMove(object sender, MouseEventArgs e)
        {
            BZoomIn.Image = Properties.Resources.Zoom_In_MouseHover;
        }

        private void BZoomOutMouseLeave(object sender, EventArgs e)
        {
            BZoomOut.Image = Properties.Resources.Zoom_Out_MouseDown;
        }

        private void BZoomOutMouseMove(object sender, MouseEventArgs e)
        {
            BZoomOut.Image = Properties.Resources.Zoom_Out_MouseHover;
        }

        private void BRotationMouseLeave(object sender, EventArgs e)
        {
            BRotation.Image = Properties.Resources.Rotation_Left_MouseDown;
        }

        private void BRotationMouseMove(object sender, MouseEventArgs e)
        {
            BRotation.Image = Properties.Resources.Rotation_Left_MouseHover;
        }

        private void BReverseMouseLeave(object sender, EventArgs e)
        {
            BReverse.Image = Properties.Resources.Reverse_MouseDown;
        }

        private void BReverseMouseMove(object sender, MouseEventArgs e)
        {
            BReverse.Image = Properties.Resources.Reverse_MouseHover;
        }

        private void BScreenshot_Click(object sender, EventArgs e)
        {
            // shutter sound
            SoundPlayer player = new SoundPlayer();
            // A relative path, resolved against the process's current directory. Play returns at
            // once and plays the sound on another thread.
            player.SoundLocation = @"shutter-sound.wav";


            // Works only while capture runs. The file goes under pathName, in a folder named by
            // year and month name, with a name made of the date and the time to the second.
            if (bPlay)
            {
                saveFileDirectory = pathName + @"\" + DateTime.Now.ToString("yyyy MMMM");
                saveFile = saveFileDirectory + @"\" + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");

                if (!Directory.Exists(saveFileDirectory))
                {
                    Directory.CreateDirectory(saveFileDirectory);
                }

     
                // Saves BitmapIMG, the newest frame with mirroring and rotation already applied.
                BitmapIMG.Save(saveFile + @"_image.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
                player.Play();
            }
        }


        private void BEffects_MouseLeave(object sender, EventArgs e)
        {
            BEffects.Image = Properties.Resources.Effects;
        }

        private void BEffects_MouseMove(object sender, MouseEventArgs e)
        {
            BEffects.Image = Properties.Resources.Effects_MouseHover;
        }

        private void BFolder_MouseLeave(object sender, EventArgs e)
        {
            BFolder.Image = Properties.Resources.Folder;
        }

        private void BFolder_MouseMove(object sender, MouseEventArgs e)
        {
            BFolder.Image = Properties.Resources.Folder_MouseHover;
        }

        private void BDICOM_MouseMove(object sender, MouseEventArgs e)
        {
            BDICOM.Image = Properties.Resources.DICOM_MouseHover;
        }

        private void BDICOM_MouseLeave(object sender, EventArgs e)
        {
            BDICOM.Image = Properties.Resources.DICOM;
        }

        private void BInformation_MouseMove(object sender, MouseEventArgs e)
        {
            BInformation.Image = Properties.Resources.Information_MouseHover;
        }

        private void BInformation_MouseLeave(object sender, EventArgs e)
        {
            BInformation.Image = Properties.Resources.Information;
        }

        private void BScreenshot_MouseLeave(object sender, EventArgs e)
        {
            BScreenshot.Image = Properties.Resources.Screenshot;
        }

        private void BScreenshot_MouseMove(object sender, MouseEventArgs e)
        {
            BScreenshot.Image = Properties.Resources.Screenshot_MouseHover;
        }

        private void BRecording_Click(object sender, EventArgs e)
        {
            // The toggle comes first, so a click while recording turns bRecording off and takes
            // the else branch.
            bRecording = !bRecording;

            if ((bRecording) && (bPlay))
            {

                TopMost = true;
                saveFileDirectory = pathName + @"\" + DateTime.Now.ToString("yyyy MMMM");
                saveFile = saveFileDirectory + @"\" + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") + ".avi";


                if (!Directory.Exists(saveFileDirectory))
                {
                    Directory.CreateDirectory(saveFileDirectory);
                }


                // Sized from BitmapIMG1 when recording starts, and the writer's frame size is
                // fixed from it.
                IplImage save = new IplImage(BitmapIMG1.Width, BitmapIMG1.Height, BitDepth.U8, 3);
                IplImage image = new IplImage(1, 1, BitDepth.U8, 3);    // for creating windows

                // MP42 codec at 30 frames a second. The loop below supplies frames to match that
                // rate.
                CVwriter = Cv.CreateVideoWriter(saveFile, FourCC.MP42.ToString(), 30, Cv.GetSize(save));

                bRecordingLoop = true;
                Stopwatch watch = Stopwatch.StartNew();
                long written = 0;
                while (bRecording == true)
                {
                    // Each pass writes as many frames as the time since the start calls for at the
                    // file's 30 a second, whatever the camera rate, so BitmapIMG1 is written again
                    // until the frame handler stores a newer one. CopyFrom needs BitmapIMG1 to keep
                    // the size that save was created with.
                    BitmapConverter.CopyFrom(save, BitmapIMG1);
                    // At 1500 ms the bound is 45, so frames 0 to 45, 46 in all, have been written.
                    // Integer division holds the bound steady between thirtieths of a second.
                    for (; written <= watch.ElapsedMilliseconds * 30 / 1000; written++)
                        Cv.WriteFrame(CVwriter, save);

                    Cv.ShowImage("Recording Start", image);

                    // TimeWork advances RecodingSecond, and it can run during WaitKey.
                    BRecording.Text = TimeFormat(RecodingSecond);

                    // WaitKey lets the OpenCV window and this thread's queued messages, timer
                    // ticks included, run. It returns 0 or more when a key is pressed in the
                    // OpenCV window. That ends the loop but leaves bRecording true and the writer
                    // open until the next click toggles recording off.
                    if (Cv.WaitKey(10) >= 0)
                        break;
                }
                // iDOLPHINClosing clears bRecordingLoop when the window is closed inside WaitKey,
                // where the close would not end the message loop; the close is made again here.
                if (!bRecordingLoop)
                    Close();
                bRecordingLoop = false;
            }
            else if (!bRecording || bPlay == false)
            {
                // The stop click runs inside the running loop's WaitKey. Once the writer is
                // released here and bRecording is false, the outer loop exits at its next check
                // without writing again.
                Cv.ReleaseVideoWriter(CVwriter);
                Cv.DestroyWindow("Recording Start");

                BRecording.Text =null;
                RecodingSecond = 0;
            }
        }

        private void BRecording_MouseLeave(object sender, EventArgs e)
        {
            Console.WriteLine("1. bRecording: {0} BPlay: {1}", bRecording, BPlay);
            // The record image follows bRecording only while capture runs. When capture is paused,
            // the image is left as it is.
            if (!bRecording && bPlay)
            {
                BRecording.Image = Properties.Resources.Record;
            }
            else if (bRecording && bPlay)
            {
                BRecording.Image = Properties.Resources.Stop;
            }
        }

        private void BRecording_MouseMove(object sender, MouseEventArgs e)
        {
            Console.WriteLine("2. bRecording: {0} BPlay: {1}", bRecording, BPlay);
            if (!bRecording && bPlay)
            {
                BRecording.Image = Properties.Resources.Record_MouseHover;
            }
            else if (bRecording && bPlay)
            {
                BRecording.Image = Properties.Resources.Stop_MouseHover;
            }
        }

        /// <summary>
        /// KeyPreview is set on the form, so these keys arrive whichever control has focus.
        /// </summary>
        private void keyDownEvt(object sender, KeyEventArgs e)
        {
            if (e.Alt == true)
            {
                if (e.KeyCode == Keys.F1)
                {
                    // FPSBox starts visible but empty, because FPSContStat is false; the first
                    // Alt+F1 turns updating on.
                    FPSContStat = !FPSContStat;
                    if (FPSContStat == false)
                    {
                        FPSBox.Visible = false;
                    }
                    else
                    {
                        FPSBox.Visible = true;
                    }
                }
                else if (e.KeyCode == Keys.F4)
                {
                    e.Handled = true;
                }
            }

        }


        private void iDOLPHINClosing(object sender, FormClosingEventArgs e)
        {
            // Closed while the recording loop runs: the loop ends first and then closes.
            if (bRecordingLoop)
            {
                bRecording = bRecordingLoop = false;
                e.Cancel = true;
                return;
            }
            // Outside the loop, this releases a writer left open, for example after a key press
            // ended the loop, and closes the OpenCV window.
            if (CVwriter != null)
                Cv.ReleaseVideoWriter(CVwriter);
            Cv.DestroyWindow("Recording Start");
        }
    }
}
