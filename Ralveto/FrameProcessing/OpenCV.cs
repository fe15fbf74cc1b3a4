/*
 * Holds working buffers sized to the frame: an unmanaged float matrix of Width*Height entries, a
 * per-pixel int array, two four-entry arrays and a list of byte frames. UpdateArraySize frees the
 * old matrix, reallocates every buffer for the new size and sets UseOpenCV to false.
 */
using System.Drawing.Imaging;
using System.Collections.Generic;
namespace Ralveto.FrameProcessing
{
    public class OpenCV
    {

        public bool UseOpenCV;
        unsafe private float * pixelMatrix;
        private float[] pixelGainValuesInternal;
        private int[] pixelIndexInternal;
        private int[] framesMean;
        private int numberOfImages;
        private List<byte[]> framesList;
        private int currentHeight;
        private int currentWidth;

        public OpenCV(int width, int height)
        {
            UpdateArraySize(width, height);
        }

        unsafe public void UpdateArraySize(int Width, int Height)
        {
            currentHeight = Height;
            currentWidth = Width;
            UseOpenCV = false;
            WrapperStaticAPIHelper.free(pixelMatrix);
            pixelMatrix = (float*)WrapperStaticAPIHelper.malloc((uint)(currentWidth * currentHeight * sizeof(float)));
            pixelGainValuesInternal = new float[4];
            pixelIndexInternal = new int[4];
            framesMean = new int[this.currentWidth * this.currentHeight];
            this.framesList = new List<byte[]>();
        }
    }
}
