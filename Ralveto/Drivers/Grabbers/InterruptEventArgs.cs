using System;

namespace Ralveto.Drivers.Grabbers
{
    /// <summary>
    /// Provides data associated with an Interrupt.
    /// </summary>
    public class InterruptEventArgs : EventArgs
    {
        private byte _flags;

        /// <summary>
        /// Returns the interrupt flags associated with the Interrupt.
        /// </summary>
        public byte Flags
        {
            get { return _flags; }
        }

        /// <summary>
        /// Creates an InterruptEventArgs.
        /// </summary>
        /// <param name="flags">Interrupt flags.</param>
        public InterruptEventArgs(byte flags)
        {
            // Flag bits are stored as given without validation.
            _flags = flags;
        }
    }
}
