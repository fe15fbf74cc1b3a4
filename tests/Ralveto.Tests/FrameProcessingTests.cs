using System;
using System.Drawing;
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

        /// <summary>Job 22: both paths, Ralveto (0) and OpenCV (1), show a red-sites frame red.</summary>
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

        /// <summary>Offset subtraction from column 0: each row loses the mean of columns 0 to 3.</summary>
        [Fact]
        public void OffsetSubtractionTakesTheRowMeanFromColumnZero()
        {
            Processing p = NewProcessing(0);
            p.offsetSubtraction.Apply = true;
            p.offsetSubtraction.PixelStart = 0;
            p.offsetSubtraction.PixelEnd = 3;
            ushort[] frame = Flat(400);
            for (int i = 0; i < frame.Length; i += W)
                frame[i] = frame[i + 1] = frame[i + 2] = frame[i + 3] = 200;
            p.RunImageProcessingAlgorithms(frame, 2);
            // 400 - 200 = 200; 10 bits to 8.
            Color c = p.CreateProcessedBitmap(p.imageData).GetPixel(W / 2, H / 2);
            Assert.Equal(Color.FromArgb(50, 50, 50), Color.FromArgb(c.R, c.G, c.B));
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

        /// <summary>Job 23: a snapshot holds the frame processed while it waited, and keeps it.</summary>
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
