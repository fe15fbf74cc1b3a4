using System;
using System.Diagnostics;
using OpenCvSharp;

namespace Ralveto.FrameProcessing
{
  
    public unsafe partial class ColorReconstruction
    {
        public bool Apply;        
        public float[] colorAdjustmentMatrix;
        public bool ApplyPreGain;
        public bool ApplyColorMatrix;

        public Gamma GammaCorrection;        

        private float[] pixelGain;
        private sbyte[] rgbOrder;
        private IPP.IppiBayerGrid bayerGrid;
        private int openCvBayerGrid;
        /// <summary>
        /// Holds the offsets worked out from Processing.Width when this object is built; if the
        /// width changes later, this object has to be rebuilt.
        /// </summary>
        private ColorReconstructionProcessing colorProcessing;

        public ColorReconstruction()
        {
            rgbOrder = new sbyte[4];
            // The default pattern is the one of SetBayerGrid case 2.
            bayerGrid = IPP.IppiBayerGrid.ippiBayerGBRG;
            openCvBayerGrid = (int)ColorConversion.BayerGB2BGR;
            rgbOrder[0] = (sbyte)'H';
            rgbOrder[1] = (sbyte)'B';
            rgbOrder[2] = (sbyte)'R';
            rgbOrder[3] = (sbyte)'G';

            colorProcessing = new ColorReconstructionProcessing();
            
            // Static value shared by all instances; 2 is the demosaic on the Bayer grid in
            // ConstructColor, 0 and 1 go through ColorReconstructionProcessing.
            ColorReconstructionProcessing.ColorReconstructionAlgorithm = 2;
            
            // A 3x3 row-major matrix. Each row sums to 1.2 - 0.1 - 0.1 = 1.0, so a grey pixel
            // keeps its level while colour differences are boosted.
            colorAdjustmentMatrix = new float[9];
            colorAdjustmentMatrix[0] = 1.20f;
            colorAdjustmentMatrix[1] = -0.1f;
            colorAdjustmentMatrix[2] = -0.1f;
            colorAdjustmentMatrix[3] = -0.1f;
            colorAdjustmentMatrix[4] =  1.2f;
            colorAdjustmentMatrix[5] = -0.1f;
            colorAdjustmentMatrix[6] = -0.1f;
            colorAdjustmentMatrix[7] = -0.1f;
            colorAdjustmentMatrix[8] =  1.2f;

            // Indexed R=0, Green1=1, Green2=2, B=3 no matter which mosaic pattern is set; the
            // GetPixelGain properties map it to the pattern.
            pixelGain = new float[4];
            pixelGain[0] = 1f;
            pixelGain[1] = 1f;
            pixelGain[2] = 1f;
            pixelGain[3] = 1f;            

            colorProcessing.NextLineOffset = Processing.Width;
            colorProcessing.PrevLineOffset = -Processing.Width;
            colorProcessing.NextLinePreviousOffset = Processing.Width - 1;
            colorProcessing.NextLineNextOffset = Processing.Width + 1;
            colorProcessing.PrevLinePreviousOffset = -Processing.Width - 1;
            colorProcessing.PrevLineNextOffset = -Processing.Width + 1;
            colorProcessing.RightOffset = 1;
            colorProcessing.LeftOffset = -1;
            colorProcessing.TwoColumnsLeftOffset = -2;
            colorProcessing.TwoColumnsRightOffset = 2;
            // Example: a width of 640 gives TwoRowsUpOffset -1280 and ThreeRowsUpLeftOffset -1921.
            colorProcessing.TwoRowsUpOffset = -(Processing.Width * 2);
            colorProcessing.TwoRowsDownOffset = Processing.Width * 2;
            colorProcessing.ThreeRowsUpLeftOffset = (Processing.Width * (-3)) - 1;
            colorProcessing.ThreeRowsUpRightOffset = (Processing.Width * (-3)) + 1;
            colorProcessing.ThreeRowsDownLeftOffset = (Processing.Width * 3) - 1;
            colorProcessing.ThreeRowsDownRightOffset = (Processing.Width * 3) + 1;
            colorProcessing.TwoRowsUpLeftOffset = (Processing.Width * (-2)) - 1;
            colorProcessing.TwoRowsUpRightOffset = (Processing.Width * (-2)) + 1;
            colorProcessing.TwoRowsDownLeftOffset = (Processing.Width *  2) - 1;
            colorProcessing.TwoRowsDownRightOffset = (Processing.Width *  2) + 1;
            colorProcessing.ThreeColumnsLeftOffset = -3;
            colorProcessing.ThreeColumnsRightOffset = 3;
            colorProcessing.OneRowUpTwoLeft = -Processing.Width - 2;
            colorProcessing.OneRowUpTwoRight = -Processing.Width + 2;
            colorProcessing.OneRowDownTwoLeft = Processing.Width - 2;
            colorProcessing.OneRowDownTwoRight = Processing.Width +2 ;

            GammaCorrection = new Gamma();
            GammaCorrection.Value = 1.0f;
            GammaCorrection.Apply = true;

            ApplyPreGain = true;
            ApplyColorMatrix = true;
        }

        /// <summary>
        /// This function configures the type of color reconstruction algorithm to use.
        /// Ralveto Algorithm     - 
        /// Pure Average         - Averages the known colors
        /// Alternative Algorithm- Alternative algorithm to Pure Average. Searches for values close to each other and averages them
        /// </summary>
        /// <param name="id">0 = Ralveto Algorithm, 1 = Pure Average, 2 = Alternative Algorithm </param>
        /// 
        public void SetColorReconstructionAlgorithm(int id)
        {
            // Not range-checked; the numbering in the summary differs from the values the
            // processing code tests (0 and 1).
            ColorReconstructionProcessing.ColorReconstructionAlgorithm = id;
        }
        /// <summary>
        /// Get the current type of color reconstruction algorithm.
        /// Ralveto Algorithm     - 
        /// Pure Average         - Averages the known colors
        /// Alternative Algorithm- Alternative algorithm to Pure Average. Searches for values close to each other and averages them
        /// </summary>
        /// <returns>1 = Pure Average, 2 = Alternative Algorithm </returns>
        public int GetColorReconstructionAlgorithm()
        {
            return ColorReconstructionProcessing.ColorReconstructionAlgorithm;
        }

        /// <summary>
        /// Get Bayer Grid in IPP Lib format. Example: A frame with a RGBR bayer pattern 
        /// </summary>
        /// <returns></returns>
        public IPP.IppiBayerGrid GetIppiBayerGrid()
        {
            return bayerGrid;
        }

        /// <summary>
        /// Returns an sbyte array with the Color pattern configured     
        /// [0] = Pixel 0, [1] = Pixel 1, [2] = Pixel 2, [3] = Pixel 3
        /// 8 Bit ahcii code
        /// 'R' = RED,
        /// 'G' = GREEN 
        /// 'B' = BLUE
        /// 'H' = GREEN (Has GREEN since there are 4 pixels and GREEN is repeated)
        ///  Example: 4 pixel bayer pattern to RGHB: rgbOrder = ['R','G','H','B'];
        /// rgbOrder[0] = pixel0 = RED
        /// rgbOrder[1] = pixel1 = GREEN
        /// rgbOrder[2] = pixel2 = GREEN
        /// rgbOrder[3] = pixel3 = BLUE 
        /// </summary>
        /// <returns></returns>
        public sbyte[] GetRgbOrder()
        {
            // Returns the internal array itself, so changes the caller makes also change this
            // object's pattern.
            return rgbOrder;
        }
        /// <summary>
        /// Get current Bayer Grid for OpenCv used in Color Software Filter
        /// </summary>
        /// <returns></returns>
        public int GetOpenCvBayerGrid()
        {
            return openCvBayerGrid;
        }
        /// <summary>
        /// Sets the current Bayer Grid. These are the possible patterns supported
        /// 0 = RGHB
        /// 1 = GRBH
        /// 2 = HBRG
        /// 3 = BHGR
        /// </summary>
        /// <param name="id"></param>
        public void SetBayerGrid(int id)
        {
            // Ids outside 0-3 leave the pattern as it is. Each case sets the IPP grid, rgbOrder
            // and the OpenCV code together, so they stay in step.
            switch (id)
            {
                case 0:
                    bayerGrid = IPP.IppiBayerGrid.ippiBayerRGGB;
                    rgbOrder[0] = (sbyte)'R';
                    rgbOrder[1] = (sbyte)'G';
                    rgbOrder[2] = (sbyte)'H';
                    rgbOrder[3] = (sbyte)'B';
                    openCvBayerGrid = (int)ColorConversion.BayerRG2BGR;
                    break;
                case 1:
                    bayerGrid = IPP.IppiBayerGrid.ippiBayerGRBG;
                    rgbOrder[0] = (sbyte)'G';
                    rgbOrder[1] = (sbyte)'R';
                    rgbOrder[2] = (sbyte)'B';
                    rgbOrder[3] = (sbyte)'H';
                    openCvBayerGrid = (int)ColorConversion.BayerGR2BGR;
                    break;
                case 2:
                    bayerGrid = IPP.IppiBayerGrid.ippiBayerGBRG;
                    rgbOrder[0] = (sbyte)'H';
                    rgbOrder[1] = (sbyte)'B';
                    rgbOrder[2] = (sbyte)'R';
                    rgbOrder[3] = (sbyte)'G';
                    openCvBayerGrid = (int)ColorConversion.BayerGB2BGR;
                    break;
                case 3:
                    bayerGrid = IPP.IppiBayerGrid.ippiBayerBGGR;
                    rgbOrder[0] = (sbyte)'B';
                    rgbOrder[1] = (sbyte)'H';
                    rgbOrder[2] = (sbyte)'G';
                    rgbOrder[3] = (sbyte)'R';
                    openCvBayerGrid = (int)ColorConversion.BayerBG2BGR;
                    break;
            }
        }



        /// <summary>
        /// Red color gain to be used in color reconstruction
        /// </summary>
        public float RedGain
        {
            get
            {
                return pixelGain[0];
            }
            set
            {
                pixelGain[0] = value;
            }
        }

        /// <summary>
        /// Green1 color gain to be used in color reconstruction
        /// (When 2 pixels per RGB pixel in color reconstruction. Ex: RG or GR)
        /// </summary>
        public float Green1Gain
        {
            get
            {
                return pixelGain[1];
            }
            set
            {
                pixelGain[1] = value;

            }

        }
        /// <summary>
        /// Green2 color gain to be used in color reconstruction
        /// (When 2 pixels per RGB pixel in color reconstruction. Ex: BG or GB)
        /// </summary>
        public float Green2Gain
        {
            get
            {
                return pixelGain[2];
            }
            set
            {
                pixelGain[2] = value;
            }

        }

        /// <summary>
        /// Blue color gain to be used in color reconstruction
        /// </summary>
        public float BlueGain
        {
            get
            {
                return pixelGain[3];
            }
            set
            {
                pixelGain[3] = value;
            }


        }
        ///<summary>
        ///Get Red Pixel Index
        /// Example: rgbHorder = ['R','G','H','B'];
        ///pixel0 = RED
        ///pixel1 = GREEN
        ///pixel2 = GREEN
        ///pixel3 = BLUE
        /// This functions returns 0
        ///</summary>
        public int GetRedPixelIndex
        {
            get
            {
                // Returns -1 if the letter is not in rgbOrder.
                return Array.IndexOf(rgbOrder, (sbyte)'R', 0, rgbOrder.Length);
            }
        }
        ///<summary>
        ///Get Green1 Pixel Index
        /// Example: rgbHorder = ['R','G','H','B'];
        ///pixel0 = RED
        ///pixel1 = GREEN
        ///pixel2 = GREEN
        ///pixel3 = BLUE
        /// This functions returns 1
        ///</summary>
        public int GetGreen1PixelIndex
        {
            get
            {
                return Array.IndexOf(rgbOrder, (sbyte)'G', 0, rgbOrder.Length);
            }
        }
        ///<summary>
        ///Get Green2 Pixel Index
        /// Example: rgbHorder = ['R','G','H','B'];
        ///pixel0 = RED
        ///pixel1 = GREEN
        ///pixel2 = GREEN
        ///pixel3 = BLUE
        /// This functions returns 2
        ///</summary>
        public int GetGreen2PixelIndex
        {
            get
            {
                return Array.IndexOf(rgbOrder, (sbyte)'H', 0, rgbOrder.Length);
            }
        }
        ///<summary>
        ///Get Blue Pixel Index
        /// Example: rgbHorder = ['R','G','H','B'];
        ///pixel0 = RED
        ///pixel1 = GREEN
        ///pixel2 = GREEN
        ///pixel3 = BLUE
        /// This functions returns 3
        ///</summary>
        public int GetBluePixelIndex
        {
            get
            {
                return Array.IndexOf(rgbOrder, (sbyte)'B', 0, rgbOrder.Length);
            }
        }

        /// <summary>
        /// Get Pixel Gain factor
        /// This function contains the Pixel Gain factor and depending on the rgborder is converted to Ralveto structure.
        /// Since Ralveto Structure is: R = 0 , B = 3 , Gr or Ry = 1 and Gb or By = 2
        /// Example: 4 Pixel Bayer Grid
        /// RGHB order
        /// rgbOrder[0] = pixel0 = RED
        /// rgbOrder[1] = pixel1 = GREEN
        /// rgbOrder[2] = pixel2 = GREEN
        /// rgbOrder[3] = pixel3 = BLUE  
        /// Function will create a float array with the gain of each pixel in pixel order.
        /// Output 
        /// [0] = Red gain
        /// [1] = Green1 gain
        /// [2] = Green2 gain
        /// [3] = Blue gain
        /// </summary>
        public float[] GetPixelGainRalvetoAlgorithm
        {
            get
            {
                // Output is in sensor pixel order: entry i is the gain for the colour at mosaic
                // position i.
                var newOrder = new float[4];
                for (int i = 0; i < 4; i++)
                {
                    switch (rgbOrder[i])
                    {

                        case (sbyte)'R':
                            //R
                            newOrder[i] = pixelGain[0];
                            break;
                        case (sbyte)'B':
                            //B
                            newOrder[i] = pixelGain[3];
                            break;
                        case (sbyte)'G':
                            //Gr
                            newOrder[i] = pixelGain[1];
                            break;
                        case (sbyte)'H':
                            //Gb
                            newOrder[i] = pixelGain[2];
                            break;

                    }
                }
                return newOrder;
            }
        }

        public float[] GetPixelGain 
        {
            get
            {
                
                // Output is always in R, G1, G2, B order; if rgbOrder lacks a letter, that slot
                // stays 0.
                var newOrder = new float[4];

                for (int i = 0; i < 4; i++)
                {
                    switch (rgbOrder[i])
                    {

                        case (sbyte)'R':
                            //R
                            newOrder[0] = pixelGain[0];
                            break;
                        case (sbyte)'B':
                            //B
                            newOrder[3] = pixelGain[3];
                            break;
                        case (sbyte)'G':
                            //Gr
                            newOrder[1] = pixelGain[1];
                            break;
                        case (sbyte)'H':
                            //Gb
                            newOrder[2] = pixelGain[2];
                            break;

                    }
                }                
                   
                return newOrder;
            }
        }
        /// <summary>
        /// This function does the Color Reconstruction
        /// in relation to the RGB pixels they can be 1, 2 or 3 bayer pixels
        /// </summary>
        /// <param name="_data">frame data pointer</param>
        /// <param name="_framePixels">a pointer which will contain the frame after color reconstruction</param>
        /// <returns></returns>
        public long* DoColorReconstruction(ushort* _data, long* _framePixels)
        {
            Stopwatch stopWatch = null;
            Stopwatch stopWatch2 = null;
            Stopwatch stopWatch3 = null;

            stopWatch = Stopwatch.StartNew();
            // The order matters: the gain is applied to the raw data, then colour is rebuilt, then
            // the matrix is applied to the rebuilt RGB.
            _framePixels = PixelAdjustment(_data, _framePixels);
            stopWatch.Stop();

            stopWatch2 = Stopwatch.StartNew();
            _framePixels = ConstructColor(_data, _framePixels);
            stopWatch2.Stop();

            stopWatch3 = Stopwatch.StartNew();
            // Applied here even when ApplyColorMatrix is false; only DoColorMatrixAdjustment
            // checks the flag.
            _framePixels = ColorMatrixAdjustment(_framePixels);
            stopWatch3.Stop();

            return _framePixels;
        }
       
                
        /// <summary>
        /// Do Color Matrix Adjusment
        /// </summary>
        /// <param name="_framePixels">a pointer which should contain the frame </param>
        /// <returns></returns>
        public long* DoColorMatrixAdjustment(long* _framePixels)
        {
            Stopwatch stopWatch = null;

            stopWatch = Stopwatch.StartNew();
            // When the flag is off, the frame is returned unchanged.
            if (!ApplyColorMatrix)
            {
            }
            else
            {                
                _framePixels = ColorMatrixAdjustment(_framePixels);
            }
            return _framePixels;           
        }

       
    }
}
