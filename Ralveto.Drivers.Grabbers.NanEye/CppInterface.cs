/*
 * Declares the board library's entry points and the managed classes that mirror its native
 * structures, all marshalled by layout so that field order has to match the native side. Each call
 * takes a manager index that selects the board context it acts on. Status codes are meant to go
 * through HandleError, which turns any nonzero code into an exception carrying the library's text.
 * IsSourceDefined is a settable flag held here for callers; nothing in this class reads it.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralveto.Drivers.Grabbers.NanEye
{
    /// <summary>
    /// P/Invoke layer over the board's native library. Every call but GetDllVersion,
    /// NumberDevices and GetFpgaSensorAddress returns 0 or an error index for HandleError.
    /// </summary>
    internal static class CppInterface
    {
        /// <summary>
        /// The library is loaded on the first call into any of these methods, not when the class is
        /// loaded, so a missing DLL shows up as a DllNotFoundException at that first call.
        /// </summary>
        private const string Dll = "awcore.dll";

        internal static bool IsSourceDefined { get; set; }

        #region "Structs"

        /// <summary>
        /// These are classes with sequential layout, so each is passed to native code as a pointer
        /// and its fields are laid out in declaration order; reordering, adding or retyping a field
        /// changes what the library reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal class SourceConfig
        {
            public int Type;
            /// <summary>
            /// CharSet.Ansi marshals this string as a pointer to a null-terminated ANSI string.
            /// </summary>
            public string SourceName;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal class SourceInfo
        {
            public int Pauseable;
            public int Seekable;
            public int Fps;
            public int FrameCount;
            public int Current;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal class DestinationConfig
        {
            public int Type;
            public string DestinationName;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal class DestinationInfo
        {
            public int FrameCount;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal class Sensor
        {
            public int Gain;
            public int Offset;
            public int Exposure;
            public double DigiPot;
            public int vref_cds;
            public int vrst_pixel;
            public int UpdateRegister;
            public int UpdateDigipot;
            public int Address;
            public int LedValue;
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL, so it takes an int-sized slot in the native
            /// layout.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool LedState;
            [MarshalAs(UnmanagedType.Bool)]
            public bool DoLineCorrectionChange;
            public double DAC_DREG0;
            public double DAC_DREG1;
            public double DAC_DREG2;
            public int DAC_DREGEN_REG;
            public double DAC_DSTEP1;
            public double DAC_DSTEP2;
            public int ADCGain;
            public int VrstPixDAC;
            public int CVCCurrent;
            public int ADCMode;
            public int LVDSCurrent;
            public int Exposure3A;
            public int DelayProg;
            public int MCLK_DIV;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal class PipeConfig
        {
            public int BadPixelReplacementThreshold;
            public int BadPixelReplacement;
            public int BlackLevelCorrection;
            public int DeMosaic;
            public double PixelAdjustRed;
            public double PixelAdjustGreen1;
            public double PixelAdjustGreen2;
            public double PixelAdjustBlue;
            public double RedMatrixCol0;
            public double RedMatrixCol1;
            public double RedMatrixCol2;
            public double GreenMatrixCol0;
            public double GreenMatrixCol1;
            public double GreenMatrixCol2;
            public double BlueMatrixCol0;
            public double BlueMatrixCol1;
            public double BlueMatrixCol2;
            public int Brightness;
        }

        #endregion

        #region "Native calls"

        [DllImport(Dll)] internal static extern int GetDllVersion();
        [DllImport(Dll)] internal static extern int NumberDevices();
        /// <summary>
        /// The manager index comes last in every call below except SetEventHandler, where it comes
        /// first; keep that order when adding or editing declarations.
        /// </summary>
        [DllImport(Dll)] internal static extern int ManagerInit(int manager);
        [DllImport(Dll)] internal static extern int ManagerDeInit(int manager);
        [DllImport(Dll)] internal static extern int SetSource(SourceConfig config, int manager);
        [DllImport(Dll)] internal static extern int Start(int manager);
        [DllImport(Dll)] internal static extern int Stop(int manager);
        [DllImport(Dll)] internal static extern int Pause(int manager);
        [DllImport(Dll)] internal static extern int Seek(int frame, int manager);
        /// <summary>
        /// [Out] has the library's writes into the passed object copied back to the managed
        /// instance.
        /// </summary>
        [DllImport(Dll)] internal static extern int GetSourceInfo([Out] SourceInfo info, int manager);
        /// <summary>
        /// The delegate is handed to native code as a function pointer, so the caller must keep a
        /// reference to it for as long as the library may call it, or the garbage collector can
        /// reclaim it.
        /// </summary>
        [DllImport(Dll)] internal static extern int SetEventHandler(int manager, RetryBoardEvent handler);
        [DllImport(Dll, CharSet = CharSet.Ansi)] internal static extern int SetBinFile(string file, int manager);
        /// <summary>
        /// The bool is marshalled as a 4-byte BOOL.
        /// </summary>
        [DllImport(Dll)] internal static extern int IsDebug(bool debug, int manager);
        [DllImport(Dll)] internal static extern int ActivateCorrectionMode(uint value, int manager);
        [DllImport(Dll)] internal static extern int SetSensor(int id, int manager);
        [DllImport(Dll)] internal static extern int SetFPGAData(uint address, uint value, int manager);
        [DllImport(Dll)] internal static extern int GetFpgaSensorAddress(int manager);
        [DllImport(Dll)] internal static extern int SetLineCorrection(Sensor sensor, bool state, int manager);
        [DllImport(Dll)] internal static extern int ConfigureSensor(Sensor sensor, int manager);
        [DllImport(Dll)] internal static extern int SetPipeConfig(PipeConfig config, int manager);
        /// <summary>
        /// The handle returned here identifies the destination in later FinishDestination and
        /// GetDestinationInfo calls.
        /// </summary>
        [DllImport(Dll)] internal static extern int AddDestination(out int handle, DestinationConfig config, int manager);
        [DllImport(Dll)] internal static extern int FinishDestination(int handle, int manager);
        [DllImport(Dll)] internal static extern int GetDestinationInfo(int handle, [Out] DestinationInfo info, int manager);
        [DllImport(Dll)] internal static extern int GetFrameDimensions(out int width, out int height, int manager);
        /// <summary>
        /// The caller allocates argb, raw and rawBytes, sized from GetFrameDimensions the way
        /// RawFrame and ArgbFrame do (width*height ints and ushorts, twice that many bytes), and
        /// the library fills them. For valid, ToBool treats any nonzero value as true.
        /// </summary>
        [DllImport(Dll)] internal static extern int GetNextFrame([Out] int[] argb, [Out] ushort[] raw, out UInt64 time, [Out] byte[] rawBytes, out byte counter, out byte pushButton, out int valid, int manager);
        /// <summary>
        /// The returned pointer is read as a null-terminated ANSI string and copied into a managed
        /// string; this class never frees it.
        /// </summary>
        [DllImport(Dll)] private static extern IntPtr GetErrorText(int code);

        #endregion

        /// <summary>
        /// Throws with the native error text when the code is not 0.
        /// </summary>
        internal static void HandleError(int code)
        {
            // Only the library's text reaches the exception; the numeric code itself is not kept
            // on it.
            if (code != 0)
                throw new Exception(Marshal.PtrToStringAnsi(GetErrorText(code)));
        }

        /// <summary>
        /// Any nonzero value counts as true, not only 1, e.g. for SourceInfo.Pauseable or
        /// GetNextFrame's valid flag.
        /// </summary>
        internal static bool ToBool(int value)
        {
            return value != 0;
        }
    }
}
