using System.Collections.Generic;

namespace Ralveto.Imaging.Netpbm
{
    /// <summary>
    /// Defines properties common to ImageNetpbm
    /// </summary>
    internal interface INetpbmHeader
    {
        /// <summary>
        /// The magic number of the image. This identifies the file type. 
        /// </summary>
        char MagicNumber { get; set; }

        /// <summary>
        /// Additional matadata tags
        /// </summary>
        ICollection<string> Tags { get; }

        /// <summary>
        /// Image width
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Image height
        /// </summary>
        int Height { get; set; }

        /// <summary>
        /// Max intensity value. Normally it is written as 255 but can be 65535.
        /// Regions from 0 to max intensity are mapped to brightness from dark to bright
        /// </summary>
        int MaxIntensity { get; set; }
    }
}
