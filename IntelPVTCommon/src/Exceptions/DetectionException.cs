/*
 * Thrown when a value could not be detected: the driver, the operating system or the simulation
 * input did not give it. A test item records it as a test error with the message as its error
 * message; other exceptions met while evaluating are wrapped in one.
 */
using System;

namespace Intel.PVT.Common.Exceptions
{
    /// <summary>
    /// A value could not be detected.
    /// </summary>
    public class DetectionException : Exception
    {
        public DetectionException(string message)
            : base(message)
        {
        }

        public DetectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
