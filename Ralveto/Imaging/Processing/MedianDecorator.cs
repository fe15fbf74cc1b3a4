using System;
using System.Collections.Generic;

namespace Ralveto.Imaging.Processing
{
    /// <summary>
    /// A Median Decorator based on the Kernel method.
    /// </summary>
    public class MedianDecorator : GenericImageDecorator
    {
        int kernelWidth, kernelHeight;

        /// <summary>
        /// Initialize a new instance of a Median Decorator.
        /// </summary>
        /// <param name="kernelWidth">The kernel width.</param>
        /// <param name="kernelHeight">The kernel height.</param>
        /// <param name="image">The object on which we should apply the decorator changes.</param>
        public MedianDecorator(GrayImage image, int kernelWidth, int kernelHeight)
            : base(image) {
            if(kernelWidth < 0)
                throw new ArgumentException("Incorrect value for kernelWidth parameter");
            if(kernelHeight < 0)
                throw new ArgumentException("Incorrect value for kernelHeight parameter");
            
            this.kernelWidth = kernelWidth;
            this.kernelHeight = kernelHeight;
        }

        public override int this[int i, int j] {
            get {
                List<int> nearByPixels = new List<int>(kernelHeight*kernelWidth);
                // The window reaches kernel/2 each way, so even sizes cover size+1 cells, e.g.
                // width 4 covers 5 columns. Cells outside the image are skipped, so edge windows
                // are smaller.
                for (int k = i - kernelHeight/2; k <= i + kernelHeight/2; k++)
                    for (int l = j - kernelWidth/2; l <= j + kernelWidth/2; l++)
                        if(k >= 0 && k < base.image.Height && l >= 0 && l < base.image.Width)
                            nearByPixels.Add(base.image[k, l]);
                        
                nearByPixels.Sort();
                // An even count, as at edges, averages the two middle values with integer
                // division. A kernel of 0 still includes the centre pixel, so the list is never
                // empty.
                if(nearByPixels.Count%2!=0)
                    return nearByPixels[nearByPixels.Count/2];
                return (nearByPixels[nearByPixels.Count/2] +
                               nearByPixels[nearByPixels.Count/2 -1])/2;
            }
            set {
                // The decorator is a read-only computed view; writes would not map back to one
                // source pixel.
                throw new InvalidOperationException("Not allowed to set pixel value on MedianDecorator");
            }
        }
    }
}
