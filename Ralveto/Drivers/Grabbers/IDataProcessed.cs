using System;

namespace Ralveto.Drivers.Grabbers
{
    /// <summary>
    /// A camera data provider that also hands out processed frames and reports its errors.
    /// </summary>
    public interface IDataProcessed : ICameraDataProvider
    {
        event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed;
        event EventHandler<OnExceptionEventArgs> Exception;
    }
}
