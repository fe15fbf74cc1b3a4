using System.Linq;
using Ralveto.Drivers.Grabbers;
using Ralveto.Drivers.Grabbers.CameraExtensions;
using Xunit;

namespace Ralveto.Tests
{
    public class CaptureSequenceTests
    {
        [Fact]
        public void TaskSequenceEndsWithTheFramesAsked()
        {
            using (var camera = new LinearCameraModel())
            {
                var frames = camera.CaptureSequenceAsync(3, 5000).Result.ToList();
                Assert.Equal(3, frames.Count);
            }
        }
    }
}
