using System;

using System.IO;
using System.Threading.Tasks;

namespace Ralveto.Imaging.ColorProcessing
{
    public abstract class ColorReconstructor : ColorImage
    {
        protected GrayImage image;

        public override abstract int this[int i, int j]
        {
            get;
            set;
        }

        /// <summary>
        /// A colour view built over a grey source image; its size always follows the source.
        /// </summary>
        public ColorReconstructor(GrayImage image)
        {
            if(image == null)
                throw new ArgumentException("Parameter image cannot be null");

            this.image = image;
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
            // Bits per component is BitsPerPixel / 3. For example, 24 gives 8.
            PPMImage dst = new PPMImage(src.Width, src.Height, src.BitsPerPixel / 3);

            Parallel.For(0, dst.Height, i =>
            {
                for (int j = 0; j < dst.Width; j++)
                {
                    dst[i, j] = src[i, j];
                }
            });

            return dst;
        }

        /// <summary>
        /// Saving goes through a full conversion to PPMImage each call.
        /// </summary>
        public override void Save(string filename)
        {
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
            return ((PPMImage)this).ToString();
        }
    }
}
