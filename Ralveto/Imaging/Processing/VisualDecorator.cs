namespace Ralveto.Imaging.Processing
{
    /// <summary>
    /// Decorates a GrayImage with visualization purposes. Allow to apply brightness, contrast and
    /// expected format to the original image. 
    /// PGM defines a constant bits per pixel value but our encoding scheme allows more, less pixels to be encoded into the format.
    /// This means that somehow we need to convert the N bits of the original image to a 16 bit PGM representation, which is done by
    /// the mean of this decorator.
    /// </summary>
    public class VisualDecorator : GenericImageDecorator
    {
        /// <summary>
        /// Holds the value of the format being encoded
        /// </summary>
        private InputFormat format;
        /// <summary>
        /// Masks required for input format
        /// </summary>
        private static readonly int[] masks = {0x0F, 0x0C, 0xFF, 0x08, 0x3FF, 0x06, 0x0FFF, 0x04, 0x3FFF, 0x02, 0xFFFF};
        /// <summary>
        /// Bit table. How many bits per pixel for each format.
        /// </summary>
        private static readonly byte[] bitTable = {4, 4, 8, 8, 10, 10, 12, 12, 14, 14, 16};
        /// <summary>
        /// Scale applied in the image
        /// </summary>
        private int scale;
        /// <summary>
        /// Offset applied in the image
        /// </summary>
        private int offset;

        /// <summary>
        /// Gets/Sets the format of the underlying image
        /// </summary>
        public InputFormat InFormat
        {
            get { return this.format; }
            set
            {
                if (this.format != value)
                {
                    this.format = value;
                    base.BitsPerPixel = VisualDecorator.GetPixelBitsFromFormat(value);
                }
            }
        }

        /// <summary>
        /// Image indexer
        /// </summary>
        /// <param name="i">line index in the image</param>
        /// <param name="j">column index in the image</param>
        /// <returns>value for a given i,j represented according the</returns>
        public override int this[int i, int j]
        {
            get
            {
                int tmp = (((int)format % 2) == 0) ? image[i, j] & masks[(int)format] : image[i, j] >> masks[(int)format];
                tmp *= scale; //apply scale
                tmp += offset; //apply offset
                if (tmp <= 0) //limit to mininmum to 16 bit representation
                    return 0;
                if (tmp >= (1 << BitsPerPixel) - 1) //limit value to the maximum of the format
                    return (1 << BitsPerPixel) - 1;
                return tmp;
            }
            set
            {
                int tmp = value - offset;
                tmp /= scale;
                if (((int)format % 2) == 0)
                    image[i, j] = (tmp > 0) ? (tmp < masks[(int)format]) ? tmp : masks[(int)format] : 0; //ensure image length
                else
                {
                    int max = (0xFFFF) >> masks[(int)format]; //ensure image length
                    image[i, j] = ((tmp > 0) ? (tmp < max) ? tmp : max : 0) << masks[(int)format];
                }
            }
        }

        /// <summary>
        /// Gets or sets the input/output image contrast value
        /// </summary>
        /// <value>Value that scales the image</value>
        public int Contrast
        {
            get { return this.scale; }
            set { this.scale = value; }
        }

        /// <summary>
        /// Gets or sets the input/output image brightness value
        /// </summary>
        /// <value>Value that offsets the image</value>
        public int Brightness
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="image">Image to decorate</param>
        public VisualDecorator(GrayImage image) : base(image)
        {
            this.scale = 1;
            this.offset = 0;
            this.InFormat = InputFormat.SixteenBits;
        }

        /// <summary>
        /// Gets bits per pixel to set the decorator
        /// </summary>
        public static int GetPixelBitsFromFormat(InputFormat format)
        {
            return bitTable[(int)format];
        }
    }
}
