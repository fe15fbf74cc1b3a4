using System;

namespace Ralveto.Imaging.Processing
{
    /// <summary>
    /// Provides a subimage from a GrayImage
    /// </summary>
    public class SubImageDecorator : GenericImageDecorator
    {
        /// <summary>
        /// The X offset relative to the image supplied
        /// </summary>
        private int xOff;
        /// <summary>
        /// The Y offset relative to the image supplied
        /// </summary>
        private int yOff;
        /// <summary>
        /// The width of the subimage
        /// </summary>
        private int width;
        /// <summary>
        /// The height of the subimage
        /// </summary>
        private int height;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="image">Image to get the subimage from</param>
        /// <param name="xOff">X offset</param>
        /// <param name="yOff">Y offset</param>
        /// <param name="width">width of the subimage</param>
        /// <param name="height">height of the subimage</param>
        /// <exception cref="ArgumentException">the desired width is out of range</exception>
        /// <exception cref="ArgumentException">or the desired height is out of range</exception>
        public SubImageDecorator(GrayImage image, int xOff, int yOff, int width, int height) : base(image)
        {
            if (Math.Min(xOff, width) < 0 || (xOff + width) > image.Width)
                throw new ArgumentException("Incorrect combination for xOff and width parameter");
            if (Math.Min(yOff, height) < 0 || (yOff + height) > image.Height)
                throw new ArgumentException("Incorrect combination for yOff and height parameter");

            this.xOff = xOff;
            this.yOff = yOff;
            this.width = width;
            this.height = height;
        }
        
        /// <summary>
        /// The with of the image
        /// </summary>
        public override int Width
        {
            get { return width; }
        }

        /// <summary>
        /// The height of the image
        /// </summary>
        public override int Height
        {
            get { return height; }
        }

        /// <summary>
        /// Image indexer
        /// </summary>
        /// <param name="i">line index</param>
        /// <param name="j">column index</param>
        /// <returns>value at i,j described the decorated image</returns>
        /// <exception cref="InvalidOperationException">Index out of bounds</exception>
        public override int this[int i, int j]
        {
            get
            {
                int tempI = (i + yOff);
                int tempJ = (j + xOff);
                if (tempI < yOff || tempJ < xOff || tempI >= yOff + height || tempJ >= xOff + width)
                    throw new InvalidOperationException("Index out of bounds");
                return image[i + yOff, j + xOff];
            }
            set
            {
                if (i < 0 || j < 0 || i >= height || j >= width)
                    throw new InvalidOperationException("Index out of bounds");
                image[i + yOff, j + xOff] = value;
            }
        }
    }
}
