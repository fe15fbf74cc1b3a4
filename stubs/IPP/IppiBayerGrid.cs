// Stand-in for Intel IPP: IppiBayerGrid, the Bayer mosaic layout. The letters name the sites of
// the first row, then of the second row (GBRG: G, B on row 0; R, G on row 1).
namespace IPP
{
    public enum IppiBayerGrid
    {
        ippiBayerBGGR,
        ippiBayerRGGB,
        ippiBayerGBRG,
        ippiBayerGRBG,
    }
}
