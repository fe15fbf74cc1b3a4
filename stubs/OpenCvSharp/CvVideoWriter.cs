// Stand-in for the OpenCvSharp 2 API: CvVideoWriter, here an uncompressed AVI written through
// the AviFile stand-in's AviWriter.
using AviFile;

namespace OpenCvSharp
{
    public class CvVideoWriter
    {
        internal readonly AviWriter Writer;

        internal CvVideoWriter(AviWriter writer)
        {
            Writer = writer;
        }
    }
}
