/*
 * Reconstructs the missing colour channels of one pixel in a frame of packed 64-bit values, where
 * bits 0-15 hold blue, 16-31 green and 32-47 red. The caller fills the signed neighbour offsets
 * for a row-major frame Processing.Width wide, then calls the Grab method that matches the Bayer
 * colour at index i. Each Grab method copies the vertical offsets and pulls in the ones that would
 * leave the frame. It then samples the neighbours into the shared val fields, computes three means
 * according to the static ColorReconstructionAlgorithm, and writes the packed result back over
 * imageData[i]. Any neighbour already rewritten in the same pass is therefore read with its
 * reconstructed channels.
 */
using System;

namespace Ralveto.FrameProcessing
{
    /// <summary>
    /// Holds the neighbour offsets and the last sampled values for one frame; near the frame edges
    /// the Grab methods fall back to nearer neighbours for that pixel only.
    /// </summary>
    class ColorReconstructionProcessing
    {
        /// <summary>
        /// Neighbour samples from the most recent Grab call, each a 16-bit channel widened to long.
        /// Every call overwrites the ones it uses, so concurrent calls on one instance share them.
        /// </summary>
        public long valB1, valB2, valB3, valB4, valB5, valB6, valB7, valB8, valG1, valG2, valG3, valG4;
        /// <summary>
        /// valG9 and valR5 to valR8 are filled only by some of the Grab methods; the others leave
        /// them holding an earlier call's values.
        /// </summary>
        public long valG5, valG6, valG7, valG8, valG9, valR1, valR2, valR3, valR4, valR5, valR6, valR7, valR8;

        /// <summary>
        /// greenMean, blueMean and redMean carry the channel results into the final pack. For an
        /// algorithm value other than 0 or 1 no branch assigns them, so the previous call's values
        /// are packed.
        /// </summary>
        public long pixelR, pixelG, pixelB, greenMean, blueMean, redMean;
        /// <summary>
        /// Signed deltas added to the pixel index i. At width 640, NextLineOffset is 640,
        /// NextLineNextOffset is 641 and PrevLinePreviousOffset is -641. They must match the
        /// current Processing.Width, because the Grab methods read Width and Height only for the
        /// bounds checks.
        /// </summary>
        public int NextLineOffset, PrevLineOffset, NextLinePreviousOffset, NextLineNextOffset;
        public int PrevLinePreviousOffset, PrevLineNextOffset, RightOffset, LeftOffset;
        /// <summary>
        /// Two rows or two columns away lands on the same colour in a 2x2 Bayer pattern; at width
        /// 640 TwoRowsDownOffset is 1280.
        /// </summary>
        public int TwoColumnsLeftOffset, TwoColumnsRightOffset, TwoRowsUpOffset, TwoRowsDownOffset;
        /// <summary>
        /// Three rows up or down and one column aside; at width 640 ThreeRowsUpLeftOffset is -1921.
        /// </summary>
        public int ThreeRowsUpLeftOffset, ThreeRowsUpRightOffset, ThreeRowsDownLeftOffset, ThreeRowsDownRightOffset;
        public int TwoRowsUpLeftOffset, TwoRowsUpRightOffset, TwoRowsDownLeftOffset, TwoRowsDownRightOffset;
        public int ThreeColumnsLeftOffset, ThreeColumnsRightOffset;

        /// <summary>
        /// One row and two columns away; at width 640 OneRowDownTwoLeft is 638.
        /// </summary>
        public int OneRowUpTwoLeft, OneRowUpTwoRight, OneRowDownTwoLeft, OneRowDownTwoRight;
        /// <summary>
        /// Static, so setting it through any ColorReconstruction instance changes it for every
        /// instance. 0 selects the short average and 1 the wider average; any other value skips
        /// both branches.
        /// </summary>
        public static int ColorReconstructionAlgorithm;


        /// <summary>
        /// 1 bayer pixel per RGB pixel
        /// </summary>
        /// <param name="i">frame data index </param>
        /// <param name="imageData">pointer to the start of frame data</param>
        /// <returns></returns>
        public unsafe long GrabRed(int i, long* imageData)
        {
            // Handles a red site. Blue comes from the diagonals, green from the direct neighbours
            // and red from same-colour pixels two away.
            int _width, _height;

            int[] sortValues = null;
            // The frame size _width * _height bounds every downward check below. Only vertical
            // offsets are checked; horizontal offsets are used as set.
            _width = Processing.Width;
            _height = Processing.Height;
            // The edge fallbacks below change copies of the offsets, so they hold for this pixel only.
            int TwoRowsDownOffset = this.TwoRowsDownOffset, TwoRowsUpOffset = this.TwoRowsUpOffset;
            int ThreeRowsDownLeftOffset = this.ThreeRowsDownLeftOffset, ThreeRowsDownRightOffset = this.ThreeRowsDownRightOffset;
            int ThreeRowsUpLeftOffset = this.ThreeRowsUpLeftOffset, ThreeRowsUpRightOffset = this.ThreeRowsUpRightOffset;
            int TwoRowsUpLeftOffset = this.TwoRowsUpLeftOffset, TwoRowsUpRightOffset = this.TwoRowsUpRightOffset;
            int TwoRowsDownLeftOffset = this.TwoRowsDownLeftOffset, TwoRowsDownRightOffset = this.TwoRowsDownRightOffset;
            // An offset that would read outside the frame is replaced by 0, the pixel itself.
            if (TwoRowsDownOffset + i >= _width * _height) { TwoRowsDownOffset = 0; }
            // Example at width 640 and height 480 (307200 values): i = 306000 lies in row 478.
            // Adding TwoRowsDownOffset 1280 gives 307280, which is past the end, so that red
            // sample becomes the centre pixel itself.
            if (TwoRowsUpOffset + i < 0) { TwoRowsUpOffset = 0; }

            // For the same i, 306000 + 1921 = 307921, so both three-rows-down diagonals fall back
            // to the one-row-down diagonals 639 and 641. Only the right offset is tested, and the
            // left one moves with it.
            if (ThreeRowsDownRightOffset + i >= _width * _height)
            {
                ThreeRowsDownRightOffset = NextLineNextOffset;
                ThreeRowsDownLeftOffset = NextLinePreviousOffset;
            }
            // Only the left offset is tested at the top, since it is the more negative of the
            // pair; the right one follows.
            if (ThreeRowsUpLeftOffset + i < 0)
            {
                ThreeRowsUpLeftOffset = PrevLinePreviousOffset;
                ThreeRowsUpRightOffset = PrevLineNextOffset;
            }

            // Two rows up and one column aside is replaced by the one-row-up diagonals.
            if (TwoRowsUpLeftOffset + i < 0)
            {
                TwoRowsUpLeftOffset = PrevLinePreviousOffset;
                TwoRowsUpRightOffset = PrevLineNextOffset;
            }

            if (TwoRowsDownRightOffset + i >= _width * _height)
            {
                TwoRowsDownLeftOffset = NextLinePreviousOffset;
                TwoRowsDownRightOffset = NextLineNextOffset;
            }
            
            // Blue channel (low 16 bits) of the four diagonal neighbours, then of the four pixels
            // three rows away.
            valB1 = imageData[PrevLinePreviousOffset + i] & 65535;
            valB2 = imageData[PrevLineNextOffset + i] & 65535;
            valB3 = imageData[NextLinePreviousOffset + i] & 65535;
            valB4 = imageData[NextLineNextOffset + i] & 65535;
            valB5 = imageData[ThreeRowsUpLeftOffset + i] & 65535;
            valB6 = imageData[ThreeRowsUpRightOffset + i] & 65535;
            valB7 = imageData[ThreeRowsDownLeftOffset + i] & 65535;
            valB8 = imageData[ThreeRowsDownRightOffset + i] & 65535;

            // Green channel of the four direct neighbours, then of the four pixels two rows away
            // and one column aside.
            valG1 = (imageData[LeftOffset + i] >> 16) & 65535;
            valG2 = (imageData[RightOffset + i] >> 16) & 65535;
            valG3 = (imageData[NextLineOffset + i] >> 16) & 65535;
            valG4 = (imageData[PrevLineOffset + i] >> 16) & 65535;
            valG5 = (imageData[TwoRowsUpLeftOffset + i] >> 16) & 65535;
            valG6 = (imageData[TwoRowsUpRightOffset + i] >> 16) & 65535;
            valG7 = (imageData[TwoRowsDownLeftOffset + i] >> 16) & 65535;
            valG8 = (imageData[TwoRowsDownRightOffset + i] >> 16) & 65535;

            // Red channel of the same-colour pixels two columns or two rows away. Only algorithm 1
            // uses them.
            valR1 = (imageData[TwoColumnsLeftOffset + i] >> 32) & 65535;
            valR2 = (imageData[TwoColumnsRightOffset + i] >> 32) & 65535;
            valR3 = (imageData[TwoRowsUpOffset + i] >> 32) & 65535;
            valR4 = (imageData[TwoRowsDownOffset + i] >> 32) & 65535;

            // With 0, red is the centre's own value, and blue and green are integer means of four
            // samples. For example, greens 100, 102, 98 and 104 give 404 / 4 = 101.
            if (ColorReconstructionAlgorithm == 0) //Pure Average
            {
                blueMean = (valB1 + valB2 + valB3 + valB4) / 4;
                redMean = (imageData[i] >> 32) & 65535;
                greenMean = (valG1 + valG2 + valG3 + valG4) / 4;
            }
            else if (ColorReconstructionAlgorithm == 1) //Alternative algorithm
            {
                // Algorithm 1 averages the centre with its four red neighbours (divided by 5) and
                // uses eight samples each for blue and green. Integer division truncates.
                redMean = (((imageData[i] >> 32) & 65535) + valR1 + valR2 + valR3 + valR4) / 5;
                blueMean = (valB1 + valB2 + valB3 + valB4 + valB5 + valB6 + valB7 + valB8) / 8;
                greenMean = (valG1 + valG2 + valG3 + valG4 + valG5 + valG6 + valG7 + valG8) / 8;

                // Compares the second-smallest of the four direct greens with their mean; if it is larger,
                // the result from ProcessingHelpers.GreenMedian replaces the eight-point green average.
                var med = (valG1 + valG2 + valG3 + valG4) /4;
                // Example: greens 10, 200, 210 and 220 have mean 640 / 4 = 160. Sorted, element 1
                // is 200, which is above 160, so GreenMedian is used. With 100, 102, 98 and 104
                // the mean is 101 and element 1 is 100, so the eight-sample average stays.
                sortValues = new int[4] { (int)valG1, (int)valG2 ,(int)valG3 ,(int)valG4 };
                Array.Sort(sortValues);
                if (sortValues[1] > med)
                {
                    greenMean = ProcessingHelpers.GreenMedian((ushort)valG1, (ushort)valG2, (ushort)valG3, (ushort)valG4);
                }
            }

            // Packs red at bit 32, green at bit 16 and blue at bit 0, and sets bits 48-63 to
            // 65535, overwriting the raw value in place.
            imageData[i] = (redMean << 32) | ((long)(65535) << (32 + 16))| (greenMean << 16) | blueMean;
            // The returned value is the one just stored at imageData[i].
            return imageData[i];
        }

        /// <summary>
        /// 2 bayer pixels per RGB pixel
        /// </summary>
        /// <param name="i">frame data index </param>
        /// <param name="imageData">pointer to the start of frame data</param>
        /// <returns></returns>
        public unsafe long GrabGreen1(int i, long* imageData)
        {
            // Handles a green site whose row neighbours are red: blue comes from above and below,
            // red from left and right.
            int _width, _height;
            _width = Processing.Width;
            _height = Processing.Height;
            int TwoRowsDownOffset = this.TwoRowsDownOffset, TwoRowsUpOffset = this.TwoRowsUpOffset;
            int TwoRowsUpLeftOffset = this.TwoRowsUpLeftOffset, TwoRowsUpRightOffset = this.TwoRowsUpRightOffset;
            int TwoRowsDownLeftOffset = this.TwoRowsDownLeftOffset, TwoRowsDownRightOffset = this.TwoRowsDownRightOffset;
            // Same frame-edge fallback as in GrabRed. Any offset that would leave the frame
            // becomes the centre pixel.
            if (TwoRowsDownOffset + i >= _width * _height) { TwoRowsDownOffset = 0; }
            if (TwoRowsUpOffset + i < 0) { TwoRowsUpOffset = 0; }                       

            // Here the two-rows diagonals fall back to the direct left and right neighbours in the
            // same row, which are read as red, as the replaced samples are.
            if (TwoRowsUpLeftOffset + i < 0)
            {
                TwoRowsUpLeftOffset = LeftOffset;
                TwoRowsUpRightOffset = RightOffset;
            }

            if (TwoRowsDownRightOffset + i >= _width * _height)
            {
                TwoRowsDownLeftOffset = LeftOffset;
                TwoRowsDownRightOffset = RightOffset;
            }

            // Blue from directly above and below, plus four pixels one row away and two columns
            // aside.
            valB1 = imageData[PrevLineOffset + i] & 65535;
            valB2 = imageData[NextLineOffset + i] & 65535;
            valB3 = imageData[OneRowUpTwoLeft + i] & 65535;
            valB4 = imageData[OneRowUpTwoRight + i] & 65535;
            valB5 = imageData[OneRowDownTwoLeft + i] & 65535;
            valB6 = imageData[OneRowDownTwoRight + i] & 65535;

            // valG1 is the pixel's own green. The others are the four diagonals and the
            // same-colour greens two columns or two rows away.
            valG1 = (imageData[i] >> 16) & 65535;
            valG2 = (imageData[PrevLinePreviousOffset + i] >> 16) & 65535;
            valG3 = (imageData[PrevLineNextOffset + i] >> 16) & 65535;
            valG4 = (imageData[NextLinePreviousOffset + i] >> 16) & 65535;
            valG5 = (imageData[NextLineNextOffset + i] >> 16) & 65535;
            valG6 = (imageData[TwoColumnsLeftOffset + i] >> 16) & 65535;
            valG7 = (imageData[TwoColumnsRightOffset + i] >> 16) & 65535;
            valG8 = (imageData[TwoRowsUpOffset + i] >> 16) & 65535;
            valG9 = (imageData[TwoRowsDownOffset + i] >> 16) & 65535;

            // Red from left and right, from three columns away, and from two rows up or down one
            // column aside.
            valR1 = (imageData[LeftOffset + i] >> 32) & 65535;
            valR2 = (imageData[RightOffset + i] >> 32) & 65535;
            valR3 = (imageData[ThreeColumnsLeftOffset + i] >> 32) & 65535;
            valR4 = (imageData[ThreeColumnsRightOffset + i] >> 32) & 65535;
            valR5 = (imageData[TwoRowsUpLeftOffset + i] >> 32) & 65535;
            valR6 = (imageData[TwoRowsUpRightOffset + i] >> 32) & 65535;
            valR7 = (imageData[TwoRowsDownLeftOffset + i] >> 32) & 65535;
            valR8 = (imageData[TwoRowsDownRightOffset + i] >> 32) & 65535;

            // With 0 the pixel's own green is kept, and blue and red are two-sample means; for
            // example, reds 300 and 305 give 302.
            if (ColorReconstructionAlgorithm == 0) //Pure Average
            {
                blueMean = (valB1 + valB2) / 2;
                greenMean = valG1;
                redMean = (valR1 + valR2) / 2;
            }
            else if (ColorReconstructionAlgorithm == 1) //Alternative algorithm
            {
                // Algorithm 1 divides each sum by that channel's sample count: 8 reds, 6 blues and
                // 9 greens including the centre.
                redMean = (valR1 + valR2 + valR3 + valR4 + valR5 + valR6 + valR7 + valR8) / 8;
                blueMean = (valB1 + valB2 + valB3 + valB4 + valB5 + valB6) / 6;
                greenMean = (valG1 + valG2 + valG3 + valG4 + valG5 + valG6 + valG7 + valG8 + valG9)/9;
            }
            // Same packing and in-place write as in GrabRed.
            imageData[i] = (redMean << 32) | ((long)(65535) << (32 + 16))| (greenMean << 16) | blueMean;
            return imageData[i];

        }

        /// <summary>
        /// 2 bayer pixels per RGB pixel
        /// </summary>
        /// <param name="i">frame data index </param>
        /// <param name="imageData">pointer to the start of frame data</param>
        /// <returns></returns>

        public unsafe long GrabGreen2(int i, long* imageData)
        {
            // Mirror of GrabGreen1 for a green site whose row neighbours are blue. Red comes from
            // above and below, and blue from the row.
            int _width, _height;
            _width = Processing.Width;
            _height = Processing.Height;
            int TwoRowsDownOffset = this.TwoRowsDownOffset, TwoRowsUpOffset = this.TwoRowsUpOffset;
            int TwoRowsUpLeftOffset = this.TwoRowsUpLeftOffset, TwoRowsUpRightOffset = this.TwoRowsUpRightOffset;
            int TwoRowsDownLeftOffset = this.TwoRowsDownLeftOffset, TwoRowsDownRightOffset = this.TwoRowsDownRightOffset;
            if (TwoRowsDownOffset + i >= _width * _height) { TwoRowsDownOffset = 0; }
            if (TwoRowsUpOffset + i < 0) { TwoRowsUpOffset = 0; }

            // The fallback left and right neighbours are read as blue here, matching the samples
            // they replace.
            if (TwoRowsUpLeftOffset + i < 0)
            {
                TwoRowsUpLeftOffset = LeftOffset;
                TwoRowsUpRightOffset = RightOffset;
            }

            if (TwoRowsDownRightOffset + i >= _width * _height)
            {
                TwoRowsDownLeftOffset = LeftOffset;
                TwoRowsDownRightOffset = RightOffset;
            }

            // Red from directly above and below, plus four pixels one row away and two columns
            // aside. Algorithm 0 uses only the first two.
            valR1 = (imageData[PrevLineOffset + i] >> 32) & 65535;
            valR2 = (imageData[NextLineOffset + i] >> 32) & 65535;
            valR3 = (imageData[OneRowUpTwoLeft + i] >> 32) & 65535;
            valR4 = (imageData[OneRowUpTwoRight + i] >> 32) & 65535;
            valR5 = (imageData[OneRowDownTwoLeft + i] >> 32) & 65535;
            valR6 = (imageData[OneRowDownTwoRight + i] >> 32) & 65535;
            
            valG1 = (imageData[i] >> 16) & 65535;
            valG2 = (imageData[PrevLinePreviousOffset + i] >> 16) & 65535;
            valG3 = (imageData[PrevLineNextOffset + i] >> 16) & 65535;
            valG4 = (imageData[NextLinePreviousOffset + i] >> 16) & 65535;
            valG5 = (imageData[NextLineNextOffset + i] >> 16) & 65535;
            valG6 = (imageData[TwoColumnsLeftOffset + i] >> 16) & 65535;
            valG7 = (imageData[TwoColumnsRightOffset + i] >> 16) & 65535;
            valG8 = (imageData[TwoRowsUpOffset + i] >> 16) & 65535;
            valG9 = (imageData[TwoRowsDownOffset + i] >> 16) & 65535;
            
            // Blue from right and left, from three columns away, and from two rows up or down one
            // column aside.
            valB1 = imageData[RightOffset + i] & 65535;
            valB2 = imageData[LeftOffset + i] & 65535;
            valB3 = imageData[ThreeColumnsLeftOffset + i] & 65535;
            valB4 = imageData[ThreeColumnsRightOffset + i] & 65535;
            valB5 = imageData[TwoRowsUpLeftOffset + i] & 65535;
            valB6 = imageData[TwoRowsUpRightOffset + i] & 65535;
            valB7 = imageData[TwoRowsDownLeftOffset + i] & 65535;
            valB8 = imageData[TwoRowsDownRightOffset + i] & 65535;
            

            // As in GrabGreen1, the own green is kept and the other two channels are two-sample
            // means.
            if (ColorReconstructionAlgorithm == 0) //Pure Average
            {
                blueMean = (valB1 + valB2) / 2;
                greenMean = valG1;
                redMean = (valR1 + valR2) / 2;
            }
            else if (ColorReconstructionAlgorithm == 1) //Alternative algorithm
            {
                // Algorithm 1 uses 6 reds, 8 blues and 9 greens.
                redMean = (valR1 + valR2 + valR3 + valR4 + valR5 + valR6) / 6;
                blueMean = (valB1 + valB2 + valB3 + valB4 + valB5 + valB6 + valB7 + valB8) / 8;
                greenMean = (valG1 + valG2 + valG3 + valG4 + valG5 + valG6 + valG7 + valG8 + valG9) /9;
            }
            imageData[i] = (redMean << 32) | ((long)(65535) << (32 + 16))| (greenMean << 16) | blueMean;
            return imageData[i];
        }

        /// <summary>
        /// 1 bayer pixel per RGB pixel
        /// </summary>
        /// <param name="i">frame data index </param>
        /// <param name="imageData">pointer to the start of frame data</param>
        /// <returns></returns>
        public unsafe long GrabBlue(int i, long* imageData)
        {
            // Mirror of GrabRed with red and blue swapped. Red comes from the diagonals, and blue
            // from same-colour pixels two away.
            int _width, _height;
            int[] sortValues = null;
            _width = Processing.Width;
            _height = Processing.Height;
            int TwoRowsDownOffset = this.TwoRowsDownOffset, TwoRowsUpOffset = this.TwoRowsUpOffset;
            int ThreeRowsDownLeftOffset = this.ThreeRowsDownLeftOffset, ThreeRowsDownRightOffset = this.ThreeRowsDownRightOffset;
            int ThreeRowsUpLeftOffset = this.ThreeRowsUpLeftOffset, ThreeRowsUpRightOffset = this.ThreeRowsUpRightOffset;
            int TwoRowsUpLeftOffset = this.TwoRowsUpLeftOffset, TwoRowsUpRightOffset = this.TwoRowsUpRightOffset;
            int TwoRowsDownLeftOffset = this.TwoRowsDownLeftOffset, TwoRowsDownRightOffset = this.TwoRowsDownRightOffset;
            // Same vertical bounds fallbacks as in GrabRed; for example, i = 306000 at 640x480
            // uses the pixel itself for the sample two rows down.
            if (TwoRowsDownOffset + i >= _width * _height) { TwoRowsDownOffset = 0; }
            if (TwoRowsUpOffset + i < 0) { TwoRowsUpOffset = 0; }

            if (ThreeRowsDownRightOffset + i >= _width * _height)
            {
                ThreeRowsDownRightOffset = NextLineNextOffset;
                ThreeRowsDownLeftOffset = NextLinePreviousOffset;
            }
            if (ThreeRowsUpLeftOffset + i < 0)
            {
                ThreeRowsUpLeftOffset = PrevLinePreviousOffset;
                ThreeRowsUpRightOffset = PrevLineNextOffset;
            }

            if (TwoRowsUpLeftOffset + i < 0)
            {
                TwoRowsUpLeftOffset = PrevLinePreviousOffset;
                TwoRowsUpRightOffset = PrevLineNextOffset;
            }

            if (TwoRowsDownRightOffset + i >= _width * _height)
            {
                TwoRowsDownLeftOffset = NextLinePreviousOffset;
                TwoRowsDownRightOffset = NextLineNextOffset;
            }


            // Red from the four diagonals and the four pixels three rows away.
            valR1 = (imageData[PrevLinePreviousOffset + i] >> 32) & 65535;
            valR2 = (imageData[PrevLineNextOffset + i] >> 32) & 65535;
            valR3 = (imageData[NextLinePreviousOffset + i] >> 32) & 65535;
            valR4 = (imageData[NextLineNextOffset + i] >> 32) & 65535;
            valR5 = (imageData[ThreeRowsUpLeftOffset + i] >> 32) & 65535;
            valR6 = (imageData[ThreeRowsUpRightOffset + i] >> 32) & 65535;
            valR7 = (imageData[ThreeRowsDownLeftOffset + i] >> 32) & 65535;
            valR8 = (imageData[ThreeRowsDownRightOffset + i] >> 32) & 65535;

            valG1 = (imageData[LeftOffset + i] >> 16) & 65535;
            valG2 = (imageData[RightOffset + i] >> 16) & 65535;
            valG3 = (imageData[NextLineOffset + i] >> 16) & 65535;
            valG4 = (imageData[PrevLineOffset + i] >> 16) & 65535;
            valG5 = (imageData[TwoRowsUpLeftOffset + i] >> 16) & 65535;
            valG6 = (imageData[TwoRowsUpRightOffset + i] >> 16) & 65535;
            valG7 = (imageData[TwoRowsDownLeftOffset + i] >> 16) & 65535;
            valG8 = (imageData[TwoRowsDownRightOffset + i] >> 16) & 65535;

            // Same-colour blues two columns or two rows away. Only algorithm 1 uses them.
            valB1 = imageData[TwoColumnsLeftOffset + i] & 65535;
            valB2 = imageData[TwoColumnsRightOffset + i] & 65535;
            valB3 = imageData[TwoRowsUpOffset + i] & 65535;
            valB4 = imageData[TwoRowsDownOffset + i] & 65535;

            // With 0, blue is the centre's own value, and green and red are four-sample means.
            if (ColorReconstructionAlgorithm == 0) //Pure Average
            {
                blueMean = imageData[i] & 65535;
                greenMean = (valG1 + valG2 + valG3 + valG4) / 4;
                redMean = (valR1 + valR2 + valR3 + valR4) / 4;
            }
            else if (ColorReconstructionAlgorithm == 1) //Alternative algorithm
            {
                // Algorithm 1 averages the centre with four blues (divided by 5) and uses eight
                // samples each for red and green.
                redMean = (valR1 + valR2 + valR3 + valR4 + valR5 + valR6 + valR7 + valR8) / 8;
                blueMean = ((imageData[i] & 65535) + valB1 + valB2 + valB3 + valB4) / 5;
                greenMean = (valG1 + valG2 + valG3 + valG4 + valG5 + valG6 + valG7 + valG8) / 8;
                
                // Same second-smallest-versus-mean test as in GrabRed decides whether GreenMedian
                // replaces the eight-sample green average.
                var med = (valG1 + valG2 + valG3 + valG4) / 4;
                sortValues = new int[4] { (int)valG1, (int)valG2, (int)valG3, (int)valG4 };
                Array.Sort(sortValues);               
                if (sortValues[1] > med)
                {
                    greenMean = ProcessingHelpers.GreenMedian((ushort)valG1, (ushort)valG2, (ushort)valG3, (ushort)valG4);
                }
            }

            // Same packing as the other Grab methods, overwriting imageData[i].
            imageData[i] = (redMean << 32) | ((long)(65535) << (32 + 16))| (greenMean << 16) | blueMean;
            return imageData[i];
        }
    }
}
