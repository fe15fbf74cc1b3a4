/*
 * Corrects the rows next to the reset boundary of a frame. From sensor.RowsInReset it finds line A
 * at 250 - RowsInReset - 3, the first posted reference line just below it, and line B at 250 -
 * RowsInReset - 1. For each pixel it takes the median of seven same-row samples, at steps of two,
 * and the median of seven samples two rows away. It then adds their difference, or an expected
 * offset from the tables, to the pixel. Max, LineOffset and LineSlope are indexed by line and by
 * sensor.Gain, so Gain must be 0..3. RowsInReset below 3 or at 248 and above leaves the frame
 * unchanged.
 */
using System;

namespace Ralveto.FrameProcessing
{
    /// <summary>
    /// Gain and rows-in-reset of the frame being corrected; both select how ResetLineCorrection
    /// works.
    /// </summary>
    public class SensorInternal
    {
        public int Gain;
        public int RowsInReset;
    }

    public class ResetLineInternal
    {
        /// <summary>
        /// Tables are indexed by line (0 for line A, 1 for the first posted reference line, 2 for
        /// line B) and sensor gain 0..3.
        /// </summary>
        public int[,] Max;
        public float[,] LineOffset;
        public float[,] LineSlope;
        /// <summary>
        /// Half-width of the window around the expected offset inside which the measured median
        /// difference is used instead. Defaults to 10.
        /// </summary>
        public int Tolerance;
        public bool Apply;
        public SensorInternal sensor;
        int Width;
        int Height;

        public ResetLineInternal()
        {
            Max = new int[3, 4];
            LineOffset = new float[3, 4];
            LineSlope = new float[3, 4];
            Tolerance = 10;

            Max[0, 0] = 0x37;
            Max[0, 1] = 0x37;
            Max[0, 2] = 0x37;
            Max[0, 3] = 0x37;
            Max[1, 0] = 0x23;
            Max[1, 1] = 0x23;
            Max[1, 2] = 0x23;
            Max[1, 3] = 0x23;
            Max[2, 0] = 0x32;
            Max[2, 1] = 0x32;
            Max[2, 2] = 0x32;
            Max[2, 3] = 0x32;
            LineOffset[0, 0] = 0.00f;
            LineOffset[0, 1] = 0.00f;
            LineOffset[0, 2] = 10.47f;
            LineOffset[0, 3] = 10.47f;
            LineOffset[1, 0] = 0.00f;
            LineOffset[1, 1] = 0.00f;
            LineOffset[1, 2] = 3.65f;
            LineOffset[1, 3] = 3.65f;
            LineOffset[2, 0] = 0.00f;
            LineOffset[2, 1] = 0.00f;
            LineOffset[2, 2] = 6.36f;
            LineOffset[2, 3] = 6.36f;
            LineSlope[0, 0] = 0.0f;
            LineSlope[0, 1] = 0.0f;
            LineSlope[0, 2] = 0.16f;
            LineSlope[0, 3] = 0.16f;
            LineSlope[1, 0] = 0.0f;
            LineSlope[1, 1] = 0.0f;
            LineSlope[1, 2] = 0.25f;
            LineSlope[1, 3] = 0.25f;
            LineSlope[2, 0] = 0.0f;
            LineSlope[2, 1] = 0.0f;
            LineSlope[2, 2] = 0.16f;
            LineSlope[2, 3] = 0.16f;

            sensor = new SensorInternal();
        }

        unsafe public UInt16* ResetLineCorrection(UInt16* data)
        {
            int[] SortValues = null;

            if (!Apply) return data;
            Width = Processing.Width;
            Height = Processing.Height;


            int count = 0;
            // RowsInReset 100 puts line A at row 147, the first posted reference line at 148 and
            // line B at 149.
            int lineY = 250 - sensor.RowsInReset - 3;
            int offsetOB;

            int MedianA = 0;
            int Median = 0;

            int PostedRefLine1 = 250 - sensor.RowsInReset - 2;
            int PostedRefLine2 = 250 - sensor.RowsInReset - 1;

            int ReferenceLine2 = PostedRefLine2;

            int indexLineA;
            int indexLineB;

            // linhas de leitura
            if (sensor.RowsInReset >= 248 || sensor.RowsInReset < 3)
            {
                return data;
            }

            int valuesNumber = 0;

            SortValues = new int[7];
            SortValues[0] = 0;
            SortValues[1] = 0;
            SortValues[2] = 0;
            SortValues[3] = 0;
            SortValues[4] = 0;
            SortValues[5] = 0;
            SortValues[6] = 0;


            int LNA = 0;
            int LNB = 0;

            int countColumns = 0;

            // lineY drops below 2 only for RowsInReset 246 or 247. There the window two rows above
            // would leave the frame, so MedianA shifts it to three rows below line A.
            if (lineY < 2)
            {
                MedianA = (2 * Width) + (3 * Width);
            }

            for (indexLineA = lineY * Width; indexLineA < ReferenceLine2 * Width - 2; indexLineA++)
            {
                // At the first posted reference line, table row 1 applies. The window moves to two
                // rows below when lineY is 0, and back to two rows above when lineY is 1.
                if (indexLineA == PostedRefLine1 * Width)
                {
                    LNA = 1;
                    if (lineY == 0)
                    {
                        MedianA = (2 * Width) + (2 * Width);
                    }
                    else if (lineY == 1)
                    {
                        MedianA = 0;
                    }
                    Console.WriteLine("Use Median Line A: " + count + "/" + countColumns);
                    count = 0;
                    countColumns = 0;
                }

                // With the lines at the top of the frame, its first pixels have no samples six
                // columns to the left, or two rows above; they are left as they are.
                if (indexLineA < 6 || indexLineA - 6 - 2 * Width + MedianA < 0)
                {
                    continue;
                }

                SortValues[0] = *(data + indexLineA - 6);
                SortValues[1] = *(data + indexLineA - 4);
                SortValues[2] = *(data + indexLineA - 2);
                SortValues[3] = *(data + indexLineA);
                SortValues[4] = *(data + indexLineA + 2);
                SortValues[5] = *(data + indexLineA + 4);
                SortValues[6] = *(data + indexLineA + 6);

                // Sorting seven values leaves the median at index 3.
                Array.Sort(SortValues);
                int regulationLineBelow = SortValues[3];

                // calculo da mediana para a linha de prm

                SortValues[0] = *(data + (indexLineA - 6 - 2 * Width + MedianA));
                SortValues[1] = *(data + (indexLineA - 4 - 2 * Width + MedianA));
                SortValues[2] = *(data + (indexLineA - 2 - 2 * Width + MedianA));
                SortValues[3] = *(data + (indexLineA - 0 - 2 * Width + MedianA));
                SortValues[4] = *(data + (indexLineA + 2 - 2 * Width + MedianA));
                SortValues[5] = *(data + (indexLineA + 4 - 2 * Width + MedianA));
                SortValues[6] = *(data + (indexLineA + 6 - 2 * Width + MedianA));

                Array.Sort(SortValues);
                valuesNumber = SortValues[3];
                // The median of the comparison row minus the median of this row, which is the
                // amount the pixel is shifted by.
                Median = -(regulationLineBelow - valuesNumber);

                // aplicação de correcção na imagem - por valor ou por tabela
                *(data + indexLineA) = GetValueResetLine(LNA, Median, *(data + indexLineA));


                countColumns++;
            }

            count = 0;
            countColumns = 0;

            LNB = 2;


            // Line B compares with two rows below and stops two pixels short of the row end.
            // Samples up to six to either side can come from the neighbouring rows.
            for (indexLineB = ReferenceLine2 * Width; indexLineB < ReferenceLine2 * Width + Width - 2; indexLineB++)
            {
                SortValues[0] = *(data + (indexLineB - 6));
                SortValues[1] = *(data + (indexLineB - 4));
                SortValues[2] = *(data + (indexLineB - 2));
                SortValues[3] = *(data + (indexLineB));
                SortValues[4] = *(data + (indexLineB + 2));
                SortValues[5] = *(data + (indexLineB + 4));
                SortValues[6] = *(data + (indexLineB + 6));

                Array.Sort(SortValues);
                offsetOB = SortValues[3];

                SortValues[0] = *(data + (indexLineB - 6 + 2 * Width));
                SortValues[1] = *(data + (indexLineB - 4 + 2 * Width));
                SortValues[2] = *(data + (indexLineB - 2 + 2 * Width));
                SortValues[3] = *(data + (indexLineB - 0 + 2 * Width));
                SortValues[4] = *(data + (indexLineB + 2 + 2 * Width));
                SortValues[5] = *(data + (indexLineB + 4 + 2 * Width));
                SortValues[6] = *(data + (indexLineB + 6 + 2 * Width));

                Array.Sort(SortValues);
                valuesNumber = SortValues[3];
                Median = -(offsetOB - valuesNumber);

                *(data + indexLineB) = GetValueResetLine(LNB, Median, *(data + indexLineB));


                countColumns++;
            }
            Console.WriteLine("Use Median Line C: " + count + "/" + countColumns);

            return data;
        }

        unsafe ushort GetValueResetLine(int line, int Median, UInt16 dataValue)
        {
            ushort computedDataValue = 0;
            float gainAdjustment = 0;

            gainAdjustment = LineOffset[line, sensor.Gain] + dataValue * LineSlope[line, sensor.Gain];
            if (gainAdjustment < Max[line, sensor.Gain])
            {
                gainAdjustment = (float)(Max[line, sensor.Gain]);
            }

            if (Median > gainAdjustment - Tolerance && Median < gainAdjustment + Tolerance)
            {
                computedDataValue = (ushort)(dataValue + Median);
            }
            else
            {
                // The sum is truncated to an integer and masked to 16 bits.
                computedDataValue = (ushort)((uint)(dataValue + gainAdjustment) & 65535);
            }

            return (computedDataValue < 0) ? (ushort)0 : computedDataValue;


        }
    }
}
