using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Ralveto.Imaging.Netpbm;

namespace Ralveto.Imaging
{
    /// <summary>
    /// Represents an image in the PPM format
    /// </summary>
    public class PPMImage : ColorImage, INetpbmHeader
    {
        //Holds the default bits per pixel
        private const int defaultBitsPerColorChannel = 8;
        /// <summary>
        /// Magic number for the PPM format
        /// </summary>
        private char magicNumber;
        /// <summary>
        /// Width of the PPM image
        /// </summary>
        private int width;
        /// <summary>
        /// Height of the PPM image
        /// </summary>
        private int height;
        /// <summary>
        /// The maximum intensity
        /// </summary>
        private int maxColorIntensity;
        /// <summary>
        /// Tags on top of the PPM format
        /// </summary>
        private List<string> tags;
        /// <summary>
        /// The raw image data
        /// </summary>
        private byte[] rawData;

        /// <summary>
        /// Default constructor
        /// </summary>
        private PPMImage()
        {
            this.magicNumber = '6';
            this.width = 0;
            this.height = 0;
            this.maxColorIntensity = -1;
            this.tags = new List<string>();
            this.rawData = null;
        }

        /// <summary>
        /// Parametrised constructor that defines the Image object
        /// </summary>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="bitsPerColorChannel">Bits per colour channel</param>
        public PPMImage(int width, int height, int bitsPerColorChannel) : this()
        {
            this.width = width;
            this.height = height;
            this.BitsPerPixel = bitsPerColorChannel * 3;
            this.rawData = new byte[checked(width * height * (bitsPerColorChannel > 8 ? 6 : 3))];
        }

        /// <summary>
        /// Parametered constructor that allow to create a instance
        /// with the image already filled.
        /// </summary>
        /// <param name="width">Image width</param>
        /// <param name="height">Image Height</param>
        /// <param name="bitsPerColorChannel">Bits per colour channel</param>
        /// <param name="rawData">Data to fill the image</param>
        public PPMImage(int width, int height, int bitsPerColorChannel, byte[] rawData) : this()
        {
            int bytesPerPixel = bitsPerColorChannel > 8 ? 6 : 3;
            if ((width * height * bytesPerPixel) != rawData.Length) //If there's a dimension error, throw exception
                throw new ArgumentException("Invalid size for rawData array.");

            //Fills the object
            this.width = width;
            this.height = height;
            this.BitsPerPixel = bitsPerColorChannel * 3; //each pixel has to have BitsPerPixel Red + BitsPerPixel Green + BitsPerPixel Blue
            this.rawData = rawData;
        }

        /// <summary>
        /// Loads a PPM image from the given file
        /// </summary>
        /// <param name="path">Image location</param>
        /// <returns>The Image created</returns>
        /// <exception cref="ArgumentException">Invalid file</exception>
        /// <exception cref="InvalidOperationException">The information in file is corrupted</exception>
        public static PPMImage FromFile(string path)
        {
            if (!File.Exists(path) || (Path.GetExtension(path) != ".ppm" && Path.GetExtension(path) != ".pnm"))
                throw new ArgumentException("Invalid File.");
            try
            {
                return FromStream(File.OpenRead(path));
            }
            catch (Exception exc)
            {
                throw new InvalidOperationException(exc.Message, exc);
            }
        }

        /// <summary>
        /// Creates an image based on the data on the stream.
        /// The stream must contain a valid PPM information or
        /// a exceptio will be thrown.
        /// </summary>
        /// <param name="stream">Stream where the image data is</param>
        /// <returns>The created image</returns>
        /// <exception cref="FormatException">The stream does not have a valid PGM formated information</exception>
        public static PPMImage FromStream(Stream stream)
        {
            PPMImage img = new PPMImage();
            using (BinaryReader br = new BinaryReader(stream))
            {
                NetpbmHeaderDecoder headerDecoder = new NetpbmHeaderDecoder(img, '6', '3');

                //Fetch information from the head to the data array
                while (!headerDecoder.FoundValidHeader)
                {
                    try
                    {
                        char c = Convert.ToChar(br.ReadByte());
                        headerDecoder.FeedInput(c);
                    }
                    catch (EndOfStreamException)
                    {
                        throw new FormatException("Incomplete image information");
                    }
                    catch (Exception ex)
                    {
                        throw new FormatException(ex.Message, ex);
                    }
                }

                //If the information is in binary format
                if (img.magicNumber == '6')
                {
                    int bytesRead = br.Read(img.rawData, 0, img.rawData.Length);
                    if (bytesRead != img.rawData.Length)
                        throw new FormatException("Corrupted pixel data");
                }
                else //else has to be classified as ASCII
                {
                    int i = 0;
                    string[] buff;
                    //fetch all information in the stream
                    using (StreamReader reader = new StreamReader(br.BaseStream, Encoding.ASCII))
                        buff = reader.ReadToEnd().Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries);

                    //reads all "words" - no comments (discarded in fetch stage) or magic number
                    foreach (string word in buff)
                    {
                        //if is digit and value is lower than 65536 convert it
                        if (Char.IsDigit(word[0]))
                        {
                            ushort pixel;
                            if (UInt16.TryParse(word, out pixel))
                            {
                                //If the max grey value is lower than 256
                                //store it as it is
                                if (img.maxColorIntensity > 255)
                                {
                                    //store in the byte 2 byte array
                                    img.rawData[i++] = (byte)(pixel >> 8);
                                    img.rawData[i++] = (byte)pixel;
                                }
                                else //else store as only one byte
                                {
                                    img.rawData[i++] = (byte)pixel;
                                }
                            }
                        }
                    }
                }
            }
            return img;
        }

        public override int this[int i, int j]
        {
            get
            {
                //checking if the desired values are inside the matrix
                if (i >= height || j >= width)
                    throw new InvalidOperationException("Image indexing out of bounds");

                //if there's 2 bytes encoding per channel
                bool is16bits = this.BitsPerPixel > 24;
                //bytes per pixel element
                int bytesPerChannel = is16bits ? 6 : 3;
                //offset - how many bytes I have to advance in the rawData array
                int offset = (i*width*bytesPerChannel + j*bytesPerChannel);
                //samples are scaled from 0..FullScale to 0..255
                float maxVal = this.FullScale;

                //if 1 byte per channel
                if(!is16bits)
                {
                    int retVal = unchecked((int)0xff000000) + ((int)Math.Round(rawData[offset] * 255 / maxVal) << 16) + ((int)Math.Round(rawData[++offset] * 255 / maxVal) << 8);
                    return retVal + (int)Math.Round(rawData[++offset] * 255 / maxVal);
                }
                else //2 bytes per channel
                {
                    float convert2to1byte = 255;
                    int retVal = unchecked((int)0xff000000) | 
                        (int) Math.Round((convert2to1byte *((rawData[offset] << 8)+rawData[++offset])) / maxVal) <<16;
                    retVal |= (int) Math.Round((convert2to1byte *((rawData[++offset] << 8)+rawData[++offset])) / maxVal) << 8;
                    retVal |= (int) Math.Round((convert2to1byte *((rawData[++offset] << 8)+rawData[++offset])) / maxVal) ;
                    return retVal;
                }
            }
            set
            {
                if (i >= height || j >= width)
                    throw new InvalidOperationException("Image indexing out of bounds");

                if (((value & 0xff000000) >> 24) != 0xff)
                    throw new InvalidOperationException("Invalid color encoding");

                //if there's 2 bytes encoding per channel
                bool is16bits = this.BitsPerPixel > 24;
                //bytes per pixel element
                int bytesPerChannel = is16bits ? 6 : 3;
                //offset - how many bytes we have to advance in the rawData array
                int offset = (i * width * bytesPerChannel + j * bytesPerChannel);
                //channels are scaled from 0..255 to 0..FullScale
                int maxVal = this.FullScale;

                if (!is16bits)
                {
                    rawData[offset] = (byte)Math.Round((double)(maxVal * ((value >> 16) & 0xff)) / 255); //red channel
                    rawData[++offset] = (byte)Math.Round((double)(maxVal * ((value >> 8) & 0xff)) / 255); //green channel
                    rawData[++offset] = (byte)Math.Round((double)(maxVal * (value & 0xff)) / 255); //blue channel
                }
                else
                {
                    //two bytes per color channel
                    ushort temp;
                    int bitMask;

                    for(int aux = 2; aux >=0; aux--)
                    {
                        //mask the value
                        bitMask = (value >> (8*aux)) & 0x000000ff;
                        temp = (ushort) Math.Round((double)(maxVal*(bitMask)) / 255); //Computing 16 bits per channel

                        rawData[offset++] = (byte)(temp >> 8);
                        rawData[offset++] = (byte)(temp);
                    }

                }
               
            }
        }

        public override int Height
        {
            get { return height; }
            
        }

        public override int Width
        {
            get { return width; }
        }

        /// <summary>
        /// User defined tags
        /// </summary>
        public List<string> Tags {
            get {
                return this.tags;
            }
        }

        /// <summary>
        /// Max value found in the Intensity array
        /// </summary>
        public int MaxIntensity
        {
            get { 
                //if already calculated return it
                if (this.maxColorIntensity != -1) return this.maxColorIntensity;

                if (this.BitsPerPixel > 24)
                    return (from index in Enumerable.Range(0, rawData.Length) where index % 2 != 0 && index > 0 select (rawData[index - 1] * 256) + rawData[index]).Max();
                else
                    return rawData.Max();
            }
        }
       
        /// <summary>
        /// Min value found in the Intensity array
        /// </summary>
        public int MinIntensity
        {
            get
            {                
                if (this.BitsPerPixel > 24)
                    return (from index in Enumerable.Range(0, rawData.Length) where index % 2 != 0 && index > 0 select (rawData[index - 1] * 256) + rawData[index]).Min();
                else
                    return rawData.Min();
            }
        }

        public static explicit operator PPMImage(Bitmap bmp)
        {
            PPMImage temp = new PPMImage(bmp.Width, bmp.Height, defaultBitsPerColorChannel);
            for (int i = 0; i < temp.height; i++)
                for (int j = 0; j < temp.width; j++)
                    temp[i, j] = bmp.GetPixel(j, i).ToArgb() | unchecked((int)0xff000000); //PPM has no alpha: stored opaque
            return temp;                     
        }

        /// <summary>
        /// Conversion from PPMImage data structure to a C# bitmap
        /// </summary>
        /// <param name="img">PGMImage to convert to a Bitmap</param>
        /// <returns>Bitmap with the same data from PGMImage</returns>
        public static implicit operator Bitmap(PPMImage img)
        {
            return img.ConvertToBitmap();
        }

        /// <summary>
        /// The mmagic number of the image. This identifies the file type. 
        /// </summary>
        char INetpbmHeader.MagicNumber { get { return this.magicNumber; } set { this.magicNumber = value; } }

        /// <summary>
        /// Additional matadata tags
        /// </summary>
        ICollection<string> INetpbmHeader.Tags { get { return this.tags; } }

        /// <summary>
        /// Image width
        /// </summary>
        int INetpbmHeader.Width { get { return this.width; } set { this.width = value; } }

        /// <summary>
        /// Image height
        /// </summary>
        int INetpbmHeader.Height { get { return this.height; } set { this.height = value;} }

        /// <summary>
        /// Max intensity value. Normally it is written as 255 but can be 65535.
        /// Regions from 0 to max intensity are mapped to brightness from dark to bright
        /// </summary>
        int INetpbmHeader.MaxIntensity {
            get
            {
                return this.maxColorIntensity;
            }

            set
            {
                if (value < 1 || value > 65535)
                    throw new FormatException("Invalid maximum intensity value");
                if (this.width < 0 || this.height < 0)
                    throw new FormatException("Invalid image dimensions");
                //number of bytes for each channel (one channel contains one color - red, green and blue)
                int bytesPerChannel = value > 255 ? 2 : 1;
                this.maxColorIntensity = value;
                this.BitsPerPixel = (bytesPerChannel * 8) * 3; // "3" colour channels (red, blue and green)
                this.rawData = new byte[checked((this.Width * this.Height * bytesPerChannel ) * 3)]; // "3" colour channels (red, blue and green)
            }
        }

        /// <summary>
        /// The maximum intensity read from the file, else the full range of the bits per colour channel
        /// </summary>
        private int FullScale
        {
            get { return this.maxColorIntensity != -1 ? this.maxColorIntensity : (1 << (this.BitsPerPixel / 3)) - 1; }
        }

        /// <summary>
        /// Saves a PPM image to a file
        /// </summary>
        /// <param name="filename">image location</param>
        /// <exception cref="NullReferenceException">The specified filename was NULL</exception>
        public override void Save(String filename)
        {
            if (String.IsNullOrEmpty(filename))
                throw new NullReferenceException("filename cannot be null");
            try
            {
                using (FileStream fs = File.Create(filename))
                    Save(fs);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Saves a PPM image to a stream.
        /// </summary>
        /// <param name="stream">Stream used to save the image</param>
        public override void Save(Stream stream)
        {
            if (stream.Equals(null))
                throw new NullReferenceException("stream cannot be null");

            /**
             *  P6
             *  #Comments (may or not exist)
             *  Width Height
             *  MaxIntesnity(255, 65535...)
             *  RawData in binary form
             */

            StringBuilder buff = new StringBuilder("P6\n"); //NOTE: we're only accepting P6
            foreach (string s in this.tags)
            {
                buff.Append('#');
                buff.Append(s);
                buff.Append('\n');
            }

            buff.Append(this.width);
            buff.Append(' ');
            buff.Append(this.height);
            buff.Append('\n');
            buff.Append(this.FullScale);
            buff.Append('\n');
            //Write metadata on top of the file
            byte[] imgMetaData = Encoding.Default.GetBytes(buff.ToString());
            stream.Write(imgMetaData, 0, imgMetaData.Length);
            //Write, in binary form, the image
            stream.Write(this.rawData, 0, this.rawData.Length);
        }

        /// <summary>
        /// Stores the PPM image in a specific string
        /// </summary>
        /// <returns>String with PPM image information</returns>
        public override string ToString()
        {
            StringBuilder tmp = new StringBuilder();
            
            using (System.IO.StringWriter writer = new System.IO.StringWriter(tmp) { NewLine = "\n" })
            {
                writer.Write(String.Format("P3{0:s}{1} {2}{0:s}{3}{0:s}", writer.NewLine, width, height, this.BitsPerPixel > 24 ? 65535 : 255)); //the range of the channels written below
                double convert = 1; //conversion factor from <= 8 bits per pixel to 2bytes per pixel 
                if (this.BitsPerPixel > 24)
                    convert = 257; // conversion factor ( (2^16 - 1) / (2^8 - 1) )

                for (int i = 0; i < this.height; i++)
                    for (int j = 0; j < this.width; j++)
                    {
                        int tmpBuff = this[i, j];
                        byte blue = (byte)tmpBuff; //read only the first byte
                        byte green = (byte)(tmpBuff >>= 8); //read only the second byte and shift 8 bits to the right
                        byte red = (byte)(tmpBuff >>= 8); //read only the third byte and shift 8 bits more
                        writer.Write("{0} {1} {2}{3}",
                                     (UInt16)(red * convert),
                                     (UInt16)(green * convert),
                                     (UInt16)(blue * convert),
                                     (j == width - 1) ? writer.NewLine : " ");
                    }
            }
            return tmp.ToString();
        }
    }
}
