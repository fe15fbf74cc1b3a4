using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Ralveto.Imaging.Processing;
namespace Ralveto.Imaging.Statistics
{
    /// <summary>
    /// Utility class that offers statistics methods for Gray Images
    /// </summary>
    public static class ImageStatistics
    {
        /// <summary>
        /// Builds a mean image, based in the sample of images received in the parameter
        /// The mean is calculated in a parallel way between every row. Since values are
        /// expected to be PGM image (16bits per pixel) or gray image (8bits per pixel)
        /// it simple works as if was a single core thread.
        /// </summary>
        /// <param name="images">Sample images</param>
        /// <returns>Mean image</returns>
        public static PGMImage MeanImage(IEnumerable<GrayImage> images)
        {
            //computes the dimensions based in the first image
            int width = images.First().Width;
            int height = images.First().Height;
            int totalImages = images.Count();
            //creates a matrix that will contain the result
            double[,] meanImg = new double[height, width];

            //executes a parallel tasks for each row on the image
            Parallel.For(0, height, delegate(int i)
            {                
                for (int j = 0; j < width; j++)
                    foreach (GrayImage img in images)
                        try //tries to perform the access
                        {
                            //if it's out of bounds an exception will be raised
                            //and ignored
                            meanImg[i,j] += (double)img[i,j] / totalImages;
                        }
                        catch{}
            });
            //convert the matrix to a PGM image
            return PGMImage.From2DArray<double>(meanImg);            
        }

        /// <summary>
        /// Builds a variance image, based in the sample of images received in the parameter
        /// The variances is calculated in a parallel way between every row. Since values are
        /// expected to be PGM image (16bits per pixel) or gray image (8bits per pixel)
        /// it simple works as if was a single core thread.
        /// </summary>
        /// <param name="images">Sample images</param>
        /// <returns>Variance image</returns>
        public static PGMImage VarianceImage(IEnumerable<GrayImage> images)
        {
            //computes the dimensions based in the first image
            int width = images.First().Width;
            int height = images.First().Height;
            int totalImages = images.Count();
            //creates a vector of grayImages
            GrayImage[] imgArray = images.ToArray();
            //inicalizes the accumulator matrix
            double[,] varImg = new double[height, width];

            //Executes a parallel tasks for each row on the image
            Parallel.For(0, height, delegate(int i)
            {
                double sum_xiqsqrd_N, sum_xiq_N;
                for (int j = 0; j < width; j++)
                {
                    sum_xiqsqrd_N = 0;
                    sum_xiq_N = 0;
                    for (int imgCounter = 0; imgCounter < totalImages; imgCounter++) //gets every Gray image position [i][j] ans sum for every image
                        try //tries to access the image position
                        {
                            //performes accumulator caluclations
                            sum_xiq_N += (double)imgArray[imgCounter][i, j] / totalImages;
                            sum_xiqsqrd_N += ((double)imgArray[imgCounter][i, j] * imgArray[imgCounter][i, j]) / totalImages;
                        }
                        catch { }
                    varImg[i, j] = sum_xiqsqrd_N;
                    varImg[i, j] -= sum_xiq_N * sum_xiq_N;
                    varImg[i, j] *= ((double)totalImages / (totalImages - 1));
                }
            });
            //convert the matrix to a PGM image
            return PGMImage.From2DArray<double>(varImg);
        }

        /// <summary>
        /// Calculates the mean in the domain of DNs
        /// </summary>
        /// <param name="image">Image where the statistic will be applied</param>
        /// <returns>Image mean in the DN domain</returns>
        public static double MeanDN(this GrayImage image)
        {
            double meanDN = 0;
            int totalPixels = image.Width * image.Height;

            for (int i = 0; i < image.Height; i++)
                for (int j = 0; j < image.Width; j++)
                    meanDN += (double)image[i, j] / totalPixels;

            return meanDN;
        }

        /// <summary>
        /// Calculated the variance in the domain of DNs
        /// </summary>
        /// <param name="image">Image where the statistic will be applied</param>
        /// <returns>Image variance in the DN domain</returns>
        public static double VarianceDN(this GrayImage image)
        {
            double vdn;
            double auxSum, auxSumSqrd;
            auxSum = 0.0;
            auxSumSqrd = 0.0;

            int totalPixels = image.Width * image.Height;

            for (int i = 0; i < image.Height; i++)
                for (int j = 0; j < image.Width; j++)
                {
                    auxSumSqrd += Math.Pow(image[i, j], 2) / totalPixels;
                    auxSum += (double)image[i, j] / totalPixels;
                }
            
            vdn = auxSumSqrd;
            vdn -= auxSum * auxSum;
            vdn *= (double)totalPixels / (totalPixels - 1);
                        
            return vdn;
        }

        /// <summary>
        /// Generates an histogram of a given image and bounds
        /// </summary>
        /// <param name="image">Image where the histogram will be calculated</param>
        /// <param name="bounds">Rectangle defining the area of calculation</param>
        /// <returns>Histogram with the bins</returns>
        /// <exception cref="ArgumentException">The bounds are outside the image dimensions</exception>
        public static float[] Histogram(GrayImage image, Rectangle bounds, out float max)
        {
            if (Rectangle.FromLTRB(0, 0, image.Width, image.Height).Contains(bounds) == false)
                throw new ArgumentException("The Rectangle bounds is outiside the image dimensions");

            //Technically in a PGM image the original Histogram -> Histogram size = 2 ^ bpp
            int originalHistogramSize = 1 << image.BitsPerPixel;
            float[] histogram = new float[originalHistogramSize]; //Needs to be the size of with number of bits per pixel (16bit img @16bpp -> [65536])
            max = Single.NegativeInfinity;

            for (int i = bounds.Top; i < bounds.Bottom; i++)
                for (int j = bounds.Left; j < bounds.Right; j++)
                {
                    histogram[image[i, j]]++;
                    if (max < histogram[image[i, j]])
                        max = histogram[image[i, j]];
                }

            return histogram;
        }

        /// <summary>
        /// Generates the line profile of every incremental pixel in the bounds area
        /// </summary>
        /// <param name="image">Image where the operation will be performed</param>
        /// <param name="bounds">Area to perfom the operation</param>
        /// <param name="lineProfile">Array with the dimensions of the Bounds</param>
        public static void BuildLineProfile(GrayImage image, Rectangle bounds, ICollection<Tuple<int,float>> lineProfile)
        {
            if (Rectangle.FromLTRB(0, 0, image.Width, image.Height).Contains(bounds) == false)
                throw new ArgumentException("The Rectangle bounds is outiside the image dimensions");

            //allow the user to draw only one row (horizontal line)
            if(bounds.Height == 1 && bounds.Width > 1)
            {
                for(int i = bounds.Left; i < bounds.Right; i++)
                    lineProfile.Add(new Tuple<int,float>(i,image[bounds.Top,i]));
                return;
            }

             //allow the user to draw only one column (vertical line)
            if(bounds.Width == 1 && bounds.Height > 1)
            {
                for(int i = bounds.Top; i < bounds.Bottom; i++)
                    lineProfile.Add(new Tuple<int,float>(i,image[i,bounds.Left]));
                return;
            }

            if(bounds.Width > 1 && bounds.Height > 1)
            {
                //Computes the size in the axis
                float dy = (float)bounds.Height/(float)bounds.Width;
                //computes the offset from top
                float n = (float)bounds.Top - (dy*bounds.Left);

                for(int i = bounds.Left; i < bounds.Right; i++)
                {
                    int avgY = (int)(dy*i + n);
                    if(avgY <= bounds.Bottom)
                        lineProfile.Add(new Tuple<int, float>(i, image[avgY,i]));
                }
            }
        }

        /// <summary>
        /// Builds a list of columns mean
        /// </summary>
        /// <param name="image">image to perform the acquisition</param>
        /// <param name="bounds">work area rectangle</param>
        /// <param name="colsMean">list to receive the data</param>
        /// <exception cref="ArgumentException">bounds are outside image dimensions</exception>
        public static void BuildColumnsMean(GrayImage image, Rectangle bounds, ICollection<Tuple<int,float>> colsMean)
        {
            if (Rectangle.FromLTRB(0, 0, image.Width, image.Height).Contains(bounds) == false)
                throw new ArgumentException("The Rectangle bounds is outiside the image dimensions");
            
            for(int Cols = 0; Cols < bounds.Width; Cols++)
            {
                float colMean = 0; //mean accumulator
                //for all the rows inside the range of the specified bounds
                for(int Rows = 0; Rows < bounds.Height; Rows++)
                    colMean += (float)image[bounds.Top + Rows,bounds.Left + Cols]/bounds.Height; //add the proportional mean value but uses lots of division operations (POSSIBLE BOTTLENECK)
                colsMean.Add(new Tuple<int,float>(bounds.Left + Cols,colMean)); //add the result to the list
            }
        }

        /// <summary>
        /// Builds a list of columns variance
        /// </summary>
        /// <param name="image">image to perform the acquisition</param>
        /// <param name="bounds">work area rectangle</param>
        /// <param name="colsVar">list to receive the data</param>
        /// <exception cref="ArgumentException">bounds are outside image dimensions</exception>
        public static void BuildColumnsVariance(GrayImage image, Rectangle bounds, ICollection<Tuple<int,float>> colsVar)
        {
            if (Rectangle.FromLTRB(0, 0, image.Width, image.Height).Contains(bounds) == false)
                throw new ArgumentException("The Rectangle bounds is outiside the image dimensions");
            
            for(int Cols = 0; Cols < bounds.Width; Cols++)
            {
                float value, colSqrdMean, colMean, varColumn;
                colSqrdMean = 0;
                colMean = 0;
                //for all the rows inside the range of the specified bounds
                for(int Rows = 0; Rows < bounds.Height; Rows++)
                {
                        value = image[bounds.Top + Rows, bounds.Left + Cols];
                        colMean += value/(float)bounds.Height; //add the proportional mean value but uses lots of division operations (POSSIBLE BOTTLENECK)
                        colSqrdMean += (value * value) /(float)bounds.Height; //add the proportional squared value but uses lots of division operations (POSSIBLE BOTTLENECK)

                }

                varColumn = colSqrdMean;
                varColumn -= (colMean * colMean);
                varColumn *= (float)bounds.Height / (bounds.Height -  1);
                colsVar.Add(new Tuple<int, float>(bounds.Left + Cols, varColumn)); //add the result to the list
            }
        }
    }
}
