/*
 * Checks the whole-frame and region statistics of ImageStatistics on two fixed 2×3 frames, A and
 * B, indexed [row, column]. Whole-frame results come from MeanImage and VarianceImage. Regions are
 * Rectangles of (x = column, y = row, width, height), and their results land in a histogram array
 * or in caller-supplied lists of (index, value) tuples.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ralveto.Imaging;
using Ralveto.Imaging.Statistics;
using Xunit;

namespace Ralveto.Tests
{
    public class ImageStatisticsTests
    {
        static readonly PGMImage A = PGMImage.From2DArray(new[,] { { 10, 20, 30 }, { 40, 50, 60 } });
        static readonly PGMImage B = PGMImage.From2DArray(new[,] { { 20, 20, 50 }, { 40, 70, 60 } });

        // Per-pixel mean and sample variance of a set of frames, and one frame's own statistics.
        [Fact]
        public void FramesGivePixelwiseMeanAndVariance()
        {
            PGMImage mean = ImageStatistics.MeanImage(new GrayImage[] { A, B });
            PGMImage variance = ImageStatistics.VarianceImage(new GrayImage[] { A, B });
            Assert.Equal(15, mean[0, 0]);
            Assert.Equal(60, mean[1, 1]);
            // Variance is the sample one, divided by n − 1: pixel (0, 2) holds 30 and 50, mean 40,
            // squared deviations 100 + 100 = 200, and 200 / 1 = 200; (0, 0) gives 50 the same way,
            // and equal values give 0.
            Assert.Equal(50, variance[0, 0]);
            Assert.Equal(0, variance[0, 1]);
            Assert.Equal(200, variance[0, 2]);

            Assert.Equal(35.0, A.MeanDN(), 6);
            // Over all six values of A the mean is 210 / 6 = 35; the squared deviations 625, 225,
            // 25, 25, 225 and 625 sum to 1750, and 1750 / 5 = 350.
            Assert.Equal(350.0, A.VarianceDN(), 6);
        }

        [Fact]
        public void RegionStatisticsFollowTheirBounds()
        {
            float max;
            float[] histogram = ImageStatistics.Histogram(B, new Rectangle(0, 0, 2, 2), out max);
            // There is one bin per 16-bit value. The rectangle covers B's columns 0–1 of rows 0–1,
            // which hold 20, 20, 40 and 70, so bin 20 holds 2, which is also the largest count.
            Assert.Equal(65536, histogram.Length);
            Assert.Equal(2, histogram[20]);
            Assert.Equal(2, max);
            Assert.Equal(4f, histogram.Sum());

            var columns = new List<Tuple<int, float>>();
            ImageStatistics.BuildColumnsMean(A, new Rectangle(1, 0, 2, 2), columns);
            // Columns 1 and 2 of rows 0–1 give (20 + 50) / 2 = 35 and (30 + 60) / 2 = 45, each
            // tagged with its column index.
            Assert.Equal(new[] { Tuple.Create(1, 35f), Tuple.Create(2, 45f) }, columns);
            columns.Clear();
            ImageStatistics.BuildColumnsVariance(A, new Rectangle(0, 0, 1, 2), columns);
            // Column 0 holds 10 and 40: the mean is 25 and the squared deviations are 225 + 225 =
            // 450, divided by n − 1 = 1.
            Assert.Equal(Tuple.Create(0, 450f), columns.Single());

            var profile = new List<Tuple<int, float>>();
            ImageStatistics.BuildLineProfile(A, new Rectangle(0, 1, 3, 1), profile);
            // A one-row rectangle gives the values along that row; the one-column rectangle below
            // gives the values down that column.
            Assert.Equal(new float[] { 40, 50, 60 }, profile.Select(t => t.Item2));
            profile.Clear();
            ImageStatistics.BuildLineProfile(A, new Rectangle(2, 0, 1, 2), profile);
            Assert.Equal(new float[] { 30, 60 }, profile.Select(t => t.Item2));

            // Columns 2–3 pass A's width of 3, and in the next call rows 1–2 pass its height of 2;
            // both are refused rather than clipped.
            Assert.Throws<ArgumentException>(() => ImageStatistics.Histogram(A, new Rectangle(2, 0, 2, 1), out max));
            Assert.Throws<ArgumentException>(() => ImageStatistics.BuildColumnsMean(A, new Rectangle(0, 1, 1, 2), columns));
        }
    }
}
