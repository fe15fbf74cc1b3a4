/*
 * Converts raw sensor frames into 8-bit pixel buffers and bitmaps, and sends the results to video
 * recorders and snapshots. RunImageProcessingAlgorithms takes a frame, and fpAlgorithm chooses the
 * path: the Ralveto correction pipeline, the OpenCV path, or a direct copy when the input already
 * has 4 bytes per pixel. Width, Height, pixelFormat and numBits are static, so every instance
 * shares them. Each instance compares them with internalWidth/internalHeight on the next frame and
 * reallocates its unmanaged dataHelper buffer when they differ. Setting numBits recomputes
 * DividingFactor and bitsMask, which the scaling steps read. TakeSnapshost and the processing
 * paths share GetRawProcessedData, processedImage and rawImg: the snapshot raises the flag, and
 * the next processed frame fills the two images.
 */
using System;
using System.Linq;
using Ralveto.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

namespace Ralveto.FrameProcessing
{
    public partial class Processing
    {
       

        #region *************** Other objects & variables ****************************
        //Atributes
        public Sharpness sharpness;
        /// <summary>
        /// Holds the raw and processed copies of the latest frame. Most paths replace it with a new
        /// ImageData for each frame, but the 4-bytes-per-pixel path and the ushort Ralveto path
        /// write into whatever instance is current.
        /// </summary>
        public ImageData imageData;
        /// <summary>
        /// Shared by every Processing instance. ProcessingWrapper sets them before constructing,
        /// because the constructor reads them. A later change is picked up on the next frame
        /// through the internalWidth/internalHeight comparison.
        /// </summary>
        public static int Width;
        public static int Height;
        /// <summary>
        /// CreateBitmap uses this format for every bitmap it builds. The constructor sets it to
        /// 32bppArgb, which matches the 4-bytes-per-pixel buffers that the processing loops
        /// produce.
        /// </summary>
        public static PixelFormat pixelFormat;
        /// <summary>
        /// The ushort overload of RunImageProcessingAlgorithms accepts 0 or 1. The byte overload
        /// also sends 2 to the OpenCV path. Any other value returns null from the ushort overload.
        /// </summary>
        public int fpAlgorithm;
        /// <summary>
        /// Ralveto media objects used for vidio recording for showing the resulting stream 
        /// recording as a movie and recording untouched raw data. This AviFile, AwVideo
        /// and AwRawVideo are included in Ralveto.Media (DLL).
        /// <seealso cref="AviFile.AviFile"/>
        /// </summary>
        public Ralveto.Media.AwVideo awVideo;
        /// <summary>
        /// Both recorders are assigned by ProcessingWrapper, not by the constructor. Every
        /// processing path reads awVideo.pixelFormat and both Recording flags, so they must be set
        /// before the first frame.
        /// </summary>
        public Ralveto.Media.AwRawVideo awRawVideo;
        /// <summary>
        /// Applied black first, then white, and both receive SensorGain.
        /// </summary>
        public Mask BlackCorrectionMask;
        public Mask WhiteCorrectionMask;
        public LUT LutCorrection;
        public AutomaticExposureControlSoftware AEC;
        public ResetLineInternal resetLine;
        public SkipFrames skipFrames;
        public Brightness brightness;
        public ColorReconstruction colorReconstruction;
        public FramesMean framesMean;
        public OffsetSubtraction offsetSubtraction;
        public AutoWhiteBalance AutoBalancePixels;
        /// <summary>
        /// CreateBitmap applies this after copying the pixels. A 90 or 270 degree value swaps the
        /// bitmap's width and height.
        /// </summary>
        public RotateFlipType rotation;
        /// <summary>
        /// Passed to the black and white correction masks on each frame.
        /// </summary>
        public int SensorGain;
        public RemoveBadPixels RemoveBadPixel;

        /// <summary>
        /// When true, the ushort Ralveto path skips frame averaging, line repair, LUT, bad-pixel
        /// removal, colour reconstruction and brightness. It writes each corrected value into all
        /// three channels, which gives a grey image.
        /// </summary>
        public bool ReduceProcessing;
        public bool ReduceProcessingColor;


        //used in the demosaic process
        public static int DividingFactor;

        //used to get raw image
        public bool GetRawProcessedData = false;
        /// <summary>
        /// Written by a processing path only while GetRawProcessedData is true. TakeSnapshost reads
        /// it.
        /// </summary>
        private Bitmap processedImage = null;
        /// <summary>
        /// TakeSnapshost clears this, and a processing path assigns it last. A non-null value tells
        /// the snapshot that both images are ready.
        /// </summary>
        private PGMImage rawImg = null;
        //

        /*objects*/
         unsafe ushort* dataHelper;
        /// <summary>
        /// Built at the construction-time size. DoOpenCVProcessing resizes its arrays when the
        /// static size changes.
        /// </summary>
        OpenCV openCV;
        /// <summary>
        /// The size that dataHelper is currently allocated for. A mismatch with the static size
        /// triggers reallocation.
        /// </summary>
        int internalWidth;
        int internalHeight;

        //used to store the num bits of the image
        static int _numBits;
        //used to get the coded image
        static ushort bitsMask;
        #endregion
        #region ************************** CONSTRUCTOR *****************************
        /// <summary>
        /// Reads the static Width and Height. They must already hold the sensor size, otherwise the
        /// buffers are built for the wrong size.
        /// </summary>
        public unsafe Processing(int NumBits)
        {
            internalWidth = Width;
            internalHeight = Height;

            sharpness = new Sharpness();


            openCV = new OpenCV(Width, Height);

            //Inicialization of imag.processevect. components
            numBits = NumBits;

            //Start objects
            resetLine = new ResetLineInternal();
            LutCorrection = new LUT();
            BlackCorrectionMask = new Mask();
            WhiteCorrectionMask = new Mask();
            colorReconstruction = new ColorReconstruction();
            colorReconstruction.SetBayerGrid(2);
            RemoveBadPixel = new RemoveBadPixels();
            brightness = new Brightness();

            // framesMean is built for the size at construction time; DoFramesMean reallocates its
            // buffers when the static size changes.
            framesMean = new FramesMean(Width, Height);
            framesMean.ThresholdValue = 50;
            framesMean.ImagesToDoMean = 10;
            brightness.Value = 1;
            brightness.Apply = true;
            skipFrames = new SkipFrames();
            AutoBalancePixels = new AutoWhiteBalance();
            // Unmanaged buffer with one 2-byte ushort per pixel; for example, 640x480 gives 614400
            // bytes. It is reused for every frame and freed and reallocated only when the size
            // changes.
            dataHelper = (ushort*)ProcessingHelpers.malloc((uint)Width * (uint)Height * 2);
            
            ReduceProcessing = false;
            imageData = new ImageData();
            offsetSubtraction = new OffsetSubtraction();
            // 0 selects DoRalvetoProcessing and 1 selects DoOpenCVProcessing. ProcessingWrapper
            // sets this to 1 after construction.
            fpAlgorithm = 0;
            pixelFormat = PixelFormat.Format32bppArgb;            
            rotation = RotateFlipType.RotateNoneFlipNone;
        }

        /// <summary>
        /// Returns or sets the number of bits of the sensor data.
        /// </summary>
        public static int numBits
        {
            get
            {
                return _numBits;
            }
            set
            {
                _numBits = value;
                // Any assignment also recomputes DividingFactor and bitsMask, so assigning the
                // same value again is harmless but not free.
                ChangeNumBits(_numBits);
            }
        }

        #endregion
        #region ***************** PUBLIC METHODS *****************
        /// <summary>
        /// Create processed image
        /// </summary>
        /// <param name="dataByte">The data byte array</param>
        /// <param name="width">The width of the image</param>
        /// <param name="height">The height of the image</param>
        public Bitmap CreateProcessedBitmap(byte[] dataByte, int width, int height)
        {
            // The buffer must hold 4 bytes per pixel in B, G, R, A order, because CreateBitmap
            // copies width*4 bytes per row.
            return CreateBitmap(dataByte, rotation, width, height);
           
        }

        /// <summary>
        /// Create processed image with the 'Processing' Height and Width
        /// </summary>
        /// <param name="dataByte"></param>
        public Bitmap CreateProcessedBitmap(byte[] dataByte)
        {
            return CreateBitmap(dataByte, rotation,Width, Height);

        }

        /// <summary>
        /// Create processed image with the 'Processing' Height and Width
        /// </summary>
        /// <param name="image"></param>
        public Bitmap CreateProcessedBitmap(ImageData image)
        {
            // The ARGB array that the processing paths fill is already in B, G, R, 255 order, so
            // it can be copied into the bitmap directly.
            return CreateBitmap(image.GetProcessedDataARGBByte, rotation, Width, Height);

        }

        /// <summary>
        /// Builds a grey bitmap from the 2-bytes-per-pixel raw copy, using the static size and this
        /// instance's rotation.
        /// </summary>
        public Bitmap CreateRawBitmap(ImageData image)
        {
            int i = 0;
            byte[] processedByteData = null;           
            processedByteData = new byte[Processing.Width * Processing.Height * 4];
            i = 0;
            byte[] imageData = image.GetRawPixels2Byte;
            // y advances 2 bytes per pixel. The first byte is the high byte, which matches how the
            // processing paths write dataRawPixels2Byte.
            for (int y = 0; y < Processing.Width * Processing.Height * 2; y += 2)
            {
                int pixel;
                // Dividing by 4 drops two bits, so a 10-bit value maps onto 0..255: bytes 0x03,
                // 0xFF give 1023/4 = 255. The result is then passed to clamp with bounds 0 and
                // 255.
                pixel = (imageData[y] << 8 | imageData[y + 1]) / 4;
                byte pixelValue = (byte)(clamp(0, 255, pixel));
                processedByteData[i] = pixelValue;
                processedByteData[i + 1] = pixelValue;
                processedByteData[i + 2] = pixelValue;
                // The alpha byte also receives the grey value, so in a 32bppArgb bitmap darker
                // pixels are also more transparent.
                processedByteData[i + 3] = pixelValue;
                i += 4;
            }
            return CreateBitmap(processedByteData, rotation, Processing.Width, Processing.Height);

        }

        //On sensors with less than 7 bits resolution the processed image is 
        //a quantized image, like a different input images.
        //Snapshot returns the raw image and the processed image.
        public Snapshot TakeSnapshost()
        {
            Snapshot snapshot = null;
            // The flag is raised before the wait so that the next processed frame builds both
            // images.
            GetRawProcessedData = true;
            rawImg = null;
            int count = 0;
            while (rawImg == null && count <20)
            {
                Thread.Sleep(10);
                count++;
            }
            snapshot = new Snapshot();
            snapshot.rawImage = rawImg;
            snapshot.processedImage = this.GetProcessedImage;
            // Lowering the flag stops later frames from spending time on snapshot bitmaps.
            GetRawProcessedData = false;
            return snapshot;
        }
        public Bitmap GetProcessedImage
        {
            get
            {
                return processedImage;
            }
            set
            {
                processedImage = value;
            }
        }
        
        /*metodo for arquitecture 14 bits*/ 
         public byte[] RunImageProcessingAlgorithms(ushort[] data,int numBytesPerPixel)
        {
            byte[] processedData = null;
            if (fpAlgorithm == 0)
            {
                processedData = DoRalvetoProcessing(data);
            }
            else if (fpAlgorithm == 1)
            {
                processedData = DoOpenCVProcessing(data);
            }

            return processedData;
        }

        /// <summary>
        /// An input with 4 bytes per pixel is handled here whatever fpAlgorithm is. Other widths go
        /// to the path that fpAlgorithm selects.
        /// </summary>
        public byte[] RunImageProcessingAlgorithms(byte[] dataByte, int numBytesPerPixel)
        {
            byte[] processedData=null;              

            // Each 4-byte input pixel is read as a skipped byte 0, then R, G and B in bytes 1 to
            // 3.
            if (numBytesPerPixel == 4)
            {
                int i = 0;
                byte[] processedByteData = null;
                byte[] processedByteDataARGB = null;
                // processedByteData is the R, G, B result that is returned. processedByteDataARGB
                // holds the same pixels in B, G, R, 255 order for bitmaps and recording.
                processedByteData = new byte[internalWidth * internalHeight * 3];
                processedByteDataARGB = new byte[internalWidth * internalHeight * 4];

                i = 0;
                int index = 0;

                int indexOfData=0;
                int idxp1 = 0;
                // Four cursors move together per pixel: i by 4 (input and ARGB), index by 3 (RGB),
                // indexOfData by 2 (2-byte raw), and idxp1 by 1.
                for (i = 0; i < internalWidth * internalHeight * 4; i = i+4, indexOfData = indexOfData+2,idxp1 = idxp1 + 1)
                {
                    byte pR = (dataByte[i + 1] > 255) ? (byte)(255) : dataByte[i + 1];
                    processedByteData[index] = pR;
                    byte pG = (dataByte[i + 2] > 255) ? (byte)(255) : dataByte[i + 2];
                    processedByteData[index+1] = pG;
                    byte pB = (dataByte[i + 3] > 255) ? (byte)(255) : dataByte[i + 3];
                    processedByteData[index+2] = pB;

                    processedByteDataARGB[i] = dataByte[i + 3];
                    processedByteDataARGB[i + 1] = dataByte[i + 2];
                    processedByteDataARGB[i + 2] = dataByte[i + 1];
                    processedByteDataARGB[i + 3] = 255;

                    // This path reuses the current imageData instead of creating a new one, so its
                    // arrays must already match the current size.
                    imageData.ProcessedDataRGBByte[index] = pR;
                    imageData.ProcessedDataRGBByte[index + 1] = pG;
                    imageData.ProcessedDataRGBByte[index + 2] = pB;
                    imageData.ProcessedDataARGBByte[i] = imageData.ProcessedDataRGBByte[index + 2];
                    imageData.ProcessedDataARGBByte[i + 1] = imageData.ProcessedDataRGBByte[index + 1];
                    imageData.ProcessedDataARGBByte[i + 2] = imageData.ProcessedDataRGBByte[index];
                    imageData.ProcessedDataARGBByte[i + 3] = 255;
                    // A grey value made by averaging the channels: R=30, G=60, B=90 gives
                    // (30+60+90)/3 = 60.
                    int tempRaw = ((imageData.ProcessedDataRGBByte[index]) + (imageData.ProcessedDataRGBByte[index + 1]) + (imageData.ProcessedDataRGBByte[index + 2])) / 3;

                    // Scales the 8-bit grey value by 4 into a 10-bit range: 60 becomes 240.
                    imageData.RawData[idxp1] = (ushort)(tempRaw * 4);
                    imageData.dataRawPixels1Byte[idxp1] = (byte)(tempRaw);
                    // Stores tempRaw*4 as two bytes, high byte first. Bits 7-6 of tempRaw form the
                    // high byte, and bits 5-0 shifted left by 2 form the low byte. For 200 this
                    // gives 3 and 32, and 3*256+32 = 800 = 200*4, which CreateRawBitmap later
                    // divides back to 200.
                    imageData.dataRawPixels2Byte[indexOfData] = (byte)((tempRaw & 0xC0) >> 6);
                    imageData.dataRawPixels2Byte[indexOfData + 1] =(byte)(Convert.ToInt16((tempRaw & 0x3F) << 2));
                    index = index + 3;                 
                }

                // This bitmap is only used to read its format on the first frame, unless recording
                // replaces it below.
                Bitmap img = new Bitmap(Width, Height,pixelFormat);
                
                // ProcessingWrapper sets Undefined, so the recorder's format is taken once, from
                // the first frame.
                if (awVideo.pixelFormat == PixelFormat.Undefined){awVideo.pixelFormat = img.PixelFormat;}
                if (awVideo.RecordingProcessed)
                {
                     img = CreateBitmap(processedByteDataARGB, rotation, Width, Height);
                    awVideo.AddFrame(img);
                }

                if (awRawVideo.RecordingRaw)
                {
                    awRawVideo.AddFrame(imageData.dataRawPixels2Byte);
                }

                if (GetRawProcessedData)
                {
                    GetProcessedImage = CreateBitmap(processedByteDataARGB, rotation, Width, Height);
                    // Assigned after GetProcessedImage, because TakeSnapshost stops waiting as
                    // soon as rawImg is non-null.
                    rawImg = new PGMImage(Width, Height, numBits, imageData.GetRawPixels2Byte);
                }

                processedData = processedByteData;
                
            }
            else if (fpAlgorithm == 0)
            {   
                processedData = DoRalvetoProcessing(dataByte, numBytesPerPixel);
            }
            else if (fpAlgorithm == 1 || fpAlgorithm == 2)
            {
                // The OpenCV path gets a fresh ImageData holding this frame's raw bytes.
                imageData = new ImageData();
                imageData.SetDataRaw(dataByte, numBytesPerPixel);
                processedData = DoOpenCVProcessing(dataByte, numBytesPerPixel); 
            }

            return processedData;
        }
        #endregion
        #region ***************** STATIC METHODS ****************
        /// <summary>
        /// Copies a 4-bytes-per-pixel buffer into a new bitmap of Processing.pixelFormat and then
        /// applies the rotation. Any exception is logged to the console and the method returns
        /// null.
        /// </summary>
        public static Bitmap CreateBitmap(byte[] tempDataRGB, RotateFlipType rotation, int width, int height)
        {
            Bitmap bmprv = null;
            Bitmap newBmp = null;
            BitmapData TempData = null;
            try
            {
                newBmp = new Bitmap(width, height, Processing.pixelFormat);
                var rect = new Rectangle(0, 0, newBmp.Width, newBmp.Height);
                

                TempData = newBmp.LockBits(rect, ImageLockMode.ReadWrite, newBmp.PixelFormat);

                IntPtr tempDataPointer = TempData.Scan0;

                // The full locked size, stride times height, which the single-copy branch uses.
                int totalsize = Math.Abs(TempData.Stride) * newBmp.Height;


                // Tests whether a 3-bytes-per-pixel row would need padding. Width 641 gives 1923 %
                // 4 = 3 and uses the row-by-row copy; width 640 gives 0 and uses one block copy.
                int bytesPixelAux = width * 3 % 4;
                if (bytesPixelAux != 0)
                {

                     
                    int tempCount = 0;
                    

                    try
                    {
                        for (int i = 0; i < newBmp.Height; i++)
                            {

                            int size = newBmp.Width * 4;
                            // Each row copies width*4 source bytes, and the destination then
                            // advances by Stride, so any padding at the end of a bitmap row is
                            // skipped.
                            Marshal.Copy(tempDataRGB, tempCount, tempDataPointer, size);
                            tempCount = tempCount + size;
                            tempDataPointer = (IntPtr)(tempDataPointer.ToInt64() + TempData.Stride);

                         }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception in create bitmap");

                    }
                }
                else
                {
                    // One block copy of Stride*height bytes. The source must be at least that
                    // long.
                    Marshal.Copy(tempDataRGB, 0, tempDataPointer, totalsize);
                }

                // The bits must be unlocked before RotateFlip reorders the pixels.
                newBmp.UnlockBits(TempData);

                newBmp.RotateFlip(rotation);
                bmprv = newBmp;

            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in create bitmap");

            }


            return bmprv;
        }

        /// <summary>
        /// Reads a locked bitmap's bytes, scales each channel up to the sensor range, packs them
        /// into longs, and runs the colour matrix and brightness. The result is returned through
        /// imageData.
        /// </summary>
        private unsafe byte[] DoRalvetoProcessing(Bitmap inputImg)
        {
            long* processedData;
            int i;
            BitmapData Image = null;
            byte[] tempData = null;

            var rect = new Rectangle(0, 0, inputImg.Width, inputImg.Height);

            Image = inputImg.LockBits(rect, ImageLockMode.ReadWrite, inputImg.PixelFormat);

            IntPtr tempDataPointer = Image.Scan0;

            int totalsize = Math.Abs(Image.Stride) * inputImg.Height;
            tempData = new byte[totalsize];
            int bytesPixelAux = Width * 3 % 4;
            Marshal.Copy(tempDataPointer, tempData, 0, totalsize);

            // Bytes per pixel derived from the stride; for example, a 32bpp 640x480 bitmap with
            // stride 2560 gives 4.
            int bytesPixel = (totalsize / (inputImg.Width * inputImg.Height));

            imageData = new ImageData();

            int tempCount = 0;

                // Holds one 8-byte long per pixel. It is freed before returning.
                processedData = (long*)ProcessingHelpers.malloc((uint)Width * (uint)Height * 8);

                for (i = 0; i < totalsize; i = i + bytesPixel)
                {
                    // Scales an 8-bit channel to the sensor range: with 12 bits DividingFactor is
                    // 16, so 200 becomes 3200.
                    long pixelR = (tempData[i + 1]) * DividingFactor;
                    long pixelG = (tempData[i + 2]) * DividingFactor;
                    // R goes into bits 32-47, G into bits 16-31 and B into bits 0-15, the same
                    // fields that DoOutput(long*) reads back.
                    long pixelB = (tempData[i + 3]) * DividingFactor;
                    *(processedData + tempCount) = (pixelR << 32) + -281474976710656L + (pixelG << 16) + pixelB;

                    tempCount++;
                }

            inputImg.UnlockBits(Image);


            // Each stage returns the pointer that the next stage uses.
            processedData = colorReconstruction.DoColorMatrixAdjustment(processedData);
                

            if (brightness.Apply) processedData = brightness.DoBrightness(processedData);
            imageData.SetProcessedData(dataHelper, DoOutput(processedData));
            
            ProcessingHelpers.free(processedData);

            return imageData.GetProcessedDataRGBByte;

        }
        /// <summary>
        /// Parses the raw bytes into a new imageData, which the ushort overload then fills with its
        /// processed output.
        /// </summary>
        private byte[] DoRalvetoProcessing(byte[] dataByte, int numBytesPerPixel)
        {
            imageData = new ImageData();
            imageData.SetDataRaw(dataByte, numBytesPerPixel);
            return DoRalvetoProcessing(imageData.GetRawPixelsUShort);
        }

        /*14 BITS INPUT*/
        private unsafe byte[] DoRalvetoProcessing(ushort[] data) //input data format ushort
        {
            // Processes one frame of 16-bit samples. The samples are copied into dataHelper and
            // corrected in place, then expanded into packed longs. Finally they are scaled down to
            // 8 bits for the RGB, ARGB and grey outputs, the recorders and snapshots.
            int i;
            int idxRGB;
            int pos;
            int ipos;
            long* processedData;
            byte[] tempDataRGB;
            byte[] tempDataRGBacc;
            byte[] tempDataRGBmono;
            int tempSum;
            // At least 8, so the output shift bitShift-8 is never negative. For 12 bits it shifts
            // by 4, so 4095 becomes 255; at 8 bits or below it does not shift.
            int bitShift = (Processing.numBits < 8) ? (8) : (Processing.numBits);

            Bitmap bmp;
            int tR;
            int tG;
            int tB;

            Stopwatch watch = null;            
            Stopwatch watchMin = null;
            Stopwatch watchMeanFrames = null;
            Stopwatch watchResetLine = null;
            Stopwatch watchLUT = null;
            Stopwatch watchBadPixels = null;
            Stopwatch watchColorReconstruction = null;
            Stopwatch watchBrightness = null;

            tempDataRGBacc = null;
            tempDataRGBmono = null;

            watch = Stopwatch.StartNew();
            watchMin = Stopwatch.StartNew();
           

            /*This malloc is used for all processing tasks*/
            processedData = (long*)ProcessingHelpers.malloc((uint)Processing.Width * (uint)Processing.Height * 8);
            tempDataRGB = null;

            tempSum = 0;

            // A size change since the last frame frees and reallocates dataHelper before it is
            // written. The input must hold at least Width*Height samples.
            if (internalWidth != Processing.Width || internalHeight != Processing.Height)
            {
                internalWidth = Processing.Width;
                internalHeight = Processing.Height;
                ProcessingHelpers.free(dataHelper);
                dataHelper = (ushort*)ProcessingHelpers.malloc((uint)Width * (uint)Height * 2);
            }
            
            //get data to local and sum pixel's values
            for (i = 0; i < Processing.Width * Processing.Height; i++)
            {
                *(dataHelper + i) = data[i];
                // The sum only tests for an all-zero frame. Such a frame throws below before
                // anything is recorded.
                tempSum += *(dataHelper + i);
            }
            /*Currently the image processing core is only receiving the raw data if
             returns zero, the data only have zeros!*/
            if (tempSum == 0) throw new Exception("Error processing the image. Data is all zero!");

            // The shortened path runs the means, the masks and offset subtraction only.
            if (ReduceProcessing)
            {
                // The white-balance means here come from the uncorrected frame, because they are
                // computed before the masks.
                DoPixelsMean(dataHelper, true);
                dataHelper = BlackCorrectionMask.BlackCorrection(dataHelper,SensorGain);
                dataHelper = WhiteCorrectionMask.WhiteCorrection(dataHelper, SensorGain);
                dataHelper = offsetSubtraction.DoOffsetSubtraction(dataHelper);

                //Make image from 8bit image data
                for (i = 0; i < Processing.Width * Processing.Height; i++)
                {
                    // The single value is written into the R, G and B fields, which gives grey.
                    long pixel = *(dataHelper + i);
                    *(processedData + i) = (pixel << 32) + -281474976710656L + (pixel << 16) + pixel;
                }
            }
            else
            {
                // watchMin is stopped only on the full path.
                watchMin.Stop();

                /*FRAMES MEAN*/
                watchMeanFrames = Stopwatch.StartNew();
                // The processing order matters. Frame averaging runs first, on the raw frame; then
                // line repair, LUT, black and white masks and offset subtraction; then statistics,
                // bad pixels, colour reconstruction and brightness. Each step returns the buffer
                // that the next step uses; the mean is copied, as it returns its own buffers.
                Buffer.MemoryCopy(framesMean.DoFramesMean(dataHelper), dataHelper, Width * Height * 2, Width * Height * 2);
                watchMeanFrames.Stop();


                /*Goes in the raw data to update line data not valid*/
                watchResetLine = Stopwatch.StartNew();
                // Each correction returns the buffer that replaces dataHelper for the following
                // step.
                dataHelper = resetLine.ResetLineCorrection(dataHelper);
                watchResetLine.Stop();


                watchLUT = Stopwatch.StartNew();
                // watchLUT covers the LUT, both masks and offset subtraction together.
                dataHelper = LutCorrection.DoLUT(dataHelper);

                /*WHITE AND BLACK CORRECTION*/

                dataHelper = BlackCorrectionMask.BlackCorrection(dataHelper, SensorGain);

                dataHelper = WhiteCorrectionMask.WhiteCorrection(dataHelper, SensorGain);

                dataHelper = offsetSubtraction.DoOffsetSubtraction(dataHelper);
                watchLUT.Stop();

                // The means are taken after the corrections and before bad-pixel removal, so the
                // balance factors reflect the corrected mosaic.
                DoPixelsMean(dataHelper, true);
                /*Spatial filter*/
                
                watchBadPixels = Stopwatch.StartNew();
                dataHelper = RemoveBadPixel.BadPixelRemoval(dataHelper);
                watchBadPixels.Stop();

                /* Color interpolation data create */
                watchColorReconstruction = Stopwatch.StartNew();
                // Expands the single-channel mosaic in dataHelper into the packed R, G, B longs.
                processedData = colorReconstruction.DoColorReconstruction(dataHelper, processedData);
                watchColorReconstruction.Stop();

                watchBrightness = Stopwatch.StartNew();
                processedData = brightness.DoBrightness(processedData);
                watchBrightness.Stop();
            }

            // tempDataRGB is B, G, R, 255 for bitmaps and recording. tempDataRGBacc is B, G, R.
            // tempDataRGBmono is a grey copy of the unprocessed input.
            tempDataRGB = new byte[Processing.Width * Processing.Height * 4];
            tempDataRGBacc = new byte[Processing.Width * Processing.Height * 3];
            tempDataRGBmono = new byte[Processing.Width * Processing.Height * 4];

            idxRGB = 0;
            ipos= 0;
            i = 0;
            ipos = 0;
            pos = 0;
            for (i = 0; i < Processing.Width * Processing.Height; i++)
            {
                // Extracts a field and reduces it to 8 bits: with 12 bits, 2048 >> 4 gives 128.
                // The clamp at 255 covers values that brightness pushed past the nominal range.
                tR = (int)((*(processedData + i) >> 32 & 65535) >> bitShift - 8);
                if (tR > 255) tR = 255;

                tG = (int)((*(processedData + i) >> 16 & 65535) >> bitShift - 8);
                if (tG > 255) tG = 255;

                tB = (int)((*(processedData + i) & 65535) >> bitShift - 8);
                if (tB > 255) tB = 255;
                
                tempDataRGB[idxRGB] = (byte)tB;
                tempDataRGB[idxRGB + 1] = (byte)tG;
                tempDataRGB[idxRGB + 2] = (byte)tR;

                tempDataRGB[idxRGB + 3] = 255;
                         
                tempDataRGBacc[ipos + 2] = (byte)tR;
                tempDataRGBacc[ipos + 1] = (byte)tG;
                tempDataRGBacc[ipos] = (byte)tB;

               // Uses the original input samples, not the corrected ones.
               tempDataRGBmono[idxRGB] = (byte)(data[i]>> bitShift-8);
               tempDataRGBmono[idxRGB + 1] = (byte)(data[i] >> bitShift - 8);
               tempDataRGBmono[idxRGB + 2] = (byte)(data[i] >> bitShift - 8);
                                                     
               tempDataRGBmono[idxRGB + 3] = 255;
                  
                    // The ARGB copy uses B, G, R, 255 order, and the RGB copy below actually
                    // stores B, G, R.
                    imageData.ProcessedDataARGBByte[idxRGB] = (byte)tB; 
                    imageData.ProcessedDataARGBByte[idxRGB + 1] = (byte)tG;
                    imageData.ProcessedDataARGBByte[idxRGB + 2] = (byte)tR;
                    imageData.ProcessedDataARGBByte[idxRGB + 3] = 255;

                    imageData.ProcessedDataRGBByte[ipos + 2] = (byte)tR;
                    imageData.ProcessedDataRGBByte[ipos + 1] = (byte)tG;
                    imageData.ProcessedDataRGBByte[ipos] = (byte)tB;
                    imageData.RawData[i] = data[i];
                    // Shifts by numBits-8: with 12 bits, 4000 becomes 250.
                    imageData.dataRawPixels1Byte[i] = (byte)((data[i]) >> (Processing.numBits - 8));
                    // High byte first, the order that CreateRawBitmap reads.
                    imageData.dataRawPixels2Byte[pos] = (byte)((imageData.RawData[i] & 0xFF00)>>8);
                    imageData.dataRawPixels2Byte[pos+1] = (byte)((imageData.RawData[i] & 0x00FF));
                    

                    ipos = ipos + 3;
                    pos =  pos + 2;
                    idxRGB = idxRGB + 4;
            }

            // Frees the buffer of packed longs once the 8-bit outputs are filled.
            ProcessingHelpers.free(processedData);

            watch.Stop();

             /*this is a visual image*/
             bmp = new Bitmap(Width, Height,pixelFormat);
             // The bitmap only supplies a pixel format on the first frame, unless recording
             // replaces it.
             if (awVideo.pixelFormat == PixelFormat.Undefined) awVideo.pixelFormat = bmp.PixelFormat;
             
            if (awVideo.RecordingProcessed)
            {
                bmp = CreateBitmap(tempDataRGB, rotation, Width, Height);
                awVideo.AddFrame(bmp);
            }

            if (awRawVideo.RecordingRaw)
            {
                awRawVideo.AddFrame(imageData.dataRawPixels2Byte);                
            }

            // With auto white balance on, the means are computed again from the unprocessed input.
            // This replaces the values that DoPixelsMean stored earlier in this frame.
            if (AutoBalancePixels.Apply)
            {
                imageData.SetDataRaw(data);
                DoPixelsMean(imageData.GetRawPixelsUShort, true);
            }

            if (GetRawProcessedData)
            {
                imageData.SetDataRaw(data);

                bmp = CreateBitmap(tempDataRGB, rotation, Width, Height);
                GetProcessedImage = bmp;
                // Set last: TakeSnapshost stops waiting when it sees rawImg.
                rawImg = new PGMImage(Width, Height, numBits, imageData.GetRawPixels2Byte);
            }


            // Each pixel is stored as B, G, R.
            return imageData.ProcessedDataRGBByte;
        }

        
        /// <summary>
        /// Reduces 16-bit samples to one byte each by dividing by DividingFactor, for example
        /// 4000/16 = 250 with 12 bits. It then hands the frame to the byte overload with 1 byte per
        /// pixel.
        /// </summary>
        private unsafe byte[] DoOpenCVProcessing(ushort[] data)
        {

            int i = 0;

            byte[] tempDataRGBmono = null;

            // Same reallocation as the Ralveto path, plus a resize of the OpenCV arrays.
            if (internalWidth != Width || internalHeight != Height)
            {
                internalWidth = Width;
                internalHeight = Height;
                ProcessingHelpers.free(dataHelper);
                dataHelper = (ushort*)ProcessingHelpers.malloc((uint)Width * (uint)Height * 2);
                openCV.UpdateArraySize(Width, Height);
            }
            imageData = new ImageData();
            tempDataRGBmono = new byte[Processing.Width * Processing.Height];
            
            imageData.SetDataRaw(data);
            for (i = 0; i < Processing.Width * Processing.Height; i++)
            {
                // The largest value at each depth still fits a byte: 65535/256 = 255 at 16 bits.
                tempDataRGBmono[i] = (byte)((data[i]) / DividingFactor);
            }

            return DoOpenCVProcessing(tempDataRGBmono,1);
        }

    /// <summary>
        /// Allow apply the bits mask to a 14 bits processing image.
    /// </summary>
        /// <param name="data"></param>
        private unsafe ushort* ApplyBitsMask(ushort* data)
        {
            for (int i = 0; i < Width * Height; i++)
            {
                *(data + i) = (ushort)(*(data + i) & bitsMask);
            }
            return data;
        }
        /// <summary>
        /// Averages a 20x20 window around the centre in a 2x2 Bayer pattern. The window starts on
        /// an even row and column, so totalSum[0..3] are the mosaic sites 0..3 (even row, then odd
        /// row), each divided by its sample count.
        /// </summary>
        private unsafe double[] DoPixelsMean(ushort* data, bool MoreBits)
        {
            // Slots 0-1 collect the two columns of rows of one parity, and slots 2-3 those of the
            // other parity.
            double[] totalSum = null;
            totalSum = new double[4];
            int auxIdx;
            int centerpos = 20;
            int sumRowPixels = 0;
            int sumOddRowPixels = 0;
            int limit;
            int incrementIdx;
            // & ~1 rounds down to an even index so the window starts on a Bayer cell: 640x480
            // gives row 230 and column 310.
            int iniRow = (Height / 2 - centerpos / 2) & ~1;
            int iniColumn = (Width / 2 - centerpos / 2) & ~1;
            int iniIdx = iniRow * Width + iniColumn;
            int endIdx = iniRow * Width + iniColumn + centerpos;
            int endIdxLine = (iniRow + centerpos) * Width + iniColumn;
            int endIdx2 = (iniRow + centerpos) * Width + iniColumn + centerpos;
            incrementIdx = 0;
            sumOddRowPixels = 0;
            sumRowPixels = 0;

            int k = 0;
            // Each step adds two neighbouring pixels. When the row end for line k is reached,
            // auxIdx jumps by Width-centerpos to the next line, and the sums switch between slots
            // 0-1 and 2-3.
            for (auxIdx = iniIdx; auxIdx < endIdx2; auxIdx += 2)
            {
                totalSum[incrementIdx] = totalSum[incrementIdx] + *(data + auxIdx);
                totalSum[incrementIdx + 1] = totalSum[incrementIdx + 1] + *(data + auxIdx + 1);
                if ((auxIdx % (endIdx + (k * Width)) == 0) || ((auxIdx + 1) % (endIdx + (k * Width)) == 0))
                {
                    auxIdx = auxIdx + (Width - centerpos);
                    if (incrementIdx == 0)
                    {
                        incrementIdx = 2;
                    }
                    else
                    {
                        incrementIdx = 0;
                    }

                    k++;
                }

                if (incrementIdx == 0)
                {
                    sumRowPixels++;
                }
                else
                {
                    sumOddRowPixels++;
                }



            }

            // Each parity's sums are divided by the number of steps counted while that parity was
            // active.
            totalSum[0] = totalSum[0] / sumRowPixels;
            totalSum[1] = (totalSum[1] / sumRowPixels);
            totalSum[2] = totalSum[2] / sumOddRowPixels;
            totalSum[3] = totalSum[3] / sumOddRowPixels;

            // Maps mosaic sites to colours through the indices from colorReconstruction.
            AutoBalancePixels.redPixel = (float)totalSum[colorReconstruction.GetRedPixelIndex];
            AutoBalancePixels.green1Pixel = (float)totalSum[colorReconstruction.GetGreen1PixelIndex];
            AutoBalancePixels.green2Pixel = (float)totalSum[colorReconstruction.GetGreen2PixelIndex];
            AutoBalancePixels.bluePixel = (float)totalSum[colorReconstruction.GetBluePixelIndex];


            // Turns the four means into correction factors stored on AutoBalancePixels.
            DoAutoAdjustment(totalSum);

            return totalSum;
        }




        private unsafe double[] DoPixelsMean(ushort[] data, bool MoreBits)
        {
            int i = 0;
            ushort* dataUshort = (ushort*)ProcessingHelpers.malloc((uint)Width * (uint)Height * 2);
            double[] resultPixel = null;

            for (i = 0; i < Width * Height; i++)
            {
                *(dataUshort + i) = data[i];
            }

            resultPixel = DoPixelsMean(dataUshort, MoreBits);

            ProcessingHelpers.delete(dataUshort);

            return resultPixel;
        }


        /// <summary>
        /// Leaves out green2 and ranks the other three site means. The middle one becomes the
        /// reference with factor 0, and the others get reference/mean - 1. For example, with red
        /// 1000, green1 1500, blue 500 and green2 1400: green1 gets -0.333, blue gets 1.0, red gets
        /// 0, and green2 gets 1000/1400-1 ≈ -0.286.
        /// </summary>
        private void DoAutoAdjustment(double[] means)
        {
            var arr = (double[])means.Clone();

            bool[] available = { true, true, true, true };

            var maxpixel = 0;
            // Starts above the largest numBits value so that the first available mean always
            // becomes the minimum.
            var minpixel = (long)(Math.Pow(2, numBits) + 1);
            int maxIdx = 0;
            int minIdx = 0;

            int middleIdx;

            int greenpixel2 = colorReconstruction.GetGreen2PixelIndex;
            int greenpixel1 = colorReconstruction.GetGreen1PixelIndex;

            // Green2 is left out of the ranking but still gets a factor against the middle value
            // below.
            available[greenpixel2] = false;

            for (int i = 0; i < 4; i++)
            {
                if (available[i])
                {
                    if (arr[i] > maxpixel)
                    {
                        maxpixel = (int)arr[i];
                        maxIdx = i;
                    }
                    if (arr[i] < minpixel)
                    {
                        minpixel = (int)arr[i];
                        minIdx = i;
                    }
                }
            }

            // If all three means are equal, max and min are the same site, and IndexOf takes the
            // next available one as middle. Every factor then comes out as 0.
            available[maxIdx] = false;
            available[minIdx] = false;

            // IndexOf returns the first site still marked available, the one that was neither the
            // maximum nor the minimum.
            middleIdx = Array.IndexOf(available, true);

            AutoBalancePixels.adjustPixel[maxIdx] = (float)(arr[middleIdx] / arr[maxIdx] - 1);
            AutoBalancePixels.adjustPixel[minIdx] = (float)(arr[middleIdx] / arr[minIdx] - 1);
            AutoBalancePixels.adjustPixel[middleIdx] = 0;
            AutoBalancePixels.adjustPixel[greenpixel2] = (float)(arr[middleIdx] / arr[greenpixel2] - 1);

            AutoBalancePixels.adjustRedPixel = AutoBalancePixels.adjustPixel[colorReconstruction.GetRedPixelIndex];
            AutoBalancePixels.adjustGreen1Pixel = AutoBalancePixels.adjustPixel[colorReconstruction.GetGreen1PixelIndex];
            AutoBalancePixels.adjustGreen2Pixel = AutoBalancePixels.adjustPixel[colorReconstruction.GetGreen2PixelIndex];
            AutoBalancePixels.adjustBluePixel = AutoBalancePixels.adjustPixel[colorReconstruction.GetBluePixelIndex];



        }

        /// <summary>
        /// Writes the same shifted value into all four bytes, so the result is grey with alpha
        /// equal to the grey value.
        /// </summary>
        private unsafe byte[] DoOutput(ushort* data)
        {
            int i;
            int aux;
            byte[] resultData = null;

            resultData = new byte[Width * Height * 4];

            int bitShift = (numBits < 8) ? (8) : (numBits);

            int g;
            int b;
            int r;

            for (i = 0; i < Height * Width; i++)
            {
                aux = i * 4;

                g = *(data + i) >> bitShift - 8;
                if (g > 255) g = 255;

                b = *(data + i) >> bitShift - 8;
                if (b > 255) b = 255;

                r = *(data + i) >> bitShift - 8;
                if (r > 255) r = 255;

                resultData[aux] = (byte)g;
                resultData[aux + 1] = (byte)g;
                resultData[aux + 2] = (byte)g;
                resultData[aux + 3] = (byte)g;

            }
            return resultData;
        }
        /// <summary>
        /// The field in bits 32-47 goes to bytes 0 and 3, the field in bits 16-31 to byte 1, and
        /// the low field to byte 2. Each is shifted down to 8 bits and clamped at 255.
        /// </summary>
        private unsafe byte[] DoOutput(long* data)
        {
            int i;
            int aux;
            byte[] resultData = null;

            resultData = new byte[Width * Height * 4];

            int bitShift = (numBits < 8) ? (8) : (numBits);
            int g;
            int b;
            int r;

            for (i = 0; i < Height * Width; i++)
            {
                aux = i * 4;

                // With 12 bits the shift is 4, so a field of 3200 becomes 200.
                g = (int)((*(data + i) >> 32 & 65535L) >> bitShift - 8);
                if (g > 255) g = 255;

                b = (int)((*(data + i) >> 16 & 65535L) >> bitShift - 8);
                if (b > 255) b = 255;

                r = (int)((*(data + i) >> 0 & 65535L) >> bitShift - 8);
                if (r > 255) r = 255;


                resultData[aux] = (byte)g;
                resultData[aux + 1] = (byte)b;
                resultData[aux + 2] = (byte)r;

                resultData[aux + 3] = (byte)g;
            }
            return resultData;
        }

        #endregion

        #region *************************private methods
        /// <summary>
        /// DividingFactor is 2^(numBits-8) from 8 to 16 bits, and 1 below 8 bits, whose values
        /// already fit in 8 bits. bitsMask is 2^numBits-1. The switch reads the static numBits,
        /// not num.
        /// </summary>
        private static void ChangeNumBits(int num)
        {
            // A numBits outside 3..16 matches no case, so DividingFactor and bitsMask keep their
            // previous values, which are 0 before any valid assignment.
            switch (numBits)
            {
                case 3:
                    DividingFactor = 1;
                    bitsMask = (ushort)7;
                    break;
                case 4:
                    DividingFactor = 1;
                    bitsMask = (ushort)15;
                    break;
                case 5:
                    DividingFactor = 1;
                    bitsMask = (ushort)31;
                    break;
                case 6:
                    DividingFactor = 1;
                    bitsMask = (ushort)63;
                    break;
                case 7:
                    DividingFactor = 1;
                    bitsMask = (ushort)127;
                    break;
                case 8:
                    DividingFactor = 1;
                    bitsMask = (ushort)255;
                    break;
                case 9:
                    DividingFactor = 2;
                    bitsMask = (ushort)511;
                    break;
                case 10:
                    DividingFactor = 4;
                    bitsMask = (ushort)1023;
                    break;
                case 11:
                    DividingFactor = 8;
                    bitsMask = (ushort)2047;
                    break;
                case 12:
                    DividingFactor = 16;
                    bitsMask = (ushort)4095;
                    break;
                case 13:
                    DividingFactor = 32;
                    bitsMask = (ushort)8191;
                    break;
                case 14:
                    DividingFactor = 64;
                    bitsMask = (ushort)16383;
                    break;
                case 15:
                    DividingFactor = 128;
                    bitsMask = (ushort)32767;
                    break;
                case 16:
                    DividingFactor = 256;
                    bitsMask = (ushort)65535;
                    break;
            }
        }
    #endregion

    }
}
