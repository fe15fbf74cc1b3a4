/*
 * Creates Processing instances, one per sensor, and registers them in the static list pr. The
 * shared static size is set before each construction because the constructor reads it. Each
 * wrapper remembers its slot in senId and forwards rotation and sensor gain to that instance. The
 * static Width and Height properties reach the same fields that all instances share.
 */
using System.Collections.Generic;
using Ralveto.Media;
using System.Drawing.Imaging;
using System.Drawing;

namespace Ralveto.FrameProcessing
{
    public class ProcessingWrapper
    {
        public static List<Processing> pr = new List<Processing>();

        int senId;
        /// <summary>
        /// Returns null for an id at or beyond the number of registered instances.
        /// </summary>
        public static Processing Instance(int id)
        {
            if (pr.Count > id)
                return pr[id];
            else
                return null;
        }

        /// <summary>
        /// Height comes before Width here. Setting them first is required because the Processing
        /// constructor sizes its buffers from them.
        /// </summary>
        public ProcessingWrapper(int numBits, int Height, int Width)
        {
            Processing.Height = Height;
            Processing.Width = Width;

            pr.Add(new Processing(numBits));
            senId = pr.Count - 1;
            pr[senId].AutoBalancePixels = new AutoWhiteBalance();
            pr[senId].AEC = new AutomaticExposureControlSoftware();
            pr[senId].awVideo = new AwVideo();
            pr[senId].awRawVideo = new AwRawVideo(Width, Height);
            pr[senId].awVideo.pixelFormat = PixelFormat.Undefined;
            // 1 sends frames to the OpenCV path.
            pr[senId].fpAlgorithm = 1;
        }

        /// <summary>
        /// Each loop pass registers another instance in pr. This wrapper itself keeps senId at 0,
        /// so its properties act on pr[0].
        /// </summary>
        public ProcessingWrapper(int numBits, int Height, int Width, int numSen)
        {
            for (int i = 0; i < numSen; i++)
            {
                ProcessingWrapper p = new ProcessingWrapper(numBits, Height, Width);
            }
        }

        public RotateFlipType ImageOrientation
        {
            get { return pr[senId].rotation; }
            set { pr[senId].rotation = value; }
        }

        public int SensorGain
        {
            get { return pr[senId].SensorGain; }
            set { pr[senId].SensorGain = value; }
        }


        public static int Width { get => Processing.Width; set => Processing.Width = value; }
        public static int Height { get => Processing.Height; set => Processing.Height = value; }
    }
}
