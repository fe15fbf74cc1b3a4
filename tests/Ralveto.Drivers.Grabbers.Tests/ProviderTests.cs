using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ralveto.Algorithms;
using Ralveto.Drivers.Grabbers.NanEye;
using Xunit;

namespace Ralveto.Drivers.Grabbers.Tests
{
    /// <summary>The providers as iDOLPHIN and other callers use them, on the stand-in board.</summary>
    public class ProviderTests : BoardTest
    {
        /// <summary>Job 31: processed frames, once each, while capturing and not after.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NanoUSB2ProviderDeliversEachFrameOnceWhileCapturing(bool colour)
        {
            IDataProcessed p = colour ? (IDataProcessed)Open(new NanEye2CNanoUSB2Provider()) : Open(new NanEye2DNanoUSB2Provider());
            var frames = new ConcurrentQueue<OnImageReceivedBitmapEventArgs>();
            p.ImageProcessed += (s, e) => frames.Enqueue(e);
            p.StartCapture();
            Assert.True(WaitFor(() => frames.Count >= 5));
            p.StopCapture();
            Thread.Sleep(100);
            int stopped = frames.Count;
            Thread.Sleep(200);
            Assert.Equal(stopped, frames.Count);
            Assert.Equal(frames.Count, frames.Select(e => e.FrameCount).Distinct().Count());
            Assert.Contains(frames.Last().GetImageData.ProcessedDataARGBByte, b => b != 0);
        }

        /// <summary>Job 32: each sensor's frames carry its id and its own raw data; two controllers.</summary>
        [Fact]
        public void StereoFramesCarryTheirOwnSensorAndData()
        {
            var p = Open(new NanEyeNanoUSB2StereoProvider());
            p.WriteRegister(new NanEyeRegisterPayload(false, 3, true, 1, 50));
            var raw = new ConcurrentQueue<ImageReceivedEventArgs>();
            var left = new ConcurrentQueue<int>();
            var right = new ConcurrentQueue<int>();
            p.ImageTransaction += (s, e) => raw.Enqueue(e);
            p.ImageProcessed1 += (s, e) => left.Enqueue(e.SensorID);
            p.ImageProcessed2 += (s, e) => right.Enqueue(e.SensorID);
            p.SetImageProcessedEventPerCamera();
            p.StartCapture();
            Assert.True(WaitFor(() => left.Count >= 3 && right.Count >= 3));
            p.StopCapture();
            Assert.All(left, id => Assert.Equal(0, id));
            Assert.All(right, id => Assert.Equal(1, id));
            double mean0 = raw.Where(e => e.SensorID == 0).Average(e => RawMean(e.PixelData));
            double mean1 = raw.Where(e => e.SensorID == 1).Average(e => RawMean(e.PixelData));
            Assert.True(mean1 < mean0 / 2, mean0 + " " + mean1);

            AutomaticExposureControlHardware aec1 = p.AutomaticExpControl(1);
            Assert.NotSame(p.AutomaticExpControl(0), aec1);
            aec1.SensorId = 1;
            aec1.TargetGreyValue = 300;
            Assert.Equal(0x0201012C, p.ReadRegister(new RegisterPayload(0x01100000, false, 1, 0)));
        }

        /// <summary>Job 33: eFM01, fibre-source and Chicago boards deliver processed frames.</summary>
        [Theory]
        [InlineData("eFM01")]
        [InlineData("fibre")]
        [InlineData("Chicago")]
        public void OtherBoardsDeliverFrames(string board)
        {
            IDataProcessed p = board == "eFM01" ? (IDataProcessed)Open(new NanEye2DEFM01Provider())
                : board == "fibre" ? Open(new NanEyeFiberSource2DNanoUSB2Provider())
                : Open(new ChicagoNanoUSB2Provider());
            var frames = new ConcurrentQueue<OnImageReceivedBitmapEventArgs>();
            p.ImageProcessed += (s, e) => frames.Enqueue(e);
            p.StartCapture();
            Assert.True(WaitFor(() => frames.Count >= 2));
            Assert.All(frames, e => Assert.Equal(0, e.SensorID));
        }

        /// <summary>Job 34: the Red pattern comes out red.</summary>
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
            int i = (125 * 250 + 125) * 4;
            Assert.True(bgra[i + 2] > 150 && bgra[i + 1] < 40 && bgra[i] < 40, bgra[i + 2] + " " + bgra[i + 1] + " " + bgra[i]);
        }

        /// <summary>Job 35: registers read back as written; the exposure controller's writes reach the board.</summary>
        [Fact]
        public void RegistersReadBackAsWritten()
        {
            var p = Open(new NanEye2CNanoUSB2Provider());
            p.WriteRegister(new NanEyeRegisterPayload(false, 3, true, 0, 50));
            Assert.Equal(50, p.ReadRegister(new NanEyeRegisterPayload(false, 3, true, 0, 0)));
            Assert.Equal(1745, p.ReadRegister(new NanEyeRegisterPayload(false, 4, true, 0, 0)));
            Assert.Equal(30, p.ReadRegister(new NanEyeRegisterPayload(false, 12, true, 0, 0)));
            p.WriteRegister(new RegisterPayload(0x12000010, false, 0, 7));
            Assert.Equal(7, p.ReadRegister(new RegisterPayload(0x12000010, false, 0, 0)));
            p.AutomaticExpControl().TargetGreyValue = 400;
            Assert.Equal(0x02010190, p.ReadRegister(new RegisterPayload(0x00100000, false, 0, 0)));
        }

        static string BinFileOf(object provider)
        {
            while (!(provider.GetType().Name == "BravaTix"))
                provider = provider.GetType().GetField("provider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider);
            return (string)provider.GetType().GetField("BinFile").GetValue(provider);
        }

        /// <summary>Job 36: the bin file a provider hands to the board, and the viewer's folders.</summary>
        [Fact]
        public void ProvidersTakeTheConfiguredBinFile()
        {
            Assert.Equal("nanousb2_fpga_v07.bin", BinFileOf(Open(new NanEye2CNanoUSB2Provider())));
            Close();
            Assert.Equal("efm01_ralveto_viewer_top_NanEye3.bin", BinFileOf(Open(new NanEye3EFM01Provider())));
            Close();
            Location.Paths.BinFile = "v2_106146.bin";
            Assert.Equal("v2_106146.bin", BinFileOf(Open(new NanEye2CNanoUSB2Provider())));
            Close();
            Assert.Contains("Ralveto Viewer", Location.Paths.ConfigurationFilesDir);
            Open(new ChicagoEFM01Provider());
            Assert.Contains("Chicago Viewer", Location.Paths.ConfigurationFilesDir);
        }
    }
}
