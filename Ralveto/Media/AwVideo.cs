/*
 * Records processed frames to an AVI file through AviFile's AviManager. One StartVideo overload
 * takes explicit compression options and the other a flag; each opens the file and adds one video
 * stream sized from Processing.Width and Processing.Height. AddFrame and StopVideo share
 * frameLock, and recordProcessed gates AddFrame, so frames arriving before a start or after a stop
 * are ignored. Start and stop report failure by returning false instead of throwing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using AviFile;

using Ralveto.FrameProcessing;
using System.Threading;


namespace Ralveto.Media
{
    public class AwVideo
    {
        /// <summary>
        /// Read only by the flag-based overload, when it creates the stream.
        /// </summary>
        public PixelFormat pixelFormat;
        AviManager aviManager;
        VideoStream aviStream;
        private bool recordProcessed;
        private readonly object frameLock = new object();

        public AwVideo()
        {
        }

        public bool StartVideo(float _fps, string DatVideoFileName, Avi.AVICOMPRESSOPTIONS options)
        {
            try
            {
                AddAwVideo(_fps, DatVideoFileName, options);
                // Set only once the file and stream have been created, so a failed start leaves it
                // unchanged.
                recordProcessed = true;
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        public bool StartVideo(float _fps, string DatVideoFileName, bool _compressionOptions)
        {
            try
            {
                AddAwVideo(_fps, DatVideoFileName, _compressionOptions);
                recordProcessed = true;
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        public bool StopVideo()
        {
            try
            {
                // Under the frame lock, so a frame already being added finishes before the file is
                // closed, and later frames are dropped.
                lock (frameLock)
                {
                    this.recordProcessed = false;
                    this.aviManager.Close();
                }

            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        public bool RecordingProcessed
        {
            get { return recordProcessed; }
        }

        /// <summary>
        /// Options of the open stream, or a default-initialised structure before any stream exists.
        /// </summary>
        public Avi.AVICOMPRESSOPTIONS CompressedOptions
        {
            get
            {
                if (aviStream != null)
                {
                    return aviStream.CompressOptions;
                }
                else
                {
                    return new Avi.AVICOMPRESSOPTIONS();
                }
            }
        }

        /// <summary>
        /// Errors while adding a frame are swallowed, so a failed frame is dropped and recording
        /// goes on. A frame that comes once the recording has stopped is dropped.
        /// </summary>
        public void AddFrame(Bitmap bitmap)
        {
            lock (frameLock)
            {
                try
                {
                    if (recordProcessed) aviStream.AddFrame(bitmap);
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Reports 0 until a stream has been created.
        /// </summary>
        public double FrameRate
        {
            get
            {
                if (aviStream != null)
                {
                    return aviStream.FrameRate;
                }
                return 0;
            }

        }

        /// <summary>
        /// A blank bitmap of the frame size is the stream's format template. It is disposed once
        /// the stream exists.
        /// </summary>
        private void AddAwVideo(float _fps, string DatVideoFileName, Avi.AVICOMPRESSOPTIONS options)
        {
            Bitmap bitmap = null;
            aviManager = new AviManager(DatVideoFileName, false);

            //Creating aviStreams with format parameters
            int remainder = (FrameProcessing.Processing.Width * 3) % 4;
            int stride = FrameProcessing.Processing.Width * 3 + (4 - remainder) % 4;
            bitmap = new Bitmap(FrameProcessing.Processing.Width, FrameProcessing.Processing.Height);

            aviStream = aviManager.AddVideoStream(options, _fps, bitmap);
            bitmap.Dispose();
        }


        private void AddAwVideo(float _fps, string DatVideoFileName, bool _compressionOptions)
        {
            aviManager = new AviManager(DatVideoFileName, false);

            //Creating aviStreams with format parameters
            // Rows of 24-bit pixels padded to a multiple of four bytes.
            int remainder = (FrameProcessing.Processing.Width * 3) % 4;
            // Width 641 gives 1923 bytes, remainder 3, padded by 1 to 1924. Width 640 gives
            // remainder 0, and the outer % 4 turns the padding into 0.
            int stride = FrameProcessing.Processing.Width * 3 + (4 - remainder) % 4;

            aviStream = aviManager.AddVideoStream(_compressionOptions, _fps, stride * FrameProcessing.Processing.Height, FrameProcessing.Processing.Width, FrameProcessing.Processing.Height, this.pixelFormat);

        }
    }
}
