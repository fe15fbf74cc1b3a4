/*
 * Abstract contract for the imaging types: a pixel indexer taking row i and column j, dimensions,
 * a bit depth that only subclasses can set, saving to a file or stream, and conversion to a
 * Bitmap.
 */
using System.IO;
using System.Drawing;

namespace Ralveto.Imaging
{
    public abstract class RawImage
    {
        public abstract int this[int i, int j]
        {
            get;
            set;
        }

        public abstract int Height
        {
            get;
        }

        public abstract int Width
        {
            get;
        }

        /// <summary>
        /// The setter is protected so that each subclass fixes and validates its own depth, as
        /// ColorImage does.
        /// </summary>
        public abstract int BitsPerPixel
        {
            get;
            protected set;
        }

        public abstract void Save(string filename);

        public abstract void Save(Stream stream);

        /// <summary>
        /// Converts Image to Bitmap
        /// </summary>
        /// <returns>Converted Bitmap</returns>
        public abstract Bitmap ConvertToBitmap();
    }
}
