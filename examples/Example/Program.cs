using System;
using System.Threading;
using Ralveto.Components;
using Ralveto.Drivers.Grabbers;

namespace Example
{
    /// <summary>
    /// Saves the first frame of a simulated camera as a PGM file: Example.exe first.pgm
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            string path = args.Length > 0 ? args[0] : "first.pgm";
            var camera = new LinearCameraModel();
            // The controller assembles the provider's transactions into frames of its own size.
            using (var controller = new CameraController(camera.Width, camera.Height) { Controller = camera })
            using (var saved = new ManualResetEvent(false))
            {
                int first = 0;
                controller.ImageProcessed += (sender, e) =>
                {
                    if (Interlocked.Exchange(ref first, 1) == 0)
                    {
                        e.Image.Save(path);
                        saved.Set();
                    }
                };
                controller.StartCapture();
                bool done = saved.WaitOne(10000);
                controller.StopCapture();
                Console.WriteLine(done ? "Saved " + path : "No frame");
                return done ? 0 : 1;
            }
        }
    }
}
