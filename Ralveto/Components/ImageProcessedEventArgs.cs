using System;

namespace Ralveto.Components
{
    /// <summary>
    /// Event data that hands the processed grayscale image to handlers; the image is fixed at
    /// construction.
    /// </summary>
    public class ImageProcessedEventArgs : EventArgs
    {

        Imaging.GrayImage image;

        /// <summary>
        /// Initializes a new instance of the ImageProcessedEventArgs class.
        /// </summary>
        public ImageProcessedEventArgs(Imaging.GrayImage image)
        {
            this.image = image;
        }

        public Imaging.GrayImage Image
        {
            get { return image; }
        }

    }
}
