using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralveto.FrameProcessing;
using Xunit;

namespace Ralveto.Tests
{
    /// <summary>
    /// Processing keeps its frame size static, so every test that uses it runs in this one
    /// collection, one at a time.
    /// </summary>
    [CollectionDefinition("Processing", DisableParallelization = true)]
    public class ProcessingCollection { }

    [Collection("Processing")]
    public class FrameProcessingTests
    {
        internal const int W = 64, H = 64;

        /// <summary>A Processing as ProcessingWrapper makes it (10 bits), on the given path.</summary>
        internal static Processing NewProcessing(int fpAlgorithm, int width = W, int height = H)
        {
            new ProcessingWrapper(10, height, width);
            Processing p = ProcessingWrapper.pr[ProcessingWrapper.pr.Count - 1];
            p.fpAlgorithm = fpAlgorithm;
            return p;
        }

        /// <summary>A frame of the default grid (G B / R G) whose red sites alone are lit.</summary>
        internal static ushort[] RedSites(ushort level)
        {
            var frame = new ushort[W * H];
            for (int y = 1; y < H; y += 2)
                for (int x = 0; x < W; x += 2)
                    frame[y * W + x] = level;
            return frame;
        }

        static ushort[] Flat(ushort level)
        {
            var frame = new ushort[W * H];
            for (int i = 0; i < frame.Length; i++) frame[i] = level;
            return frame;
        }

        /// <summary>Both paths, Ralveto (0) and OpenCV (1), show a red-sites frame red.</summary>
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void RedSitesAloneComeOutRed(int fpAlgorithm)
        {
            Processing p = NewProcessing(fpAlgorithm);
            byte[] bgr = p.RunImageProcessingAlgorithms(RedSites(800), 2);
            Color c = p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2);
            Assert.True(c.R > 150 && c.G < 20 && c.B < 20, c.ToString());
            int i = (H / 2 * W + W / 2) * 3;
            Assert.True(bgr[i + 2] > 150 && bgr[i] < 20);
        }

        [Theory]
        [InlineData(0, 120, 240)]
        [InlineData(1, 100, 200)]
        public void BrightnessScalesTheOutput(int fpAlgorithm, int expectedBefore, int expectedAfter)
        {
            Processing p = NewProcessing(fpAlgorithm);
            p.RunImageProcessingAlgorithms(RedSites(400), 2);
            int before = p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2).R;
            p.brightness.Value = 2;
            p.RunImageProcessingAlgorithms(RedSites(400), 2);
            int after = p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2).R;
            Assert.Equal(expectedBefore, before);
            Assert.Equal(expectedAfter, after);
        }

        [Fact]
        public void BadPixelRemovalTakesOutAHotPixelOnly()
        {
            Processing p = NewProcessing(0);
            ushort[] frame = Flat(400);
            frame[20 * W + 20] = 1000;
            p.RunImageProcessingAlgorithms(frame, 2);
            Assert.NotEqual(100, p.CreateProcessedBitmap(p.imageData).GetPixel(20, 20).G);

            p.RemoveBadPixel.Apply = true;
            p.RemoveBadPixel.Value = 50;
            p.RunImageProcessingAlgorithms(frame, 2);
            Color c = p.CreateProcessedBitmap(p.imageData).GetPixel(20, 20);
            Assert.Equal(Color.FromArgb(100, 100, 100), Color.FromArgb(c.R, c.G, c.B));
            Assert.Equal(1, p.RemoveBadPixel.GetNumPixelsChanged);
        }

        [Fact]
        public void PreGainActsOnItsOwnSiteOnly()
        {
            Processing p = NewProcessing(0);
            p.colorReconstruction.BlueGain = 2;
            p.RunImageProcessingAlgorithms(Flat(400), 2);
            Color c = p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2);
            // Grey 400 through the matrix (1.2, -0.1, -0.1): blue 1.2 * 800 - 80 = 880, the
            // others 480 - 40 - 80 = 360; 10 bits to 8.
            Assert.Equal(Color.FromArgb(90, 90, 220), Color.FromArgb(c.R, c.G, c.B));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void GrabAlgorithmsFollowTheGridSet(int algorithm)
        {
            Processing p = NewProcessing(0);
            p.colorReconstruction.SetColorReconstructionAlgorithm(algorithm);
            try
            {
                // Grid 0 is R G / G B: the lit sites of RedSites are now greens.
                p.colorReconstruction.SetBayerGrid(0);
                p.RunImageProcessingAlgorithms(RedSites(800), 2);
                Color c = p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2 + 1);
                Assert.True(c.G > 100 && c.R < 20 && c.B < 20, c.ToString());
            }
            finally
            {
                p.colorReconstruction.SetColorReconstructionAlgorithm(2);
            }
        }

        /// <summary>Algorithm 1 takes red from two rows up: a lit row of red sites reaches the red sites two rows below.</summary>
        [Fact]
        public void AlternativeAlgorithmTakesRedFromTwoRowsUp()
        {
            Processing p = NewProcessing(0);
            p.colorReconstruction.SetColorReconstructionAlgorithm(1);
            try
            {
                var frame = new ushort[W * H];
                for (int x = 0; x < W; x += 2)
                    frame[31 * W + x] = 800;
                p.RunImageProcessingAlgorithms(frame, 2);
                // Row 31 rebuilt to about 450 gives row 33 about 450 / 4; matrix 1.2, 10 bits to 8.
                Assert.Equal(33, p.CreateProcessedBitmap(p.imageData).GetPixel(32, 33).R);
            }
            finally
            {
                p.colorReconstruction.SetColorReconstructionAlgorithm(2);
            }
        }

        /// <summary>White balance means of a frame wider than high: each mosaic site's own mean.</summary>
        [Fact]
        public void WhiteBalanceMeansTakeEachSiteOfAWideFrame()
        {
            Processing p = NewProcessing(0, 64, 32);
            var frame = new ushort[64 * 32];
            // Default grid: green2 and blue on even rows, red and green1 on odd rows.
            for (int i = 0; i < frame.Length; i++)
                frame[i] = (ushort)new[] { 200, 100, 400, 300 }[((i / 64) & 1) << 1 | (i & 1)];
            p.RunImageProcessingAlgorithms(frame, 2);
            AutoWhiteBalance b = p.AutoBalancePixels;
            Assert.Equal(new float[] { 400, 300, 200, 100 }, new[] { b.redPixel, b.green1Pixel, b.green2Pixel, b.bluePixel });
        }

        /// <summary>The OpenCV path brings each sensor depth to 8 bits: below 8 bits as it is, 14 to 16 bits shifted down.</summary>
        [Theory]
        [InlineData(7, 100, 100)]
        [InlineData(14, 8192, 128)]
        [InlineData(15, 16384, 128)]
        [InlineData(16, 65535, 255)]
        public void OpenCvPathScalesEveryDepthToEightBits(int bits, int level, int red)
        {
            Processing p = NewProcessing(1);
            Processing.numBits = bits;
            try
            {
                p.RunImageProcessingAlgorithms(RedSites((ushort)level), 2);
                Assert.Equal(red, p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2).R);
            }
            finally
            {
                Processing.numBits = 10;
            }
        }

        /// <summary>The last mean returned by the list overload, fed flat frames of the given colours.</summary>
        static uint LastMean(int imagesToDoMean, bool infinite, IEnumerable<uint> colours)
        {
            FramesMean mean = NewProcessing(0).framesMean;
            mean.ImagesToDoMean = (ushort)imagesToDoMean;
            mean.ApplyFiniteAlgorithm = !infinite;
            mean.ApplyInFiniteAlgorithm = infinite;
            var frames = new List<uint[]>();
            uint[] result = null;
            foreach (uint colour in colours)
            {
                frames.Add(Enumerable.Repeat(colour, W * H).ToArray());
                result = mean.DoFramesMean(frames);
            }
            return result[W * H / 2];
        }

        /// <summary>
        /// Frames mean of a frame list: it holds a scene and reaches a new one, a window of Weight
        /// (3) frames keeps the scene, and the infinite mean's red above 255 stays at 255.
        /// </summary>
        [Fact]
        public void FramesMeanOfAFrameListFollowsTheLastFrames()
        {
            uint grey = 0xFF643C14, other = 0xFFA0C828;
            Assert.Equal(grey, LastMean(5, false, Enumerable.Repeat(grey, 10)));
            Assert.Equal(other, LastMean(5, false, Enumerable.Repeat(grey, 10).Concat(Enumerable.Repeat(other, 10))));
            Assert.Equal(grey, LastMean(3, false, Enumerable.Repeat(grey, 6)));
            Assert.Equal(0xFFFF3C14, LastMean(4, true, Enumerable.Repeat(grey, 8)));
        }

        /// <summary>
        /// Frames mean as the program sets it: the finite mean of a flickering scene holds steady,
        /// and again after a change of scene; the infinite mean moves slowly towards a new level.
        /// </summary>
        [Fact]
        public void FramesMeanAveragesTheLastFrames()
        {
            Processing p = NewProcessing(0);
            p.framesMean.ApplyFiniteAlgorithm = true;
            p.framesMean.ImagesToDoMean = 4;
            foreach (ushort level in new ushort[] { 400, 400, 400, 400, 400, 420, 380, 420, 380, 420, 380, 820, 780, 820, 780, 820, 780, 820 })
            {
                p.RunImageProcessingAlgorithms(Flat(level), 2);
                if (level == 380) Assert.Equal(100, p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2).G);
            }
            Assert.Equal(200, p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2).G);

            p = NewProcessing(0);
            p.framesMean.ApplyInFiniteAlgorithm = true;
            p.framesMean.ImagesToDoMean = 4;
            foreach (ushort level in new ushort[] { 400, 400, 400, 400, 400, 400, 420, 420 })
                p.RunImageProcessingAlgorithms(Flat(level), 2);
            // (420 + 10 * 400) / 11 = 401, then (420 + 10 * 401) / 11 = 402; 10 bits to 8.
            Assert.Equal(100, p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2).G);
        }

        /// <summary>
        /// Offset subtraction from column 0 or 2: each row loses the mean of columns PixelStart to
        /// 3 after column 3, and keeps the columns before.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(2)]
        public void OffsetSubtractionTakesTheRowMeanFromColumnZero(int pixelStart)
        {
            Processing p = NewProcessing(0);
            p.offsetSubtraction.Apply = true;
            p.offsetSubtraction.PixelStart = pixelStart;
            p.offsetSubtraction.PixelEnd = 3;
            ushort[] frame = Flat(400);
            for (int i = 0; i < frame.Length; i += W)
                frame[i] = frame[i + 1] = frame[i + 2] = frame[i + 3] = 200;
            p.RunImageProcessingAlgorithms(frame, 2);
            // 400 - 200 = 200; 10 bits to 8.
            Color c = p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2);
            Assert.Equal(Color.FromArgb(50, 50, 50), Color.FromArgb(c.R, c.G, c.B));
            Assert.Equal(50, p.CreateProcessedBitmap(p.imageData).GetPixel(0, H / 2).G);
        }

        /// <summary>The OpenCV path shows the red sites red in each of the four Bayer grids.</summary>
        [Theory]
        [InlineData(0, 0, 0)]
        [InlineData(1, 0, 1)]
        [InlineData(2, 1, 0)]
        [InlineData(3, 1, 1)]
        public void OpenCvPathKeepsRedInEveryGrid(int grid, int redY, int redX)
        {
            Processing p = NewProcessing(1);
            p.colorReconstruction.SetBayerGrid(grid);
            var frame = new ushort[W * H];
            for (int y = redY; y < H; y += 2)
                for (int x = redX; x < W; x += 2)
                    frame[y * W + x] = 800;
            p.RunImageProcessingAlgorithms(frame, 2);
            Color c = p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2);
            Assert.True(c.R > 150 && c.G < 20 && c.B < 20, c.ToString());
        }

        [Fact]
        public void AllZeroFrameIsRefused()
        {
            Processing p = NewProcessing(0);
            Exception e = Assert.Throws<Exception>(() => p.RunImageProcessingAlgorithms(new ushort[W * H], 2));
            Assert.Contains("all zero", e.Message);
        }

        /// <summary>A snapshot holds the frame processed while it waited, and keeps it.</summary>
        [Fact]
        public async Task SnapshotTakesRawAndProcessedOfTheNextFrame()
        {
            Processing p = NewProcessing(0);
            bool done = false;
            Task feeder = Task.Run(() =>
            {
                for (int n = 0; n < 200 && !Volatile.Read(ref done); n++)
                {
                    p.RunImageProcessingAlgorithms(RedSites(800), 2);
                    Thread.Sleep(5);
                }
            });
            Snapshot snapshot = p.TakeSnapshost();
            Volatile.Write(ref done, true);
            await feeder;

            Assert.Equal(800, snapshot.rawImage[1, 0]);
            Assert.True(snapshot.processedImage.GetPixel(W / 2, H / 2).R > 150);
            p.RunImageProcessingAlgorithms(Flat(300), 2);
            Assert.Equal(800, snapshot.rawImage[1, 0]);
        }
    }
}
