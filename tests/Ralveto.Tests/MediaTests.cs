/*
 * Records frames from a Processing instance into AVI and raw video files in a fresh temporary
 * folder, then reads the bytes back. Frames come from FrameProcessingTests helpers and are fed
 * through RunImageProcessingAlgorithms. A frame reaches a file only between the writer's start
 * call and its stop or close call. xUnit creates a new instance per test, so each test gets its
 * own folder, which Dispose removes together with its contents.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ralveto.FrameProcessing;
using Xunit;

namespace Ralveto.Tests
{
    /// <summary>
    /// Sharing this collection with the other Processing tests keeps xUnit from running them in
    /// parallel.
    /// </summary>
    [Collection("Processing")]
    public class MediaTests : IDisposable
    {
        const int W = FrameProcessingTests.W, H = FrameProcessingTests.H;
        readonly string dir = Path.Combine(Path.GetTempPath(), "ralveto-media-" + Guid.NewGuid().ToString("N"));

        public MediaTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>The frames processed while recording, and only those, go to the AVI.</summary>
        [Fact]
        public void AwVideoWritesTheFramesProcessedWhileRecording()
        {
            Processing p = FrameProcessingTests.NewProcessing(0);
            string file = Path.Combine(dir, "video.avi");
            Assert.True(p.awVideo.StartVideo(10f, file, false));
            p.RunImageProcessingAlgorithms(FrameProcessingTests.RedSites(800), 2);
            p.RunImageProcessingAlgorithms(FrameProcessingTests.RedSites(800), 2);
            Assert.True(p.awVideo.StopVideo());
            p.RunImageProcessingAlgorithms(FrameProcessingTests.RedSites(800), 2);

            byte[] avi = File.ReadAllBytes(file);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
            Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
            // Offset 48 is the total-frame field of the AVI main header. Two frames were processed
            // while recording; the third, processed after StopVideo, is left out.
            Assert.Equal(2, BitConverter.ToInt32(avi, 48));
            // The first frame (24-bit B, G, R rows) is red in the middle.
            int frame = Encoding.ASCII.GetString(avi).IndexOf("00db") + 8;
            // Frame data begins 8 bytes past the chunk id "00db", after its 4-byte size. The
            // middle pixel lies H / 2 rows of W × 3 bytes and W / 2 pixels of 3 bytes further in.
            int at = frame + (H / 2) * W * 3 + (W / 2) * 3;
            Assert.True(avi[at + 2] > 150 && avi[at + 1] < 20 && avi[at] < 20);
        }

        /// <summary>Header (big-endian magic, count, width, height), then the raw frames.</summary>
        [Fact]
        public void AwRawVideoWritesHeaderAndRawFrames()
        {
            Processing p = FrameProcessingTests.NewProcessing(0);
            string file = Path.Combine(dir, "video.raw");
            Assert.True(p.awRawVideo.StartVideo(file));
            p.RunImageProcessingAlgorithms(FrameProcessingTests.RedSites(800), 2);
            p.RunImageProcessingAlgorithms(FrameProcessingTests.RedSites(300), 2);
            Assert.True(p.awRawVideo.Close());

            byte[] raw = File.ReadAllBytes(file);
            // The 16 header bytes are four magic bytes, then the frame count 2, the width and the
            // height as big-endian 32-bit integers; W and H each fit in the low byte.
            Assert.Equal(new byte[] { 0xA2, 0xE0, 0xCE, 0x52, 0, 0, 0, 2, 0, 0, 0, W, 0, 0, 0, H }, raw.Take(16));
            // Each frame adds W × H × 2 bytes, two bytes per pixel, after the 16-byte header.
            Assert.Equal(16 + 2 * W * H * 2, raw.Length);
            // Pixel (1, 0), a red site, high byte first: 800 in frame 1, 300 in frame 2.
            Assert.Equal(800, raw[16 + W * 2] << 8 | raw[16 + W * 2 + 1]);
            // The second frame starts one full frame, W × H × 2 bytes, after the header; 800 is
            // stored as the bytes 3 and 32, since 3 × 256 + 32 = 800.
            Assert.Equal(300, raw[16 + W * H * 2 + W * 2] << 8 | raw[16 + W * H * 2 + W * 2 + 1]);
        }

        /// <summary>A second recording with the same AwRawVideo counts its own frames in its header.</summary>
        [Fact]
        public void AwRawVideoSecondRecordingCountsItsOwnFrames()
        {
            Processing p = FrameProcessingTests.NewProcessing(0);
            Assert.True(p.awRawVideo.StartVideo(Path.Combine(dir, "first.raw")));
            p.RunImageProcessingAlgorithms(FrameProcessingTests.RedSites(800), 2);
            p.RunImageProcessingAlgorithms(FrameProcessingTests.RedSites(800), 2);
            Assert.True(p.awRawVideo.Close());
            string file = Path.Combine(dir, "second.raw");
            Assert.True(p.awRawVideo.StartVideo(file));
            p.RunImageProcessingAlgorithms(FrameProcessingTests.RedSites(300), 2);
            Assert.True(p.awRawVideo.Close());

            byte[] raw = File.ReadAllBytes(file);
            // Bytes 4–7 hold the count 1, not the 3 frames this writer has seen in total, so the
            // count restarts with each StartVideo.
            Assert.Equal(new byte[] { 0, 0, 0, 1 }, raw.Skip(4).Take(4));
            Assert.Equal(16 + W * H * 2, raw.Length);
        }

        [Fact]
        public void AwRawVideoReportsAFileItCannotOpen()
        {
            Processing p = FrameProcessingTests.NewProcessing(0);
            Assert.False(p.awRawVideo.StartVideo(Path.Combine(dir, "missing", "video.raw")));
            // A path inside a folder that does not exist makes StartVideo return false and leaves
            // RecordingRaw false.
            Assert.False(p.awRawVideo.RecordingRaw);
        }
    }
}
