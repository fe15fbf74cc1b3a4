// Stand-in for the Windows AVIFile wrapper (AviFile): the Avi declarations its callers name.
namespace AviFile
{
    public class Avi
    {
        /// <summary>
        /// The compression options of a stream. No caller reads or sets a field, and frames are
        /// written uncompressed, so it carries none.
        /// </summary>
        public struct AVICOMPRESSOPTIONS
        {
        }
    }
}
