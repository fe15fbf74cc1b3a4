/*
 * Exercises the capture providers end to end: each test builds a provider through Open, subscribes
 * to its events or a manager's, starts capture and polls with WaitFor until enough frames arrive.
 * The checks cover frame delivery and its stop, per-sensor routing on the stereo provider, and
 * recorded frames compared with raised ones. They also cover register and exposure-controller
 * writes, gains reaching the static processor list, pattern sources, frame sizes, and the bin file
 * and configuration folder a provider picks. Close, or the base Dispose, tears the board down
 * between providers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ralveto.Drivers.Grabbers.NanEye;
using Ralveto.FrameProcessing;
using Xunit;

namespace Ralveto.Drivers.Grabbers.Tests
{
    /// <summary>The providers as iDOLPHIN and other callers use them, on the stand-in board.</summary>
    public class ProviderTests : BoardTest
    {
        /// <summary>Processed frames, once each, while capturing and not after.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NanoUSB2ProviderDeliversEachFrameOnceWhileCapturing(bool colour)
        {
            // colour picks the 2C provider, otherwise the 2D one; Open registers it for disposal
            // when the test ends.
            IDataProcessed p = colour ? (IDataProcessed)Open(new NanEye2CNanoUSB2Provider()) : Open(new NanEye2DNanoUSB2Provider());
            var frames = new ConcurrentQueue<OnImageReceivedBitmapEventArgs>();
            p.ImageProcessed += (s, e) => frames.Enqueue(e);
            p.StartCapture();
            Assert.True(WaitFor(() => frames.Count >= 5));
            p.StopCapture();
            // Allows 100 ms for frames already in flight after StopCapture; any frame arriving in
            // the next 200 ms fails the count check.
            Thread.Sleep(100);
            int stopped = frames.Count;
            Thread.Sleep(200);
            Assert.Equal(stopped, frames.Count);
            // Distinct FrameCount values must equal the number of events, so no frame was raised
            // twice.
            Assert.Equal(frames.Count, frames.Select(e => e.FrameCount).Distinct().Count());
            // At least one non-zero byte in the last processed image, so it is not an all-zero
            // picture.
            Assert.Contains(frames.Last().GetImageData.ProcessedDataARGBByte, b => b != 0);
        }

        /// <summary>Each sensor's frames carry its id and its own raw data.</summary>
        [Fact]
        public void StereoFramesCarryTheirOwnSensorAndData()
        {
            var p = Open(new NanEyeNanoUSB2StereoProvider());
            // The fourth argument picks the sensor, as StereoGainReachesItsOwnProcessor shows, so
            // this write of 50 to register 3 reaches sensor 1 only; the final check expects it to
            // leave sensor 1 at least twice as dark.
            p.WriteRegister(new NanEyeRegisterPayload(false, 3, true, 1, 50));
            var raw = new ConcurrentQueue<ImageReceivedEventArgs>();
            var left = new ConcurrentQueue<int>();
            var right = new ConcurrentQueue<int>();
            p.ImageTransaction += (s, e) => raw.Enqueue(e);
            p.ImageProcessed1 += (s, e) => left.Enqueue(e.SensorID);
            p.ImageProcessed2 += (s, e) => right.Enqueue(e.SensorID);
            // Switches the provider to raising ImageProcessed1 and ImageProcessed2 per sensor; it
            // is called before StartCapture.
            p.SetImageProcessedEventPerCamera();
            p.StartCapture();
            Assert.True(WaitFor(() => left.Count >= 3 && right.Count >= 3));
            p.StopCapture();
            Assert.All(left, id => Assert.Equal(0, id));
            Assert.All(right, id => Assert.Equal(1, id));
            // Raw means take two bytes a pixel through RawMean; sensor 1's average over its frames
            // must be under half of sensor 0's.
            double mean0 = raw.Where(e => e.SensorID == 0).Average(e => RawMean(e.PixelData));
            double mean1 = raw.Where(e => e.SensorID == 1).Average(e => RawMean(e.PixelData));
            Assert.True(mean1 < mean0 / 2, mean0 + " " + mean1);
        }

        /// <summary>Stereo: each sensor's raised frames are the frames its board handed out, in a run, once each.</summary>
        [Fact]
        public void StereoRaisesEachSensorsFrameOnce()
        {
            var p = Open(new NanEyeNanoUSB2StereoProvider());
            // One list of base64 frame payloads per sensor, indexed by SensorID, so frames compare
            // as strings.
            var raised = new[] { new List<string>(), new List<string>() };
            // The manager raises on its own thread, while the frame's data is still the one processed.
            Manager.GetInstance(0).ImageTransaction += (s, e) => raised[e.SensorID].Add(Convert.ToBase64String(e.PixelData));
            var files = new[] { Path.GetTempFileName(), Path.GetTempFileName() };
            var handedOut = files.Select(f => new FileDestination(f)).ToArray();
            // Each manager records every frame its board hands out to its own temporary file.
            for (int i = 0; i < 2; i++)
                Manager.GetInstance(i).AddDestination(handedOut[i]);
            p.StartCapture();
            Assert.True(WaitFor(() => raised[0].Count >= 30 && raised[1].Count >= 30));
            p.StopCapture();
            // Lets frames already in flight land before the destinations are finished.
            Thread.Sleep(100);
            for (int i = 0; i < 2; i++)
            {
                Manager.GetInstance(i).FinishDestination(handedOut[i]);
                byte[] data = File.ReadAllBytes(files[i]);
                // The file is a 16-byte header followed by frames of 250 * 250 * 2 = 125000 bytes,
                // so a 250016-byte file splits into two frames.
                var frames = Enumerable.Range(0, (data.Length - 16) / 125000).Select(k => Convert.ToBase64String(data, 16 + k * 125000, 125000)).ToList();
                // The raised frames must match a contiguous slice of the recorded ones, starting
                // where the first raised frame was recorded; a skipped, repeated or reordered
                // frame breaks the match.
                Assert.Equal(frames.Skip(frames.IndexOf(raised[i][0])).Take(raised[i].Count), raised[i]);
                File.Delete(files[i]);
            }
        }

        /// <summary>Each stereo exposure controller writes its own sensor's block.</summary>
        [Fact]
        public void StereoExposureControllersWriteTheirOwnSensor()
        {
            var p = Open(new NanEyeNanoUSB2StereoProvider());
            p.AutomaticExpControl(0).TargetGreyValue = 300;
            p.AutomaticExpControl(1).TargetGreyValue = 100;
            // Sensor 0's block is read at 0x00100000 and sensor 1's at 0x01100000; the low bits
            // 0x12C and 0x64 are the targets 300 and 100, so neither controller wrote the other's
            // block.
            Assert.Equal(0x0201012C, p.ReadRegister(new RegisterPayload(0x00100000, false, 0, 0)));
            Assert.Equal(0x02010064, p.ReadRegister(new RegisterPayload(0x01100000, false, 1, 0)));
        }

        /// <summary>A stereo sensor's gain reaches its own processor.</summary>
        [Fact]
        public void StereoGainReachesItsOwnProcessor()
        {
            var p = Open(new NanEyeNanoUSB2StereoProvider());
            p.WriteRegister(new NanEyeRegisterPayload(false, 1, true, 1, 3));
            // ProcessingWrapper.pr holds one processor per sensor, in sensor order; gain 3 written
            // to sensor 1 lands only on the second.
            Assert.Equal(new[] { 0, 3 }, ProcessingWrapper.pr.Select(x => x.SensorGain));
        }

        /// <summary>The eFM01, fibre-source and Chicago boards deliver processed frames.</summary>
        [Theory]
        [InlineData("eFM01")]
        [InlineData("fibre")]
        [InlineData("Chicago")]
        public void OtherBoardsDeliverFrames(string board)
        {
            // board picks one of three providers, and every frame each delivers must carry
            // SensorID 0.
            IDataProcessed p = board == "eFM01" ? (IDataProcessed)Open(new NanEye2DEFM01Provider())
                : board == "fibre" ? Open(new NanEyeFiberSource2DNanoUSB2Provider())
                : Open(new ChicagoNanoUSB2Provider());
            var frames = new ConcurrentQueue<OnImageReceivedBitmapEventArgs>();
            p.ImageProcessed += (s, e) => frames.Enqueue(e);
            p.StartCapture();
            Assert.True(WaitFor(() => frames.Count >= 2));
            Assert.All(frames, e => Assert.Equal(0, e.SensorID));
        }

        /// <summary>A Chicago provider's frames come in the size it processes and reports.</summary>
        [Fact]
        public void ChicagoFramesHaveTheProvidersSize()
        {
            var p = Open(new Chicago10KNanoUSB2Provider());
            OnImageReceivedBitmapEventArgs last = null;
            p.ImageProcessed += (s, e) => last = e;
            p.StartCapture();
            Assert.True(WaitFor(() => last != null));
            // 100 by 100 pixels at two raw bytes each gives 20000 bytes.
            Assert.Equal(new[] { 100, 100, 100 * 100 * 2 }, new[] { last.Width, last.Height, last.GetImageData.dataRawPixels2Byte.Length });
        }

        /// <summary>The Red pattern comes out red.</summary>
        [Fact]
        public void RedPatternComesOutRed()
        {
            var p = Open(new NanEye2DNanoUSB2Provider());
            p.SetPatternSource(PatternGeneratorSource.PatternType.Red);
            OnImageReceivedBitmapEventArgs last = null;
            p.ImageProcessed += (s, e) => last = e;
            p.StartCapture();
            Assert.True(WaitFor(() => last != null));
            byte[] bgra = last.GetImageData.ProcessedDataARGBByte;
            // Centre pixel (125, 125) at four bytes a pixel starts at 31375 * 4 = 125500; bytes
            // run blue, green, red, so red must exceed 150 while green and blue stay under 40.
            int i = (125 * 250 + 125) * 4;
            Assert.True(bgra[i + 2] > 150 && bgra[i + 1] < 40 && bgra[i] < 40, bgra[i + 2] + " " + bgra[i + 1] + " " + bgra[i]);
        }

        /// <summary>A pattern set on a stereo provider reaches both sensors, the first time and the next.</summary>
        [Fact]
        public void StereoPatternReachesBothSensors()
        {
            var p = Open(new NanEyeNanoUSB2StereoProvider());
            var last = new OnImageReceivedBitmapEventArgs[2];
            p.ImageProcessed1 += (s, e) => last[0] = e;
            p.ImageProcessed2 += (s, e) => last[1] = e;
            p.SetImageProcessedEventPerCamera();
            p.StartCapture();
            // The first two raw samples, high byte first: blue is on the second pixel, green on the first.
            foreach (var pattern in new[] { PatternGeneratorSource.PatternType.Blue, PatternGeneratorSource.PatternType.Green })
            {
                p.SetPatternSource(pattern);
                // 0x03FF is 1023: blue expects samples 0 then 1023, green 1023 then 0.
                byte[] first = pattern == PatternGeneratorSource.PatternType.Blue ? new byte[] { 0, 0, 3, 255 } : new byte[] { 3, 255, 0, 0 };
                // Waits until the latest frames of both sensors start with those bytes; the second
                // pass checks a pattern change made while capturing.
                Assert.True(WaitFor(() => last.All(e => e != null && e.GetImageData.dataRawPixels2Byte.Take(4).SequenceEqual(first))), pattern.ToString());
            }
        }

        /// <summary>Registers read back as written; the exposure controller's writes reach the board.</summary>
        [Fact]
        public void RegistersReadBackAsWritten()
        {
            var p = Open(new NanEye2CNanoUSB2Provider());
            p.WriteRegister(new NanEyeRegisterPayload(false, 3, true, 0, 50));
            // Register 3 was written with 50 and reads back 50; registers 4 and 12 were never
            // written, so 1745 and 30 are what the board holds after opening.
            Assert.Equal(50, p.ReadRegister(new NanEyeRegisterPayload(false, 3, true, 0, 0)));
            Assert.Equal(1745, p.ReadRegister(new NanEyeRegisterPayload(false, 4, true, 0, 0)));
            Assert.Equal(30, p.ReadRegister(new NanEyeRegisterPayload(false, 12, true, 0, 0)));
            // A RegisterPayload with a full 32-bit address writes and reads back the same way.
            p.WriteRegister(new RegisterPayload(0x12000010, false, 0, 7));
            Assert.Equal(7, p.ReadRegister(new RegisterPayload(0x12000010, false, 0, 0)));
            p.AutomaticExpControl().TargetGreyValue = 400;
            // The low bits 0x190 are the target 400 just set, which the exposure controller wrote
            // to sensor 0's block at 0x00100000.
            Assert.Equal(0x02010190, p.ReadRegister(new RegisterPayload(0x00100000, false, 0, 0)));
        }

        /// <summary>
        /// Follows each object's private provider field down the wrapping chain until the BravaTix
        /// instance, then reads its public BinFile field.
        /// </summary>
        static string BinFileOf(object provider)
        {
            while (!(provider.GetType().Name == "BravaTix"))
                provider = provider.GetType().GetField("provider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider);
            return (string)provider.GetType().GetField("BinFile").GetValue(provider);
        }

        /// <summary>The bin file a provider hands to the board, and the viewer's folders.</summary>
        [Fact]
        public void ProvidersTakeTheConfiguredBinFile()
        {
            Assert.Equal("nanousb2_fpga_v07.bin", BinFileOf(Open(new NanEye2CNanoUSB2Provider())));
            // Closes between providers so each opens the board afresh and reads the current
            // setting.
            Close();
            Assert.Equal("efm01_ralveto_viewer_top_NanEye3.bin", BinFileOf(Open(new NanEye3EFM01Provider())));
            Close();
            // A non-empty Location.Paths.BinFile overrides the provider's own file;
            // BoardTest.Dispose resets it to empty for the next test.
            Location.Paths.BinFile = "v2_106146.bin";
            Assert.Equal("v2_106146.bin", BinFileOf(Open(new NanEye2CNanoUSB2Provider())));
            Close();
            // Until a Chicago provider opens, the folder is the Ralveto viewer's; opening one
            // switches it to the Chicago viewer's, and the base Dispose sets Location.viewer back
            // to Ralveto.
            Assert.Contains("Ralveto Viewer", Location.Paths.ConfigurationFilesDir);
            Open(new ChicagoEFM01Provider());
            Assert.Contains("Chicago Viewer", Location.Paths.ConfigurationFilesDir);
        }
    }
}
