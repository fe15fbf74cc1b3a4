using System;

namespace Ralveto.Drivers.Grabbers
{
    /// <summary>
    /// Data and a connection to manage a V3 camera data
    /// </summary>
    public interface ICameraDataProvider : IDisposable
    {
        /// <summary>
        /// Event for when an image is received
        /// </summary>
        event EventHandler<ImageReceivedEventArgs> ImageTransaction;
        /// <summary>
        /// Event for when an interruption occurs
        /// </summary>
        event EventHandler<InterruptEventArgs> Interrupt;
        /// <summary>
        /// Start capture
        /// </summary>
        void StartCapture();
        /// <summary>
        /// Stop capture
        /// </summary>
        void StopCapture();
        /// <summary>
        /// Write a V3 register
        /// </summary>
        /// <param name="payload">register data</param>
        void WriteRegister(IRegisterPayload payload);
        /// <summary>
        /// Read a V3 register
        /// </summary>
        /// <param name="payload">registere payload</param>
        /// <returns>Value of the register (32 bit)</returns>
        int ReadRegister(IRegisterPayload payload);
        /// <summary>
        /// Returns a value indicating whether a connection to the device is still established
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// Returns a value indicating whether the device is getting frames or not
        /// </summary>
        bool IsCapturing { get; }
    }

    /// <summary>
    /// Payload for a V3 Register Read / Write
    /// </summary>
    public interface IRegisterPayload
    {
        /// <summary>
        /// SensorID
        /// </summary>
        int SensorID { get; }
        /// <summary>
        /// Register segment
        /// </summary>
        int Segment { get; }
        /// <summary>
        /// Register address
        /// </summary>
        int Address { get; }
        /// <summary>
        /// Register value
        /// </summary>
        int Value { get; set; }
        /// <summary>
        /// Flag indicating if this register pertains to a sensor
        /// </summary>
        bool IsSensorRegister { get; }
    }
}
