/*
 * Tests the exposure and illumination algorithms and the FPGA frame-processing writer against
 * RecordingProvider, which keeps each register write in order and can raise a minimal image. The
 * software AEC cases feed flat 250 by 250 frames and check the rows in reset and gain it outputs.
 * The hardware AEC, LED controller and FrameProcessingFPGA cases check the addresses and values
 * written, through their own WriteRegister events or through the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralveto.Algorithms;
using Ralveto.Drivers.Grabbers;
using Ralveto.FrameProcessing;
using Xunit;

namespace Ralveto.Tests
{
    /// <summary>
    /// xUnit runs classes sharing the Processing collection one after another; NewAec writes the
    /// static Processing.Width and Height.
    /// </summary>
    [Collection("Processing")]
    public class AlgorithmsTests
    {
        /// <summary>A provider that keeps the registers written to it.</summary>
        internal class RecordingProvider : ICameraDataProvider
        {
            public readonly List<IRegisterPayload> Writes = new List<IRegisterPayload>();
            public event EventHandler<ImageReceivedEventArgs> ImageTransaction;
            public event EventHandler<InterruptEventArgs> Interrupt;
            public void StartCapture() { }
            public void StopCapture() { }
            public void WriteRegister(IRegisterPayload payload) { Writes.Add(payload); }
            public int ReadRegister(IRegisterPayload payload) { return 0; }
            public bool IsConnected { get { return true; } }
            public bool IsCapturing { get { return true; } }
            public void Dispose() { }

            public void SendImage(byte bitsPerPixel)
            {
                // A one by one frame with a 4-byte payload, where only bitsPerPixel varies;
                // FrameProcessingFPGA's WriteReg succeeds only after such an image, as the FPGA
                // tests show.
                ImageTransaction(this, new ImageReceivedEventArgs(0, 1, 1, bitsPerPixel, 0, new byte[4]));
            }

            public int Value(int address)
            {
                // The most recent value written to address; Last throws if the address was never
                // written.
                return Writes.Last(w => w.Address == address).Value;
            }
        }

        static AutomaticExposureControlSoftware NewAec()
        {
            Processing.Width = 250;
            Processing.Height = 250;
            // A band of 100 to 140, with rows in reset kept between 1 and 160, on 250 by 250
            // frames.
            return new AutomaticExposureControlSoftware
            {
                Apply = true, target = 0, below_little_limit = 100, high_little_limit = 140,
                stabilityFactor = 100, maxRowsInReset = 160, minRowsInReset = 1,
            };
        }

        static ushort[] Flat(ushort level)
        {
            return Enumerable.Repeat(level, 250 * 250).ToArray();
        }

        /// <summary>A centre brighter than the band shortens the exposure.</summary>
        [Fact]
        public void SoftwareAecMovesRowsInResetTowardTheBand()
        {
            AutomaticExposureControlSoftware aec = NewAec();
            // A flat 150 lies above the band's top of 140, so rows in reset rise from 50 to 110,
            // which the summary calls a shorter exposure; gain stays 1.
            aec.DoAutoExp(Flat(150), 50, 1);
            Assert.True(aec.Changed);
            Assert.Equal(110, aec.RowsInReset_Output);
            Assert.Equal(1, aec.Gain_Output);
        }

        [Fact]
        public void SoftwareAecStepsGainDownPastMaxRowsAndLeavesTheBandAlone()
        {
            AutomaticExposureControlSoftware aec = NewAec();
            // At 200 with rows 150 and gain 2, gain steps down to 1 and rows restart at the
            // minimum of 1.
            aec.DoAutoExp(Flat(200), 150, 2);
            Assert.Equal(1, aec.Gain_Output);
            Assert.Equal(1, aec.RowsInReset_Output);

            // At gain 0 the rows stop at the maximum.
            aec.DoAutoExp(Flat(200), 150, 0);
            // With gain already 0, rows can only rise, and they stop at maxRowsInReset, 160.
            Assert.Equal(0, aec.Gain_Output);
            Assert.Equal(160, aec.RowsInReset_Output);

            // 120 lies inside 100 to 140, so nothing changes and the inputs 150 and 2 pass
            // through.
            aec.DoAutoExp(Flat(120), 150, 2);
            Assert.False(aec.Changed);
            Assert.Equal(150, aec.RowsInReset_Output);
            Assert.Equal(2, aec.Gain_Output);
        }

        /// <summary>A sensor reset, then the packed exposure words at their offsets.</summary>
        [Fact]
        public void HardwareAecWritesItsRegisters()
        {
            var provider = new RecordingProvider();
            var aec = new AutomaticExposureControlHardware { SensorId = 1 };
            var writes = new List<RegisterEvent>();
            aec.WriteRegister += (s, e) => writes.Add(e);
            // Base 0x1000 with SensorId 1 puts 0x01 in the top byte of every address: 0x01000000 |
            // 0x1000 = 0x01001000.
            aec.SetAutomaticExpControl(0x1000, provider);

            // The provider's first write is a sensor register with value 2, ahead of the exposure
            // words raised on the event.
            Assert.True(provider.Writes[0].IsSensorRegister);
            Assert.Equal(2, provider.Writes[0].Value);
            // Seven words at offsets 0x0, 0x4, 0x8, 0x10, 0x14, 0x18 and 0x1C; offset 0xC is not
            // written.
            Assert.Equal(new uint[] { 0x01001000, 0x01001004, 0x01001008, 0x01001010, 0x01001014, 0x01001018, 0x0100101C },
                writes.Select(w => w.Address));
            Assert.Equal(0x02010200u, writes[0].Value);
            Assert.Equal(0x000320C8u, writes[1].Value);

            // Setting the target rewrites only the first word; its low bits become 0x190, which is
            // 400.
            aec.TargetGreyValue = 400;
            Assert.Equal(0x01001000u, writes.Last().Address);
            Assert.Equal(0x02010190u, writes.Last().Value);

            aec.Enabled = 1;
            Assert.True(aec.IsEnabled);
        }

        /// <summary>The ten byte registers, thresholds low byte first.</summary>
        [Fact]
        public void AutoIlluminationLedWritesItsRegisters()
        {
            var led = new AutoIlluminationLed();
            var writes = new List<RegisterAutoIlluminationLedEvent>();
            // Setting Status true reports each write as done; the controller carries on only while
            // it is.
            led.WriteRegister += (s, e) => { e.Status = true; writes.Add(e); };
            led.SetAutomaticIlluminationLed(0x2000, new RecordingProvider());

            // One byte register each at 0x2000 through 0x2009.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => (uint)(0x2000 | i)), writes.Select(w => w.Address));
            // Read low byte first, the pairs 0x8A, 0x02 and 0x5E, 0x01 are 0x028A = 650 and 0x015E
            // = 350.
            Assert.Equal(new byte[] { 0x4B, 0x96, 0x4B, 0x96, 0x8A, 0x02, 0x5E, 0x01, 1, 1 }, writes.Select(w => w.Value));

            writes.Clear();
            led.InferiorThreshold = 0x123;
            // Changing one threshold writes only its two bytes: 0x123 goes out as 0x23, then 0x01.
            Assert.Equal(new byte[] { 0x23, 0x01 }, writes.Select(w => w.Value));
        }

        [Fact]
        public void AutoIlluminationLedStopsWhenTheFirstWriteFails()
        {
            var led = new AutoIlluminationLed();
            int count = 0;
            // This handler never sets Status, so the first write counts as failed and the other
            // nine are never raised.
            led.WriteRegister += (s, e) => count++;
            led.SetAutomaticIlluminationLed(0x2000, new RecordingProvider());
            Assert.Equal(1, count);
        }

        /// <summary>WriteAll sends a sensor's processing settings; WriteReg then one.</summary>
        [Fact]
        public void FpgaFrameProcessingWritesItsRegisters()
        {
            Processing p = FrameProcessingTests.NewProcessing(0);
            p.colorReconstruction.RedGain = 1.5f;
            p.brightness.Value = 1.2f;
            p.colorReconstruction.GammaCorrection.Value = 1.1f;
            var provider = new RecordingProvider();
            var fpga = new FrameProcessingFPGA(provider);

            // WriteAll for sensor 0 writes p's settings to addresses in the 0x12000000 range, with
            // values that follow the gain, brightness and gamma set above.
            Assert.True(fpga.WriteAll(new List<Processing> { p }, 0));
            Assert.Equal(0x06, provider.Value(0x12000002));
            Assert.Equal(0x00, provider.Value(0x12000003));
            Assert.Equal(0xFF, provider.Value(0x12000001));
            Assert.Equal(1, provider.Value(0x12000025));
            Assert.Equal(0x04, provider.Value(0x12000026));
            Assert.Equal(0xCD, provider.Value(0x12000027));

            // WriteReg fails until the provider has raised an image; after a 32-bit one it
            // succeeds, and Brightness 1.5 changes 0x12000026 from 0x04 to 0x06.
            Assert.False(fpga.WriteReg("Brightness", 1.5f, 0));
            provider.SendImage(32);
            Assert.True(fpga.WriteReg("Brightness", 1.5f, 0));
            Assert.Equal(0x06, provider.Value(0x12000026));
            // Sensor 1 fails because WriteAll was run on this instance for sensor 0 only.
            Assert.False(fpga.WriteReg("Brightness", 1.5f, 1));
        }

        [Fact]
        public void FpgaEnableAndMaskBytesArePerSensor()
        {
            var pw = new List<Processing> { FrameProcessingTests.NewProcessing(0), FrameProcessingTests.NewProcessing(0) };
            var provider = new RecordingProvider();
            var fpga = new FrameProcessingFPGA(provider);
            // Both sensors get WriteAll and then an image before any WriteReg.
            Assert.True(fpga.WriteAll(pw, 0) && fpga.WriteAll(pw, 1));
            provider.SendImage(32);

            fpga.WriteReg("GammaEnable", 0, 0);
            fpga.WriteReg("BlackMaskEnable", 1, 0);
            fpga.WriteReg("MasksEnable", 1, 1);
            fpga.WriteReg("WhiteMaskEnable", 1, 1);
            // Sensor 1's registers sit in the 0x13000000 range; the enable bytes at 0xFE and the
            // mask bytes at 0x28 differ per sensor, so each write changes only its own sensor's
            // byte.
            Assert.Equal(0x5F, provider.Value(0x120000FE));
            Assert.Equal(0x7F, provider.Value(0x130000FE));
            Assert.Equal(0x01, provider.Value(0x12000028));
            Assert.Equal(0x04, provider.Value(0x13000028));
        }
    }
}
