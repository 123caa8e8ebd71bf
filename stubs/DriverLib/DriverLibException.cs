// Stand-in for the PVT kernel driver's managed wrapper (Intel.PVT.Detection.Driver.DriverLib):
// the exception it raises when the driver cannot do an access. The project's callers catch it and
// report a detection failure.
using System;

namespace Intel.PVT.Detection.Driver.DriverLib
{
    public class DriverLibException : Exception
    {
        public DriverLibException(string message) : base(message)
        {
        }
    }
}
