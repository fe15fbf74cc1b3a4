using System;

namespace Ralveto.Drivers.Grabbers
{
    /// <summary>
    /// Carries an exception raised while frames were being pulled or processed.
    /// </summary>
    public class OnExceptionEventArgs : EventArgs
    {
        public OnExceptionEventArgs(Exception ex)
        {
            this.ex = ex;
        }

        public Exception ex { get; private set; }
    }
}
