/*
 * Adjusts exposure from one frame. DoAutoExp measures the mean luminance of a square at the centre
 * of the image. When that mean lies outside the band between below_little_limit and
 * high_little_limit, it computes new rows-in-reset and gain values and publishes them through
 * RowsInReset_Output, Gain_Output and Changed. Callers pass the current rowsInReset and gain and
 * read the outputs afterwards. Rows are traded against gain whenever the computed rows pass
 * maxRowsInReset or fall below 1. Frame size comes from Processing.Width and Processing.Height.
 */
using System;

namespace Ralveto.FrameProcessing
{
    public class AutomaticExposureControlSoftware
    {

        public int Gain_Output; // 0 to 3 values
        public int RowsInReset_Output; // 0 to 250 values
        public bool Apply;
        public bool Changed;

        public int high_little_limit; // valor mais elevado que o correcto - para reduzir o RowsInReset
        public int below_little_limit; // valor mais baixo que o correcto - para aumentar o RowsInReset
        public int maxRowsInReset;
        public int minRowsInReset;
        /// <summary>
        /// Divisor in the rows step. The larger it is, the smaller the change in rows for the same
        /// brightness error.
        /// </summary>
        public float stabilityFactor;


        unsafe public Square** AllSquares;
        /// <summary>
        /// Chooses the measuring square: 0 for a side of 20 pixels, 1 for a side of 50.
        /// </summary>
        public int target;

        private int meanMiddleValue; // variable that receives the middle of image mean
        private int pseudoMedian;


        public AutomaticExposureControlSoftware()
        {
        }

        unsafe public void DoAutoExp(UInt16[] imageData, int rowsInReset, int gain)
        {
            // início
            RowsInReset_Output = rowsInReset;
            Gain_Output = gain;
            // The outputs already hold the inputs here, so with Apply false a caller reads back
            // its own settings.
            if (!Apply) return;

            int sizeOfAllSquares = 16;

            int PixelsInCenter = (Processing.Width / 3) - 2;  // necessário filtrar pixeis OB e PRM                
            Gain_Output = gain;
            RowsInReset_Output = rowsInReset;
            int LimitOffsetValue = 0;

            int totalPixels = Processing.Width * Processing.Height;
            int ValuesOfPixels = totalPixels / sizeOfAllSquares;

            int SizeInRowsAllSquares = 9;
            int SizeInColumnsAllSquares = Processing.Width / SizeInRowsAllSquares;// squares size                                     

            UInt16 GainLut = 0;
            int DoCenter = 0;

            // The value is the integer mean of the central square picked by target, not a median.
            int pseudoMedian = CalculatePseudoMedianWithSquares(imageData, Processing.Width);

            bool ignoreChange = false;

            int auxMax = maxRowsInReset;
            int auxMin = minRowsInReset;

            WrapperStaticAPIHelper.free(AllSquares);

            // Only a mean outside the band leads to a new setting. Inside it the method returns
            // with Changed false and the outputs equal to the inputs.
            if ((pseudoMedian < below_little_limit) || (pseudoMedian > high_little_limit))
            {
                // auxValue is the signed distance of the mean from the band's middle. The midpoint
                // uses integer division.
                float auxValue = pseudoMedian - (below_little_limit + high_little_limit) / 2;
                float numberRows = 250 - rowsInReset;
                // The new rows value works out to rowsInReset + (auxValue / stabilityFactor) *
                // (250 - rowsInReset). With limits 100 and 200, mean 180, rowsInReset 50 and
                // stabilityFactor 100: auxValue 30, numberRows 200, intermediateValue 140, so the
                // output is 110.
                float intermediateValue = numberRows - auxValue / stabilityFactor * numberRows;
                RowsInReset_Output = (int)(250 - intermediateValue);

                int Growth = rowsInReset - RowsInReset_Output;

                Changed = true;

                // gerir variação do RowsInReset e Gain
                if (RowsInReset_Output > rowsInReset)
                {
                    // When rows would pass the maximum, gain steps down and rows restart at 1; at
                    // gain 0 rows stop at the maximum.
                    if (RowsInReset_Output > auxMax && gain > 0)
                    {
                        // incrementar o ganho

                        Gain_Output = Gain_Output - 1;
                        RowsInReset_Output = 1;
                    }
                    else if (RowsInReset_Output > auxMax)
                    {
                        RowsInReset_Output = auxMax;
                    }
                }
                else if (RowsInReset_Output < rowsInReset)
                {
                    // Rows below 1 while gain is under 3: gain steps up and rows restart from
                    // maxRowsInReset less LimitOffsetValue. The minimum check below then still
                    // applies.
                    if (RowsInReset_Output < 1 && Gain_Output < 3)
                    {
                        //reduzir o ganho

                        Gain_Output = Gain_Output + 1;
                        RowsInReset_Output = (maxRowsInReset - LimitOffsetValue);
                    }

                    if (RowsInReset_Output < auxMin)
                    {
                        RowsInReset_Output = auxMin;
                    }
                }

                // imposer limites para RowsInReset
                if (RowsInReset_Output < 0) RowsInReset_Output = 0;
                // Keeps the result in 0..250, the range the rows formula is built on.
                if (RowsInReset_Output > 250) RowsInReset_Output = 250;

                // A step that clamps back to the current rows and gain is reported as no change.
                if (RowsInReset_Output == rowsInReset && Gain_Output == gain)
                {
                    Changed = false;
                }
            }
            else
            {
                Changed = false;
                return;
            }

            // A last floor at minRowsInReset on the path that computed new settings.
            if (RowsInReset_Output < auxMin)
            {
                RowsInReset_Output = auxMin;
            }
        }

        /// <summary>
        /// Scores bits 1, 2, 4, 8, 16 and 32 of each of NumTiles values, since j doubles while
        /// below 33. A set bit adds 1 and a clear bit subtracts 1, so each value adds between -6
        /// and 6. For example, 0x07 scores 3 - 3 = 0.
        /// </summary>
        unsafe int CalculatePseudoMedian(UInt16* imageRelevantDataLuminance, int NumTiles)
        {
            int value = 0;
            // For each data line in image, START
            for (int i = 0; i < NumTiles; i++)
            {
                for (int j = 1; j < ((Math.Pow(2, 5) + 1)); j *= 2)
                {
                    if ((*(imageRelevantDataLuminance + i) & j) != 0)
                    {
                        value++;
                    }
                    else
                    {
                        value -= 1;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Sums a square of side 20 (target 0) or 50 (target 1) whose start row and start column
        /// are both Width/2 - size/2, using Width for both axes. The index walks linearly and jumps
        /// to xCounter on the next row when the modulo test matches. The result is the integer
        /// mean.
        /// </summary>
        int CalculatePseudoMedianWithSquares(UInt16[] imageRelevantDataLuminance, int Width)
        {
            int pixelsMean = 0;
            int totalOfCalculatedPixels = 0;
            int columnIndex;
            // Calculate mean of a central square (20x20 or 50x50)
            if (target == 0 || target == 1)
            {

                int sizeIncrement = 0;
                // Calculate index of start element for each central column
                int centralSquareCounter;
                if (target == 0)
                {
                    sizeIncrement = 20;
                    centralSquareCounter = sizeIncrement;
                }
                else
                {
                    sizeIncrement = 50;
                    centralSquareCounter = sizeIncrement;
                }
                int rowCounter = Width / 2 - sizeIncrement / 2;
                int xCounter = Width / 2 - sizeIncrement / 2;
                columnIndex = (Width / 2 - sizeIncrement / 2) * Width + xCounter;

                for (; columnIndex < (Width / 2 + sizeIncrement / 2) * Width; columnIndex++)
                {
                    if (columnIndex % (rowCounter * Width + (sizeIncrement / 2 + 124)) == 0)
                    {
                        rowCounter++;
                        columnIndex = rowCounter * Width + xCounter;
                    }
                    pixelsMean += imageRelevantDataLuminance[columnIndex];
                    totalOfCalculatedPixels++;
                }
            }

            return pixelsMean / totalOfCalculatedPixels;
        }

        /// <summary>
        /// Scores bits 1 through 64 of value: +3 per set bit, -2 per clear bit. Results run from
        /// -14 (no bits) to 21 (all seven). For example, 5 has two set bits, giving 6 - 10 = -4.
        /// </summary>
        int GetMedian(int value)
        {
            int pseudoMedian = 0;
            for (int i = 1; i < ((Math.Pow(2, 6) + 1)); i *= 2)
            {
                if ((value & i) != 0)
                {
                    pseudoMedian = pseudoMedian + 3;
                }
                else
                {
                    pseudoMedian = pseudoMedian - 2;
                }
            }

            return pseudoMedian;

        }
    }
}
