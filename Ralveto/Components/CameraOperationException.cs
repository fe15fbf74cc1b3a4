/*
 * Exception for camera communication failures; CameraController throws it from register reads and
 * writes, carrying only the driver exception's message, and each constructor simply forwards its
 * arguments to RegisterOperationException.
 */
using System;
using System.Runtime.Serialization;
using Ralveto.Drivers.Grabbers;

namespace Ralveto.Components
{
    /// <summary>
    /// Wraps common camera communication exceptions
    /// </summary>
    [Serializable()]
    class CameraOperationException : RegisterOperationException
    {
        public CameraOperationException()
            : base()
        {

        }

        public CameraOperationException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute relies on.
        /// </summary>
        public CameraOperationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
