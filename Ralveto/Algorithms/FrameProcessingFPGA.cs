/*
 * Pushes image-processing settings for one of four sensors to an FPGA by turning each setting into
 * one or more single-byte register writes sent through the camera data provider. Each sensor gets
 * its own register block, chosen by the shared SenId field that every write helper reads. The
 * class also keeps per-sensor copies of an enable bitfield and four mask flags, so that changing
 * one bit can rewrite the whole byte. WriteAll must succeed for a sensor, and a 32-bit image must
 * have arrived, before WriteReg will accept single-register changes for that sensor.
 */
#region Using directive
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Ralveto;
using Ralveto.Drivers.Grabbers;
using Ralveto.FrameProcessing;
#endregion

namespace Ralveto.Algorithms
{
    public class FrameProcessingFPGA
    {
        #region Private members
        /// <summary>
        /// Register block of sensor 0; the baseAddress property adds 0x1000000 per sensor id.
        /// </summary>
        private uint _baseAddress = 0x12000000;
        private List<Processing> pw;
        private ICameraDataProvider provider;
        /// <summary>
        /// Sensor whose register block the write helpers target. WriteReg and WriteAll set it
        /// before any helper runs, and it keeps that value between calls.
        /// </summary>
        private int SenId;

        
        /// <summary>
        /// Set to true by a successful WriteAll for that sensor and set to false by any failed
        /// attempt; WriteReg refuses sensors that are not marked here. Only ids 0 to 3 fit.
        /// </summary>
        private bool[] validSensors = new bool[4];

        /// <summary>
        ///   bit0: Frames mean enable
        ///   bit1: masks Enable    
        ///   bit3: Pre-Gain Enable
        ///   bit4: ColorMatrix Enable
        ///   bit5: Gamma Enable
        ///   bit6: Brightness Enable
        ///   bit7: ColorReconstruction Disable
        /// One byte per sensor, indexed by sensor id.
        /// </summary>
        private byte[] Algorithm_Set = { 0x7F, 0x7F, 0x7F, 0x7F };

        /// <summary>
        /// Index 0 is black mask enable, 1 black mask create, 2 white mask enable, 3 white mask
        /// create. Each entry is expected to be 0 or 1. One set per sensor, indexed by sensor id.
        /// </summary>
        private byte[][] maskValues = { new byte[4], new byte[4], new byte[4], new byte[4] };
        /// <summary>
        /// If the register Read Back Values are valid
        /// </summary>
        private bool valid;

        /// <summary>
        /// Packs the current sensor's four mask flags into the low nibble: bit0 black enable, bit1
        /// black create, bit2 white enable, bit3 white create. For example, black enable 1 and
        /// white create 1 give 0b1001 = 9.
        /// </summary>
        private byte MaskByte
        {
            get
            {
                return Convert.ToByte((maskValues[SenId][3] << 3) | (maskValues[SenId][2] << 2) | (maskValues[SenId][1] << 1) | (maskValues[SenId][0]));
            }
        }

        /// <summary>
        /// Register block of the current sensor, for example 0x12000000 + 2 * 0x1000000 =
        /// 0x14000000 for sensor 2.
        /// </summary>
        private uint baseAddress
        {
            get { return _baseAddress + ((uint)SenId * 0x1000000); }
        }

        /// <summary>
        /// Returns the sensor selected by the most recent WriteReg or WriteAll call.
        /// </summary>
        public int GetSenId
        {
            get { return SenId; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Subscribes to the provider's image event so that the first 32-bit frame can unlock
        /// WriteReg.
        /// </summary>
        public FrameProcessingFPGA(ICameraDataProvider _provider)
        {
            provider = _provider;
            provider.ImageTransaction += new EventHandler<ImageReceivedEventArgs>(provider_ImageTransaction);
        }

        private void provider_ImageTransaction(object sender, ImageReceivedEventArgs e)
        {
            // Only a 32-bit frame sets the flag, and nothing in this class clears it again.
            if (e.BitsPerPixel == 32)
                valid = true;
        }
        #endregion
        /// <summary>
        /// Writes a specified FrameProcessing register
        /// </summary>
        public bool WriteReg(string type, object registerValue, int senId)
        {
            // Rejects the call, with no write, until a 32-bit image has been seen and WriteAll has
            // succeeded for this sensor.
            if ((!valid) || !validSensors[senId])
                return false;
            // Must be set before the dispatch because every helper builds its address from SenId.
            SenId = senId;
            switch (type)
            {
                case "FramesMeanNumberImages":
                    WriteFramesMeanValue(registerValue);
                    break;

                case "FramesMeanEnable":
                    // The value is ORed in unshifted, so only 0 or 1 affects bit0 alone;
                    // Convert.ToByte throws for values above 255.
                    Algorithm_Set[SenId] = Convert.ToByte((Algorithm_Set[SenId] & 0xfe) | Convert.ToByte(registerValue));
                    WriteEnable();
                    break;

                case "RemoveBadPixel":
                    WriteBadPixelRemovel(registerValue);
                    break;

                case "RemoveBadPixelEnable":
                    // Disabling writes 0x3FF, which WriteBadPixelRemovel masks down to 0xFF.
                    // Enabling reads the stored value from ProcessingWrapper for this sensor.
                    if (Convert.ToBoolean(registerValue))
                        WriteBadPixelRemovel(ProcessingWrapper.pr[SenId].RemoveBadPixel.Value);
                    else
                        WriteBadPixelRemovel(0x3FF);
                    break;

                case "MasksEnable":
                    // Each enable case clears only its own bit and then rewrites this sensor's
                    // whole enable byte.
                    Algorithm_Set[SenId] = Convert.ToByte((Algorithm_Set[SenId] & 0xfd) | (Convert.ToByte(registerValue) << 1));
                    WriteEnable();
                    break;

                case "PreGain_red":
                    WritePreGainRed(registerValue);
                    break;

                case "PreGain_blue":
                    WritePreGainBlue(registerValue);
                    break;

                case "PreGain_greenred":
                    WritePreGainGreenRed(registerValue);
                    break;

                case "PreGain_greenblue":
                    WritePreGainGreenBlue(registerValue);
                    break;

                case "PreGainEnable":
                    // Example: from the default 0x7F, clearing bit3 gives 0x77, and a value of 1
                    // shifted to bit3 restores 0x7F.
                    Algorithm_Set[SenId] = Convert.ToByte((Algorithm_Set[SenId] & 0xf7) | (Convert.ToByte(registerValue) << 3));
                    WriteEnable();
                    break;

                case "ColorReconstructionDisable":
                    // Passing 1 sets bit7; from the default 0x7F this gives 0xFF.
                    Algorithm_Set[SenId] = Convert.ToByte((Algorithm_Set[SenId] & 0x7f) | (Convert.ToByte(registerValue) << 7));
                    WriteEnable();
                    break;

                case "ColorMatrixRedRed":
                    WriteColorMatrixRedRed(registerValue);
                    break;

                case "ColorMatrixRedGreen":
                    WriteColorMatrixRedGreen(registerValue);
                    break;

                case "ColorMatrixRedBlue":
                    WriteColorMatrixRedBlue(registerValue);
                    break;

                case "ColorMatrixGreenRed":
                    WriteColorMatrixGreenRed(registerValue);
                    break;

                case "ColorMatrixGreenGreen":
                    WriteColorMatrixGreenGreen(registerValue);
                    break;

                case "ColorMatrixGreenBlue":
                    WriteColorMatrixGreenBlue(registerValue);
                    break;

                case "ColorMatrixBlueRed":
                    WriteColorMatrixBlueRed(registerValue);
                    break;

                case "ColorMatrixBlueGreen":
                    WriteColorMatrixBlueGreen(registerValue);
                    break;

                case "ColorMatrixBlueBlue":
                    WriteColorMatrixBlueBlue(registerValue);
                    break;

                case "ColorMatrixEnable":
                    Algorithm_Set[SenId] = Convert.ToByte((Algorithm_Set[SenId] & 0xef) | (Convert.ToByte(registerValue) << 4));
                    WriteEnable();
                    break;

                case "Gamma":
                    WriteGamma(registerValue);
                    break;

                case "GammaEnable":
                    Algorithm_Set[SenId] = Convert.ToByte((Algorithm_Set[SenId] & 0xdf) | (Convert.ToByte(registerValue) << 5));
                    WriteEnable();
                    break;

                case "Brightness":
                    WriteBrightness(registerValue);
                    break;

                case "BrightnessEnable":
                    Algorithm_Set[SenId] = Convert.ToByte((Algorithm_Set[SenId] & 0xbf) | (Convert.ToByte(registerValue) << 6));
                    WriteEnable();
                    break;

                case "BlackMaskCreate":
                    // Each mask case updates one flag and rewrites this sensor's combined mask
                    // byte.
                    maskValues[SenId][1] = Convert.ToByte(registerValue);
                    WriteMask();
                    break;

                case "BlackMaskEnable":
                    maskValues[SenId][0] = Convert.ToByte(registerValue);
                    WriteMask();
                    break;

                case "WhiteMaskCreate":
                    maskValues[SenId][3] = Convert.ToByte(registerValue);
                    WriteMask();
                    break;

                case "WhiteMaskEnable":
                    maskValues[SenId][2] = Convert.ToByte(registerValue);
                    WriteMask();
                    break;

                case "WriteMaskBlackValue":
                    WriteMaskBlackValue(registerValue);
                    break;

                case "WriteMaskWhiteValue":
                    WriteMaskWhiteValue(registerValue);
                    break;

                // An unknown type writes nothing, but the method still returns true.
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Writes every value register of one sensor from _pw[senId], then the combined mask byte.
        /// The enable byte is not written here. Each attempt starts over from the first register,
        /// so an attempt that fails halfway is fully rewritten on the next try.
        /// </summary>
        public bool WriteAll(List<Processing> _pw, int senId)
        {
            int tryCount = 0;
            // tryCount runs from 0 to 10, which allows up to 11 attempts, with a one-second pause
            // after each failure.
            while (tryCount<=10)
            {
                try
                {
                    // Selects the target block before any helper runs.
                    SenId = senId;

                    //set framemean
                    if (!_pw[senId].framesMean.ApplyFiniteAlgorithm)
                        WriteFramesMeanValue(0);
                    else
                        WriteFramesMeanValue(_pw[senId].framesMean.ThresholdValue);

                    //Remove bad pixel
                    if (!_pw[senId].RemoveBadPixel.Apply)
                    {
                        // Same disable value as in WriteReg, written as 0xFF after masking.
                        WriteBadPixelRemovel(0x3FF);
                    }
                    else
                    {
                        WriteBadPixelRemovel(_pw[senId].RemoveBadPixel.Value);
                    }

                    //Set ColorReconstruction
                    WritePreGainRed(_pw[senId].colorReconstruction.RedGain);
                    WritePreGainGreenRed(_pw[senId].colorReconstruction.Green1Gain);
                    WritePreGainGreenBlue(_pw[senId].colorReconstruction.Green2Gain);
                    WritePreGainBlue(_pw[senId].colorReconstruction.BlueGain);

                    // Matrix entries are read row by row (0 red-red, 1 red-green, 2 red-blue, 3
                    // green-red and so on). The helpers place them at addresses that do not follow
                    // this order; for example, entry 1 goes to offset 0x13 and entry 6 to 0x0d.
                    WriteColorMatrixRedRed(_pw[senId].colorReconstruction.colorAdjustmentMatrix[0]);
                    WriteColorMatrixRedGreen(_pw[senId].colorReconstruction.colorAdjustmentMatrix[1]);
                    WriteColorMatrixRedBlue(_pw[senId].colorReconstruction.colorAdjustmentMatrix[2]);

                    WriteColorMatrixGreenRed(_pw[senId].colorReconstruction.colorAdjustmentMatrix[3]);
                    WriteColorMatrixGreenGreen(_pw[senId].colorReconstruction.colorAdjustmentMatrix[4]);
                    WriteColorMatrixGreenBlue(_pw[senId].colorReconstruction.colorAdjustmentMatrix[5]);

                    WriteColorMatrixBlueRed(_pw[senId].colorReconstruction.colorAdjustmentMatrix[6]);
                    WriteColorMatrixBlueGreen(_pw[senId].colorReconstruction.colorAdjustmentMatrix[7]);
                    WriteColorMatrixBlueBlue(_pw[senId].colorReconstruction.colorAdjustmentMatrix[8]);

                    // A gamma of 1 is written as 0 by WriteGamma (1 * 10 - 10).
                    if (!_pw[senId].colorReconstruction.GammaCorrection.Apply)
                        WriteGamma(1);
                    else
                        WriteGamma(_pw[senId].colorReconstruction.GammaCorrection.Value);

                    WriteBrightness(_pw[senId].brightness.Value);

                    //xMaskProcessingCheckBox
                    WriteMask();
                    // Unlocks WriteReg for this sensor only after every register write has
                    // returned without an exception.
                    validSensors[senId] = true ;
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception counts as a failure, including an index that is out of range
                    // in _pw or in the matrix, and marks the sensor unusable until a later attempt
                    // succeeds.
                    tryCount++;
                    validSensors[senId] = false;
                    Trace.Write("Frame Processing FPGA Sensor Id: " + senId + " not valid! -> Retry " + tryCount);
                    Thread.Sleep(1000);
                    continue;
                }
            }
            // Reached only after all 11 attempts have failed; the sensor stays marked invalid.
            return false;
        }

        #region WriteRegisterFunctions
        /// <summary>
        ///   Mask White value check at offset 0x30
        /// </summary>
        private void WriteMaskWhiteValue(object val)
        {
            // Writes the white mask value at offset 0x30. Convert.ToByte throws for values outside
            // 0 to 255.
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x30), false, SenId, Convert.ToByte(val));
            provider.WriteRegister(rp);
        }

        private void WriteMaskBlackValue(object val)
        {
            // Writes the black mask value at offset 0x29, with the same 0 to 255 limit.
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x29), false, SenId, Convert.ToByte(val));
            provider.WriteRegister(rp);
        }

        private void WriteMask()
        {
            // Writes the packed flags from MaskByte at offset 0x28.
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x28), false, SenId, MaskByte);
            provider.WriteRegister(rp);
        }

        private void WriteEnable()
        {
            // Writes this sensor's whole enable byte at offset 0xFE, so every enable case rewrites
            // all bits at once.
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0xFE), false, SenId, Algorithm_Set[SenId]);
            provider.WriteRegister(rp);
        }

        private void WriteFramesMeanValue(object value)
        {
            // Only the low byte is kept; for example, 300 (0x12C) is written as 0x2C.
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x00), false, SenId, (Convert.ToInt32(value) & 0xFF));
            provider.WriteRegister(rp);
        }

        private void WriteBadPixelRemovel(object value)
        {
            // Only the low byte is kept; 0x3FF becomes 0xFF.
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x01), false, SenId, (Convert.ToInt32(value) & 0xFF));
            provider.WriteRegister(rp);
        }

        private void WritePreGainRed(object value)
        {
            // Gains are sent as fixed point with 10 fractional bits: 1.5 becomes 1536 (0x600),
            // written as high byte 0x06 at 0x02 and low byte 0x00 at 0x03. Values of 64.0 or above
            // lose their upper bits to the 16-bit mask.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x02), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x03), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WritePreGainBlue(object value)
        {
            // Same 16-bit scaling as the red gain, at offsets 0x04 (high) and 0x05 (low).
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x04), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x05), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WritePreGainGreenRed(object value)
        {
            // Same 16-bit scaling, at offsets 0x06 and 0x07.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x06), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x07), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WritePreGainGreenBlue(object value)
        {
            // Same 16-bit scaling, at offsets 0x08 and 0x09.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x08), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x09), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WriteColorMatrixRedRed(object value)
        {
            // Matrix coefficients use the same 1024 scaling but are sent as three bytes, most
            // significant byte first. A negative value is sent in two's complement: -0.25 becomes
            // -256, written as 0xFF, 0xFF, 0x00.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x0a), false, SenId, (scaled & 0xFF0000) >> 16);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x0B), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x0C), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WriteColorMatrixRedBlue(object value)
        {
            // Same three-byte form, at offsets 0x1c to 0x1e.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x1c), false, SenId, (scaled & 0xFF0000) >> 16);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x1d), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x1e), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WriteColorMatrixRedGreen(object value)
        {
            // Same three-byte form, at offsets 0x13 to 0x15.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x13), false, SenId, (scaled & 0xFF0000) >> 16);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x14), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x15), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WriteColorMatrixGreenRed(object value)
        {
            // Same three-byte form, at offsets 0x10 to 0x12.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x10), false, SenId, (scaled & 0xFF0000) >> 16);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x11), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x12), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WriteColorMatrixGreenBlue(object value)
        {
            // Same three-byte form, at offsets 0x22 to 0x24.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x22), false, SenId, (scaled & 0xFF0000) >> 16);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x23), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x24), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WriteColorMatrixGreenGreen(object value)
        {
            // Same three-byte form, at offsets 0x19 to 0x1b.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x19), false, SenId, (scaled & 0xFF0000) >> 16);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x1a), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x1b), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WriteColorMatrixBlueRed(object value)
        {
            // Same three-byte form, at offsets 0x0d to 0x0f.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x0d), false, SenId, (scaled & 0xFF0000) >> 16);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x0e), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x0f), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WriteColorMatrixBlueBlue(object value)
        {
            // Same three-byte form, at offsets 0x1f to 0x21.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x1f), false, SenId, (scaled & 0xFF0000) >> 16);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x20), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x21), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WriteColorMatrixBlueGreen(object value)
        {
            // Same three-byte form, at offsets 0x16 to 0x18.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x16), false, SenId, (scaled & 0xFF0000) >> 16);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x17), false, SenId, (scaled & 0xFF00) >> 8);
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x18), false, SenId, scaled & 0xFF);
            provider.WriteRegister(rp);
        }

        private void WriteBrightness(object value)
        {
            // Brightness uses the 16-bit gain format at offsets 0x26 (high) and 0x27 (low); for
            // example, 0.5 becomes 512, written as 0x02 and 0x00.
            Int32 scaled = Convert.ToInt32(Convert.ToSingle(value) * 1024);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x26), false, SenId, ((scaled & 0xFF00) >> 8));
            provider.WriteRegister(rp);
            rp = new RegisterPayload((int)(baseAddress + 0x27), false, SenId, (scaled & 0xFF));
            provider.WriteRegister(rp);
        }

        private void WriteGamma(object value)
        {
            // Stores gamma in tenths above 1: 2.2 becomes 22 - 10 = 12. A gamma below 1 gives a
            // negative number, so 0.5 becomes -5, which is written as 0xFB.
            Int32 scaled = Convert.ToInt32((Convert.ToSingle(value)*10)-10);
            RegisterPayload rp = new RegisterPayload((int)(baseAddress + 0x25), false, SenId, (scaled & 0xFF));
            provider.WriteRegister(rp);
        }
        #endregion
    }
}
