using System;
using System.Text;
using Ralveto.Imaging.Statistics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Ralveto.Imaging.Netpbm;

namespace Ralveto.Imaging
{
    /// <summary>
    /// Represents an image in the PGM format
    /// </summary>
    public class PGMImage : GrayImage, INetpbmHeader
    {

        //Holds the default bits per pixel
        private const int defaultBitsPerPixel = 16;

        /// <summary>
        /// Magic number for the PGM format
        /// </summary>
        private char magicNumber;
        /// <summary>
        /// Width of the PGM image
        /// </summary>
        private int width;
        /// <summary>
        /// Height of the PGM image
        /// </summary>
        private int height;
        /// <summary>
        /// The maximum grey value
        /// </summary>
        private int maxGreyValue;
        /// <summary>
        /// Tags on top of the PGM format
        /// </summary>
        private List<string> tags;
        /// <summary>
        /// The raw image data
        /// </summary>
        private byte[] rawData;

        /// <summary>
        /// Default constructor
        /// </summary>
        private PGMImage()
        {
            this.magicNumber = '5';
            this.width = 0;
            this.height = 0;
            this.maxGreyValue = -1;
            this.tags = new List<string>();
            this.rawData = null;
        }

        /// <summary>
        /// Parametrised constructor that defines the Image object
        /// </summary>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="bitsPerPixel">Bits per Pixel</param>
        public PGMImage(int width, int height, int bitsPerPixel) : this()
        {
            //Fill the object
            this.width = width;
            this.height = height;
            this.BitsPerPixel = bitsPerPixel;
            //checks for bits per pixel to define byte per pixel
            this.rawData = new byte[checked(width * height * (bitsPerPixel > 8 ? 2 : 1))];
        }

        /// <summary>
        /// Parametered constructor that allow to create a instance 
        /// with the image already filled.
        /// </summary>
        /// <param name="width">Image width</param>
        /// <param name="height">Image Height</param>
        /// <param name="bitsPerPixel">Bits per Pixel</param>
        /// <param name="rawData">Data to fill the image</param>
        public PGMImage(int width, int height, int bitsPerPixel, byte[] rawData) : this()
        {
            int bytesPerPixel = bitsPerPixel > 8 ? 2 : 1;
            if ((width * height * bytesPerPixel) != rawData.Length) //if there's a dimension error, throw exception
                throw new ArgumentException("Invalid size for rawData array.");

            //Fills the object
            this.width = width;
            this.height = height;
            this.BitsPerPixel = bitsPerPixel;
            this.rawData = rawData;  
        }
    
        /// <summary>
        /// Loads a PGM image from the given file
        /// </summary>
        /// <param name="path">Image location</param>
        /// <returns>The Image created</returns>
        /// <exception cref="ArgumentException">Invalid file</exception>
        /// <exception cref="InvalidOperationException">The information in file is corrupted</exception>
        public static PGMImage FromFile(string path)
        {
            if (!File.Exists(path) || (Path.GetExtension(path) != ".pgm" && Path.GetExtension(path) != ".pnm"))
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
        /// The stream must contain a valid PGM information or
        /// a exceptio will be thrown.
        /// </summary>
        /// <param name="stream">Stream where the image data is</param>
        /// <returns>The created image</returns>
        /// <exception cref="FormatException">The stream does not have a valid PGM formated information</exception>
        public static PGMImage FromStream(Stream stream)
        {
            PGMImage img = new PGMImage();
            using (BinaryReader br = new BinaryReader(stream))
            {   
                NetpbmHeaderDecoder headerDecoder = new NetpbmHeaderDecoder(img, '5', '2');
                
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
                if (img.magicNumber == '5')
                {
                    int bytesRead = br.Read(img.rawData, 0, img.rawData.Length);
                    if (bytesRead != img.rawData.Length)
                        throw new FormatException("Corrupted pixel data");
                }
                else //else has to be classified as aSCII
                {
                    int i = 0;
                    string[] buff;
                    //fetch all information in the stream
                    using (StreamReader reader = new StreamReader(br.BaseStream, Encoding.ASCII))
                        buff = reader.ReadToEnd().Split(new char[]{}, StringSplitOptions.RemoveEmptyEntries);

                    //reads all "words" - no comments (discarded in fetch stage) or magic number
                    foreach(string word in buff)
                    {
                        //if is digit and value is lower than 65536 convert it
                        if (Char.IsDigit(word[0]))
                        {
                           ushort pixel;
                           if(UInt16.TryParse(word,out pixel))
                           {
                               //If the max grey value is lower than 256
                               //store it as it is
                                if (img.maxGreyValue > 255)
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

        /// <summary>
        /// Creates a PGM image based on a 2D double Array
        /// Every element in the Double array is re-calculated
        /// in the domain of PGM format (leading and casting to 16 bit data)
        /// </summary>
        /// <typeparam name="Tsource">Element being store, it has to be convertible to 16 bit value</typeparam>
        /// <param name="pixelMatrix">Source data</param>
        /// <returns>A new PGM image data structure</returns>
        public static PGMImage From2DArray<Tsource>(Tsource[,] pixelMatrix)
        {
            //we always create PGM images with we most range possible
            PGMImage tepm = new PGMImage(pixelMatrix.GetUpperBound(1) + 1, pixelMatrix.GetUpperBound(0) + 1, defaultBitsPerPixel);
            int pix;

            for (int i = pixelMatrix.GetLowerBound(0); i <= pixelMatrix.GetUpperBound(0); i++)
                for (int j = pixelMatrix.GetLowerBound(1); j <= pixelMatrix.GetUpperBound(1); j++)                
                    try
                    {
                        pix = Convert.ToInt32(pixelMatrix[i, j]);
                        //limits the pixels to 16 bit of range (with 16 bitsPerpixel)
                        tepm[i, j] = pix > 0 ? pix > 65535 ? 65535 : pix : 0;                    
                    }
                    catch
                    {
                        tepm[i, j] = 0;
                   }
            return tepm;
        }
        
        public override int this[int i, int j]
        {
            get
            {
                //checking if the desired values are inside the matrix
                if (i >= height || j >= width) 
                    throw new InvalidOperationException("Image indexing out of bounds");

                //if there's 2 bytes encoding per pixel
                bool is16bits = this.BitsPerPixel > 8;
                //bytes per pixel element
                int bytesPerPixel = is16bits ? 2 : 1;
                //offset - how many bytes I have to advance in the rawData array
                int offset = (i*width*bytesPerPixel + j*bytesPerPixel);

                //if 2 bytes per pixel,
                if (bytesPerPixel == 2)            
                   return (rawData[offset] * 256) + rawData[++offset];
               else                
                    return rawData[offset];
            }
            set
            {
                if (i >= height || j >= width) 
                    throw new InvalidOperationException("Image indexing out of bounds");
                
                //if there's 2 bytes encoding per pixel
                bool is16bits = this.BitsPerPixel > 8;
                //bytes per pixel element
                int bytesPerPixel = is16bits ? 2 : 1;
                //offset - how many bytes I have to advance in the rawData array
                int offset = (i*width*bytesPerPixel + j*bytesPerPixel);

                //if 2 bytes per pixel,
                if (bytesPerPixel == 2)
                {
                    rawData[offset] = (byte)(value >> 8);
                    rawData[++offset] = (byte)(value);
                }
                else
                {
                    rawData[offset] = (byte)value;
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
        /// Max value found in the grey array
        /// </summary>
        public int MaxGreyValue
        {
            get { 
                //if already calculated return it
                if (this.maxGreyValue != -1) return this.maxGreyValue;

                if (this.BitsPerPixel > 8)
                    return (from index in Enumerable.Range(0, rawData.Length) where index % 2 != 0 && index > 0 select BitConverter.IsLittleEndian ? (rawData[index - 1] * 256) + rawData[index] : (rawData[index] * 256) + rawData[index - 1]).Max();
                else
                    return rawData.Max();
            }
        }

        /// <summary>
        /// Min value found in the grey array
        /// </summary>
        public int MinGreyValue
        {
            get
            {                
                if (this.BitsPerPixel > 8)
                    return (from index in Enumerable.Range(0, rawData.Length) where index % 2 != 0 && index > 0 select BitConverter.IsLittleEndian ? (rawData[index - 1] * 256) + rawData[index] : (rawData[index] * 256) + rawData[index - 1]).Min();
                else
                    return rawData.Min();
            }
        }

        /// <summary>
        /// User defined tags
        /// </summary>
        public List<string> Tags {
            get {
                return this.tags;
            }
        }

        public static explicit operator PGMImage(Bitmap bmp)
        {
            //NOTE: PGM format with PGM image in R^16
            // The mean of red, green and blue, scaled from 8 to 16 bits (x257)
            PGMImage temp = new PGMImage(bmp.Width, bmp.Height, defaultBitsPerPixel); //always create with 16 bpp for we most resolution available
            double unitConvFactor = 257;
            int gray;
            for (int i = 0; i < temp.height; i++)
                for (int j = 0; j < temp.width; j++)
                {
                    gray = bmp.GetPixel(j, i).ToArgb();
                    gray = (gray >> 16) & 0xFF;
                    gray += (bmp.GetPixel(j, i).ToArgb() >> 8) & 0xFF;
                    gray += (bmp.GetPixel(j, i).ToArgb() & 0x000000FF);
                    gray = (int)(gray * unitConvFactor / 3);
                    temp[i, j] = gray & 0x0000ffff; 
                }
   
            return temp;                     
        }

        /// <summary>
        /// Conversion from PGMImage data structure to a C# bitmap
        /// </summary>
        /// <param name="img">PGMImage to convert to a Bitmap</param>
        /// <returns>Bitmap with the same data from PGMImage</returns>
        public static implicit operator Bitmap(PGMImage img)
        {
            return img.ConvertToBitmap();
        }


        /// <summary>
        /// The magic number of the image. This identifies the file type. 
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
                return this.maxGreyValue;
            }

            set
            {
                if (value < 1 || value > 65535)
                    throw new FormatException("Invalid maximum grey value");
                if (this.width < 0 || this.height < 0)
                    throw new FormatException("Invalid image dimensions");
                //number of bytes for each pixel
                int bytesPerPixel = value > 255 ? 2 : 1;
                this.maxGreyValue = value;
                this.BitsPerPixel = Math.Max(8, Convert.ToString(value, 2).Length); //bits of the maximum grey value, at least one byte
                this.rawData = new byte[checked(this.Width * this.Height * bytesPerPixel)];
            }
        }

        /// <summary>
        /// The maximum grey value read from the file, else the full range of BitsPerPixel
        /// </summary>
        protected override int FullScale
        {
            get { return this.maxGreyValue != -1 ? this.maxGreyValue : base.FullScale; }
        }

        /// <summary>
        /// Saves a PGM image to a file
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
        /// Saves a PGM image to a stream.
        /// The header is built first and then written,
        /// followed by the raw image data.
        /// </summary>
        /// <param name="stream">Stream used to save the image</param>
        public override void Save(Stream stream)
        {
            if (stream.Equals(null))
                throw new NullReferenceException("stream cannot be null");
                        
            /**
             *  P5
             *  #Comments (may or not exist)
             *  Width Height
             *  MaxIntesnity(255, 65535...)
             *  RawData in binary form
             */
                StringBuilder buff = new StringBuilder("P5\n"); //NOTE: we're only accepting P5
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
        /// Stores the PGM image in a specific string
        /// </summary>
        /// <returns>String with PGM image information</returns>
        public override string ToString()
        {
            StringBuilder tmp = new StringBuilder();

            using(StringWriter writer = new StringWriter(tmp))
            {
                writer.Write(String.Format("P2{0:s}{1} {2}{0:s}{3}{0:s}", writer.NewLine, width, height, this.FullScale));
                for (int i = 0; i < this.height; i++)
                    for (int j = 0; j < this.width; j++)
                        writer.Write(String.Concat(this[i, j].ToString(), j == width - 1?(i == height -1? "":writer.NewLine):" "));
            }
            return tmp.ToString();
        }

        /// <summary>
        /// States of the header reading state machine
        /// </summary>
        private enum ReadHeaderFSM : byte
        {
            Init = 0,
            MagicNumber = 1,
            ClassifyData = 2,
            FetchComment = 3,
            FetchAsciiNumber = 4
        }
    }
}
