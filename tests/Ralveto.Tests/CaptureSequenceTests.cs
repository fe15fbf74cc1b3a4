/*
 * Covers the three forms of capture sequence on LinearCameraModel: synchronous, Begin/End with
 * callback and state, and Task. A sequence stops a capture it started itself and leaves an already
 * running capture running. A count of zero times out and a negative count is refused. End accepts
 * only a result from its own camera, and only once. The last test uses
 * AlgorithmsTests.RecordingProvider to show that a frame failing after the timeout still surfaces
 * as the timeout.
 */
using System;
using System.Linq;
using System.Threading;
using Ralveto.Drivers.Grabbers;
using Ralveto.Drivers.Grabbers.CameraExtensions;
using Xunit;

namespace Ralveto.Tests
{
    public class CaptureSequenceTests
    {
        // The synchronous, Begin/End and Task sequences return the frames asked and stop the capture they started.
        [Fact]
        public void SyncBeginEndAndTaskSequencesReturnTheFramesAsked()
        {
            using (var camera = new LinearCameraModel())
            using (var called = new ManualResetEventSlim())
            {
                Assert.Equal(3, camera.CaptureSequenceAsync(3, 5000).Result.Count());

                var frames = camera.CaptureSequence(2, 5000).ToList();
                Assert.Equal(2, frames.Count);
                Assert.Equal(2048, frames[1].Width);
                // The capture this sequence started has been stopped by the time it returns.
                Assert.False(camera.IsCapturing);

                // The state object passes through to AsyncState, and the callback only signals the
                // event.
                var result = camera.BeginCaptureSequence(3, 5000, ar => called.Set(), "state");
                Assert.Equal("state", result.AsyncState);
                Assert.Equal(3, camera.EndCaptureSequence(result).Count());
                // The callback may run after End returns, so the test waits for it separately.
                Assert.True(called.Wait(5000));
                Assert.False(camera.IsCapturing);
            }
        }

        [Fact]
        public void SequenceLeavesARunningCaptureRunning()
        {
            using (var camera = new LinearCameraModel())
            {
                camera.StartCapture();
                Assert.Single(camera.CaptureSequence(1, 5000));
                Assert.Single(camera.CaptureSequenceAsync(1, 5000).Result);
                // Both sequence forms returned without stopping the capture started at the top of
                // the test.
                Assert.True(camera.IsCapturing);
                camera.StopCapture();
            }
        }

        [Fact]
        public void SequenceWithoutEnoughFramesTimesOut()
        {
            using (var camera = new LinearCameraModel())
            {
                // Asking for zero frames still ends in TimeoutException after the 50 ms wait.
                Assert.Throws<TimeoutException>(() => camera.CaptureSequence(0, 50));
                var task = camera.CaptureSequenceAsync(0, 50);
                // The Task form faults instead of throwing, and Wait wraps the TimeoutException in
                // an AggregateException.
                Assert.IsType<TimeoutException>(Assert.Throws<AggregateException>(() => task.Wait(5000)).InnerException);
                Assert.False(camera.IsCapturing);
                Assert.Throws<ArgumentException>(() => camera.CaptureSequence(-1, 50));
            }
        }

        [Fact]
        public void EndAcceptsOnlyItsOwnPendingOperation()
        {
            using (var camera = new LinearCameraModel())
            using (var other = new LinearCameraModel())
            {
                var result = camera.BeginCaptureSequence(1, 5000, null, null);
                // A result taken to the wrong camera is refused with ArgumentException and stays
                // usable for its own camera on the next line.
                Assert.Throws<ArgumentException>(() => other.EndCaptureSequence(result));
                Assert.Single(camera.EndCaptureSequence(result));
                // A second End on a result already ended throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => camera.EndCaptureSequence(result));
            }
        }

        [Fact]
        public void FrameFailingAfterTheTimeoutKeepsTheTimeout()
        {
            // The provider's 1x1 frame carries more bytes than the image takes, so building it fails.
            var provider = new AlgorithmsTests.RecordingProvider();
            // With a zero timeout the wait handle signals without any frame being sent.
            var result = provider.BeginCaptureSequence(1, 0, null, null);
            Assert.True(result.AsyncWaitHandle.WaitOne(5000));
            provider.SendImage(8);
            // End reports the earlier timeout, not the failure of the late frame.
            Assert.Throws<TimeoutException>(() => provider.EndCaptureSequence(result));
        }
    }
}
