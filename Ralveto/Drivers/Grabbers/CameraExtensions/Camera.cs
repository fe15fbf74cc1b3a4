using System;
using System.Collections.Generic;
using System.Threading;
using Ralveto.Imaging;

namespace Ralveto.Drivers.Grabbers.CameraExtensions
{
    /// <summary>
    ///   Provides asynchronous capture functionality to <see cref="ICameraDataProvider" /> instances.
    /// </summary>
    public static class AsyncCameraOperations
    {
        #region AsyncCameraCapture

        #region Members

        /// <summary>
        /// Guards the association map, which Begin, End and the completion path can touch from
        /// different threads.
        /// </summary>
        static object locker = new object();

        /// <summary>
        /// Maps each pending operation to the provider it was started on, so End can check
        /// ownership and completion can stop that provider.
        /// </summary>
        static Dictionary<IAsyncResult, ICameraDataProvider> association =
                              new Dictionary<IAsyncResult, ICameraDataProvider>();

        #endregion

        #region Methods

        /// <summary>
        ///   Begins an asynchronous capture sequence. The asynchronous method will capture the exact number of specified frames.
        ///   If a camera is already capturing, the capture will be paused for the duration of the asynchronous operation, restarting after it concludes.
        /// </summary>
        /// <param name="controller">The caller.</param>
        /// <param name="count">The number of frames to be captured.</param>
        /// <param name="millisecondsTimeout">The number of milliseconds the asynchronous method waits until it times out.</param>
        /// <param name="userCallback">The delegate that is executed when BeginCaptureSequence completes.</param>
        /// <param name="stateObject">A user-provided object that distinguishes this particular asynchronous operation.</param>
        /// <returns>An <see cref="System.IAsyncResult"/> interface that represents the asynchronous method, created by this method.</returns>
        public static IAsyncResult BeginCaptureSequence(this ICameraDataProvider controller, int count, int millisecondsTimeout, AsyncCallback userCallback, object stateObject)
        {
            // A count of zero passes this check, but no frame will then satisfy the count test, so
            // such an operation can end only by timeout.
            if (count < 0)
                throw new ArgumentException("Count cannot be less than zero");
            if (millisecondsTimeout < Timeout.Infinite)
                throw new ArgumentOutOfRangeException("millisecondsTimeout is a negative number other than -1, which represents an infinite time-out");

            // Read once, before subscribing, so the operation stops capture on completion only if
            // it started it.
            bool wasCapturing = controller.IsCapturing;
            AsyncCameraCapture result = new AsyncCameraCapture(count, wasCapturing, stateObject);
            try
            {
                // Registered before capture starts; completion looks the provider up here, so a
                // frame or timeout that completes the operation must find the entry.
                lock(locker)
                    association.Add(result, controller);
                // Subscribed before capture starts so the first frame is not lost.
                controller.ImageTransaction += result.OnImageCapture;
                result.OperationCompleted += userCallback;
                if (!wasCapturing)
                    controller.StartCapture();                
                // The timer is armed last, so a timeout cannot fire before the operation is wired
                // up.
                result.StartTimeMonitoring(millisecondsTimeout);
                return result;
            }
            catch
            {
                // Undoes the subscriptions made above so a failed start leaves no handler on the
                // provider.
                controller.ImageTransaction -= result.OnImageCapture;
                result.OperationCompleted -= userCallback;
                lock(locker)
                    association.Remove(result);
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        ///   Waits for the pending asynchronous <see cref="BeginCaptureSequence"/> operation to complete.
        /// </summary>
        /// <param name="controller">The caller.</param>
        /// <param name="asyncResult">Represents a particular asynchronous operation created by calling BeginCaptureSequence.</param>
        /// <returns>An <see cref="System.Collections.Generic.IEnumerable&lt;GrayImage&gt;"/> interface representing an asynchronous capture.</returns>
        public static IEnumerable<GrayImage> EndCaptureSequence(this ICameraDataProvider controller, IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException("The asyncResult parameter cannot be null.");

            lock (locker)
            {
                if (!association.ContainsKey(asyncResult))
                    throw new InvalidOperationException("The async operation for this IAsyncResult object has already ended.");

                // Rejects results from other sources or from another provider, which would
                // otherwise unsubscribe the wrong handler.
                if (!(asyncResult is AsyncCameraCapture) || association[asyncResult] != controller)
                    throw new ArgumentException("This IAsyncResult object was not created by calling BeginCaptureSequence on this class.");
            }

            AsyncCameraCapture res = asyncResult as AsyncCameraCapture;
            try
            {
                // Blocks until the frame count is reached, the timer fires, or a handler error is
                // recorded.
                if (!res.IsCompleted)
                    res.AsyncWaitHandle.WaitOne();

                // Rethrowing here resets the stored exception's stack trace to this line.
                if (res.Error != null)
                    throw res.Error;

                return res.Result;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Cleanup runs on success and failure alike; once disposed, the result's
                // properties throw ObjectDisposedException.
                controller.ImageTransaction -= res.OnImageCapture;
                lock (locker)
                    association.Remove(res);
                res.Dispose();
            }
        }

        /// <summary>
        ///   Begins an asynchronous capture sequence, returning a task object that represents the sequence.
        ///   The asynchronous operation will capture the exact number of specified frames.
        ///   If a camera is already capturing, the capture will be paused for the duration of the asynchronous operation, restarting after it concludes.
        /// </summary>
        /// <param name="controller">The caller.</param>
        /// <param name="count">The number of frames to be captured.</param>
        /// <param name="millisecondsTimeout">The number of milliseconds the asynchronous method waits until it times out.</param>
        /// <returns>A <see cref="System.Threading.Tasks.Task"/> object that represents the asynchronous operation.</returns>
        public static System.Threading.Tasks.Task<IEnumerable<GrayImage>> CaptureSequenceAsync(this ICameraDataProvider controller, int count, int millisecondsTimeout)
        {
            // Wraps the Begin/End pair in a Task; the null state means the task's AsyncState is
            // null.
            return System.Threading.Tasks.Task<IEnumerable<GrayImage>>.Factory.FromAsync(controller.BeginCaptureSequence,
                                                                                          controller.EndCaptureSequence,
                                                                                          count,
                                                                                          millisecondsTimeout,
                                                                                          null);
        }

        #endregion

        /// <summary>
        /// IAsyncResult for one capture sequence; completion is decided once by the tickets flag,
        /// shared between the timer and the frame handler.
        /// </summary>
        private sealed class AsyncCameraCapture : IAsyncResult, IDisposable
        {
            internal AsyncCameraCapture(int totalFrames, bool wasCapturing, object state)
            {
                this.state = state;
                this.totalFrames = totalFrames;
                this.WasCapturing = wasCapturing;

                this.Error = null;
                this.IsCompleted = false;

                // Created disarmed (infinite due time); StartTimeMonitoring arms it once.
                this.timer = new System.Threading.Timer(OnTimerTick, null, Timeout.Infinite, Timeout.Infinite);
            }

            #region Members

            object state;
            System.Threading.Timer timer;
            int totalFrames;
            int frameCtr;
            bool disposed;
            bool isDone;
            /// <summary>
            /// Set to 1 while pending; whichever of timeout or last frame swaps it to 0 first
            /// completes the operation.
            /// </summary>
            int tickets = 1;
            ManualResetEvent wh = new ManualResetEvent(false);
            AsyncCallback operationCompleted;
            /// <summary>
            /// Concurrent because the provider may raise frames on several threads at once.
            /// </summary>
            System.Collections.Concurrent.ConcurrentQueue<GrayImage> images = new System.Collections.Concurrent.ConcurrentQueue<GrayImage>();

            public event AsyncCallback OperationCompleted
            {
                // Lock-free add: retries Combine until no other thread replaced the delegate in
                // between.
                add
                {
                    AsyncCallback current = operationCompleted;
                    AsyncCallback previous;
                    do
                    {
                        previous = current;
                        AsyncCallback given = (AsyncCallback)System.Delegate.Combine(previous, value);
                        current = Interlocked.CompareExchange(ref operationCompleted, given, previous);
                    }
                    while (current != previous);
                }
                // Same compare-and-swap loop as add, using Remove.
                remove
                {
                    AsyncCallback current = operationCompleted;
                    AsyncCallback previous;
                    do
                    {
                        previous = current;
                        AsyncCallback given = (AsyncCallback)System.Delegate.Remove(previous, value);
                        current = Interlocked.CompareExchange(ref operationCompleted, given, previous);
                    }
                    while (current != previous);
                }
            }

            #endregion

            #region Properties

            internal bool WasCapturing { get; private set; }
            /// <summary>
            /// Exposes the live queue, not a copy.
            /// </summary>
            internal System.Collections.Generic.IEnumerable<GrayImage> Result { get { return images; } }
            internal System.Exception Error { get; private set; }
            public object AsyncState
            {
                get
                {
                    if (disposed)
                        throw new ObjectDisposedException(typeof(AsyncCameraCapture).Name);
                    return state;
                }
                private set { state = value; }
            }
            public WaitHandle AsyncWaitHandle
            {
                get 
                {
                    if (disposed)
                        throw new ObjectDisposedException(typeof(AsyncCameraCapture).Name);
                    return wh; 
                }
            }
            /// <summary>
            /// Always false, and readable after disposal: Task.FromAsync reads it once Begin
            /// returns, when a quick sequence may already have been ended and disposed.
            /// </summary>
            public bool CompletedSynchronously
            {
                get
                {
                    return false;
                }
            }
            public bool IsCompleted
            {
                get
                {
                    if (disposed)
                        throw new ObjectDisposedException(typeof(AsyncCameraCapture).Name);
                    return isDone;
                }
                private set { isDone = value; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Stops capture only if this operation started it, then marks completion, releases
            /// waiters and runs the user callback on the calling thread.
            /// </summary>
            private void SignalEndOfOperation()
            {
                if (!WasCapturing)
                    lock(locker)
                        association[this].StopCapture();

                // Set before the handle so a waiter woken by Set sees IsCompleted as true.
                IsCompleted = true;
                wh.Set();
                if (operationCompleted != null)
                    operationCompleted(this);
            }

            private void OnTimerTick(object obj)
            {
                // Exchange makes timeout and normal completion mutually exclusive; only the first
                // to take the ticket signals.
                if (Interlocked.Exchange(ref tickets, 0) == 1)
                {
                    Error = new TimeoutException("Fail to grab images. Connection timeout.");
                    SignalEndOfOperation();
                }
            }

            internal void OnImageCapture(object sender, ImageReceivedEventArgs e)
            {
                try
                {
                    // Frames beyond the requested count are counted and dropped. Example: count 3,
                    // a fourth concurrent frame brings frameCtr to 4 and returns.
                    if (Interlocked.Increment(ref frameCtr) > totalFrames)
                        return;
                    
                    images.Enqueue(new PGMImage(e.Width, e.Height, e.BitsPerPixel, e.PixelData));
                    // The count can reach totalFrames on several threads; the ticket exchange lets
                    // only one of them signal.
                    if (images.Count == totalFrames && Interlocked.Exchange(ref tickets, 0) == 1)
                        SignalEndOfOperation();
                }
                catch (Exception ex)
                {
                    // Pushes the counter past the limit so later frames are ignored after an
                    // error. Only an error that takes the ticket completes the operation; one
                    // after completion (a late frame, or the user callback) is dropped.
                    Interlocked.Exchange(ref frameCtr, totalFrames + 1);
                    if (Interlocked.Exchange(ref tickets, 0) == 1)
                    {
                        Error = ex;
                        SignalEndOfOperation();
                    }
                }
            }

            internal void StartTimeMonitoring(int timeout)
            {
                // Single shot: fires once after the timeout; -1 never fires.
                timer.Change(timeout, Timeout.Infinite);
            }

            public void Dispose()
            {
                if (disposed)
                    return;

                // The timer is disposed first so no tick runs against the disposed handle.
                timer.Dispose();
                wh.Dispose();
                disposed = true;
            }

            #endregion
        }
        #endregion
    }

    /// <summary>
    ///   Provides synchronous capture functionality to <see cref="ICameraDataProvider" /> instances.
    /// </summary>
    public static class Camera
    {
        /// <summary>
        ///   Initiates the capture and returns the number of frames specified. If the camera was already capturing it will return to that state.
        /// </summary>
        /// <param name="controller">The caller.</param>
        /// <param name="count">The number of frames to be captured.</param>
        /// <param name="millisecondsTimeout">The time in milliseconds that a thread waits before timing out.</param>
        /// <returns>The sequence of images requested.</returns>
        public static IEnumerable<GrayImage> CaptureSequence(this ICameraDataProvider controller, int count, int millisecondsTimeout)
        {
            if (count < 0)
                throw new ArgumentException("Count cannot be less than zero");
            if (millisecondsTimeout < Timeout.Infinite)
                throw new ArgumentOutOfRangeException("millisecondsTimeout is a negative number other than -1, which represents an infinite time-out");

            // Remembered so the previous capture state is restored in finally.
            bool wasCapturing = controller.IsCapturing;
            List<GrayImage> images = new List<GrayImage>();
            int ctr = 0;
            EventHandler<ImageReceivedEventArgs> @event = (object o, ImageReceivedEventArgs e) =>
                {
                    // Extra frames arriving after the count is reached are discarded without
                    // taking the lock.
                    if (Interlocked.Increment(ref ctr) > count)
                        return;

                    // The list lock also serves as the monitor for Pulse and Wait.
                    lock (images)
                    {
                        images.Add(new PGMImage(e.Width, e.Height, e.BitsPerPixel, e.PixelData));
                        if (images.Count == count)
                            System.Threading.Monitor.Pulse(images);
                    }
                };

            try
            {
                controller.ImageTransaction += @event;
                
                if(!wasCapturing)
                    controller.StartCapture();
                
                // A last frame that arrived before this lock was taken has already filled the
                // list, so the wait is skipped rather than left to the timeout; a count of zero still
                // waits for the timeout, as the asynchronous sequence does.
                lock (images)
                {
                    // Wait releases the lock so handlers can add frames, and returns false on
                    // timeout.
                    if ((count == 0 || images.Count < count) && !System.Threading.Monitor.Wait(images, millisecondsTimeout))
                        throw new TimeoutException("Fail to grab images. Connection timeout.");
                }
            }
            catch
            {
                throw;
            }
            finally 
            {
                // Capture is stopped before unsubscribing; a frame raised between the two may
                // still run the handler.
                if (!wasCapturing)
                    controller.StopCapture();
                controller.ImageTransaction -= @event;
            }

            // The list is returned while handlers still in flight may append to it.
            return images;
        }
    }
}
