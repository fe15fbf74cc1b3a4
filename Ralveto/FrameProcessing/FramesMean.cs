using System;
#region Using Directives
using System.Collections.Generic;
using System.Timers;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Ralveto;
using Ralveto.Drivers;
using Ralveto.Imaging;
using System.Drawing;
#endregion


namespace Ralveto.FrameProcessing
{
    /// <summary>
    /// This class makes the mean of many images by updating the average after every received image. This is made in order to reduce the memory used.
    /// The resulting image's each pixel value is the mean of the corresponding pixel along all pictures took.
    /// </summary>
    public class FramesMean
    {
        /// <summary>
        /// This flag indicates if the user wants to apply a finite algorithm when calculating the images mean.
        /// When this is true, the final mean image considers only the last images passed by the instance DoFramesMean method, and not all of them
        /// </summary>
        public bool ApplyFiniteAlgorithm;

        /// <summary>
        /// This flag indicates if the user wants to apply an infinite algorithm when calculating the images mean.
        /// </summary>
        public bool ApplyInFiniteAlgorithm;

        /// <summary>
        /// This variable states for how many images the user wants to calculate the mean.
        /// </summary>
        public UInt16 ImagesToDoMean;

        /// <summary>
        /// This variable is the threshold used by the noise filter algorithm.
        /// </summary>
        public UInt16 ThresholdValue;

        /// <summary>
        /// Reset to 3 whenever the buffers are reallocated.
        /// </summary>
        public Int32 Weight;

        /// <summary>
        /// This variable stores the last frames used to calculate the mean.
        /// </summary>
        private UInt16[][] framesData ;

        /// <summary>
        /// This variable saves the average frame of all images
        /// </summary>
        unsafe private  UInt16* framesDataAvg ;

        /// <summary>
        /// This variable counts how many images have been used to calculate the mean
        /// </summary>
        private Int32 framesMeanCount;

        /// <summary>
        /// This variable stores an image with the sum of all pixels of every frame taken.
        /// </summary>
        unsafe private UInt16* sumImage;

        /// <summary>
        /// This variable counts how many frames have been taken until an update in every pixel of the final image and an update in sumImage variable.
        /// </summary>
        private UInt16[] imagesCounter;

        /// <summary>
        /// The meanFrame variable stores an image with the mean of all pixel values of all the frames captured
        /// </summary>
        unsafe private UInt16* meanFrame;

        /// <summary>
        /// This variable stores the mean image in ARGB format.
        /// </summary>
        unsafe private UInt32* meanImageArgb;

        /// <summary>
        /// This variable holds the resulting mean image in ARGB format.
        /// </summary>
        private UInt32[] dataArgb;

        /// <summary>
        /// This variable saves the RED color of the pixel until we replace all images by the new ones
        /// </summary>
        private UInt16[] helperRed;

        /// <summary>
        /// This variable saves the GREEN color of the pixel until we replace all images by the new ones
        /// </summary>
        private UInt16[] helperGreen;

        /// <summary>
        /// This variable saves the BLUE color of the pixel until we replace all images by the new ones
        /// </summary>

        private UInt16[] helperBlue;

        /// <summary>
        /// This variable stores the height of the images currently processed
        /// </summary>
        private Int32 currentHeight;

        /// <summary>
        /// This variable stores the width of the images currently processed
        /// </summary>
        private Int32 currentWidth;

        /// <summary>
        /// Sums of the average, current and mean frames from the last full pass of the pointer
        /// overload.
        /// </summary>
        private float prevsum1;
        private float prevsum2;
        private float prevsum3;

        /// <summary>
        /// This is the FramesMean class constructor
        /// </summary>
        public FramesMean(Int32 Width, Int32 Height)
        {
            // Allocate memory for the arrays needed to store the colors 
            UpdateArraySize(Width, Height);
        }

        /// <summary>
        /// This method calculates the mean of the received images
        /// </summary>
        /// <param name="framesData"> receives a list of unsigned int arrays</param>
        /// <returns> returns an uint array with at ScciSci image format</returns>
        unsafe public UInt32[] DoFramesMean(List<UInt32[]> framesData)
        {
            UInt32[] imageData = null;

            // A change in image size reallocates the buffers and resets framesMeanCount to 0
            // before it is raised below.
            if (currentWidth != Processing.Width || currentHeight != Processing.Height)
            {
                UpdateArraySize(Processing.Width, Processing.Height);
            }

            // Update images counter
            framesMeanCount++;

            // Update Mean values

            try
            {
                UInt16 _meanRed = 0;
                UInt16 _currentVal = 0;
                UInt16 _newValRed;
                UInt16 _newValGreen;
                UInt16 _newValBlue;

                #region
                // The list holds every frame received; index framesMeanCount - 1 is the newest.
                if (framesMeanCount > ImagesToDoMean)
                {
                    for (int index = 0; index < Processing.Height * Processing.Width; index++)
                    { 
                        #region Red channel

                        _meanRed = (UInt16)((meanImageArgb[index] & 0x00FF0000) >> 16);
                        _currentVal = (UInt16)(((framesData[framesMeanCount - 1][index] & 0x00FF0000) >> 16) / ImagesToDoMean);

                        // Sliding mean per channel over the last N frames: subtract the frame
                        // that leaves the window /N and add newest/N. For example, mean 100,
                        // leaving 40, newest 80 and N 4 give 100 - 10 + 20 = 110. Integer
                        // division truncates each term.
                        _newValRed = (UInt16)((( (meanImageArgb[index] & 0x00FF0000) >> 16)) - ((framesData[framesMeanCount - ImagesToDoMean - 1][index] & 0x00FF0000) >> 16) / ImagesToDoMean + ((framesData[framesMeanCount - 1][index] & 0x00FF0000) >> 16) / ImagesToDoMean);

                        _newValGreen = (UInt16)(((meanImageArgb[index] & 0x0000FF00)>>8) - ((framesData[framesMeanCount - ImagesToDoMean - 1][index] & 0x0000FF00) >> 8) / ImagesToDoMean + ((framesData[framesMeanCount - 1][index] & 0x0000FF00) >> 8) / ImagesToDoMean);
                        _newValBlue = (UInt16)((meanImageArgb[index] & 0x000000ff) - (framesData[framesMeanCount - ImagesToDoMean - 1][index] & 0x000000ff) / ImagesToDoMean + (framesData[framesMeanCount - 1][index] & 0x000000ff) / ImagesToDoMean);

                        if (ApplyInFiniteAlgorithm && framesMeanCount % ImagesToDoMean == 0)
                        {
                            // The ratio is fixed point, scaled by 32.
                            Int32 ratio = (Int32)((float)((float)(_meanRed) / (float)(_currentVal + 1))*32);
                            Int32 average = (Int32)((((((((uint)(_newValRed) * 32 + ratio * _meanRed)) * 32)- 1024) / (32*32)) / 1)-4);

                            _newValRed = (UInt16)average;
                        }

                        #endregion

                        if (Weight - ImagesToDoMean == 0)
                        {
                            for (int index_images = 0; index_images < framesMeanCount; index_images++)
                            _newValRed = (UInt16)(((Weight - 1) * ((framesData[0][index] & 0x00FF0000) >> 16) + ((framesData[1][index] & 0x00FF0000) >> 16) + ((framesData[2][index] & 0x00FF0000) >> 16)) / (Weight - 1 + 1 + 1));
                        }

                        // Each channel is clamped to 255, the widest value its 8-bit position
                        // holds.
                        if (_newValRed > 255)
                            _newValRed = 255;
                        if (_newValGreen > 255)
                            _newValGreen = 255;
                        if (_newValBlue > 255)
                            _newValBlue = 255;
                        // Packs alpha 0xFF in the top byte, red from bit 16, green from bit 8 and
                        // blue in the low byte.
                        meanImageArgb[index] = (UInt32)(_newValRed <<16 |(0xff) << 24| _newValGreen << 8  | _newValBlue);
                        dataArgb[index] = (meanImageArgb[index]);
                    }
                }
                #endregion

                else if (framesMeanCount < ImagesToDoMean)
                {
                    // The first frame clears the previous ARGB mean and the colour sums.
                    if (framesMeanCount == 1)
                    {
                        for (int index = 0; index < Processing.Height * Processing.Width; index++)
                        {
                            meanImageArgb[index] = 0;
                            helperRed[index] = helperGreen[index] = helperBlue[index] = 0;

                        }
                    }

                    for (int index = 0; index < Processing.Height * Processing.Width; index++)
                    {
                        // Per-channel sums kept in UInt16. At 255 per frame they hold up to 257
                        // frames before wrapping.
                        helperRed[index] += (UInt16)((framesData[framesMeanCount - 1][index] & 0x00FF0000) >> 16);
                        helperGreen[index] += (UInt16)((framesData[framesMeanCount - 1][index] & 0x0000FF00) >> 8);
                        helperBlue[index] += (UInt16)(framesData[framesMeanCount - 1][index] & 0x000000ff);
                    }

                }

                else if (framesMeanCount == ImagesToDoMean)
                {

                    // The newest frame completes the sums, each divided by ImagesToDoMean.
                    for (int index = 0; index < Processing.Height * Processing.Width; index++)
                    { 
                        helperRed[index] += (UInt16)((framesData[framesMeanCount - 1][index] & 0x00FF0000) >> 16);
                        helperGreen[index] += (UInt16)((framesData[framesMeanCount - 1][index] & 0x0000FF00) >> 8);
                        helperBlue[index] += (UInt16)(framesData[framesMeanCount - 1][index] & 0x000000ff);
                        meanImageArgb[index] = (UInt32)((UInt16)(helperRed[index] / ImagesToDoMean) << 16 | (UInt16)(0xff) << 24 | (UInt16)((UInt16)(helperGreen[index] / ImagesToDoMean) << 8) | (UInt16)(helperBlue[index] / ImagesToDoMean));
                        dataArgb[index] = meanImageArgb[index];
                    }

                }

                // Until the count reaches ImagesToDoMean, the newest raw frame is returned in place
                // of a mean.
                if (ApplyFiniteAlgorithm || ApplyInFiniteAlgorithm)
                {
                    if (framesMeanCount >= ImagesToDoMean)
                    {
                        imageData = dataArgb;
                    }
                    else
                    {
                        imageData = framesData[framesMeanCount - 1];
                    }
                }
                else
                {
                    imageData = framesData[framesMeanCount - 1];
                }
            }
            catch (Exception ex)
            {
                // On failure the counter resets. imageData stays null if the error came before it
                // was assigned.
                framesMeanCount = 0;
            }

            return imageData;
        }



        unsafe public UInt16* DoFramesMean(UInt16* framesData)
        {
            UInt16* toRet =null;

            float sumMean=0;
            float sumAverage=0;
            float sumCurrent=0;
            // A change in image size reallocates every buffer and resets the counter, so averaging
            // starts over.
            if (currentWidth != Processing.Width || currentHeight != Processing.Height)
            {
                UpdateArraySize(Processing.Width, Processing.Height);
            }

            // The largest value that numBits bits can hold, for example 4095 for 12 bits.
            UInt16 maxval = (UInt16)((1U <<Processing.numBits)-1);

            //FramesData initialization;
            if (this.framesData == null)
            {
                // The history array is created once, with ImagesToDoMean rows. Raising
                // ImagesToDoMean later does not make it longer.
                this.framesData = new UInt16[ImagesToDoMean][];
            }
           
            // The input is copied first, because the same buffer is overwritten with the output
            // further down.
            UInt16[] newImage = new UInt16[Processing.Width * Processing.Height];
            for (int index = 0; index < Processing.Width * Processing.Height; index++)
            { 
                newImage[index] = framesData[index];
            }
          
            

            try
            {

                if (framesMeanCount > ImagesToDoMean)
                {
                    for (int index = 0; index < Processing.Height * Processing.Width; index++)
                    {
                        try
                        {
                            // Running sum: remove the oldest stored frame and add the new one,
                            // instead of summing all frames again.
                            sumImage[index] = ProcessingHelpers.ClampSum((UInt16)(sumImage[index] - this.framesData[0][index] + newImage[index]),maxval,0);
                            // The divisor is counted per pixel, so pixels reset by the jump test
                            // are averaged over the frames they actually hold.
                            meanFrame[index] = (UInt16)(sumImage[index] / imagesCounter[index]);
                            // Exponential average: the new pixel has weight 1 and the stored
                            // average weight 10, divided by 11. For example, an average of 100 and
                            // a new value of 211 give (211 + 1000) / 11 = 110.
                            Int32 _average = (Int32)(((((Single)newImage[index] * 1) + (10 * (framesDataAvg[index]))) / 11));  // exponential average
                            framesDataAvg[index] = (UInt16)_average;

                            // The per-pixel count stops at ImagesToDoMean, the number of history
                            // rows.
                            if (imagesCounter[index] < ImagesToDoMean)
                            {
                                imagesCounter[index]++;
                            }
                        }
                        catch (Exception ex)
                        {
                            break;
                        }

                        {
                            // The tolerance grows with the pixel's brightness, plus a floor of 4.
                            // For example, ThresholdValue 64 and a pixel of 512 give 64 * 512 /
                            // 1024 + 4 = 36.
                            UInt16 threshold = (UInt16)(((ThresholdValue * (uint)newImage[index]) / 1024) + 4);
                            // A pixel outside average ± threshold replaces the exponential average
                            // outright, so sharp changes show at once instead of fading in over
                            // many frames.
                            if (newImage[index] > threshold + framesDataAvg[index] || (int)newImage[index] < ((int)framesDataAvg[index] - threshold))
                            {
                                framesDataAvg[index] = newImage[index];
                            }
                            // The same test for the running mean. On a jump, every stored history
                            // row for this pixel is set to the new level, so later sums start from
                            // it and not from stale values.
                            if (newImage[index] > threshold + meanFrame[index] || (int)newImage[index] < ((int)meanFrame[index] - threshold))
                            {
                                meanFrame[index] = newImage[index];
                             
                                
                                for (int _i = 0; _i < ImagesToDoMean; _i++)
                                {
                                    this.framesData[_i][index] = meanFrame[index];
                                }
                                //Deliberate removal of pixel (noise);
                                sumImage[index] = (UInt16)(newImage[index] * ImagesToDoMean);
                                this.framesData[ImagesToDoMean - 1][index] = newImage[index];
                                
                            }
                            else
                            {
                                // Otherwise the history shifts down one slot, dropping row 0 and
                                // putting the newest value in the last row. The sum above has
                                // already subtracted row 0, so it must be read before this shift.
                                for (int _i = 0; _i < ImagesToDoMean-1 ; _i++)
                                {
                                    this.framesData[_i][index] = this.framesData[_i+1][index];
                                }
                                this.framesData[ImagesToDoMean-1][index] =newImage[index] ;

                            }
                            sumAverage += (float)framesDataAvg[index];
                            sumCurrent += (float)newImage[index];
                            sumMean += (float)meanFrame[index];
                           

                        }
                        
                    }
                    // Frame-wide totals from the last complete pass.
                    prevsum1=sumAverage;
                    prevsum2=sumCurrent;
                    prevsum3=sumMean;
                   

                }

                else if (framesMeanCount < ImagesToDoMean)
                {
                   
                    // Warm-up: each frame gets its own history row. framesMeanCount starts at 0
                    // here, so the row index equals the count.
                    this.framesData[framesMeanCount] = new UInt16[Processing.Height * Processing.Width];
                    for (int index = 0; index < Processing.Height * Processing.Width; index++)
                    {
                        sumImage[index] = (UInt16)(sumImage[index] + newImage[index]);
                        this.framesData[framesMeanCount][index] = newImage[index];
                        imagesCounter[index]++;
                        framesDataAvg[index] = newImage[index];
                    }

                }

                else if (framesMeanCount == ImagesToDoMean)
                {
                    for (int index = 0; index < Processing.Height * Processing.Width; index++)
                    {
                        // Once the history is full, the first mean is the sum divided by the frame
                        // count.
                        meanFrame[index] = (UInt16)(sumImage[index] / ImagesToDoMean);
                        framesDataAvg[index] = newImage[index];
                    }
               

                }
               
                // In this overload the counter rises after processing. The list overload raises it
                // before.
                framesMeanCount++;

                if (ApplyFiniteAlgorithm || ApplyInFiniteAlgorithm)
                {
                    if (framesMeanCount > ImagesToDoMean)
                    {
                        if (ApplyFiniteAlgorithm)
                        {
                            toRet = meanFrame;
                        }
                        else if (ApplyInFiniteAlgorithm)
                        {
                            toRet = framesDataAvg;
                        }
                    }
                    else
                    {
                        // During warm-up, or when no algorithm is selected, the caller's own
                        // buffer is returned, holding the unchanged new image.
                        for (int index = 0; index < Processing.Height * Processing.Width; index++)
                        {
                            framesData[index] = newImage[index];
                        }

                        toRet = framesData;
                    }
                }
                else {
                    for (int index = 0; index < Processing.Height * Processing.Width; index++)
                    {
                        framesData[index] = newImage[index];

                    }
                    toRet = framesData;
                }
                  
            }
            catch (Exception ex)
            {
                // On failure the counter resets, so averaging restarts on the next frame. The last
                // mean frame is returned.
                this.framesMeanCount = 0;
                return meanFrame;
            }

            return toRet;
        }
        /// <summary>
        /// Allocates every per-pixel buffer for the given size and resets framesMeanCount and
        /// Weight. Buffers from an earlier size are not reused.
        /// </summary>
        unsafe void UpdateArraySize(Int32 Width, Int32 Height)
        {
            currentHeight = Height;
            currentWidth = Width;

            UInt32 size = (UInt32)(currentWidth * currentHeight);
            UInt32 allocLength;

            // Byte length for UInt16 elements. For example, 640 x 480 = 307200 pixels need 614400
            // bytes.
            if (size <= Int32.MaxValue)
            {
                allocLength = size * sizeof(UInt16);
            }
            else
	        {
                allocLength = UInt32.MaxValue;
	        }
            
            sumImage = (UInt16*)ProcessingHelpers.AllocZeroed(allocLength);

            imagesCounter = new UInt16[currentWidth * currentHeight];

            // The sum and counter must start at zero, because warm-up adds to them.
            for (int index = 0; index < currentHeight * currentWidth; index++)
            {
                sumImage[index] = 0;
                imagesCounter[index] = 0;
            }

            meanFrame = (UInt16*)ProcessingHelpers.malloc((uint)(currentWidth * currentHeight * sizeof(UInt16)));

            framesDataAvg = (UInt16*)ProcessingHelpers.malloc((uint)(currentWidth * currentHeight * sizeof(UInt16)));

            size = (UInt32)(currentWidth * currentHeight);
            // The limit is halved because each element here takes 4 bytes.
            if (size <= Int32.MaxValue / 2)
            {
                allocLength = size * sizeof(UInt32);
            }
            else
	        {
                allocLength = UInt32.MaxValue;
	        }
            
            meanImageArgb = (UInt32*)ProcessingHelpers.AllocZeroed(allocLength);

            dataArgb = new UInt32[currentWidth * currentHeight];

            framesMeanCount = 0;

            helperRed = new UInt16[currentWidth * currentHeight];

            helperGreen = new UInt16[currentWidth * currentHeight];

            helperBlue = new UInt16[currentWidth * currentHeight];

            // Weight goes back to 3 at every reallocation, overriding any value set earlier.
            Weight = 3;

        }
    }

    /// <summary>
    /// This class applies a White Balance algorithm
    /// </summary>
    public class AutoWhiteBalance
    {
        /// <summary>
        /// New White Balance grey tones (default is 1, and grey)
        /// </summary>
        public float[] adjustPixel = new float[4] { 1, 1, 1, 1 };

        /// <summary>
        /// Used to store the previous red gray tone to compare it with the current grey tone of the white balance
        /// </summary>
        public float redPixel;

        /// <summary>
        /// Used to store the previous first green gray tone to compare it with the current grey tone of the white balance
        /// </summary>
        public float green1Pixel;

        /// <summary>
        /// Used to store the previous second green gray tone to compare it with the current grey tone of the white balance
        /// </summary>
        public float green2Pixel;

        /// <summary>
        /// Used to store the previous blue gray tone to compare it with the current grey tone of the white balance
        /// </summary>
        public float bluePixel;

        /// <summary>
        /// Needed to adjust Red Pixel Value
        /// </summary>
        public float adjustRedPixel;

        /// <summary>
        /// Needed to adjust first Green Pixel Value
        /// </summary>
        public float adjustGreen1Pixel;

        /// <summary>
        /// Needed to adjust second Green Pixel Value
        /// </summary>
        public float adjustGreen2Pixel;

        /// <summary>
        /// Needed to adjust Blue Pixel Value
        /// </summary>
        public float adjustBluePixel;

        /// <summary>
        /// Tells if the white balance is to be applied or not
        /// </summary>
        public bool Apply;

        /// <summary>
        /// This is a read only property to know if the white balance is being applied
        /// </summary>
        public bool IsAdjusting
		{
			get
			{
                // Adjusting means at least one stored tone is non-zero; all four at zero read as
                // not adjusting.
                float i = redPixel + green1Pixel + green2Pixel + bluePixel;
				bool returnValue;
				
                if ( i == 0)
                {
                    returnValue = false;
                }
				else
				{
					returnValue = true;
				}

				return returnValue;
			}
		}
    }

    /// <summary>
    /// This class represents a snapshot with its processed and raw images 
    /// </summary>
    public class Snapshot
    {
        /// <summary>
        /// Image taken with no algorithms included (raw image)
        /// </summary>
        public PGMImage rawImage;

        /// <summary>
        /// Processed Image
        /// </summary>
        public Bitmap processedImage;
    }
    public class Sharpness
    {
        public Boolean Apply;
        public int value;

        /// <summary>
        /// Contructor for class sharpness, defines default apply value;
        /// </summary>
        public Sharpness()
        {
            this.Apply = false;
            // Sharpening is off by default, with a default value of 3.
            this.value = 3;
        }
    }
}
