using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Ralveto.Drivers.Grabbers;
using Ralveto.Drivers.Grabbers.NanEye;
using Ralveto.FrameProcessing;
using Xunit;

// The board, its managers and the processors are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralveto.Drivers.Grabbers.Tests
{
    /// <summary>
    /// Each test opens the board afresh and closes it as a caller does: Dispose, then
    /// Manager.ClearManager. Closed providers stay referenced, so no manager of theirs is
    /// finalized while later tests run.
    /// </summary>
    public abstract class BoardTest : IDisposable
    {
        static readonly List<object> closed = new List<object>();
        readonly List<IDisposable> open = new List<IDisposable>();
        bool used;

        protected T Open<T>(T provider) where T : IDisposable
        {
            used = true;
            open.Add(provider);
            return provider;
        }

        protected void Close()
        {
            if (!used)
                return;
            used = false;
            foreach (IDisposable p in open)
                p.Dispose();
            closed.AddRange(open);
            open.Clear();
            Manager.ClearManager();
            ProcessingWrapper.pr.Clear();
        }

        protected Manager OpenManager(int number = 0)
        {
            used = true;
            Manager m = Manager.GetInstance(number);
            for (int i = 0; i <= number; i++)
                closed.Add(Manager.GetInstance(i));
            return m;
        }

        public virtual void Dispose()
        {
            Close();
            Location.Paths.BinFile = "";
            Location.viewer = Viewer.Ralveto;
        }

        /// <summary>Waits up to five seconds (the manager's thread starts after two).</summary>
        protected static bool WaitFor(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            bool ok;
            while (!(ok = done()) && sw.ElapsedMilliseconds < 5000)
                Thread.Sleep(5);
            return ok;
        }

        /// <summary>Mean of a raw frame given two bytes a pixel, high byte first.</summary>
        protected static double RawMean(byte[] data)
        {
            double sum = 0;
            for (int i = 0; i < data.Length; i += 2)
                sum += data[i] << 8 | data[i + 1];
            return sum / (data.Length / 2);
        }
    }
}
