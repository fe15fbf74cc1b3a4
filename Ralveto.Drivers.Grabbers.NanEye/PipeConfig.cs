/*
 * Groups the pipeline settings into small option classes whose fields line up with
 * CppInterface.PipeConfig. Bool flags stand in for that struct's int fields, and Brightness sits
 * alongside the groups.
 */
namespace Ralveto.Drivers.Grabbers.NanEye
{
    /// <summary>
    /// The board's own processing pipeline; Manager.SetPipeConfig copies it into CallStruct.
    /// </summary>
    public class PipeConfig
    {
        public class BadPixelReplacementConfig
        {
            public bool Apply;
            public int Value;
        }

        public class BlackLevelCorrectionConfig
        {
            public bool Apply;
        }

        /// <summary>
        /// By default every pixel adjust is 1 and the colour matrix is the identity (1 on the
        /// diagonal, 0 elsewhere), so a pixel (r, g, b) comes out as (1*r, 1*g, 1*b), unchanged,
        /// until these values are set.
        /// </summary>
        public class DeMosaicConfig
        {
            public bool Enable;
            public double PixelAdjustRed = 1;
            public double PixelAdjustGreen1 = 1;
            public double PixelAdjustGreen2 = 1;
            public double PixelAdjustBlue = 1;
            public double RedMatrixCol0 = 1;
            public double RedMatrixCol1;
            public double RedMatrixCol2;
            public double GreenMatrixCol0;
            public double GreenMatrixCol1 = 1;
            public double GreenMatrixCol2;
            public double BlueMatrixCol0;
            public double BlueMatrixCol1;
            public double BlueMatrixCol2 = 1;
        }

        /// <summary>
        /// The native mirror is created once per PipeConfig, so the same object is reused on every
        /// copy.
        /// </summary>
        internal CppInterface.PipeConfig CallStruct = new CppInterface.PipeConfig();
        public BadPixelReplacementConfig BadPixelReplacement = new BadPixelReplacementConfig();
        public BlackLevelCorrectionConfig BlackLevelCorrection = new BlackLevelCorrectionConfig();
        public DeMosaicConfig DeMosaic = new DeMosaicConfig();
        public int Brightness;
    }
}
