/*
 * Resolves per-viewer data folders under the common application data folder and holds an FPGA bin
 * file name, all shared through one lazily created Location instance. The static viewer choice
 * decides which viewer folder the paths name. The FPGA directory is fixed when that instance is
 * first built, so viewer must be set before Paths is first read.
 */
using System;
using System.IO;

namespace Ralveto.Drivers.Grabbers
{
    public class Location
    {
        /// <summary>
        /// Created on the first read of Paths and reused afterwards, so every caller shares one
        /// FPGA directory and bin file.
        /// </summary>
        private static Location paths;
        
        public static Location Paths
        {
            get
            {
                if (paths == null)
                {
                    paths = new Location();
                }

                return paths;
            }
        }

        /// <summary>
        /// Its name appears in paths as the viewer folder, e.g. Chicago gives ...\Ralveto\Chicago
        /// Viewer\.
        /// </summary>
        private static Viewer _viewer = Viewer.Ralveto;

        public static Viewer viewer
        {
            get { return _viewer; }
            set { _viewer = value; }
        }

        /// <summary>
        /// Builds a path such as CommonApplicationData\Ralveto\Ralveto Viewer\Fpga Files\ with a
        /// trailing separator, ready for a file name to be appended.
        /// </summary>
        private string _fpgaDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                                   Path.DirectorySeparatorChar +
                                                   "Ralveto" + Path.DirectorySeparatorChar +
                                                   viewer.ToString() + " Viewer" + Path.DirectorySeparatorChar +
                                                   "Fpga Files" + Path.DirectorySeparatorChar;
        private string binFile = "";

        /// <summary>
        /// Rebuilt on every read, so unlike FpgaFilesDirectory it follows later changes to viewer.
        /// </summary>
        public string ConfigurationFilesDir
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                                   Path.DirectorySeparatorChar +
                                                   "Ralveto" + Path.DirectorySeparatorChar +
                                                   viewer.ToString() + " Viewer" + Path.DirectorySeparatorChar +
                                                   "Configuration Files" + Path.DirectorySeparatorChar; }
        }


        public string BinFile
        {
            get { return binFile; }
            set { binFile = value; }
        }

        public void SetBinFile(string file)
        {
            binFile = file;           
        }

        public string FpgaFilesDirectory
        {
            get { return _fpgaDir; }
            set { _fpgaDir = value; }
        }

        /// <summary>
        /// Stores the value as given, so callers must supply the trailing separator that the
        /// default path has.
        /// </summary>
        public void SetFpgaFilesDirectory(string file)
        {
            _fpgaDir = file;
        }
    }

    public enum Viewer
    {
        Ralveto,
        Chicago
    }
}
