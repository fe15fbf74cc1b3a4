using Ralveto.Drivers.Grabbers;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace iDOLPHIN.Tests
{
    /// <summary>
    /// Starts the program through its entry point on one STA thread, in a fresh working folder
    /// holding the shutter sound, and runs everything on the form on that thread.
    /// </summary>
    public sealed class Viewer : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "idolphin-" + Guid.NewGuid().ToString("N"));
        public readonly IDOLPHIN Form;
        private readonly string startFolder = Environment.CurrentDirectory;
        private readonly Thread ui;

        public Viewer()
        {
            Directory.CreateDirectory(Folder);
            string wav = Path.Combine(Path.GetDirectoryName(typeof(IDOLPHIN).Assembly.Location), "shutter-sound.wav");
            File.Copy(wav, Path.Combine(Folder, "shutter-sound.wav"));
            Environment.CurrentDirectory = Folder;

            Exception failed = null;
            ui = new Thread(() =>
            {
                try { typeof(IDOLPHIN).Assembly.EntryPoint.Invoke(null, null); }
                catch (Exception e) { failed = e; }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            IDOLPHIN form = null;
            Until(() => failed != null || (form = Application.OpenForms.OfType<IDOLPHIN>().FirstOrDefault()) != null && form.IsHandleCreated);
            if (failed != null)
                throw failed;
            Form = form;
        }

        public T Do<T>(Func<IDOLPHIN, T> action)
        {
            IAsyncResult done = Form.BeginInvoke(action, Form);
            Assert.True(done.AsyncWaitHandle.WaitOne(10000), "the UI thread did not answer");
            return (T)Form.EndInvoke(done);
        }

        public void Do(Action<IDOLPHIN> action)
        {
            Do(f => { action(f); return 0; });
        }

        public void Click(string button)
        {
            Do(f => ((Button)f.Controls[button]).PerformClick());
        }

        /// <summary>
        /// Clicks the button and, from inside the modal loop it opens, hands the dialog to
        /// inside and closes it. Gives the dialog's type name, or null when none opened.
        /// </summary>
        public string ClickWithDialog(string button, Action<Form> inside)
        {
            string shown = null;
            Stopwatch watch = Stopwatch.StartNew();
            Action look = null;
            look = () =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o != Form && o.Visible);
                if (dialog == null && watch.ElapsedMilliseconds < 5000)
                {
                    Form.BeginInvoke(look);
                    return;
                }
                if (dialog == null)
                    return;
                shown = dialog.GetType().Name;
                inside(dialog);
                dialog.Close();
            };
            Do(f =>
            {
                f.BeginInvoke(look);
                ((Button)f.Controls[button]).PerformClick();
            });
            return shown;
        }

        public object Field(string name)
        {
            return typeof(IDOLPHIN).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>Runs the private event handler of target as its control would.</summary>
        public static void Raise(object target, string handler, object sender)
        {
            target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(target, new object[] { sender, EventArgs.Empty });
        }

        public void Play(bool on)
        {
            Do(f =>
            {
                if ((bool)Field("bPlay") != on)
                    ((Button)f.Controls["BPlay"]).PerformClick();
            });
        }

        /// <summary>Plays and waits for a frame in the video box.</summary>
        public void PlayUntilFrame()
        {
            Play(true);
            Until(() => Do(f => f.Controls["VideoBox"].BackgroundImage) != null);
        }

        public string[] Files(string pattern)
        {
            return Directory.GetFiles(Folder, pattern, SearchOption.AllDirectories);
        }

        public static void Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits for the entry point to return, as the program's process would then end.</summary>
        public bool Ended()
        {
            return ui.Join(10000);
        }

        public void Dispose()
        {
            // A test that closed the program stops the capture that its process would have ended.
            if (Form.IsDisposed)
                ((NanEye2DNanoUSB2Provider)Field("provider")).StopCapture();
            else
            {
                Play(false);
                Do(f => f.Close());
            }
            ui.Join(5000);
            Environment.CurrentDirectory = startFolder;
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
