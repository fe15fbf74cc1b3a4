using System;

namespace Ralveto.Imaging.Processing
{
    /// <summary>
    /// Class that represents an Image as the pixelwise absolute difference of two other images.
    /// </summary>
    public class AbsDifferenceDecorator : GenericImageDecorator
    {
        /// <summary>
        /// Null is allowed here, in which case the base image passes through unchanged.
        /// </summary>
        GrayImage prevImage;
        /// <summary>
        /// Constructs a new instance of an AbsDifferenceDecorator
        /// </summary>
        /// <param name="image1">Base image</param>
        /// <param name="image2">Comparison image</param>
        public AbsDifferenceDecorator(GrayImage image1, GrayImage image2)
            : base(image1)
        {
            prevImage = image2;
            // Uses the larger depth so differences are scaled against the wider of the two ranges.
            this.BitsPerPixel = (image2 != null && image2.BitsPerPixel > image1.BitsPerPixel) ? image2.BitsPerPixel : image1.BitsPerPixel; // maintain the largest of both images
        }
        /// <summary>
        /// Absolute difference of the pixels positioned on the same coordinates of the images inside the instance.
        /// </summary>
        /// <param name="i">ith coordinate of the desired pixel</param>
        /// <param name="j">jth coordinate of the desired pixel</param>
        /// <returns>|image1[i,j]-image2[i,j]| as defined per each's image dereference operator overload.</returns>
        public override int this[int i, int j]
        {
            get { return prevImage==null ? image[i, j] : Math.Abs(image[i, j] - prevImage[i, j]); }
            set {  
                // Assigning a value zeroes the comparison pixel, so reading it back returns that
                // value when it is non-negative.
                if(prevImage!=null)
                    prevImage[i, j] = 0;
                image[i, j] = value; }
        }
    }
}
