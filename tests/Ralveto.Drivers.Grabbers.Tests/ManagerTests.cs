/*
 * Drives one or two managers directly, with no processor, and checks what each test pulls. It
 * covers raw frames from a sensor source and their response to a sensor configuration, recording
 * to a file and replaying it, and a pattern through the pipe config. It also covers errors on
 * missing or truncated files, and how managers are numbered, released and finalized. Every test
 * opens managers through OpenManager and polls GetNextFrame through WaitFor, so the base class's
 * Dispose closes the board between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Ralveto.Drivers.Grabbers.NanEye;
using Xunit;

namespace Ralveto.Drivers.Grabbers.Tests
{
    /// <summary>
    /// The manager as BravaTix drives it. No processor is set up, so the manager's own thread
    /// pulls no frames and every frame goes to the test.
    /// </summary>
    public class ManagerTests : BoardTest
    {
        /// <summary>
        /// Polls GetNextFrame with single-slot 250 by 250 lists until it reports a frame, failing
        /// the test after WaitFor's timeout. Any argb list passed in is filled too, so the caller
        /// can read the processed pixels.
        /// </summary>
        static RawFrame Next(Manager m, List<ArgbFrame> argb = null)
        {
            var raw = new List<RawFrame> { new RawFrame(250, 250) };
            argb = argb ?? new List<ArgbFrame> { new ArgbFrame(250, 250) };
            Assert.True(WaitFor(() => m.GetNextFrame(argb, raw)));
            return raw[0];
        }

        /// <summary>Waits for a new frame of manager number, polling managers 0 and 1.</summary>
        static bool Pull(int number)
        {
            var raw = new List<RawFrame> { new RawFrame(250, 250), new RawFrame(250, 250) };
            var argb = new List<ArgbFrame> { new ArgbFrame(250, 250), new ArgbFrame(250, 250) };
            // Manager 0's GetNextFrame fills one slot per manager, so raw[number] holds that
            // manager's frame and a Valid of 1 marks it as new; the other slot is ignored.
            return WaitFor(() => Manager.GetInstance(0).GetNextFrame(argb, raw) && raw[number].Valid == 1);
        }

        /// <summary>Sources, sensor configuration, destination, pipe config, error text.</summary>
        [Fact]
        public void ManagerRunsSourcesSensorDestinationAndPipe()
        {
            Manager m = OpenManager();
            m.SetBinFile("nanousb2_fpga_v07.bin");
            m.SetSensor(3);
            var sensor = new Sensor(0, 0, 0, 0, 0, 1.8);
            m.ConfigureSensor(sensor);
            m.SetSource(new SensorSource(0));
            double bright = Next(m).Data.Average(v => v);
            // The second frame is taken after Exposure is raised to 200 and must average under
            // half the first: a first mean of 800 requires a second below 400.
            sensor.Exposure = 200;
            m.ConfigureSensor(sensor);
            double dark = Next(m).Data.Average(v => v);
            Assert.True(dark < bright / 2, dark + " " + bright);

            string file = Path.GetTempFileName();
            var destination = new FileDestination(file);
            m.AddDestination(destination);
            ushort[] first = Next(m).Data;
            // Exactly two frames are pulled between AddDestination and FinishDestination, the
            // count both the destination and the replaying source must report.
            Next(m);
            m.FinishDestination(destination);
            Assert.Equal(2, destination.FrameCount);
            var replay = new FileSource(file);
            m.SetSource(replay);
            Assert.Equal(2, replay.FrameCount);
            // The replay starts at the first recorded frame, sample for sample.
            Assert.Equal(first, Next(m).Data);

            m.SetSource(new PatternGeneratorSource(250, 250, PatternGeneratorSource.PatternType.Red));
            var pipe = new PipeConfig();
            pipe.DeMosaic.Enable = true;
            pipe.Brightness = 40;
            Assert.Equal(0, m.SetPipeConfig(pipe, 0));
            var argb = new List<ArgbFrame> { new ArgbFrame(250, 250) };
            Next(m, argb);
            // Pixel (125, 125) sits at index 125 * 250 + 125 = 31375; in 0xFFFF2828 the green and
            // blue bytes are 0x28, which is 40, the brightness set above.
            Assert.Equal(unchecked((int)0xFFFF2828), argb[0].Data[125 * 250 + 125]);

            // A source whose file is absent makes SetSource throw, before any frame is pulled.
            Exception e = Assert.Throws<Exception>(() => m.SetSource(new FileSource(file + ".missing")));
            Assert.Contains("cannot be opened", e.Message);
            File.Delete(file);
        }

        /// <summary>A file that ends before its header's frame count is a board error.</summary>
        [Fact]
        public void TruncatedFileRaisesTheBoardErrorEvent()
        {
            Manager m = OpenManager();
            string file = Path.GetTempFileName();
            var destination = new FileDestination(file);
            m.SetSource(new SensorSource(0));
            m.AddDestination(destination);
            Next(m);
            m.FinishDestination(destination);
            byte[] data = File.ReadAllBytes(file);
            // Overwrites header byte 7 with 2 while the file still holds one frame, so the header
            // promises more frames than it has.
            data[7] = 2;
            File.WriteAllBytes(file, data);
            int errors = 0;
            m.BoardErrorEvent += (s, e) => errors++;
            m.SetSource(new FileSource(file));
            // The single recorded frame still arrives; only the next pull runs past the end.
            Next(m);
            var raw = new List<RawFrame> { new RawFrame(250, 250) };
            var argb = new List<ArgbFrame> { new ArgbFrame(250, 250) };
            // GetNextFrame throws out of WaitFor for the missing frame, and the handler above must
            // have counted exactly one BoardErrorEvent.
            Assert.Throws<Exception>(() => WaitFor(() => m.GetNextFrame(argb, raw)));
            Assert.Equal(1, errors);
            File.Delete(file);
        }

        /// <summary>Asking for manager 1 first makes managers 0 and 1, each on its own board.</summary>
        [Fact]
        public void GetInstanceNumbersEachManagerByItsIndex()
        {
            Manager m1 = OpenManager(1);
            // Manager 0 reports FPGA sensor address 0 and manager 1 reports 1, although only
            // manager 1 was asked for.
            Assert.Equal(new[] { 0, 1 }, new[] { Manager.GetInstance(0).GetFpgaSensorAddress(), m1.GetFpgaSensorAddress() });
        }

        /// <summary>A source and a destination on manager 1 address manager 1's board, not manager 0's.</summary>
        [Fact]
        public void SourceAndDestinationOfManager1AddressItsBoard()
        {
            Manager m1 = OpenManager(1);
            Manager.GetInstance(0).SetSource(new SensorSource(0));
            m1.SetSource(new SensorSource(0));
            string file = Path.GetTempFileName();
            var destination = new FileDestination(file);
            m1.AddDestination(destination);
            // Two new frames of manager 1, pulled through manager 0's poll; these are the two the
            // destination must hold.
            Assert.True(Pull(1));
            Assert.True(Pull(1));
            m1.FinishDestination(destination);
            Assert.Equal(2, destination.FrameCount);
            var replay = new FileSource(file);
            m1.SetSource(replay);
            Assert.Equal(2, replay.FrameCount);
            replay.Stop();
            // Stopping manager 1's replay leaves manager 0 delivering new frames.
            Assert.True(Pull(0));
            File.Delete(file);
        }

        /// <summary>Releasing the managers past the first leaves the first one running.</summary>
        [Fact]
        public void ReleaseInstancesKeepsTheManagersLeft()
        {
            OpenManager(1);
            // After releasing from index 1 on, manager 0 must still be reachable and deliver
            // frames.
            Manager.ReleaseInstances(1);
            Manager m = Manager.GetInstance(0);
            m.SetSource(new SensorSource(0));
            Next(m);
        }

        /// <summary>Managers dropped after ClearManager are collected without taking down the ones made after them.</summary>
        [Fact]
        public void CollectedManagersLeaveTheNextOnesRunning()
        {
            OpenAndDropManagers();
            Manager m = OpenManager();
            m.SetSource(new SensorSource(0));
            // Runs the finalizers of the managers dropped above; m must keep delivering
            // afterwards.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Next(m);
        }

        /// <summary>
        /// Kept out of line so the managers it makes are not referenced from the caller's frame and
        /// become collectable once it returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void OpenAndDropManagers()
        {
            Manager.GetInstance(1);
            Manager.ClearManager();
        }
    }
}
