/*
 * Base for color images computed on demand from a single-channel GrayImage. Subclasses supply the
 * pixel indexer, while width and height come from the source. Saving and ToString first copy every
 * pixel into a PPMImage, and the constructor rescales sources shallower than 8 bits.
 */
using System;

using System.IO;
using System.Threading.Tasks;
using Ralveto.Imaging.Processing;

namespace Ralveto.Imaging.ColorProcessing
{
    public abstract class ColorReconstructor : ColorImage
    {
        /// <summary>
        /// The source that subclasses read from; for shallow inputs this is the VisualDecorator
        /// wrapper rather than the object passed in.
        /// </summary>
        protected GrayImage image;

        public override abstract int this[int i, int j]
        {
            get;
            set;
        }

        public ColorReconstructor(GrayImage image)
        {
            // A null source is rejected with ArgumentException.
            if(image == null)
                throw new ArgumentException("Parameter image cannot be null");

            this.image = image;
            // A source below 8 bits is read scaled up to 8 bits, and written back scaled down, so
            // that no reconstructor shifts a sample by a negative count.
            if (image.BitsPerPixel < 8)
                this.image = new VisualDecorator(image) { InFormat = InputFormat.EightBitsLSB, Contrast = 1 << (8 - image.BitsPerPixel) };
            // The output is fixed at 24 bits, eight per channel.
            BitsPerPixel = 24;
        }

        public override int Width
        {
            get { return image.Width; }
        }

        public override int Height
        {
            get { return image.Height; }
        }

        public static implicit operator PPMImage(ColorReconstructor src)
        {
            // The PPM gets a per-channel depth of 24 / 3 = 8.
            PPMImage dst = new PPMImage(src.Width, src.Height, src.BitsPerPixel / 3);

            // Every pixel goes through the subclass indexer, rows in parallel, so each conversion
            // recomputes the whole image.
            Parallel.For(0, dst.Height, i =>
            {
                for (int j = 0; j < dst.Width; j++)
                {
                    dst[i, j] = src[i, j];
                }
            });

            return dst;
        }

        public override void Save(string filename)
        {
            // The implicit conversion builds a full PPM copy before writing.
            PPMImage ppm = this;
            ppm.Save(filename);
        }

        public override void Save(Stream stream)
        {
            PPMImage ppm = this;
            ppm.Save(stream);
        }

        public override  string ToString()
        {
            // This also runs a full conversion just to produce the text.
            return ((PPMImage)this).ToString();
        }
    }
}
