/*
 * Drives LinearCameraModel through its register interface using a minimal payload. It checks that
 * written values read back, that they set the size and bit depth of captured frames, and that bad
 * addresses and values are refused. Each test creates and disposes its own model.
 */
using System.Linq;
using Ralveto.Drivers.Grabbers;
using Ralveto.Drivers.Grabbers.CameraExtensions;
using Xunit;

namespace Ralveto.Tests
{
    public class LinearCameraModelTests
    {
        /// <summary>
        /// Fixed payload: sensor 0, segment 0, and a sensor register in every case; only the
        /// address and value vary.
        /// </summary>
        internal class Register : IRegisterPayload
        {
            public Register(int address, int value = 0) { Address = address; Value = value; }
            public int SensorID { get { return 0; } }
            public int Segment { get { return 0; } }
            public int Address { get; private set; }
            public int Value { get; set; }
            public bool IsSensorRegister { get { return true; } }
        }

        // Registers written are read back and shape the frames the model produces.
        [Fact]
        public void RegistersShapeTheSimulatedFrames()
        {
            using (var camera = new LinearCameraModel())
            {
                camera.WriteRegister(new Register(0x00, 64));
                camera.WriteRegister(new Register(0x01, 2));
                camera.WriteRegister(new Register(0x02, 10));
                camera.WriteRegister(new Register(0x03, 50));
                Assert.Equal(64, camera.ReadRegister(new Register(0x00)));
                Assert.Equal(50, camera.ReadRegister(new Register(0x03)));

                // Registers 0x00, 0x01 and 0x02 come back as width 64, height 2 and 10 bits per
                // pixel. One frame is captured, and .Result blocks until it arrives.
                var frame = camera.CaptureSequenceAsync(1, 5000).Result.Single();
                Assert.Equal(64, frame.Width);
                Assert.Equal(2, frame.Height);
                Assert.Equal(10, frame.BitsPerPixel);
                // The last pixel, at row 1 and column 63, lies between 1 and 1023, the nonzero
                // range of 10 bits.
                Assert.InRange(frame[1, 63], 1, 1023);
            }
        }

        [Fact]
        public void HundredthsReadBackAsWritten()
        {
            using (var camera = new LinearCameraModel())
                foreach (int address in new[] { 0x03, 0x0C })
                {
                    camera.WriteRegister(new Register(address, 29));
                    // The value 29 comes back unchanged at both addresses.
                    Assert.Equal(29, camera.ReadRegister(new Register(address)));
                }
        }

        [Fact]
        public void InvalidAddressOrValueIsRefused()
        {
            using (var camera = new LinearCameraModel())
            {
                Assert.Throws<RegisterOperationException>(() => camera.WriteRegister(new Register(0x0D, 1)));
                Assert.Throws<RegisterOperationException>(() => camera.ReadRegister(new Register(0x0D)));
                // The value 70000 is refused for register 0x00, and the register keeps its
                // unwritten value of 2048, so a refused write changes nothing.
                Assert.Throws<RegisterOperationException>(() => camera.WriteRegister(new Register(0x00, 70000)));
                Assert.Equal(2048, camera.ReadRegister(new Register(0x00)));
            }
        }

        [Fact]
        public void DisposeStopsARunningCapture()
        {
            var camera = new LinearCameraModel();
            camera.StartCapture();
            camera.Dispose();
            // Dispose alone, with no stop call, must end the capture started above.
            Assert.False(camera.IsCapturing);
        }
    }
}
