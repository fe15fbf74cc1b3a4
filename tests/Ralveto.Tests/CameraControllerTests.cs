/*
 * Checks a CameraController whose Controller property holds a LinearCameraModel. Frames reach
 * callers in two ways: through the ImageProcessed event, and through sequences captured via the
 * ICameraDataProvider interface. Register reads and writes go to the model. With no Controller
 * set, starting capture and reading a register both throw InvalidOperationException.
 */
using System;
using System.Linq;
using System.Threading;
using Ralveto.Components;
using Ralveto.Drivers.Grabbers;
using Ralveto.Drivers.Grabbers.CameraExtensions;
using Ralveto.Imaging;
using Xunit;
using Register = Ralveto.Tests.LinearCameraModelTests.Register;

namespace Ralveto.Tests
{
    public class CameraControllerTests
    {
        // A controller over a LinearCameraModel raises ImageProcessed with the frame.
        [Fact]
        public void ImageProcessedCarriesTheAssembledFrame()
        {
            // The asserted width 2048 and the last row index 29 read below match the constructor's
            // 2048 and 30.
            using (var controller = new CameraController(2048, 30) { Controller = new LinearCameraModel() })
            using (var processed = new ManualResetEventSlim())
            {
                GrayImage image = null;
                // The handler stores the image before it calls Set, so the frame is in place once
                // Wait returns.
                controller.ImageProcessed += (s, e) => { image = e.Image; processed.Set(); };
                controller.StartCapture();
                // The bounded wait makes the test fail rather than hang when no frame arrives.
                Assert.True(processed.Wait(5000));
                controller.StopCapture();
                Assert.False(controller.IsCapturing);
                Assert.Equal(2048, image.Width);
                Assert.Equal(12, image.BitsPerPixel);
                // The bottom-right pixel must be non-zero and fit in 12 bits.
                Assert.InRange(image[29, 2047], 1, 4095);
            }
        }

        [Fact]
        public void LinesFromTheProviderAreAssembledIntoFrames()
        {
            var camera = new LinearCameraModel();
            camera.WriteRegister(new Register(0x00, 4));
            camera.WriteRegister(new Register(0x01, 1));
            // A controller of 4 by 3 over the configured model: each frame is asserted 3 rows high
            // and read at column 3, the last of four.
            using (var controller = new CameraController(4, 3) { Controller = camera })
            {
                // CaptureSequenceAsync is reached through the interface cast, and .Result blocks
                // until both frames arrive.
                var frames = ((ICameraDataProvider)controller).CaptureSequenceAsync(2, 5000).Result.ToList();
                Assert.Equal(2, frames.Count);
                foreach (var frame in frames)
                {
                    Assert.Equal(3, frame.Height);
                    for (int i = 0; i < 3; i++)
                        Assert.InRange(frame[i, 3], 1, 4095);
                }
            }
        }

        [Fact]
        public void RegisterAccessGoesThroughTheProvider()
        {
            using (var controller = new CameraController())
            {
                Assert.Throws<InvalidOperationException>(() => controller.StartCapture());
                Assert.Throws<InvalidOperationException>(() => controller.ReadRegister(new Register(0x00)));
                controller.Controller = new LinearCameraModel();
                controller.WriteRegister(new Register(0x06, 200));
                Assert.Equal(200, controller.ReadRegister(new Register(0x06)));
                // ThrowsAny also accepts subclasses of RegisterOperationException for the refused
                // register 0x20.
                Assert.ThrowsAny<RegisterOperationException>(() => controller.WriteRegister(new Register(0x20, 1)));
            }
        }
    }
}
