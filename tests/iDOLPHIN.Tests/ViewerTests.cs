/*
 * Drives the IDOLPHIN viewer form end to end through the Viewer fixture. The tests click its
 * buttons, raise its private handlers, read private fields by reflection and read registers from
 * the form's camera provider. All ViewerTests share one running program, so they put rotation,
 * mirroring and brightness back where a later test needs them and pause playback when done.
 * ClosingTests starts a program per test, because closing ends it. Frames are judged by which edge
 * is brightest, by the files written to the working folder and by AVI header fields.
 */
using Ralveto.Drivers.Grabbers;
using Ralveto.FrameProcessing;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace iDOLPHIN.Tests
{
    /// <summary>Jobs 1 to 9 of the program, each through the form on the stand-in board.</summary>
    [Collection("Viewer")]
    public class ViewerTests : IClassFixture<Viewer>
    {
        private readonly Viewer v;
        /// <summary>
        /// On a system where this name is not rooted, as the shell script and the ':' PATH
        /// separator below assume, Path.Combine and relative file calls place it inside the working
        /// folder that the fixture makes current.
        /// </summary>
        private const string ImageFolder = @"C:\iDOLPHIN_IMG";

        public ViewerTests(Viewer viewer)
        {
            v = viewer;
        }

        private int Register(int address)
        {
            var provider = (NanEye2DNanoUSB2Provider)v.Field("provider");
            // Reads a board register through the provider that the form holds in its private
            // provider field.
            return provider.ReadRegister(new NanEyeRegisterPayload(false, address, true, 0, 0));
        }

        [Fact]
        public void StartOpensTheWindowSetsUpTheBoardAndMakesTheImageFolder()
        {
            Assert.True(v.Do(f => f.Visible));
            Assert.Equal("iDOLPHIN Viewer v2.0", v.Do(f => f.Text).Trim());
            Assert.True(Directory.Exists(Path.Combine(v.Folder, ImageFolder)));
            // At start-up register 2 is 3 and register 7 is 1, the same values the effects dialog
            // shows when it opens, and the blue gain of 1.25 matches its blue slider value of 125.
            Assert.Equal(3, Register(2));
            Assert.Equal(1, Register(7));
            Assert.Equal(1.25f, ProcessingWrapper.pr[0].colorReconstruction.BlueGain);
        }

        [Fact]
        public void PlayShowsFramesFromTheBoardAndPauseStopsThem()
        {
            v.PlayUntilFrame();
            Image first = v.Do(f => f.Controls["VideoBox"].BackgroundImage);
            // A different image object must replace the first before the first one's release is
            // checked.
            Viewer.Until(() => v.Do(f => f.Controls["VideoBox"].BackgroundImage) != first);
            // The replaced frame is released: a released bitmap has no width to give.
            Viewer.Until(() => v.Do(f => { try { return first.Width < 0; } catch (ArgumentException) { return true; } }));

            v.Play(false);
            Thread.Sleep(200);
            // 200 ms after pausing, the video box shows no image.
            Assert.Null(v.Do(f => f.Controls["VideoBox"].BackgroundImage));
        }

        [Fact]
        public void TheTitleShowsAnErrorThatKeepsComingUntilItStops()
        {
            // The same error before each tick of the form's one-second timer, as the provider
            // reports a board that is gone.
            MethodInfo handler = typeof(IDOLPHIN).GetMethod("provider_Exception", BindingFlags.NonPublic | BindingFlags.Instance);
            // Until calls the handler again on each poll, about every 20 ms, so the error keeps
            // arriving until the title shows it.
            Viewer.Until(() =>
            {
                handler.Invoke(v.Form, new object[] { v.Field("provider"), new OnExceptionEventArgs(new Exception("Frame timeout")) });
                return v.Do(f => f.Text) == "iDOLPHIN Viewer v2.0 - No images from the sensor";
            });
            // Once the calls stop, the title must fall back to the bare name with its trailing
            // space within Until's 10 s limit.
            Viewer.Until(() => v.Do(f => f.Text) == "iDOLPHIN Viewer v2.0 ");
        }

        [Fact]
        public void ZoomGoesThroughTheFourSizesAndStopsAtBothEnds()
        {
            v.Play(true);
            // Each step names the button and the Zoom value expected after it; a second zoom in at
            // 3 and a second zoom out at 0 leave the value unchanged.
            foreach (var step in new[] { "BZoomIn:1", "BZoomIn:2", "BZoomIn:3", "BZoomIn:3", "BZoomOut:2", "BZoomOut:1", "BZoomOut:0", "BZoomOut:0" })
            {
                v.Click(step.Split(':')[0]);
                int zoom = int.Parse(step.Split(':')[1]);
                Assert.Equal(zoom, v.Field("Zoom"));
                // The box grows 250 pixels per zoom step: 0 gives 250 × 250 and 3 gives 1000 ×
                // 1000.
                Viewer.Until(() => v.Do(f => f.Controls["VideoBox"].Size) == new Size(250 * (zoom + 1), 250 * (zoom + 1)));
            }
            v.Play(false);
        }

        /// <summary>
        /// Waits for two new frames in the video box and names the edge strip that is brightest:
        /// the board's scene brightens from left to right and is even from top to bottom.
        /// </summary>
        private string BrightSide()
        {
            Image shown = v.Do(f => f.Controls["VideoBox"].BackgroundImage);
            // Two new frames are awaited because the first may have been made before the last
            // click and still show the old setting.
            for (int i = 0; i < 2; i++)
            {
                Image last = shown;
                Viewer.Until(() => (shown = v.Do(f => f.Controls["VideoBox"].BackgroundImage)) != last && shown != null);
            }
            // Each strip runs 246 pixels along an edge and 38 pixels in, leaving a 2-pixel margin.
            // sum[0] to sum[3] are left (x = b), right (x = 249 − b), top (y = b) and bottom (y =
            // 249 − b), which fits a 250 × 250 frame at zoom 0.
            double[] sum = new double[4];
            // Copied as it is shown: a frame replaced since may already be released.
            using (Bitmap frame = v.Do(f => new Bitmap(f.Controls["VideoBox"].BackgroundImage)))
                for (int a = 2; a < 248; a++)
                    for (int b = 2; b < 40; b++)
                    {
                        sum[0] += frame.GetPixel(b, a).GetBrightness();
                        sum[1] += frame.GetPixel(249 - b, a).GetBrightness();
                        sum[2] += frame.GetPixel(a, b).GetBrightness();
                        sum[3] += frame.GetPixel(a, 249 - b).GetBrightness();
                    }
            // The strip with the largest total brightness is named.
            return new[] { "left", "right", "top", "bottom" }[Array.IndexOf(sum, sum.Max())];
        }

        [Fact]
        public void RotateAndMirrorTurnAndFlipTheFrame()
        {
            v.PlayUntilFrame();
            // Before any rotation, the scene is brightest on the right.
            Assert.Equal("right", BrightSide());
            // Rotation goes 1 (90 clockwise), 2 (180), 3 (-90), 4 (none); mirroring comes first.
            foreach (string side in new[] { "bottom", "left", "top", "right" })
            {
                v.Click("BRotation");
                // A clockwise quarter turn moves the bright right edge to the bottom; further
                // clicks move it to the left, the top, and back to the right after the fourth
                // click.
                Assert.Equal(side, BrightSide());
            }
            v.Click("BReverse");
            Assert.Equal("left", BrightSide());
            v.Click("BRotation");
            // Mirrored, the bright side is on the left; a quarter turn applied after mirroring
            // puts it on top.
            Assert.Equal("top", BrightSide());
            v.Click("BRotation");
            v.Click("BRotation");
            // Three more clicks bring rotation back to 4, no rotation, and the second mirror click
            // turns mirroring off, leaving the shared form as it was.
            v.Click("BRotation");
            v.Click("BReverse");
            v.Play(false);
        }

        [Fact]
        public void MirrorAloneShowsTheFrameOnTheScreen()
        {
            v.PlayUntilFrame();
            v.Click("BReverse");
            Assert.Equal("left", BrightSide());
            float shown = v.Do(f =>
            {
                using (var screen = new Bitmap(250, 250))
                using (Graphics g = Graphics.FromImage(screen))
                {
                    // Refresh paints the box at once, so the screen copy holds the current frame
                    // rather than an unpainted area.
                    f.Controls["VideoBox"].Refresh();
                    g.CopyFromScreen(f.Controls["VideoBox"].PointToScreen(Point.Empty), Point.Empty, screen.Size);
                    return screen.GetPixel(125, 125).GetBrightness();
                }
            });
            v.Click("BReverse");
            v.Play(false);
            // A centre brightness above 0.2 shows that the mirrored frame was drawn on the screen,
            // not only held as the background image.
            Assert.True(shown > 0.2f, "brightness on the screen: " + shown);
        }

        [Fact]
        public void BrightnessSliderSetsTheBrightness()
        {
            v.Do(f =>
            {
                var slider = (TrackBar)f.Controls["trackBarBrigtness"];
                slider.Value = 250;
                Viewer.Raise(f, "trackBarBrigtness_Scroll", slider);
            });
            // A slider value of 250 gives brightness 2.5, the slider value divided by 100.
            Assert.Equal(2.5f, ProcessingWrapper.pr[0].brightness.Value);
            v.Do(f =>
            {
                var slider = (TrackBar)f.Controls["trackBarBrigtness"];
                // The slider is set to 120 for the tests that share this program.
                slider.Value = 120;
                Viewer.Raise(f, "trackBarBrigtness_Scroll", slider);
            });
        }

        [Fact]
        public void ScreenshotWritesTheFrameAsJpegWhilePlayingOnly()
        {
            v.PlayUntilFrame();
            v.Click("BScreenshot");
            // While playing, one JPEG whose name ends in _image.jpg is written, at the 250 × 250
            // frame size.
            string jpeg = Assert.Single(v.Files("*_image.jpg"));
            using (var image = new Bitmap(jpeg))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                Assert.Equal(new Size(250, 250), image.Size);
            }
            // The file is removed so the paused attempt below can be checked for writing nothing.
            File.Delete(jpeg);

            v.Play(false);
            // The handler is called directly, so the paused case reaches it whatever state the
            // button is in.
            v.Do(f => Viewer.Raise(f, "BScreenshot_Click", f.Controls["BScreenshot"]));
            Assert.Empty(v.Files("*_image.jpg"));
        }

        [Fact]
        public void RecordWritesAnAviUntilTheSecondClick()
        {
            v.PlayUntilFrame();
            Stopwatch watch = Stopwatch.StartNew();
            // BeginInvoke is used instead of Do because the recording click keeps running on the
            // UI thread until the second click, so waiting on it here would time out.
            IAsyncResult recording = v.Form.BeginInvoke((Action)(() => ((Button)v.Form.Controls["BRecording"]).PerformClick()));
            // The button's text turning non-empty is taken as the sign that recording has begun.
            Viewer.Until(() => !string.IsNullOrEmpty(v.Do(f => f.Controls["BRecording"].Text)));
            Thread.Sleep(1000);
            v.Click("BRecording");
            // The first click's call returns only after the second click ends the recording.
            Assert.True(recording.AsyncWaitHandle.WaitOne(5000), "the recording loop did not end");
            v.Form.EndInvoke(recording);
            double seconds = watch.Elapsed.TotalSeconds;

            string avi = Assert.Single(v.Files("*.avi"));
            byte[] data = File.ReadAllBytes(avi);
            int frames = BitConverter.ToInt32(data, 48);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(data, 0, 4));
            Assert.True(frames > 1, "frames: " + frames);
            // Each frame needs at least 250 × 250 × 3 = 187500 bytes of 24-bit pixels.
            Assert.True(data.Length > frames * 250 * 250 * 3);
            // The file plays at 30 frames a second, and holds 30 for each second recorded.
            Assert.Equal(33333, BitConverter.ToInt32(data, 32));
            // The frame count lies between 15 and 30 frames per second of elapsed time, plus 2
            // frames of slack: for 1.5 s that is 22.5 to 47.
            Assert.InRange((double)frames, seconds * 15, seconds * 30 + 2);
            v.Play(false);
            File.Delete(avi);
        }

        [Fact]
        public void EffectsDialogStartsFromTheSlotsAndAppliesChanges()
        {
            v.Play(true);
            int[] start = null;
            string shown = v.ClickWithDialog("BEffects", dialog =>
            {
                // The eight slider values are read as the dialog opens, before any change.
                start = new int[8];
                string[] names = { "trackBarGrey", "trackBarRed", "trackBarGreen1", "trackBarGreen2", "trackBarBlue",
                                   "trackBarRegister2", "trackBarRegister7", "trackBarRegister8" };
                for (int i = 0; i < 8; i++)
                    start[i] = ((TrackBar)dialog.Controls[names[i]]).Value;
                foreach (var change in new[] { Tuple.Create("trackBarGrey", 512), Tuple.Create("trackBarRed", 150), Tuple.Create("trackBarRegister8", 0) })
                {
                    var bar = (TrackBar)dialog.Controls[change.Item1];
                    bar.Value = change.Item2;
                    // The dialog's shared scroll handler is raised just as the slider itself would
                    // raise it.
                    Viewer.Raise(dialog, "trackBar_Scroll", bar);
                }
            });
            v.Play(false);

            Assert.Equal("EffectsForm", shown);
            // The slider order is grey target, red, two greens, blue, then registers 2, 7 and 8.
            Assert.Equal(new[] { 400, 100, 86, 85, 125, 3, 1, 2 }, start);
            // EffectValue keeps the eight values, in the same order, after the dialog closes.
            Assert.Equal(new[] { 512, 150, 86, 85, 125, 3, 1, 0 }, (int[])v.Field("EffectValue"));
            var provider = (NanEye2DNanoUSB2Provider)v.Field("provider");
            Assert.Equal(512, provider.AutomaticExpControl().TargetGreyValue);
            // Grey 512 becomes the exposure control's target grey value, red 150 becomes a red
            // gain of 1.5, and the register 8 slider value of 0 is written to the board.
            Assert.Equal(1.5f, ProcessingWrapper.pr[0].colorReconstruction.RedGain);
            Assert.Equal(0, Register(8));
        }

        [Fact]
        public void FolderButtonHandsExplorerTheChosenFileWhole()
        {
            // An Explorer on PATH that writes down its first argument.
            string chosen = Path.Combine(ImageFolder, "2026 December notes.txt"), handed = Path.Combine(v.Folder, "handed");
            string explorer = Path.Combine(v.Folder, "explorer.exe");
            // The chosen file name contains spaces, so the script receives it whole only if the
            // viewer passes it as a single argument.
            File.WriteAllText(chosen, "");
            File.WriteAllText(explorer, "#!/bin/sh\necho \"$1\" > '" + handed + "'\n");
            // The script must be executable for the viewer to start it by name.
            Process.Start("chmod", "+x " + explorer).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepending the folder with ':' makes this script the first one of that name found on
            // PATH.
            Environment.SetEnvironmentVariable("PATH", v.Folder + ":" + path);
            try
            {
                v.Play(true);
                v.ClickWithDialog("BFolder", dialog =>
                {
                    // The file name box is the plain combo box still empty.
                    dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = Path.GetFileName(chosen);
                    // Clicking Open confirms the dialog with the typed name.
                    dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                });
                v.Play(false);
                // The trailing newline shows that echo has finished writing.
                Viewer.Until(() => File.Exists(handed) && File.ReadAllText(handed).EndsWith("\n"));
            }
            finally
            {
                // PATH and the chosen file are restored even if a wait fails.
                Environment.SetEnvironmentVariable("PATH", path);
                File.Delete(chosen);
            }
            // Both sides are made full paths, so relative and absolute forms of the same file
            // compare equal.
            Assert.Equal(Path.GetFullPath(chosen), Path.GetFullPath(File.ReadAllText(handed).TrimEnd('\n')));
        }

        [Fact]
        public void FolderButtonMakesAMissingFolderAgainWithoutTheDialog()
        {
            v.Play(true);
            // With the image folder gone, the folder button shows a message box instead of the
            // file dialog.
            Directory.Delete(Path.Combine(v.Folder, ImageFolder));
            string shown = v.ClickWithDialog("BFolder", dialog => { });
            v.Play(false);

            Assert.Contains("MessageBox", shown);
            // After the message box closes, the folder exists again.
            Assert.True(Directory.Exists(Path.Combine(v.Folder, ImageFolder)));
        }
    }

    /// <summary>Closing the window, which ends the program: each test starts one of its own.</summary>
    [Collection("Viewer")]
    public class ClosingTests
    {
        [Fact]
        public void ClosingWhileRecordingFinishesTheAviAndEndsTheProgram()
        {
            // Each test here creates its own program, disposed at the end of the using block.
            using (var v = new Viewer())
            {
                v.PlayUntilFrame();
                IAsyncResult recording = v.Form.BeginInvoke((Action)(() => ((Button)v.Form.Controls["BRecording"]).PerformClick()));
                Viewer.Until(() => !string.IsNullOrEmpty(v.Do(f => f.Controls["BRecording"].Text)));
                // Close is posted while the recording loop is still running on the UI thread.
                v.Form.BeginInvoke((Action)(() => v.Form.Close()));
                // The entry point must return, since the program would then exit.
                Assert.True(v.Ended(), "the program did not end");
                v.Form.EndInvoke(recording);

                byte[] data = File.ReadAllBytes(Assert.Single(v.Files("*.avi")));
                // The RIFF size field at offset 4 equals the file length minus the 8 bytes of its
                // id and size, so closing finished the file's header.
                Assert.Equal(data.Length - 8, BitConverter.ToInt32(data, 4));
                // At offset 48, at least one frame is counted.
                Assert.True(BitConverter.ToInt32(data, 48) > 0);
            }
        }
    }
}
