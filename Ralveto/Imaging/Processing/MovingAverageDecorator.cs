/*
 * Presents a grayscale image as its moving-average version: each pixel read averages a window of
 * the wrapped image, and writing a pixel is refused.
 */
using System;

namespace Ralveto.Imaging.Processing
{
    public class MovingAverageDecorator : GenericImageDecorator
    {
        int kernelWidth, kernelHeight;

        public MovingAverageDecorator(GrayImage image, int kernelWidth, int kernelHeight)
            : base(image)
        {
            if (kernelWidth < 0)
                throw new ArgumentException("Incorrect value for kernelWidth parameter");
            if (kernelHeight < 0)
                throw new ArgumentException("Incorrect value for kernelHeight parameter");
            
            this.kernelWidth = kernelWidth;
            this.kernelHeight = kernelHeight;
        }

        public override int this[int i, int j]
        {
            get
            {
                int count = 0;
                int accumulator = 0;
                // The window covers rows i±kernelHeight/2 and columns j±kernelWidth/2, and only
                // pixels inside the image are counted, so edge pixels average fewer values. An
                // even size still spans size+1 (4 gives 5), and a size of 0 gives the pixel
                // itself.
                for (int k = i - kernelHeight / 2; k <= i + kernelHeight / 2; k++)
                    for (int l = j - kernelWidth / 2; l <= j + kernelWidth / 2; l++)
                        if(k >= 0 && k < base.image.Height && l >= 0 && l < base.image.Width)
                        {
                            count++;
                            accumulator += base.image[k, l];
                        }

                // Math.Round rounds halves to even: values 1, 2, 3 and 4 sum to 10, and 10/4 = 2.5
                // gives 2.
                return (int)Math.Round((float)accumulator/count);
            }
            set
            {    
                throw new InvalidOperationException("Not allowed to set pixel value on MeanFilterDecorator");
            }
        }
    }
}
